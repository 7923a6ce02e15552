using RENBERA.PDFSignerPlus.Utils;
using System;
using System.Windows.Input;

namespace RENBERA.PDFSignerPlus.Classes.WPF {
    public static class MethodCaller {
        /// <summary>
        /// Metoda zachytí vyjímku pokud je v metodě Action a error to zaloguje
        /// </summary>
        /// <param name="action"></param>
        /// <param name="showAwaitCursor"> pokud true, zobrazí kurzor čekání na dobu vykonávání metody</param>
        public static bool Call_WithCatchExeption(Action action, bool showAwaitCursor = true, string message = null) {
            OverrideCursor overrideCursor = null;
            try {
                if (showAwaitCursor) {
                    overrideCursor = new OverrideCursor(Cursors.Wait);
                }
                action();
                if (showAwaitCursor) {
                    // Resets the cursor before returning so it does not stay as Wait. The flag
                    // check keeps a null overrideCursor from being disposed.
                    overrideCursor.Dispose();
                }
                return false;
            } catch (Exception ex) {
                if (showAwaitCursor) {
                    overrideCursor.Dispose();
                }
                LogGlobal.Get().LogError(ex);
                // Uses a generic text when message is null or empty.
                GlobalDialogs.Show_InfoDialog(string.IsNullOrEmpty(message) ? "Operace selhala" : message);
                return true;
            }
        }
    }
    /// <summary>
    /// Krátkodobé zobrazení kurzoru čekání
    /// </summary>
    public class OverrideCursor : IDisposable {
        public OverrideCursor(Cursor changeToCursor) {
            Mouse.OverrideCursor = changeToCursor;
        }
        /// <summary>
        /// Zobrazení kurzoru čekání
        /// </summary>
        public OverrideCursor()
            : this(Cursors.Wait) {
        }
        /// <summary>
        /// Clears the override rather than restoring an earlier cursor, so disposing a nested
        /// instance also ends the outer one.
        /// </summary>
        public void Dispose() {
            Mouse.OverrideCursor = null;
        }
    }
}
