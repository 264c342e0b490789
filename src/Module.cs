/*
 * Prism module for payment notifications. When initialized, it registers an account validator
 * chosen by product line and a single shared notification service in the Unity container, then
 * adds three menu entries under the contractors branch. Each entry checks the module licence,
 * resolves and initializes the notification service, and only then opens its view through the
 * shell navigator. Logging on clears the service's initialized flag, so the next menu action
 * initializes it again.
 */
using Prism.Ioc;
using Prism.Modularity;

using Sage.PL.App.Interfaces;
using Sage.PL.Common.Controls;
using Sage.PL.Common.Interfaces;
using Sage.PL.FK.Api.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Services;
using Sage.PL.Navigation.Interfaces;
using Sage.PL.OnlineLicencing.Interfaces;
using Sage.PL.Users.Interfaces.Services;

using System.Windows;

using Unity;
using Unity.Lifetime;

using static Sage.PL.FK.Api.PaymentNotificationSender.Common.Consts;

namespace Sage.PL.FK.Api.PaymentNotificationSender
{
    /// <summary>
    /// Prism loads this module at startup rather than on demand, and only after the module named
    /// NavigationModule.
    /// </summary>
    [Module(ModuleName = MODULE_NAME, OnDemand = false)]
    [ModuleDependency("NavigationModule")]
    public class Module : IModule
    {
        #region Prywatne pola

        IShellNavigator2 shellNavigator;
        IAppNavigator appNavigator;
        IUnityContainer container;
        IShowMessage showMessage;
        ILoginService loginService;
        /// <summary>
        /// Resolved lazily rather than in the constructor, because its type mapping is added only
        /// in RegisterServices during OnInitialized, which runs after construction. The logon
        /// handler and all three view actions share this one cached instance.
        /// </summary>
        IPaymentNotificationService paymentNotificationService;
        IFunctionalitiesService functionalitiesService;
        IModuleLicenceCodeProvider moduleLicenceCodeProvider;

        #endregion Prywatne pola

        #region Konstruktor

        public Module(IUnityContainer container,
                      IModulesContainer modulesContainer,
                      IShellNavigator2 shellNavigator,
                      IAppNavigator appNavigator,
                      IShowMessage showMessage,
                      ILoginService loginService,
                      IFunctionalitiesService functionalitiesService,
                      IModuleLicenceCodeProvider moduleLicenceCodeProvider)
        {
            this.shellNavigator = shellNavigator;
            this.appNavigator = appNavigator;
            this.container = container;
            this.showMessage = showMessage;
            this.loginService = loginService;
            this.functionalitiesService = functionalitiesService;
            this.moduleLicenceCodeProvider = moduleLicenceCodeProvider;
            // Registers this module instance with the modules container during construction,
            // before OnInitialized runs.
            modulesContainer.Register(this);

            loginService.UserLoggedOn += LoginService_UserLoggedOn;
            loginService.UserLoggedOff += LoginService_UserLoggedOff;
        }

        #endregion Konstruktor

        #region Eventy

        private void LoginService_UserLoggedOff(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Clearing the flag makes the next menu action call InitializeDataObjects on the service
        /// again, instead of reusing state from before the logon.
        /// </summary>
        private void LoginService_UserLoggedOn(object sender, System.EventArgs e)
        {
            if (paymentNotificationService == null)
            {
                paymentNotificationService = container.Resolve<IPaymentNotificationService>();
            }
            paymentNotificationService.IsInitialized = false;
        }

        #endregion

        /// <summary>
        /// The order matters: the menu commands resolve IPaymentNotificationService, and its
        /// mapping only exists after RegisterServices.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {            
            RegisterServices();
            InitializeNavigation();
        }

        private void RegisterServices()
        {
            IApplicationInfo appInfo = container.Resolve<IApplicationInfo>();

            // The Sage50 product line gets S50AccountValidatorService and every other line gets
            // FKFAccountValidatorService. Both use ContainerControlledLifetimeManager, so every
            // resolve returns the same instance.
            if (appInfo.ProductLine == ProductLine.Sage50)
            {
                container.RegisterType<IAccountValidatorService, Services.Sage50c.S50AccountValidatorService>(new ContainerControlledLifetimeManager());
            }
            else
            {
                container.RegisterType<IAccountValidatorService, FKFAccountValidatorService>(new ContainerControlledLifetimeManager());
            }

            // Single container-wide instance, so an IsInitialized value set through the cached
            // field is the same one any other resolver of the interface sees.
            container.RegisterType<IPaymentNotificationService, PaymentNotificationService>(new ContainerControlledLifetimeManager());            
        }

