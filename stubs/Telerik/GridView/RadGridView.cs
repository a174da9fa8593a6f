// Stand-in for Telerik UI for WPF, which no registry serves (see README): RadGridView on a WPF
// DataGrid.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A data grid whose columns are GridViewColumns, reached by index or unique name.
    /// </summary>
    public class RadGridView : DataGrid
    {
        private readonly GridViewColumnCollection myColumns;
        private readonly ObservableCollection<object> mySelectedItems = new ObservableCollection<object>();

        public RadGridView()
        {
            myColumns = new GridViewColumnCollection(base.Columns);
            // Like the original, no row for new items is shown.
            CanUserAddRows = false;
        }

        public new GridViewColumnCollection Columns
        {
            get { return myColumns; }
        }

        public new ObservableCollection<object> SelectedItems
        {
            get { return mySelectedItems; }
        }

        /// <summary>
        /// The original's group panel; this grid has none, so the value is only kept.
        /// </summary>
        public bool ShowGroupPanel { get; set; }

        /// <summary>
        /// Whether the row headers show.
        /// </summary>
        public Visibility RowIndicatorVisibility
        {
            get { return HeadersVisibility.HasFlag(DataGridHeadersVisibility.Row) ? Visibility.Visible : Visibility.Collapsed; }
            set { HeadersVisibility = value == Visibility.Visible ? DataGridHeadersVisibility.All : DataGridHeadersVisibility.Column; }
        }

        public bool CanUserInsertRows
        {
            get { return CanUserAddRows; }
            set { CanUserAddRows = value; }
        }

        public new event EventHandler<GridViewAutoGeneratingColumnEventArgs> AutoGeneratingColumn;

        public new event EventHandler<SelectionChangeEventArgs> SelectionChanged;

        public event EventHandler<GridViewCellValidatingEventArgs> CellValidating;

        public event EventHandler<GridViewCellEditEndedEventArgs> CellEditEnded;

        /// <summary>
        /// Reads the items source again.
        /// </summary>
        public void Rebind()
        {
            Items.Refresh();
        }

        protected override void OnAutoGeneratingColumn(DataGridAutoGeneratingColumnEventArgs theE)
        {
            base.OnAutoGeneratingColumn(theE);
            GridViewDataColumn aColumn = GenerateColumn(theE.PropertyName, theE.PropertyDescriptor as PropertyDescriptor);
            theE.Column = aColumn;
            theE.Cancel = theE.Cancel || aColumn == null;
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs theE)
        {
            base.OnItemsChanged(theE);
            // The original also makes the columns for items added one by one, not only for an
            // items source.
            if (AutoGenerateColumns && ItemsSource == null && base.Columns.Count == 0 && Items.Count > 0)
            {
                foreach (ItemPropertyInfo aProperty in ((IItemProperties)Items).ItemProperties)
                {
                    GridViewDataColumn aColumn = GenerateColumn(aProperty.Name, aProperty.Descriptor as PropertyDescriptor);
                    if (aColumn != null)
                    {
                        base.Columns.Add(aColumn);
                    }
                }
            }
        }

        /// <summary>
        /// The column of a property, headed by its display name, or null when a handler of
        /// AutoGeneratingColumn cancels it.
        /// </summary>
        private GridViewDataColumn GenerateColumn(string thePropertyName, PropertyDescriptor theDescriptor)
        {
            GridViewDataColumn aColumn = new GridViewDataColumn();
            aColumn.Header = theDescriptor != null ? theDescriptor.DisplayName : thePropertyName;
            aColumn.UniqueName = thePropertyName;
            aColumn.DataMemberBinding = new Binding(thePropertyName);
            aColumn.IsReadOnly = theDescriptor != null && theDescriptor.IsReadOnly;
            // An image property shows its image, not the image's address.
            if (theDescriptor != null && typeof(ImageSource).IsAssignableFrom(theDescriptor.PropertyType))
            {
                FrameworkElementFactory aImage = new FrameworkElementFactory(typeof(Image));
                aImage.SetBinding(Image.SourceProperty, new Binding(thePropertyName));
                aColumn.CellTemplate = new DataTemplate { VisualTree = aImage };
            }
            GridViewAutoGeneratingColumnEventArgs aArgs = new GridViewAutoGeneratingColumnEventArgs(aColumn);
            if (AutoGeneratingColumn != null)
            {
                AutoGeneratingColumn(this, aArgs);
            }
            return aArgs.Cancel ? null : aColumn;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs theE)
        {
            base.OnSelectionChanged(theE);
            mySelectedItems.Clear();
            foreach (object aItem in base.SelectedItems)
            {
                mySelectedItems.Add(aItem);
            }
            if (SelectionChanged != null)
            {
                SelectionChanged(this, new SelectionChangeEventArgs());
            }
        }

        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs theE)
        {
            base.OnCellEditEnding(theE);
            TextBox aTextBox = theE.EditingElement as TextBox;
            if (theE.Cancel || theE.EditAction != DataGridEditAction.Commit || aTextBox == null)
            {
                return;
            }
            GridViewCell aCell = new GridViewCell((GridViewColumn)theE.Column);
            GridViewCellValidatingEventArgs aArgs = new GridViewCellValidatingEventArgs(aCell, aTextBox.Text);
            if (CellValidating != null)
            {
                CellValidating(this, aArgs);
            }
            if (aArgs.IsValid == false)
            {
                theE.Cancel = true;
                aTextBox.ToolTip = aArgs.ErrorMessage;
                return;
            }
            // The value reaches the item after this method, so the handlers are called after it.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (CellEditEnded != null)
                {
                    CellEditEnded(this, new GridViewCellEditEndedEventArgs(aCell, aArgs.NewValue));
                }
            }));
        }
    }

    /// <summary>
    /// The columns of a RadGridView, kept equal to the grid's own column list.
    /// </summary>
    public class GridViewColumnCollection : Collection<GridViewColumn>
    {
        private readonly ObservableCollection<DataGridColumn> myColumns;

        internal GridViewColumnCollection(ObservableCollection<DataGridColumn> theColumns)
        {
            myColumns = theColumns;
            myColumns.CollectionChanged += (theSender, theE) =>
            {
                Items.Clear();
                foreach (GridViewColumn aColumn in myColumns.OfType<GridViewColumn>())
                {
                    Items.Add(aColumn);
                }
            };
        }

        /// <summary>
        /// The column of the given unique name, or null.
        /// </summary>
        public GridViewColumn this[string theUniqueName]
        {
            get { return this.FirstOrDefault(theColumn => theColumn.UniqueName == theUniqueName); }
        }

        protected override void InsertItem(int theIndex, GridViewColumn theColumn)
        {
            myColumns.Insert(theIndex, theColumn);
        }

        protected override void SetItem(int theIndex, GridViewColumn theColumn)
        {
            myColumns[theIndex] = theColumn;
        }

        protected override void RemoveItem(int theIndex)
        {
            myColumns.RemoveAt(theIndex);
        }

        protected override void ClearItems()
        {
            myColumns.Clear();
        }
    }

    public class GridViewColumn : DataGridTextColumn
    {
        /// <summary>
        /// The name that finds the column in the grid's Columns.
        /// </summary>
        public string UniqueName { get; set; }

        /// <summary>
        /// When set, the cells show the row's item through this template instead of text.
        /// </summary>
        public DataTemplate CellTemplate { get; set; }

        public bool IsVisible
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        protected override FrameworkElement GenerateElement(DataGridCell theCell, object theDataItem)
        {
            if (CellTemplate == null)
            {
                return base.GenerateElement(theCell, theDataItem);
            }
            ContentPresenter aPresenter = new ContentPresenter();
            aPresenter.Content = theDataItem;
            aPresenter.ContentTemplate = CellTemplate;
            return aPresenter;
        }
    }

    public class GridViewDataColumn : GridViewColumn
    {
        /// <summary>
        /// The binding of the cells to the row's item.
        /// </summary>
        public Binding DataMemberBinding
        {
            get { return (Binding)Binding; }
            set { Binding = value; }
        }
    }

    public class GridViewAutoGeneratingColumnEventArgs : EventArgs
    {
        public GridViewAutoGeneratingColumnEventArgs(GridViewColumn theColumn)
        {
            Column = theColumn;
        }

        public GridViewColumn Column { get; private set; }

        public bool Cancel { get; set; }
    }

    public class SelectionChangeEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class GridViewCellValidatingEventArgs : EventArgs
    {
        public GridViewCellValidatingEventArgs(GridViewCell theCell, object theNewValue)
        {
            Cell = theCell;
            NewValue = theNewValue;
            IsValid = true;
        }

        public GridViewCell Cell { get; private set; }

        public object NewValue { get; private set; }

        /// <summary>
        /// Set to false to keep the cell in edit mode, showing ErrorMessage.
        /// </summary>
        public bool IsValid { get; set; }

        public string ErrorMessage { get; set; }
    }

    public class GridViewCellEditEndedEventArgs : EventArgs
    {
        public GridViewCellEditEndedEventArgs(GridViewCell theCell, object theNewData)
        {
            Cell = theCell;
            NewData = theNewData;
        }

        public GridViewCell Cell { get; private set; }

        public object NewData { get; private set; }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// The cell being edited, named by its column.
    /// </summary>
    public class GridViewCell
    {
        public GridViewCell(GridViewColumn theColumn)
        {
            Column = theColumn;
        }

        public GridViewColumn Column { get; private set; }
    }
}
