using System.Runtime.CompilerServices;

namespace RENBERA.PDFSignerPlus
{
    public static partial class Startup
    {
        /// <summary>
        /// NoInlining keeps this body out of Main, so the JIT loads WPF assemblies only when the
        /// window path runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static partial void StartWindow(string[] filesForSign)
        {
            Classes.SplashScreen.Show();
            var app = new global::PDFSignerPlus.App();
            // Set before InitializeComponent and Run, so startup code can already read it.
            app.filesForSignFromStart = filesForSign;
            app.InitializeComponent();
            app.Run();
        }
    }
}
