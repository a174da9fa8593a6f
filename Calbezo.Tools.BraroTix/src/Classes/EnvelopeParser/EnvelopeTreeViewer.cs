using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Calbezo.Tools.BraroTix.Classes.EnvelopeParser
{
    /// <summary>
    /// Shows a parse tree in the envelope window's tree view: one item per parse node, named as
    /// the parser named it. Leaves that carry a value get an edit box; a valid edit is written
    /// back as bytes through ValueChanged, an invalid one is marked red until corrected. The
    /// nodes that were open when a parse failed are shown red. Delete removes the selected node
    /// and reports its bytes through NodeRemoved.
    /// </summary>
    public class EnvelopeTreeViewer
    {
        /// <summary>
        /// Start and end are byte indices; the end is exclusive, as in ParseNode.
        /// </summary>
        public delegate void SelectionChangedEventHandler(uint theBinStart, uint theBinEnd);
        public delegate void NodeRemovedEventHandler(uint theBinStart, uint theBinEnd);
        /// <summary>
        /// theBin holds the new bytes of the value that starts at theBinIndex.
        /// </summary>
        public delegate void ValueChangedEventHandler(byte[] theBin, uint theBinIndex);

        private TreeView myTreeView;
        private ParseNode myRoot;
        private Dictionary<ParseNode, TreeViewItem> myItems = new Dictionary<ParseNode, TreeViewItem>();
        /// <summary>
        /// Current bytes of each leaf edited through SetByte; a leaf not listed still has the
        /// bytes it was parsed from.
        /// </summary>
        private Dictionary<ParseNode, byte[]> myLexemes = new Dictionary<ParseNode, byte[]>();
        private HashSet<ParseNode> myInvalidNodes = new HashSet<ParseNode>();
        private bool myIsUpdating;

        public SelectionChangedEventHandler SelectionChanged { get; set; }
        public NodeRemovedEventHandler NodeRemoved { get; set; }
        public ValueChangedEventHandler ValueChanged { get; set; }

        public EnvelopeTreeViewer(TreeView theTreeView)
        {
            myTreeView = theTreeView;
            myTreeView.SelectedItemChanged += OnSelectedItemChanged;
            myTreeView.KeyDown += OnKeyDown;
        }

        /// <summary>
        /// Replaces the tree with theTree under an item named theName. After a failed parse the
        /// nodes still on theStackTrace are shown red and the failing one is selected.
        /// </summary>
        public void SetContent(string theName, ParseNode theTree, Stack<ParseNode> theStackTrace, bool theIsSuccessful)
        {
            Clear();
            myRoot = theTree;

            TreeViewItem rootItem = AddItem(myTreeView.Items, theTree, null);
            rootItem.Header = CreateHeader(theTree, theName);
            rootItem.IsExpanded = true;

            if (!theIsSuccessful && theStackTrace != null)
            {
                foreach (ParseNode node in theStackTrace)
                {
                    TreeViewItem item;
                    if (myItems.TryGetValue(node, out item))
                    {
                        item.Foreground = Brushes.Red;
                    }
                }
                if (theStackTrace.Count > 0)
                {
                    SelectNode(theStackTrace.Peek(), true);
                }
            }
        }

        public void Clear()
        {
            myIsUpdating = true;
            myTreeView.Items.Clear();
            myIsUpdating = false;
            myItems.Clear();
            myLexemes.Clear();
            myInvalidNodes.Clear();
            myRoot = null;
        }

        /// <summary>
        /// True while some edit box holds text its value cannot take.
        /// </summary>
        public bool HasInvalidInput()
        {
            return myInvalidNodes.Count > 0;
        }

        /// <summary>
        /// Selects the leaf whose bytes include theBinIndex; nothing happens when none does.
        /// </summary>
        public void SelectLeafNode(uint theBinIndex)
        {
            ParseNode leaf = FindLeaf(theBinIndex);
            if (leaf != null)
            {
                SelectNode(leaf, true);
            }
        }

        /// <summary>
        /// Selects the node holding member theMemberName of theObject, as a validation entry names
        /// it. Without a member name the node holding theObject itself is selected.
        /// </summary>
        public void SelectNode(object theObject, string theMemberName, bool theBringIntoView)
        {
            if (myRoot == null || theObject == null)
                return;

            ParseNode node = theMemberName != null ? myRoot.FindInTree(theObject, theMemberName) : FindValueOwner(myRoot, theObject);
            if (node != null)
            {
                SelectNode(node, theBringIntoView);
            }
        }

        /// <summary>
        /// A byte changed in the byte view: the leaf holding it reads its value again from its
        /// bytes and shows the result.
        /// </summary>
        public void SetByte(uint theBinIndex, byte theValue)
        {
            ParseNode leaf = FindLeaf(theBinIndex);
            if (leaf == null || leaf.GetValue() == null)
                return;

            byte[] lexeme;
            if (!myLexemes.TryGetValue(leaf, out lexeme))
            {
                lexeme = leaf.GetLexeme();
                myLexemes[leaf] = lexeme;
            }
            lexeme[theBinIndex - leaf.GetStart()] = theValue;

            SerialValue value = leaf.GetValue();
            if (value.Deserialize(lexeme, 0))
            {
                myInvalidNodes.Remove(leaf);
            }
            TreeViewItem item;
            if (myItems.TryGetValue(leaf, out item))
            {
                myIsUpdating = true;
                item.Header = CreateHeader(leaf, leaf.GetName());
                myIsUpdating = false;
            }
        }

        private TreeViewItem AddItem(ItemCollection theItems, ParseNode theNode, ParseNode theParent)
        {
            var item = new TreeViewItem();
            item.Tag = theNode;
            item.Header = CreateHeader(theNode, theNode.GetName());
            item.ToolTip = CreateToolTip(theNode, theParent);
            myItems[theNode] = item;
            theItems.Add(item);

            foreach (ParseNode child in theNode.GetChildren())
            {
                AddItem(item.Items, child, theNode);
            }
            return item;
        }

        /// <summary>
        /// A leaf with a value shows "name (type): [value]" with the value editable; any other
        /// node shows its name only.
        /// </summary>
        private object CreateHeader(ParseNode theNode, string theName)
        {
            SerialValue value = theNode.GetValue();
            if (theNode.GetChildren().Count > 0 || value == null || value is SerialValueObject)
                return theName;

            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(new TextBlock { Text = theName + " (" + value.GetType() + "): ", VerticalAlignment = VerticalAlignment.Center });
            var box = new TextBox { Text = value.WriteToString(), MinWidth = 60, Tag = theNode };
            if (myInvalidNodes.Contains(theNode))
            {
                box.Background = Brushes.LightPink;
            }
            box.TextChanged += OnValueTextChanged;
            panel.Children.Add(box);
            return panel;
        }

        private object CreateToolTip(ParseNode theNode, ParseNode theParent)
        {
            object parentObject = (theParent != null && theParent.GetValue() != null) ? theParent.GetValue().GetObject() : null;
            object nodeObject = theNode.GetValue() != null ? theNode.GetValue().GetObject() : null;
            EnvelopeDocumentation.Info info = EnvelopeDocumentation.GetInfo(parentObject, nodeObject, theNode.GetName());

            string text = info.Details ?? info.Type;
            if (info.Details != null && info.Type != null)
            {
                text = info.Details + Environment.NewLine + info.Type;
            }
            string range = "Bytes " + theNode.GetStart() + " - " + theNode.GetEnd();
            return text != null ? text + Environment.NewLine + range : range;
        }

        /// <summary>
        /// The text is taken when the value accepts it: its bytes go out through ValueChanged.
        /// Text the value refuses, or whose bytes would not fit the node, marks the node invalid.
        /// </summary>
        private void OnValueTextChanged(object theSender, TextChangedEventArgs theE)
        {
            if (myIsUpdating)
                return;

            try
            {
                var box = theSender as TextBox;
                var node = box.Tag as ParseNode;
                SerialValue value = node.GetValue();

                byte[] bin = null;
                if (value.Deserialize(box.Text))
                {
                    bin = value.WriteToBin();
                }

                if (bin == null || bin.Length != node.GetLexemeSize())
                {
                    myInvalidNodes.Add(node);
                    box.Background = Brushes.LightPink;
                    return;
                }

                myInvalidNodes.Remove(node);
                box.ClearValue(TextBox.BackgroundProperty);
                myLexemes[node] = (byte[])bin.Clone();
                ValueChanged?.Invoke(bin, node.GetStart());
            }
            catch (Exception e)
            {
                Trace.WriteLine("[EnvelopeTreeViewer::OnValueTextChanged] " + e);
            }
        }

        private void OnSelectedItemChanged(object theSender, RoutedPropertyChangedEventArgs<object> theE)
        {
            if (myIsUpdating)
                return;

            var item = theE.NewValue as TreeViewItem;
            var node = item != null ? item.Tag as ParseNode : null;
            if (node != null && node.GetEnd() > node.GetStart())
            {
                SelectionChanged?.Invoke(node.GetStart(), node.GetEnd());
            }
        }

        /// <summary>
        /// Delete removes the selected node and everything under it; the root cannot be removed.
        /// </summary>
        private void OnKeyDown(object theSender, KeyEventArgs theE)
        {
            if (theE.Key != Key.Delete || theE.OriginalSource is TextBox)
                return;

            var item = myTreeView.SelectedItem as TreeViewItem;
            var node = item != null ? item.Tag as ParseNode : null;
            if (node == null || node == myRoot || node.GetParent() == null)
                return;

            node.GetParent().RemoveChild(node);
            var parentItem = item.Parent as ItemsControl;
            if (parentItem != null)
            {
                parentItem.Items.Remove(item);
            }
            ForgetNode(node);

            if (node.GetEnd() > node.GetStart())
            {
                NodeRemoved?.Invoke(node.GetStart(), node.GetEnd());
            }
            theE.Handled = true;
        }

        private void ForgetNode(ParseNode theNode)
        {
            myItems.Remove(theNode);
            myLexemes.Remove(theNode);
            myInvalidNodes.Remove(theNode);
            foreach (ParseNode child in theNode.GetChildren())
            {
                ForgetNode(child);
            }
        }

        private void SelectNode(ParseNode theNode, bool theBringIntoView)
        {
            TreeViewItem item;
            if (!myItems.TryGetValue(theNode, out item))
                return;

            for (var parent = item.Parent as TreeViewItem; parent != null; parent = parent.Parent as TreeViewItem)
            {
                parent.IsExpanded = true;
            }
            item.IsSelected = true;
            if (theBringIntoView)
            {
                item.BringIntoView();
            }
        }

        /// <summary>
        /// The deepest node with bytes whose range holds theBinIndex.
        /// </summary>
        private ParseNode FindLeaf(uint theBinIndex)
        {
            if (myRoot == null)
                return null;

            ParseNode found = null;
            foreach (ParseNode leaf in myRoot.GetTreeLeaves())
            {
                if (theBinIndex >= leaf.GetStart() && theBinIndex < leaf.GetEnd() && myItems.ContainsKey(leaf))
                {
                    found = leaf;
                }
            }
            return found;
        }

        private static ParseNode FindValueOwner(ParseNode theNode, object theObject)
        {
            if (theNode.GetValue() != null && theNode.GetValue().GetObject() == theObject)
                return theNode;
            foreach (ParseNode child in theNode.GetChildren())
            {
                ParseNode found = FindValueOwner(child, theObject);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
