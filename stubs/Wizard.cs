// Stand-in for the trading client platform's window and control base classes (Cubic.Wizard).
// The real platform is not available; this holds only what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cubic.Wizard
{
    public delegate void PropertyChangedHandler();

    public interface IControlCommand : ICommand
    {
        string Name { get; }
    }

    public class ControlCommand : IControlCommand
    {
        private readonly Action<ControlCommand> execute;
        private readonly Func<ControlCommand, bool> canExecute;
        private readonly bool isAsync;

        public ControlCommand(Action<ControlCommand> execute, Func<ControlCommand, bool> canExecute, bool isAsync, string name)
        {
            this.execute = execute;
            this.canExecute = canExecute;
            this.isAsync = isAsync;
            Name = name;
        }

        public string Name { get; private set; }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(this);
        }

        public void Execute(object parameter)
        {
            if (isAsync)
                Task.Run(() => execute(this));
            else
                execute(this);
        }
    }

    public abstract class ControlBase : ContentControl
    {
        /// <summary>
        /// Raises the control's "&lt;Property&gt;Changed" event, when it declares one.
        /// </summary>
        public static void DefaultPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            for (Type type = d.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(e.Property.Name + "Changed", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    var handler = field.GetValue(d) as Delegate;
                    if (handler != null)
                        handler.DynamicInvoke();
                    return;
                }
            }
        }

        public static void DefaultControlCommandChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DefaultPropertyChangedCallback(d, e);
        }
    }

    /// <summary>
    /// A control that the platform shows in a window of its own.
    /// </summary>
    public abstract class WindowBase : ControlBase
    {
        private bool actived;

        protected WindowBase()
        {
            ResourceKey = "Default";
            DynamicResource = new ResourceDictionary();
        }

        public Window Window { get; private set; }

        /// <summary>
        /// The platform theme's name.
        /// </summary>
        public string ResourceKey { get; set; }

        public ResourceDictionary DynamicResource { get; private set; }

        public bool? ShowDialog(DependencyObject owner, string title = null)
        {
            return CreateWindow(owner, title).ShowDialog();
        }

        public void Show(DependencyObject owner, string title = null)
        {
            CreateWindow(owner, title).Show();
        }

        private Window CreateWindow(DependencyObject owner, string title)
        {
            Window = new Window
            {
                Content = this,
                Title = title ?? string.Empty,
                SizeToContent = SizeToContent.WidthAndHeight,
                Owner = owner == null ? null : (owner as Window ?? Window.GetWindow(owner)),
            };
            Window.Activated += (s, e) =>
            {
                if (!actived)
                {
                    actived = true;
                    OnFirstActived();
                }
            };
            OnResourceLoaded();
            return Window;
        }

        protected virtual void OnFirstActived()
        {
        }

        protected virtual void OnResourceLoaded()
        {
        }
    }

    /// <summary>
    /// The platform's themes: resource dictionaries by key.
    /// </summary>
    public static class ThemeManager
    {
        private static readonly Dictionary<string, ResourceDictionary> Themes = new Dictionary<string, ResourceDictionary>();

        public static void Register(string key, ResourceDictionary dictionary)
        {
            Themes[key] = dictionary;
        }

        public static ResourceDictionary FindResourceDictionaryByKey(string key)
        {
            ResourceDictionary dictionary;
            return Themes.TryGetValue(key, out dictionary) ? dictionary : null;
        }
    }
}
