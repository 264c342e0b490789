using Sage.PL.Common.Controls;
using Sage.PL.FK.Api.PaymentNotificationSender.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Sage.PL.FK.Api.PaymentNotificationSender.View
{
    /// <summary>
    /// Sent notifications in the chosen date range. Loads when shown, on the refresh button and on F5.
    /// </summary>
    public partial class HistoryView : UserControl, ICustomZoomAreas
    {
        private readonly HistoryVM VM;

        public HistoryView(HistoryVM VM)
        {
            InitializeComponent();
            this.VM = VM;
            DataContext = VM;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Focus();
            VM.RefreshData();
        }

        private void RefreshBtn_Click(object sender, RoutedEventArgs e)
        {
            VM.RefreshData();
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // As in SenderView, F5 is ignored while loading.
            if (!VM.ShowLoadingPanel && e.Key == Key.F5)
                VM.RefreshData();
        }
    }
}
