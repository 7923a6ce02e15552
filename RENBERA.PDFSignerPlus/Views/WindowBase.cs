/*
 * Gives every derived window a hook that runs each time the window is activated: it walks the
 * application's other open windows, shows hidden ones and restores minimized ones to normal.
 * WindowHelpers also wires a child window to its owner window. One overload of SetOwners also
 * stores the child on its view model, so the model can refer back to the window that shows it.
 */
using RENBERA.PDFSignerPlus.ViewModel.New;
using System;
using System.Windows;

namespace RENBERA.PDFSignerPlus.Views
{
    public class WindowBase : Window
    {
        public WindowBase()
        {
            // Subscribed in the base constructor, so each subclass gets the restore behaviour
            // without writing its own handler.
            this.Activated += WindowBase_Activated;
        }

        private void WindowBase_Activated(object sender, EventArgs e)
        {
            WindowHelpers.WindowRestore(this);
        }
    }

    static class WindowHelpers
    {
        /// <summary>
        /// Sets the WPF owner first, then hands the child window to the view model through
        /// OwnerWindow.
        /// </summary>
        public static void SetOwners(WindowBase window, CustomBaseViewModel view, Window parrentWindow)
        {
            window.Owner = parrentWindow;
            view.OwnerWindow = window;
        }

        public static void SetOwners(WindowBase window, Window parrentWindow)
        {
            window.Owner = parrentWindow;
        }
        /// <summary>
        /// With more than one application window, each other window that still has a presentation
        /// source is shown if hidden and set to Normal if minimized. With only one window, the
        /// current window just takes focus.
        /// </summary>
        public static void WindowRestore(System.Windows.Window currentWindow)
        {
            if(Application.Current.Windows.Count > 1)
            {
                foreach (Window window in Application.Current.Windows)
                {
                    // An exception from one window is swallowed so the loop goes on to the
                    // remaining windows.
                    try
                    {
                        // Skips the Visual Studio design tools adorner window, matched by its full
                        // type name.
                        if (window.GetType().FullName == "Microsoft.VisualStudio.DesignTools.WpfTap.WpfVisualTreeService.Adorners.AdornerWindow")
                        {
                            continue;
                        }

                        // The window being activated is itself left untouched.
                        if (!window.Equals(currentWindow))
                        {
                            //if is window is normal or minimized but not closed.
                            if (PresentationSource.FromVisual(window) != null)
                            {
                                if (!window.IsVisible)
                                {
                                    window.Show();
                                }


                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }

                                if (!window.IsVisible)
                                {
                                    window.Activate();
                                    window.Topmost = true;
                                    window.Topmost = false;
                                    window.Focus();
                                }


                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                // Reached when the current window is the only one, so there is nothing else to
                // restore.
                currentWindow.Focus();
            }
        }

    }
}
