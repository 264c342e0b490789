// Example start: does the host program's part for the module, which the host would load at
// start-up. It registers the host's stand-ins from stubs/, resolves the module, initializes it,
// logs a user on and runs each menu entry the module registered, as a user clicking it would.
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.SQL.DAL;
using Sage.PL.FK.Api.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender;
using Sage.PL.FK.Api.ViewLayer.Interfaces.Services;
using Sage.PL.Navigation.Interfaces;
using Sage.PL.OnlineLicencing.Interfaces;
using Sage.PL.Tools;
using Sage.PL.Users.Interfaces;
using Sage.PL.Users.Interfaces.DTO;
using Sage.PL.Users.Interfaces.Services;
using System;
using System.Configuration;
using System.Linq;
using Unity;

namespace PaymentNotificationSender.Example
{
    public static class Program
    {
        public static int Main()
        {
            var settings = ConfigurationManager.AppSettings;
            ConnectionStringSupplier.SAConnectionString = ConfigurationManager.ConnectionStrings["SA"].ConnectionString;
            CommonDataService.MailSettingsConfigEntryScope = settings["MailScope"];
            CommonDataService.MailSettings[settings["MailScope"]] = new MailSettings
            {
                UseSmtp = true,
                Host = settings["SmtpHost"],
                Port = int.Parse(settings["SmtpPort"]),
                From = settings["SmtpFrom"]
            };

            var container = CreateHost(ProductLine.Forte);

            // The host resolves the module and initializes it after its navigation module.
            var module = container.Resolve<Module>();
            module.OnInitialized(null);

            ((LoginService)container.Resolve<ILoginService>()).LogOn(new UserDTO { Id = 1, FirstName = "Jan", Surname = "Kowalski" });

            var navigation = (InternalNavigationService)container.Resolve<IInternalNavigationService>();
            foreach (var item in navigation.Items.OrderBy(x => x.Order))
            {
                Console.WriteLine($"{item.Order} {item.Path}{item.Title}");
                item.Command.Execute(null);
            }

            return 0;
        }

        /// <summary>The host's container with the stand-ins of the services that the module and its service take.</summary>
        public static IUnityContainer CreateHost(ProductLine productLine)
        {
            var container = new UnityContainer();
            container.RegisterInstance<IShowMessage>(new ConsoleMessages());
            container.RegisterInstance<ILoginService>(new LoginService());
            container.RegisterInstance<IFunctionalitiesService>(new FunctionalitiesService());
            container.RegisterInstance<IModuleLicenceCodeProvider>(new ModuleLicenceCodeProvider { ModuleLicenceCode = "FKF" });
            container.RegisterInstance<IModulesContainer>(new ModulesContainer());
            var shell = new ShellNavigator();
            container.RegisterInstance<IShellNavigator2>(shell);
            container.RegisterInstance<IShellNavigator>(shell);
            container.RegisterInstance<IAppNavigator>(new AppNavigator());
            container.RegisterInstance<IApplicationInfo>(new ApplicationInfo { ProductLine = productLine });
            container.RegisterInstance<IInternalNavigationService>(new InternalNavigationService());
            container.RegisterInstance<IPermissionsManager>(new PermissionsManager());
            container.RegisterInstance<IFkEvidenceNumbers>(new FkEvidenceNumbers());
            container.RegisterInstance<IInterestCalculationService>(new InterestCalculationService());
            container.RegisterInstance(new Sage.PL.FK.Api.DAL.ITG.ITGInitializer());
            container.RegisterInstance(new Sage.PL.FK.Api.DAL.Sage50.ITG.ITGInitializer());
            container.RegisterInstance<IDateProvider>(new DateProvider { CurrentYearId = DateTime.Today.Year });
            // What the module's views take when the shell opens them.
            container.RegisterInstance<IServiceFactory>(new ServiceFactory(container));
            container.RegisterInstance<ICommonLayoutSettingsService>(new CommonLayoutSettingsService(container.Resolve<ILoginService>()));
            container.RegisterInstance<IFkNavigator>(new FkNavigator());
            return container;
        }
    }
}
