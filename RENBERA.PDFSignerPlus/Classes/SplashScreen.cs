/*
 * Shows a topmost, auto-closing WPF splash image from the assembly's resources; Hide closes it
 * without fade and does nothing if Show never ran.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace RENBERA.PDFSignerPlus.Classes;

internal static class SplashScreen
{
    private static System.Windows.SplashScreen? _ss = default; 
    public static void Show()
    {
        _ss = new System.Windows.SplashScreen(typeof(SplashScreen).Assembly, "images/nacitani-obrazovky_smaller.png");
        _ss.Show(autoClose: true, topMost: true);

    }

    public static void Hide()
    {
        _ss?.Close(TimeSpan.Zero);
    }
}
