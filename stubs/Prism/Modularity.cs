// Stand-in for Prism's module contract (Prism.Modularity, Prism.Ioc): the host program loads
// modules through it. Only the members that the module uses.
using System;

namespace Prism.Ioc
{
    /// <summary>What the host hands to OnInitialized; the module reads nothing from it.</summary>
    public interface IContainerProvider
    {
    }

    /// <summary>What the host hands to RegisterTypes; the module registers nothing through it.</summary>
    public interface IContainerRegistry
    {
    }
}

namespace Prism.Modularity
{
    using Prism.Ioc;

    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
        void OnInitialized(IContainerProvider containerProvider);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
        public bool OnDemand { get; set; }
    }

    /// <summary>Names a module that the host must load first.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(string moduleName)
        {
        }
    }
}
