// Stand-in for the host program's WPF controls (Sage.PL.Common.Controls, its toolbar command
// plug-ins and Sage.PL.Common.Styles' view helper), built on WPF's own controls. WPF does not run
// here: these only let the views compile.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Sage.PL.App.Interfaces.Commands
{
    /// <summary>A toolbar entry: a command that the toolbar shows.</summary>
    public interface ICommandPlugin<T> : ICommand
    {
    }
}

namespace Sage.PL.Common.Controls.Commands
{
    using Sage.PL.App.Interfaces.Commands;

    /// <summary>
    /// Wraps a command with its caption, tip and icon name; it can run while the wrapped command
    /// and canExecute allow it.
    /// </summary>
    public class GesturedCommandWrapperPlugin<T> : ICommandPlugin<T>
    {
        readonly ICommand command;
        readonly Func<bool> canExecute;

        public GesturedCommandWrapperPlugin(ICommand command, Func<bool> canExecute, Func<bool> isVisible)
        {
            this.command = command;
            this.canExecute = canExecute;
        }

        public string HeaderInfo { get; set; }
        public string ToolbarTipContent { get; set; }
        public string ImageSourceName { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add => command.CanExecuteChanged += value;
            remove => command.CanExecuteChanged -= value;
        }

        public bool CanExecute(object parameter) => canExecute() && command.CanExecute(parameter);

        public void Execute(object parameter) => command.Execute(parameter);
    }
}

namespace Sage.PL.Common.Controls
{
    /// <summary>Marks a view whose zoom the shell handles by areas.</summary>
    public interface ICustomZoomAreas
    {
    }

    /// <summary>A row of buttons, one for each command plug-in in ItemsSource.</summary>
    public class CommandButtonsGroup : ItemsControl
    {
        public CommandButtonsGroup()
        {
            var button = new FrameworkElementFactory(typeof(Button));
            button.SetBinding(Button.CommandProperty, new System.Windows.Data.Binding());
            button.SetBinding(ContentControl.ContentProperty, new System.Windows.Data.Binding("HeaderInfo"));
            button.SetBinding(FrameworkElement.ToolTipProperty, new System.Windows.Data.Binding("ToolbarTipContent"));
            ItemTemplate = new DataTemplate { VisualTree = button };
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);
        }
    }
}

namespace Sage.PL.Common.Styles.Generic.Behaviors
{
    /// <summary>The title that the shell shows over a view.</summary>
    public static class ViewHelper
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.RegisterAttached("Title", typeof(string), typeof(ViewHelper));

        public static void SetTitle(DependencyObject view, string title) => view.SetValue(TitleProperty, title);
    }
}
