/*
 * Builds the example program's container for each product line, initializes the module, and checks
 * what the module registered. The checks cover the product line's account validator, a single
 * shared notification service instance, and three navigation entries with fixed titles, orders and
 * path. The test then runs every entry's command and expects each to show the licence error and
 * none to open a view.
 */
using PaymentNotificationSender.Example;
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender;
using Sage.PL.FK.Api.PaymentNotificationSender.Common;
using Sage.PL.FK.Api.PaymentNotificationSender.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Services;
using Sage.PL.FK.Api.PaymentNotificationSender.Services.Sage50c;
using Sage.PL.Navigation.Interfaces;
using System;
using System.Linq;
using Unity;
using Xunit;

namespace PaymentNotificationSender.Tests
{
    public class ModuleTests
    {
        [Theory]
        [InlineData(ProductLine.Sage50, typeof(S50AccountValidatorService))]
        [InlineData(ProductLine.Forte, typeof(FKFAccountValidatorService))]
        public void Start_registers_three_entries_and_the_product_lines_validator_and_no_entry_passes_the_licence(ProductLine productLine, Type validator)
        {
            var container = Program.CreateHost(productLine);
            // Initialization must run before the resolves below, because they read what the module
            // registered.
            container.Resolve<Module>().OnInitialized(null);

            Assert.IsType(validator, container.Resolve<IAccountValidatorService>());
            // Resolving twice and getting the same object shows that the service is registered as
            // a single instance.
            Assert.Same(container.Resolve<IPaymentNotificationService>(), container.Resolve<IPaymentNotificationService>());
            var items = ((InternalNavigationService)container.Resolve<IInternalNavigationService>()).Items;
            Assert.Equal(new[] { (Consts.SENDER_TITLE, 100), (Consts.HISTORY_TITLE, 101), (Consts.PROFILE_CONFIG_TITLE, 102) },
                         items.Select(x => (x.Title, x.Order)));
            Assert.All(items, x => Assert.Equal(@"Kartoteki\Kontrahenci\", x.Path));

            // Commands are run with a null parameter; their effects are read afterwards from the
            // message and shell doubles.
            foreach (var item in items)
                item.Command.Execute(null);

            var messages = (ConsoleMessages)container.Resolve<IShowMessage>();
            // Exactly three licence errors are expected, one for each entry's command.
            Assert.Equal(3, messages.Shown.Count(x => x == (MessageType.Error, "Brak aktywnej licencji do modułu Powiadomienia o płatnościach")));
            Assert.Empty(((ShellNavigator)container.Resolve<IShellNavigator2>()).Views);
        }
    }
}
