/*
 * Tree node built by the parser. It holds a name, an optional deserialized value, a parent link,
 * and the input bytes it covers, given as a start index and a size into a shared buffer. Helpers
 * walk the tree to collect leaves, find a named member of a given object, or serialize the values
 * again in pre-order.
 */
using System;
using System.Collections.Generic;

namespace Calbezo.Tools.BraroTix.Classes.EnvelopeParser
{
    public class ParseNode
    {
        private List<ParseNode> myChildren;
        private SerialValue myValue;
        private String myName;
        protected String myDataStr;

        protected byte[] myBin;

        /// <summary>
        /// Start offset into myBin; the node covers myLexemeSize bytes from here, so the end is
        /// exclusive.
        /// </summary>
        protected UInt32 myLexemeIndex;
        protected UInt32 myLexemeSize;
        ParseNode myParent;

        public ParseNode(String theName, byte[] theBin, UInt32 theIndex)
        {
            myName = theName;
            myChildren = new List<ParseNode>();
            myBin = theBin;
            myLexemeIndex = theIndex;
            myLexemeSize = 0;
        }

        public void SetValue(SerialValue theValue)
        {
            myValue = theValue;
        }

        public SerialValue GetValue()
        {
            return myValue;
        }

        public uint GetStart()
        {
            return myLexemeIndex;
        }

        public uint GetEnd()
        {
            return myLexemeIndex + myLexemeSize;
        }

        public uint GetLexemeSize()
        {
            return myLexemeSize;
        }

        public byte[] GetLexeme()
        {
            var lex = new byte[myLexemeSize];
            Array.Copy(myBin, myLexemeIndex, lex, 0, myLexemeSize);
            return lex;
        }

        public List<ParseNode> GetChildren()
        {
            return myChildren;
        }

        /// <summary>
        /// Only AppendChild sets the parent link; RemoveChild takes the child out of the list
        /// without changing its parent link.
        /// </summary>
        public ParseNode AppendChild(ParseNode theNode)
        {
            myChildren.Add(theNode);
            theNode.myParent = this;
            return theNode;
        }

        public bool RemoveChild(ParseNode theChild)
        {
            return myChildren.Remove(theChild);
        }

        public ParseNode GetParent()
        {
            return myParent;
        }

        public void SetDataStr(String theStr)
        {
            myDataStr = theStr;
        }

        /// <summary>
        /// Built from the value on each call; text stored through SetDataStr is not used here, and
        /// a node without a value gives an empty string.
        /// </summary>
        public String GetDataStr()
        {
            if (myValue != null)
                return myValue.WriteToString();
            return "";
        }

        public string GetName()
        {
            return myName;
        }

        /// <summary>
        /// Fails without change when the end lies past the buffer or before the start; an end equal
        /// to the start gives a zero-size node. For start 4 and end 10 the size becomes 6.
        /// </summary>
        public Boolean SetLexemeEnd(UInt32 theEnd)
        {
            if (theEnd > myBin.Length || theEnd < myLexemeIndex)
                return false;
            myLexemeSize = theEnd - myLexemeIndex;
            return true;
        }

        public String WriteToString()
        {
            return WriteToString(this, "");
        }

        private static String WriteToString(ParseNode theNode, String indentation)
        {
            if (theNode.GetStart() != theNode.GetEnd())
            {
                UInt32 start = theNode.GetStart();
                UInt32 end = theNode.GetEnd() - 1;
            }
            foreach (ParseNode child in theNode.GetChildren())
            {
                WriteToString(child, indentation + "  ");
            }
            return String.Empty;
        }

        public List<ParseNode> GetTreeLeaves()
        {
            var leaves = new List<ParseNode>();
            GetTreeLeaves(leaves);
            return leaves;
        }

        /// <summary>
        /// Collects, left to right, childless nodes that cover at least one byte; childless
        /// zero-size nodes are dropped.
        /// </summary>
        private void GetTreeLeaves(List<ParseNode> theLeaves)
        {
            if (GetChildren().Count == 0 && GetLexemeSize() > 0)
            {
                theLeaves.Add(this);
                return;
            }

            foreach (var child in GetChildren())
            {
                child.GetTreeLeaves(theLeaves);
            }
        }

        /// <summary>
        /// Searches in pre-order for the first node whose value's object equals theObject under ==,
        /// and returns that node's child named theMemberName. The search ends at that node, so a
        /// missing member gives null even if another node holds the same object.
        /// </summary>
        public ParseNode FindInTree(object theObject, string theMemberName)
        {
            if (myValue != null && myValue.GetObject() == theObject)
            {
                foreach (var child in myChildren)
                {
                    if (theMemberName.Equals(child.GetName()))
                        return child;
                }
                return null;
            }

            foreach (var child in myChildren)
            {
                var ret = child.FindInTree(theObject, theMemberName);
                if (ret != null)
                    return ret;
            }
            return null;
        }

        /// <summary>
        /// Concatenates the WriteToBin output of every value in pre-order, each node before its
        /// children; nodes without a value add nothing.
        /// </summary>
        public byte[] SerializeTree()
        {
            var bin = new List<byte>();
            SerializeTree(bin);
            return bin.ToArray();
        }

        private void SerializeTree(List<byte> theBin)
        {
            if (myValue != null)
                theBin.AddRange(myValue.WriteToBin());
            foreach (var child in myChildren)
                child.SerializeTree(theBin);
        }
    }
}
