/*
 * Describes one file policy in one of two forms: by name and numeric ID, or by domain ID and the
 * file-system node it belongs to. Each instance owns its own new FilePolicy object.
 */
using System;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using System.Windows.Controls;

namespace Calbezo.Tools.BraroTix.Classes
{
    internal class Policy
    {
        private string myPolicyName;
        private int myPolicyID;
        private Guid myDomainId;
        private FileSystemNode myFileSystemNode;
        private bool myIsNew;
        
        public FilePolicy FilePolicy
        {
            get { return myFilePolicy; }
        }
        
        public string PolicyName
        {
            get { return myPolicyName; }
        }
        
        public int PolicyID
        {
            get { return myPolicyID; }
        }
        
        public Guid DomainId
        {
            get { return myDomainId; }
            private set { myDomainId = value; }
        }

        public Guid FileSystemNodeId
        {
            // Policies built from a name and ID leave myFileSystemNode null, so reading this
            // property on them throws NullReferenceException.
            get { return myFileSystemNode.ID; }
        }

        public FileSystemNode FileSystemNode
        {
            get { return myFileSystemNode; }
        }
        
        public bool IsNew
        {
            get { return myIsNew; }
            set { myIsNew = value; }
        }

        /// <summary>
        /// The field initializer runs before either constructor body, so FilePolicy is never null.
        /// </summary>
        private FilePolicy myFilePolicy = new FilePolicy();

        internal Policy(string thePolicyName, int thePolicyID)
        {
            myPolicyName = thePolicyName;
            myPolicyID = thePolicyID;
        }
    
        internal Policy(Guid theDomainId, FileSystemNode theFilesystemNode)
        {
            DomainId = theDomainId;
            myFileSystemNode = theFilesystemNode;
        }
    }
}
