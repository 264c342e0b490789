// Stand-in for the host program's shell, navigation and licence services (Sage.PL.App.Interfaces,
// Sage.PL.Navigation.Interfaces, Sage.PL.OnlineLicencing.Interfaces): the contracts the module
// uses and plain classes that the example start registers in their place.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Sage.PL.App.Interfaces
{
    public enum ProductLine
    {
        Forte,
        Sage50
    }

    public interface IApplicationInfo
    {
        ProductLine ProductLine { get; }
    }

    public class ApplicationInfo : IApplicationInfo
    {
        public ProductLine ProductLine { get; set; }
    }

    public interface IModulesContainer
    {
        void Register(object module);
    }

    /// <summary>Keeps the modules that registered themselves.</summary>
    public class ModulesContainer : IModulesContainer
    {
        readonly List<object> modules = new List<object>();

        public void Register(object module) => modules.Add(module);
    }

    public class OpenViewParams
    {
        public bool OpenNewIfExists { get; set; }
        public bool OpenUsingLastFrameParams { get; set; }
        public bool ShowProgressControl { get; set; }
        public string Title { get; set; }
        public Size Size { get; set; }
    }

    public interface IShellNavigator
    {
        void ShowView(Func<object> createView);
    }

    public interface IShellNavigator2 : IShellNavigator
    {
        Task ShowViewAsync(Func<object> createView, OpenViewParams openViewParams);
    }

    public interface IAppNavigator
    {
    }

    public class AppNavigator : IAppNavigator
    {
    }

    /// <summary>
    /// Keeps what it was asked to show. The host's shell would create the view on its UI thread;
    /// WPF does not run here, so the stand-in leaves the view factory uncalled.
    /// </summary>
    public class ShellNavigator : IShellNavigator2
    {
        public List<Func<object>> Views { get; } = new List<Func<object>>();

        public void ShowView(Func<object> createView) => Views.Add(createView);

        public Task ShowViewAsync(Func<object> createView, OpenViewParams openViewParams)
        {
            Views.Add(createView);
            return Task.CompletedTask;
        }
    }
}

namespace Sage.PL.Navigation.Interfaces
{
    public class InternalNavigationItem
    {
        public InternalNavigationItem(string title, string path, ICommand command)
        {
            Title = title;
            Path = path;
            Command = command;
        }

        public string Title { get; }
        public string Path { get; }
        public ICommand Command { get; }
        public int Order { get; set; }
    }

    public interface IInternalNavigationService
    {
        void RegisterNavigationItem(InternalNavigationItem item);
    }

    /// <summary>Keeps the menu entries registered with it.</summary>
    public class InternalNavigationService : IInternalNavigationService
    {
        public List<InternalNavigationItem> Items { get; } = new List<InternalNavigationItem>();

        public void RegisterNavigationItem(InternalNavigationItem item) => Items.Add(item);
    }
}

namespace Sage.PL.OnlineLicencing.Interfaces
{
    public interface IFunctionalitiesService
    {
        bool IsModuleFunctionalityAvailable(string moduleLicenceCode, string functionality);
    }

    /// <summary>The licence server cannot be reached: every functionality is refused.</summary>
    public class FunctionalitiesService : IFunctionalitiesService
    {
        public bool IsModuleFunctionalityAvailable(string moduleLicenceCode, string functionality) => false;
    }

    public interface IModuleLicenceCodeProvider
    {
        string ModuleLicenceCode { get; }
    }

    public class ModuleLicenceCodeProvider : IModuleLicenceCodeProvider
    {
        public string ModuleLicenceCode { get; set; }
    }
}
