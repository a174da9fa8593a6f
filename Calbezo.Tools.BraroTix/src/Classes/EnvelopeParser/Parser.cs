/*
 * Base for recursive-descent parsers that read a byte buffer and build a ParseNode tree as they
 * go. A subclass overrides ParseInternal and calls the typed Parse overloads in input order. Each
 * overload wraps a SerialValue in the core Parse(name, method), which adds a node under the top of
 * the stack, runs the method and closes the node at the new read index. Calls made inside a method
 * become children because the node stays pushed while it runs. The first failure sets an abort
 * flag that makes every later Parse return false at once and leaves the open nodes on the stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;

namespace Calbezo.Tools.BraroTix.Classes.EnvelopeParser
{
    class Parser
    {
        private const bool DEBUG = false;

        protected delegate SerialValue ParseMethod();

        private ParseNode myRoot;
        /// <summary>
        /// Path from the root to the node being parsed; after an abort it still holds the nodes
        /// that were open when parsing stopped.
        /// </summary>
        private Stack<ParseNode> myNodeStack;
        /// <summary>
        /// Set on the first failure and cleared only by the next Parse(byte[]).
        /// </summary>
        private bool myIsAborting;
        
        private byte[] myBin;
        /// <summary>
        /// Next byte to read; it advances only after a value has been deserialized and found to
        /// fit.
        /// </summary>
        private UInt32 myIndex;
        private UInt32 myStashIndex;

        private string myErrorMessage;

        /// <summary>
        /// Gives GetParseTree an empty root without a buffer before any input has been parsed.
        /// </summary>
        public Parser()
        {
            ResetRoot(null);
        }

        private void ResetRoot(byte[] theBin)
        {
            myRoot = new ParseNode("Root", theBin, 0);
        }

        /// <summary>
        /// Resets all state, so one instance can parse several buffers in turn. The root's end is
        /// set to the buffer length whether or not parsing succeeded.
        /// </summary>
        public ParseNode Parse(byte[] theBin)
        {
            myBin = theBin;
            myIndex = 0;
            myStashIndex = myIndex;
            myIsAborting = false;
            myNodeStack = new Stack<ParseNode>();
            ResetRoot(theBin);
            myNodeStack.Push(myRoot);

            ParseInternal();
            myRoot.SetLexemeEnd((UInt32)myBin.Length);
            return myRoot;
        }

        /// <summary>
        /// True only when nothing failed, every byte was read and only the root remains on the
        /// stack; stopping early at a clean boundary fails the second test.
        /// </summary>
        public bool IsSuccessful()
        {
            return !myIsAborting && myIndex == myBin.Length && myNodeStack.Count == 1;
        }

        public ParseNode GetParseTree()
        {
            return myRoot;
        }

        /// <summary>
        /// Returns the live stack; after a failure its top is the innermost node that was still
        /// open.
        /// </summary>
        public Stack<ParseNode> GetStackTrace()
        {
            return myNodeStack;
        }

        public string GetErrorMessage()
        {
            return myErrorMessage;
        }

        /// <summary>
        /// Stack enumeration starts at the top, so First() is the current parent. A null value from
        /// the method counts as a failure. On failure the node is not popped and its end is set to
        /// the buffer length, so it spans the rest of the input. On success it covers the bytes
        /// read while the method ran, children included.
        /// </summary>
        protected Boolean Parse(String theName, ParseMethod theParser)
        {
            if (myIsAborting)
                return false;

            var node = new ParseNode(theName, myBin, myIndex);
            myNodeStack.First().AppendChild(node);
            myNodeStack.Push(node);
            myStashIndex = myIndex;
            node.SetValue(theParser());
            if (node.GetValue() == null)
                myIsAborting = true;
            if (myIsAborting)
            {
                node.SetLexemeEnd((UInt32)myBin.Length);
                return false;
            }
            node.SetLexemeEnd(myIndex);
            myNodeStack.Pop();
            return true;
        }

        protected virtual void ParseInternal()
        {
        }

        /// <summary>
        /// The typed overloads share one pattern. They deserialize at the read index, and only if
        /// the value fits do they advance by its size and copy the data out; otherwise Deserialize
        /// raises an error. The value is returned either way, so a failure shows through the abort
        /// flag, and the output keeps its default, here 0.
        /// </summary>
        protected Boolean Parse(String theName, ref Byte theOutput)
        {
            Byte output = 0;
            var ret = Parse(theName, () =>
                {
                    var b = new SerialValueByte();
                    if (Deserialize(b, output.GetType()))
                    {
                        myIndex += b.GetSize();
                        output = b.GetData();
                    }
                    return b;
                });
            theOutput = output;
            return ret;
        }

        /// <summary>
        /// Same as the byte overload, except that a SerialValueByteAscii is stored as the node's
        /// value.
        /// </summary>
        protected Boolean ParseAscii(String theName, ref Byte theOutput)
        {
            Byte output = 0;
            var ret = Parse(theName, () =>
            {
                var b = new SerialValueByteAscii();
                if (Deserialize(b, output.GetType()))
                {
                    myIndex += b.GetSize();
                    output = b.GetData();
                }
                return b;
            });
            theOutput = output;
            return ret;
        }

        protected Boolean Parse(String theName, ref UInt16 theOutput)
        {
            UInt16 output = 0;
            var ret = Parse(theName, () =>
            {
                var b = new SerialValueUInt16();
                if (Deserialize(b, output.GetType()))
                {
                    myIndex += b.GetSize();
                    output = b.GetData();
                }
                return b;
            });
            theOutput = output;
            return ret;
        }

        protected Boolean Parse(String theName, ref UInt32 theOutput)
        {
            UInt32 output = 0;
            var ret = Parse(theName, () =>
            {
                var b = new SerialValueUInt32();
                if (Deserialize(b, output.GetType()))
                {
                    myIndex += b.GetSize();
                    output = b.GetData();
                }
                return b;
            });
            theOutput = output;
            return ret;
        }

        protected Boolean Parse(String theName, ref UInt64 theOutput)
        {
            UInt64 output = 0;
            var ret = Parse(theName, () =>
            {
                var b = new SerialValueUInt64();
                if (Deserialize(b, output.GetType()))
                {
                    myIndex += b.GetSize();
                    output = b.GetData();
                }
                return b;
            });
            theOutput = output;
            return ret;
        }

        /// <summary>
        /// Array overloads fill the caller's array in place, each element as a child node named by
        /// its index ("0", "1", and so on). The first element that fails returns null, which
        /// aborts; elements read before it keep their values.
        /// </summary>
        protected Boolean Parse(String theName, Byte[] theOutput)
        {
            var ret = Parse(theName, () =>
            {
                for (int i = 0; i < theOutput.Length; i++)
                    if (!Parse(i.ToString(), ref theOutput[i]))
                        return null;
                return new SerialValueObject(theOutput);
            });
            return ret;
        }

        protected Boolean ParseAscii(String theName, Byte[] theOutput)
        {
            var ret = Parse(theName, () =>
            {
                for (int i = 0; i < theOutput.Length; i++)
                    if (!ParseAscii(i.ToString(), ref theOutput[i]))
                        return null;
                return new SerialValueObject(theOutput);
            });
            return ret;
        }

        protected Boolean Parse(String theName, UInt16[] theOutput)
        {
            var ret = Parse(theName, () =>
            {
                for (int i = 0; i < theOutput.Length; i++)
                    if (!Parse(i.ToString(), ref theOutput[i]))
                        return null;
                return new SerialValueObject(theOutput);
            });
            return ret;
        }

        protected Boolean Parse(String theName, UInt32[] theOutput)
        {
            var ret = Parse(theName, () =>
            {
                for (int i = 0; i < theOutput.Length; i++)
                    if (!Parse(i.ToString(), ref theOutput[i]))
                        return null;
                return new SerialValueObject(theOutput);
            });
            return ret;
        }

        protected Boolean Parse(String theName, UInt64[] theOutput)
        {
            var ret = Parse(theName, () =>
            {
                for (int i = 0; i < theOutput.Length; i++)
                    if (!Parse(i.ToString(), ref theOutput[i]))
                        return null;
                return new SerialValueObject(theOutput);
            });
            return ret;
        }

        /// <summary>
        /// Returns the decoded enum, or null when parsing failed or was already aborting; the core
        /// step's success flag is not passed on.
        /// </summary>
        protected Enum Parse(String theName, Enum theInput)
        {
            Enum output = null;
            var ret = Parse(theName, () =>
                {
                    var e = new SerialValueEnum(theInput);
                    if (Deserialize(e, theInput.GetType()))
                    {
                        myIndex += e.GetSize();
                        output = e.GetData();
                    }
                    return e;
                });
            return output;
        }

        protected Boolean Parse(String theName, ref Guid theOutput)
        {
            Guid output = new Guid();
            var ret = Parse(theName, () =>
                {
                    var b = new SerialValueGuid();
                    if (Deserialize(b, output.GetType()))
                    {
                        myIndex += b.GetSize();
                        output = b.GetData();
                    }
                    return b;
                });
            theOutput = output;
            return ret;
        }
        
        /// <summary>
        /// Unlike the other overloads, the type is passed as typeof(SecurityIdentifier), since
        /// output starts as null and has no runtime type to ask for.
        /// </summary>
        protected Boolean Parse(String theName, ref SecurityIdentifier theOutput)
        {
            SecurityIdentifier output = null;
            var ret = Parse(theName, () =>
                {
                    var b = new SerialValueSid();
                    if (Deserialize(b, typeof(SecurityIdentifier)))
                    {
                        myIndex += b.GetSize();
                        output = b.GetData();
                    }
                    return b;
                });
            theOutput = output;
            return ret;
        }


        protected Boolean Parse(String theName, ref DateTime theOutput)
        {
            DateTime output = new DateTime();
            var ret = Parse(theName, () =>
                {
                    var b = new SerialValueDateTime();
                    if (Deserialize(b, output.GetType()))
                    {
                        myIndex += b.GetSize();
                        output = b.GetData();
                    }
                    return b;
                });
            theOutput = output;
            return ret;
        }

        protected Boolean Parse(String theName, ref DateTime32 theOutput)
        {
            DateTime32 output = new DateTime32();
            var ret = Parse(theName, () =>
            {
                var b = new SerialValueDateTime32();
                if (Deserialize(b, output.GetType()))
                {
                    myIndex += b.GetSize();
                    output = b.GetData();
                }
                return b;
            });
            theOutput = output;
            return ret;
        }

        /// <summary>
        /// The current output goes to the SerialValueFileMode constructor and the result is cast
        /// back, so the same value class serves both the 16-bit and 32-bit modes.
        /// </summary>
        protected Boolean Parse(String theName, ref FileMode16 theOutput)
        {
            FileMode16 output = new FileMode16();
            var ret = Parse(theName, () =>
            {
                var b = new SerialValueFileMode(output);
                if (Deserialize(b, output.GetType()))
                {
                    myIndex += b.GetSize();
                    output = (FileMode16) b.GetData();
                }
                return b;
            });
            theOutput = output;
            return ret;
        }

        protected Boolean Parse(String theName, ref FileMode32 theOutput)
        {
            FileMode32 output = new FileMode32();
            var ret = Parse(theName, () =>
            {
                var b = new SerialValueFileMode(output);
                if (Deserialize(b, output.GetType()))
                {
                    myIndex += b.GetSize();
                    output = (FileMode32)b.GetData();
                }
                return b;
            });
            theOutput = output;
            return ret;
        }
        
        /// <summary>
        /// Reads a fixed-length ASCII string as long as the output array and copies that many bytes
        /// into it; on failure the array is left unchanged.
        /// </summary>
        protected Boolean ParseStringAscii(String theName, Byte[] theOutput)
        {
            var ret = Parse(theName, () =>
            {
                var b = new SerialValueStringAscii((UInt32)theOutput.Length);
                if (Deserialize(b, theOutput.GetType()))
                {
                    myIndex += b.GetSize();
                    var data = b.GetData();
                    Array.Copy(data, theOutput, theOutput.Length);
                }
                return b;
            });
            return ret;
        }

        /// <summary>
        /// True once every byte has been read; IsBeyondEndOfStream is true only when the index has
        /// moved past the end.
        /// </summary>
        protected Boolean IsEndOfStream()
        {
            return myIndex >= myBin.Length;
        }

        protected Boolean IsBeyondEndOfStream()
        {
            return myIndex > myBin.Length;
        }

        public UInt32 GetIndex()
        {
            return myIndex;
        }

        public UInt32 GetSize()
        {
            return (UInt32)myBin.Length;
        }

        protected Boolean IsAborting()
        {
            return myIsAborting;
        }

        /// <summary>
        /// The first message wins: once aborting, later errors are ignored, so the message
        /// describes the earliest failure.
        /// </summary>
        protected void Error(string theMessage)
        {
            if (myIsAborting)
                return;
            myIsAborting = true;
            myErrorMessage = theMessage;
        }

        /// <summary>
        /// Adds detail to a failure already recorded; when no abort is in progress the text is
        /// dropped. Nothing is inserted between the old and the new text.
        /// </summary>
        protected void AppendError(string theMessage)
        {
            if (!myIsAborting)
                return;
            if (myErrorMessage == null)
                myErrorMessage = theMessage;
            else
                myErrorMessage += theMessage;
        }

        /// <summary>
        /// Deserializes first and then checks that the value fits. At index 8 of a 10-byte buffer,
        /// a 4-byte value gives 12 &gt; 10 and raises "Unexpected EOF.". Callers advance the index
        /// only when this returns true.
        /// </summary>
        private Boolean Deserialize(SerialValue theValue, Type theType)
        {
            theValue.Deserialize(myBin, myIndex);
            if ((myIndex + theValue.GetSize() > myBin.Length))
            {
                Error("Unexpected EOF.");
                return false;
            }
            return true;
        }
    }
}
