/*
 * Builds the configuration screen's tab list, with the general options tab first and the profile
 * configuration tab second, passing each tab the services it needs.
 */
using DevExpress.Mvvm;
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Interfaces;
using Sage.PL.FK.Api.ViewLayer.Interfaces.Services;
using Sage.PL.Users.Interfaces;
using System.Collections.ObjectModel;

namespace Sage.PL.FK.Api.PaymentNotificationSender.ViewModel
{
    public class MainConfigurationVM
    {
        public ObservableCollection<ITab> Tabs { get; set; }

        public MainConfigurationVM(IServiceFactory serviceFactory, IShellNavigator shellNavigator, IShowMessage showMessage, IFkNavigator fkNavigator, IAccountValidatorService accountValidatorService, IPaymentNotificationService paymentNotificationService)
        {
            Tabs = new ObservableCollection<ITab>();
            // The tab is only constructed here; LoadConfigAsync is not called. Its filters and
            // document types stay empty until something loads them.
            Tabs.Add(new GlobalOptionsConfigurationVM(showMessage, fkNavigator, accountValidatorService, paymentNotificationService));
            Tabs.Add(new ProfileConfigurationVM(serviceFactory, shellNavigator, showMessage, paymentNotificationService));
        }
    }
}
