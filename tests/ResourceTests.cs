/*
 * Checks the embedded resources against the code that uses them. The first test reflects over Db's
 * non-public static string properties. Their names must equal the listed statements, and each text
 * must contain every parameter the service binds and use no other @name token. The second test
 * renders each default HTML template with the real service and expects the template's own title
 * and no @marker@ left behind.
 */
using Sage.PL.FK.Api.PaymentNotificationSender.Resources.Db;
using Sage.PL.FK.Api.PaymentNotificationSender.Resources.Templates;
using Sage.PL.Users.Interfaces.DTO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace PaymentNotificationSender.Tests
{
    public class ResourceTests
    {
        static readonly string[] Profile = { "@Name", "@Active", "@DaysAfterDue", "@Dependant", "@SendInvoice", "@EmailCC", "@EmailBCC", "@Template" };

        [Fact]
        public void Every_statement_has_text_that_takes_just_the_parameters_the_service_gives_it()
        {
            // Keys must equal Db's statement properties, so a statement added to Db without an
            // entry here fails the test. An entry starting with "--" must appear in the text with
            // its dashes but counts as the bare name when usage is checked.
            var parameters = new Dictionary<string, string[]>
            {
                ["PaymentNotificationConfiguration_table"] = new string[0],
                ["NotificationProfile_Insert"] = Profile,
                ["NotificationProfile_Update"] = Profile.Concat(new[] { "@Id" }).ToArray(),
                ["NotificationProfile_Delete"] = new[] { "@Id" },
                ["NotificationProfile_SelectAll"] = new string[0],
                ["NotificationProfile_SelectById"] = new[] { "@Id" },
                ["RepositoryDocumentTypes_Select"] = new string[0],
                ["Settlements_SelectAll"] = new[] { "@dim_name@", "--@accountsFilter", "--@documentTypesFilter" },
                ["SentNotificationsInfo"] = new[] { "@operation_info", "@profileName", "@ids" },
                ["NotificationHistory_Select"] = new[] { "@attachmentPrefix", "@operationInfo", "@attachmentName", "@startDate", "@endDate" },
                ["NotificationHistory_UpdateName"] = new[] { "@oldName", "@newName", "@oldOperationInfo" },
                ["NotificationHistory_UpdateAttachment"] = new[] { "@oldName", "@newName", "@newDescription", "@operationInfo" },
                ["InvoicePdfData_Select"] = new[] { "@docGuid" },
            };
            // Only string properties are statements, so other static members of Db are not
            // compared.
            var statements = typeof(Db).GetProperties(BindingFlags.Static | BindingFlags.NonPublic).Where(x => x.PropertyType == typeof(string));
            Assert.Equal(parameters.Keys.OrderBy(x => x), statements.Select(x => x.Name).OrderBy(x => x));

            foreach (var statement in statements)
            {
                var text = (string)statement.GetValue(null);
                Assert.False(string.IsNullOrWhiteSpace(text), statement.Name);
                foreach (var parameter in parameters[statement.Name])
                    Assert.Contains(parameter, text);
                // Matches @word tokens not preceded by a word character or @ and not followed by
                // @. So @@ system variables, text such as x@y, and @name@ markers are not counted.
                // For example, in "@a = @@x" only @a matches.
                var used = Regex.Matches(text, @"(?<![\w@])@\w+\b(?!@)").Cast<Match>().Select(x => x.Value).Distinct();
                // Any token used in the text that is not in the statement's list, compared without
                // leading dashes, fails the test.
                Assert.Empty(used.Except(parameters[statement.Name].Select(x => x.TrimStart('-'))));
            }
        }

        [Theory]
        [InlineData("Powiadomienie")]
        [InlineData("Pierwsze_wezwanie")]
        [InlineData("Ostateczne_wezwanie")]
        public void Each_default_template_gives_its_title_and_leaves_no_marker(string name)
        {
            var host = new Host();
            // A logged-on user is needed because the content is expected to contain that user's
            // full name.
            host.Login.LogOn(new UserDTO { FirstName = "Anna", Surname = "Kowalska" });
            var template = Templates.ResourceManager.GetString(name);
            var notification = Host.Notification(template);

            host.Service.GenerateMessage(notification, Host.Company(""));

            // The expected title is the template's own <title> with only the document-number
            // marker replaced, so any other marker in a title fails this check.
            var title = Regex.Match(template, "<title>(.*)</title>").Groups[1].Value;
            Assert.Equal(title.Replace("@dokument_numer@", "FV 1/2026"), notification.Title);
            // Any @…@ run without spaces or angle brackets in the title or content is a marker the
            // service did not replace.
            Assert.DoesNotMatch("@[^@\\s<>]+@", notification.Title + notification.Content);
            Assert.Contains("Anna Kowalska", notification.Content);
        }
    }
}
