// Stand-in for the host program's common services (Sage.PL.Common.*): message boxes, the service
// factory, per-user layout settings and the SQL connection string, with plain classes that the
// example start registers in their place.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;

namespace Sage.PL.Common.Interfaces
{
    using Sage.PL.Common.Interfaces.Entities;
    using Sage.PL.Users.Interfaces.Services;

    public enum MessageResult
    {
        OK,
        Yes,
        No
    }

    public enum PossibleResults
    {
        OK
    }

    public enum MessageType
    {
        Information,
        Warning,
        Error,
        Question
    }

    public interface IShowMessage
    {
        MessageResult ShowMessage(string message, string caption = "", PossibleResults possibleResults = PossibleResults.OK,
                                  MessageType messageType = MessageType.Information, MessageResult defaultResult = MessageResult.OK);
        void ShowError(string message, object owner = null);
        void ShowWarning(string message);
        MessageResult ShowQuestion(string message, object owner = null);
    }

    /// <summary>
    /// Message boxes written to the console. Each is also kept in Shown; a question is answered
    /// with Answer, which the caller sets.
    /// </summary>
    public class ConsoleMessages : IShowMessage
    {
        public List<(MessageType Type, string Text)> Shown { get; } = new List<(MessageType, string)>();
        public MessageResult Answer { get; set; } = MessageResult.No;

        MessageResult Show(MessageType type, string message, MessageResult result)
        {
            Shown.Add((type, message));
            Console.WriteLine($"[{type}] {message}");
            return result;
        }

        public MessageResult ShowMessage(string message, string caption = "", PossibleResults possibleResults = PossibleResults.OK,
                                         MessageType messageType = MessageType.Information, MessageResult defaultResult = MessageResult.OK)
            => Show(messageType, message, MessageResult.OK);

        public void ShowError(string message, object owner = null) => Show(MessageType.Error, message, MessageResult.OK);

        public void ShowWarning(string message) => Show(MessageType.Warning, message, MessageResult.OK);

        public MessageResult ShowQuestion(string message, object owner = null) => Show(MessageType.Question, message, Answer);
    }

    public interface IServiceFactory
    {
        T Resolve<T>();
    }

    /// <summary>Resolves through the host's container.</summary>
    public class ServiceFactory : IServiceFactory
    {
        readonly IUnityContainer container;

        public ServiceFactory(IUnityContainer container)
        {
            this.container = container;
        }

        public T Resolve<T>() => container.Resolve<T>();
    }

    public interface ICommonLayoutSettingsService
    {
        CommonUserSetting ReadLayoutSetting(string app, string settingKey, bool lastUsed);
        void SaveLayoutSetting(CommonUserSetting setting);
    }

    /// <summary>
    /// Keeps the saved settings in memory; a new one replaces the one of the same user and key.
    /// A read gives the setting of the user logged on through the host's login service.
    /// </summary>
    public class CommonLayoutSettingsService : ICommonLayoutSettingsService
    {
        readonly ILoginService loginService;
        readonly List<CommonUserSetting> settings = new List<CommonUserSetting>();

        public CommonLayoutSettingsService(ILoginService loginService)
        {
            this.loginService = loginService;
        }

        public CommonUserSetting ReadLayoutSetting(string app, string settingKey, bool lastUsed)
            => settings.LastOrDefault(x => x.App == app && x.SettingKey == settingKey && x.LastUsed == lastUsed && x.UserId == loginService.CurrentUser?.Id);

        public void SaveLayoutSetting(CommonUserSetting setting)
        {
            settings.RemoveAll(x => x.App == setting.App && x.SettingKey == setting.SettingKey && x.UserId == setting.UserId);
            settings.Add(setting);
        }
    }
}

namespace Sage.PL.Common.Interfaces.Entities
{
    public class CommonUserSetting
    {
        public string App { get; set; }
        public bool Irremovable { get; set; }
        public bool LastUsed { get; set; }
        public string SettingKey { get; set; }
        public string SettingName { get; set; }
        public int UserId { get; set; }
        public string Value { get; set; }
    }
}

namespace Sage.PL.Common.SQL.DAL
{
    /// <summary>The company database's connection string, which the host (here the caller) sets.</summary>
    public static class ConnectionStringSupplier
    {
        public static string SAConnectionString { get; set; }
    }
}
