// Stand-in for the DevExpress WPF grid (DevExpress.Xpf.Grid), editors (DevExpress.Xpf.Editors) and
// error types, built on WPF's own controls with the members that the module's XAML and code-behind
// use. WPF does not run here: these only let the views compile. The Excel export hands on to ClosedXML.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using ClosedXML.Excel;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]

namespace DevExpress.XtraEditors.DXErrorProvider
{
    public enum ErrorType
    {
        Critical
    }
}

namespace DevExpress.Xpf.Editors
{
    public class BaseEdit : Control
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(nameof(EditValue), typeof(object), typeof(BaseEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object EditValue
        {
            get => GetValue(EditValueProperty);
            set => SetValue(EditValueProperty, value);
        }
    }

    public class TextEdit : BaseEdit
    {
    }
}

namespace DevExpress.Xpf.Grid
{
    using DevExpress.Xpf.Editors;
    using DevExpress.XtraEditors.DXErrorProvider;

    public enum MultiSelectMode
    {
        Row
    }

    public class GridControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(GridControl));
        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register(nameof(CurrentItem), typeof(object), typeof(GridControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(nameof(SelectedItems), typeof(IList), typeof(GridControl));
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register(nameof(SelectionMode), typeof(MultiSelectMode), typeof(GridControl));
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(nameof(View), typeof(TableView), typeof(GridControl),
            new FrameworkPropertyMetadata(null, (grid, e) => { if (e.NewValue is TableView view) view.Grid = (GridControl)grid; }));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public IList SelectedItems { get => (IList)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }
        public MultiSelectMode SelectionMode { get => (MultiSelectMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public TableView View { get => (TableView)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();

        /// <summary>The layout is the order of the columns, one field name a line.</summary>
        public void SaveLayoutToStream(Stream stream)
        {
            // Writes only the column order as plain text, whereas DevExpress saves an XML layout
            // of the columns and view settings.
            var writer = new StreamWriter(stream);
            foreach (var column in Columns)
                writer.WriteLine(column.FieldName);
            writer.Flush();
        }

        public void RestoreLayoutFromStream(Stream stream)
        {
            var order = new StreamReader(stream).ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // Columns named in the stream move to the front in the saved order, and the others
            // follow in their current order, since OrderBy is stable; with B and A saved and
            // columns A, B, C, the result is B, A, C.
            foreach (var column in Columns.OrderBy(x => order.IndexOf(x.FieldName) < 0 ? int.MaxValue : order.IndexOf(x.FieldName)).ToList())
            {
                Columns.Remove(column);
                Columns.Add(column);
            }
        }
    }

    public class GridColumn : DependencyObject
    {
        public string FieldName { get; set; }
        public object Header { get; set; }
        public DataTemplate CellTemplate { get; set; }
        public event EventHandler<GridCellValidationEventArgs> Validate;
    }

    public class TableView : Control
    {
        public static readonly DependencyProperty FocusedRowHandleProperty = DependencyProperty.Register(nameof(FocusedRowHandle), typeof(int), typeof(TableView),
            new FrameworkPropertyMetadata(0));
        public static readonly DependencyProperty AllowEditingProperty = DependencyProperty.Register(nameof(AllowEditing), typeof(bool), typeof(TableView),
            new FrameworkPropertyMetadata(true));

        public int FocusedRowHandle { get => (int)GetValue(FocusedRowHandleProperty); set => SetValue(FocusedRowHandleProperty, value); }
        public bool AllowEditing { get => (bool)GetValue(AllowEditingProperty); set => SetValue(AllowEditingProperty, value); }

        /// <summary>The in-place editor of the cell being edited; the stand-in edits no cell.</summary>
        public BaseEdit ActiveEditor { get; protected set; }

        /// <summary>
        /// Nothing in this stub raises these events, whereas DevExpress raises them as rows are
        /// selected or unselected and as cell editors close.
        /// </summary>
        public event EventHandler<CanSelectRowEventArgs> CanSelectRow;
        public event EventHandler<CanUnselectRowEventArgs> CanUnselectRow;
        public event EventHandler<EditorEventArgs> HiddenEditor;

        /// <summary>
        /// Empty in this stub, whereas DevExpress's CommitEditing posts the active editor's value
        /// to the row.
        /// </summary>
        public void CommitEditing()
        {
        }

        /// <summary>The grid whose view this is, set when the view is set as the grid's View.</summary>
        internal GridControl Grid { get; set; }

        /// <summary>Writes one sheet: the columns' headers, then one row for each item of the grid.</summary>
        public void ExportToXlsx(Stream stream)
        {
            // Writes every item of ItemsSource in source order as plain values, whereas DevExpress
            // exports the rows as the view shows them, with their sorting, filtering and
            // formatting.
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.AddWorksheet("Arkusz1");
                var columns = Grid.Columns;
                for (int c = 0; c < columns.Count; c++)
                    sheet.Cell(1, c + 1).Value = (columns[c].Header ?? columns[c].FieldName)?.ToString();
                int row = 2;
                foreach (var item in Grid.ItemsSource ?? new object[0])
                {
                    for (int c = 0; c < columns.Count; c++)
                        sheet.Cell(row, c + 1).Value = XLCellValue.FromObject(ValueAt(item, columns[c].FieldName));
                    row++;
                }
                workbook.SaveAs(stream);
            }
        }

        /// <summary>The item's value at a dotted property path such as "Notification.ContractorName".</summary>
        private static object ValueAt(object item, string path)
        {
            foreach (var name in path.Split('.'))
                item = item?.GetType().GetProperty(name)?.GetValue(item);
            return item;
        }
    }

    public class GridCellValidationEventArgs : EventArgs
    {
        public object Row { get; set; }
        public object Value { get; set; }
        public bool IsValid { get; set; } = true;
        public ErrorType ErrorType { get; set; }
        public object ErrorContent { get; set; }
    }

    public class EditorEventArgs : EventArgs
    {
        public GridColumn Column { get; set; }
        public object Row { get; set; }
    }

    public class CanSelectRowEventArgs : EventArgs
    {
        public bool CanSelectRow { get; set; } = true;
    }

    public class CanUnselectRowEventArgs : EventArgs
    {
        public bool CanUnselectRow { get; set; } = true;
    }
}
