/*
 * Empty internal class with no members, so it holds no state or behavior.
 */
namespace RENBERA.PDFSignerPlus.Classes.ViewModelBOs {
    class MainViewModelBO {

    }
}
