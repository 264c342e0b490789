/*
 * Grid table view that raises FocusedRowChanging before the focused row moves and lets a handler
 * cancel the move, keeping focus on the current row.
 */
using DevExpress.Xpf.Grid;

using System.Windows;

namespace Sage.PL.FK.Api.PaymentNotificationSender.View
{
    public class CustomTableView : TableView
    {
        public event CanceledEventHandler FocusedRowChanging;

        static CustomTableView()
        {
            // Adds a coerce callback to the inherited FocusedRowHandle property for this type
            // only, with int.MinValue as the default value.
            FocusedRowHandleProperty.OverrideMetadata(typeof(CustomTableView),
                new FrameworkPropertyMetadata(int.MinValue, null,
                    (d, e) => ((CustomTableView)d).CoerceFocusedRowHandle((int)e)));
        }

        /// <summary>
        /// WPF calls this for each attempted change. No event fires if the value is unchanged.
        /// Example: focus on row 3, attempt row 5, and a handler sets Cancel, so 3 is returned and
        /// focus stays on row 3.
        /// </summary>
        object CoerceFocusedRowHandle(int value)
        {
            if (FocusedRowHandle == value)
                return value;

            if (FocusedRowChanging != null)
            {
                var e = new CanceledEventArgs(FocusedRowHandle, value);
                FocusedRowChanging(this, e);
                if (e.Cancel) return FocusedRowHandle;
            }
            return value;
        }
    }

    public class CanceledEventArgs : System.EventArgs
    {
        public int NewRowHandle { get; private set; }
        public int OldRowHandle { get; private set; }
        public bool Cancel { get; set; }

        public CanceledEventArgs(int oldRowHandle, int newRowHandle)
        {
            OldRowHandle = oldRowHandle;
            NewRowHandle = newRowHandle;
            Cancel = false;
        }
    }
}