        private void InitializeNavigation()
        {
            var internalShellNavigator = container.Resolve<IInternalNavigationService>();
            // All three items share this parent path; Order values 100, 101 and 102 place them as
            // sender, history and configuration.
            var root = @"Kartoteki\Kontrahenci\";

            // CanExecute always returns true, so the entry stays enabled. Licence and
            // initialization failures are reported by message inside the action instead.
            internalShellNavigator.RegisterNavigationItem(new InternalNavigationItem(SENDER_TITLE, root, new DevExpress.Mvvm.DelegateCommand(
                () =>
                {
                    SenderViewExecuted();
                }, () => { return true; }
                )
            )
            { Order = 100 });

            internalShellNavigator.RegisterNavigationItem(new InternalNavigationItem(HISTORY_TITLE, root, new DevExpress.Mvvm.DelegateCommand(
                 () =>
                 {
                     HistoryViewExecuted();
                 },
                 () => { return true; }
                 )
            )
            { Order = 101 });

            internalShellNavigator.RegisterNavigationItem(new InternalNavigationItem(PROFILE_CONFIG_TITLE, root, new DevExpress.Mvvm.DelegateCommand(
                 () =>
                 {
                     ConfigViewExecuted();
                 },
                 () => { return true; }
                 )
            )
            { Order = 102 });
        }

        /// <summary>
        /// Licence check first, then data initialization, then the view; each failure returns
        /// before any view is resolved. The view is resolved inside the lambda, so it is built only
        /// when the shell navigator invokes it.
        /// </summary>
        private void SenderViewExecuted()
        {
            if (!CheckLicence())
            {
                var msg = "Brak aktywnej licencji do modułu Powiadomienia o płatnościach";
                showMessage.ShowMessage(msg, "Błąd", PossibleResults.OK, MessageType.Error, MessageResult.OK);
                return;
            }

            if (!InitializeDataObjects())
                return;

            // OpenNewIfExists false asks the navigator not to open a second instance of this view.
            shellNavigator.ShowViewAsync(() => container.Resolve<View.SenderView>(),
                                         new OpenViewParams()
                                         {
                                             OpenNewIfExists = false,
                                             OpenUsingLastFrameParams = true,
                                             ShowProgressControl = true,
                                             Title = SENDER_TITLE
                                         });
        }

        /// <summary>
        /// Same sequence as SenderViewExecuted; only the view type, title and fixed 810x610 size
        /// differ.
        /// </summary>
        private void ConfigViewExecuted()
        {
            if (!CheckLicence())
            {
                var msg = "Brak aktywnej licencji do modułu Powiadomienia o płatnościach";
                showMessage.ShowMessage(msg, "Błąd", PossibleResults.OK, MessageType.Error, MessageResult.OK);
                return;
            }

            if (!InitializeDataObjects())
                return;

            shellNavigator.ShowViewAsync(() => container.Resolve<View.MainConfigurationView>(),
                                         new OpenViewParams()
                                         {
                                             OpenNewIfExists = false,
                                             OpenUsingLastFrameParams = true,
                                             ShowProgressControl = true,
                                             Title = PROFILE_CONFIG_TITLE,
                                             Size = new Size(810, 610)
                                         });
        }

        /// <summary>
        /// True only when the functionality named "Powiadomienia" is available under this module's
        /// licence code. The result is queried anew on every menu action, not cached.
        /// </summary>
        private bool CheckLicence()
        {
            return functionalitiesService.IsModuleFunctionalityAvailable(moduleLicenceCodeProvider.ModuleLicenceCode, "Powiadomienia");
        }

        /// <summary>
        /// Same sequence as SenderViewExecuted, opening the history view.
        /// </summary>
        private void HistoryViewExecuted()
        {
            if (!CheckLicence())
            {
                var msg = "Brak aktywnej licencji do modułu Powiadomienia o płatnościach";
                showMessage.ShowMessage(msg, "Błąd", PossibleResults.OK, MessageType.Error, MessageResult.OK);
                return;
            }

            if (!InitializeDataObjects())
                return;

            shellNavigator.ShowViewAsync(() => container.Resolve<View.HistoryView>(),
                                         new OpenViewParams()
                                         {
                                             OpenNewIfExists = false,
                                             OpenUsingLastFrameParams = true,
                                             ShowProgressControl = true,
                                             Title = HISTORY_TITLE
                                         });
        }

        /// <summary>
        /// Returns whether the shared service is ready. If its flag is false it calls
        /// InitializeDataObjects once; if the flag is still false afterwards it shows an error and
        /// returns false, and the next menu action tries again. Example: first open with the flag
        /// false, initialization sets it true, and the view opens. Later opens skip initialization
        /// until a logon clears the flag.
        /// </summary>
        private bool InitializeDataObjects()
        {
            if (paymentNotificationService == null)
            {
                paymentNotificationService = container.Resolve<IPaymentNotificationService>();
            }

            if (!paymentNotificationService.IsInitialized)
            {
                paymentNotificationService.InitializeDataObjects();
                if (!paymentNotificationService.IsInitialized)
                {
                    showMessage.ShowError("Wystąpił błąd przy inicjalizacji modułu.");
                }
            }

            return paymentNotificationService.IsInitialized;
        }

        #region IModule Members

        /// <summary>
        /// Left empty; this module registers its types directly on the Unity container in
        /// OnInitialized instead.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
        #endregion
    }
}
