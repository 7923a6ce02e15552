using System.Windows;
using System.Windows.Input;

namespace RENBERA.PDFSignerPlus.WPFHelpers.Behaviors
{
    /// <summary>
    /// Příkaz view modelu spuštěný událostí Loaded / Unloaded prvku (parametr = prvek, např. okno);
    /// náhrada Microsoft.Xaml.Behaviors.Wpf, který tu není k mání.
    /// </summary>
    public static class EventToCommand
    {
        public static readonly DependencyProperty LoadedProperty = DependencyProperty.RegisterAttached("Loaded", typeof(ICommand), typeof(EventToCommand),
            new PropertyMetadata(null, (d, e) => { if (e.OldValue == null) ((FrameworkElement)d).Loaded += (s, a) => Execute(s, LoadedProperty); }));

        public static readonly DependencyProperty UnloadedProperty = DependencyProperty.RegisterAttached("Unloaded", typeof(ICommand), typeof(EventToCommand),
            new PropertyMetadata(null, (d, e) => { if (e.OldValue == null) ((FrameworkElement)d).Unloaded += (s, a) => Execute(s, UnloadedProperty); }));

        public static ICommand GetLoaded(DependencyObject d) => (ICommand)d.GetValue(LoadedProperty);
        public static void SetLoaded(DependencyObject d, ICommand value) => d.SetValue(LoadedProperty, value);
        public static ICommand GetUnloaded(DependencyObject d) => (ICommand)d.GetValue(UnloadedProperty);
        public static void SetUnloaded(DependencyObject d, ICommand value) => d.SetValue(UnloadedProperty, value);

        static void Execute(object sender, DependencyProperty property)
        {
            var command = (ICommand)((DependencyObject)sender).GetValue(property);
            if (command != null && command.CanExecute(sender))
                command.Execute(sender);
        }
    }
}
