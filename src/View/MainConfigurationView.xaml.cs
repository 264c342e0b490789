/*
 * Hosts the notification configuration screen. The container supplies MainConfigurationVM through
 * the constructor, and it becomes both the DataContext and the stored VM field.
 */
using Sage.PL.Common.Controls;
using Sage.PL.FK.Api.PaymentNotificationSender.ViewModel;

using System.Windows.Controls;

namespace Sage.PL.FK.Api.PaymentNotificationSender.View
{
    /// <summary>
    /// Interaction logic for MainConfigurationView.xaml
    /// </summary>
        public partial class MainConfigurationView : UserControl, ICustomZoomAreas
    {
        readonly MainConfigurationVM VM;
        public MainConfigurationView(MainConfigurationVM VM)
        {
            InitializeComponent();
            DataContext = this.VM = VM;
        }
    }
}
