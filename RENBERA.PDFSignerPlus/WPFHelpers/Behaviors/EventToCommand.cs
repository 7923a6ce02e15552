using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace RENBERA.PDFSignerPlus.WPFHelpers.Behaviors
{
    /// <summary>
    /// Příkaz view modelu spuštěný událostí Loaded / Unloaded prvku (parametr = prvek, např. okno),
    /// SelectionChanged (parametr = CommandParameter) a MouseDoubleClick (parametr = MouseButtonEventArgs);
    /// náhrada Microsoft.Xaml.Behaviors.Wpf, který tu není k mání.
    /// </summary>
    public static class EventToCommand
    {
        /// <summary>
        /// Subscribes only on the first non-null assignment. The handler reads the current command
        /// when the event fires, so a reassigned command is picked up without a second
        /// subscription. The element must be a FrameworkElement.
        /// </summary>
        public static readonly DependencyProperty LoadedProperty = DependencyProperty.RegisterAttached("Loaded", typeof(ICommand), typeof(EventToCommand),
            new PropertyMetadata(null, (d, e) => { if (e.OldValue == null) ((FrameworkElement)d).Loaded += (s, a) => Execute(s, LoadedProperty); }));

        /// <summary>
        /// Same single subscription as Loaded; the element must be a FrameworkElement.
        /// </summary>
        public static readonly DependencyProperty UnloadedProperty = DependencyProperty.RegisterAttached("Unloaded", typeof(ICommand), typeof(EventToCommand),
            new PropertyMetadata(null, (d, e) => { if (e.OldValue == null) ((FrameworkElement)d).Unloaded += (s, a) => Execute(s, UnloadedProperty); }));

        public static readonly DependencyProperty SelectionChangedProperty = DependencyProperty.RegisterAttached("SelectionChanged", typeof(ICommand), typeof(EventToCommand),
            new PropertyMetadata(null, (d, e) => { if (e.OldValue == null) ((Selector)d).SelectionChanged += (s, a) => { if (a.OriginalSource == s) Execute(s, SelectionChangedProperty, GetCommandParameter((DependencyObject)s)); }; }));

        public static readonly DependencyProperty MouseDoubleClickProperty = DependencyProperty.RegisterAttached("MouseDoubleClick", typeof(ICommand), typeof(EventToCommand),
            new PropertyMetadata(null, (d, e) => { if (e.OldValue == null) ((Control)d).MouseDoubleClick += (s, a) => Execute(s, MouseDoubleClickProperty, a); }));

        /// <summary>
        /// Only SelectionChanged reads this value; the other events ignore it.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(EventToCommand));

        public static ICommand GetLoaded(DependencyObject d) => (ICommand)d.GetValue(LoadedProperty);
        public static void SetLoaded(DependencyObject d, ICommand value) => d.SetValue(LoadedProperty, value);
        public static ICommand GetUnloaded(DependencyObject d) => (ICommand)d.GetValue(UnloadedProperty);
        public static void SetUnloaded(DependencyObject d, ICommand value) => d.SetValue(UnloadedProperty, value);
        public static ICommand GetSelectionChanged(DependencyObject d) => (ICommand)d.GetValue(SelectionChangedProperty);
        public static void SetSelectionChanged(DependencyObject d, ICommand value) => d.SetValue(SelectionChangedProperty, value);
        public static ICommand GetMouseDoubleClick(DependencyObject d) => (ICommand)d.GetValue(MouseDoubleClickProperty);
        public static void SetMouseDoubleClick(DependencyObject d, ICommand value) => d.SetValue(MouseDoubleClickProperty, value);
        public static object GetCommandParameter(DependencyObject d) => d.GetValue(CommandParameterProperty);
        public static void SetCommandParameter(DependencyObject d, object value) => d.SetValue(CommandParameterProperty, value);

        static void Execute(object sender, DependencyProperty property) => Execute(sender, property, sender);

        /// <summary>
        /// Does nothing when no command is set, for example after it was cleared to null, or when
        /// CanExecute returns false.
        /// </summary>
        static void Execute(object sender, DependencyProperty property, object parameter)
        {
            var command = (ICommand)((DependencyObject)sender).GetValue(property);
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }
    }
}
