using System.Collections.Generic;
using System.Linq;
using RENBERA.Signing.Tools;

namespace RENBERA.Signing.PDF.Tools.Signature
{
    /// <summary>
    /// Spočítá rozměr bloku textu viditelného podpisu (řádky pod sebou).
    /// </summary>
    public class SignatureTextAreaCalculator
    {
        /// <summary>
        /// Výška řádku jako násobek velikosti písma.
        /// </summary>
        public const double CONST_LineHeight = 1.2;
        public const double CONST_PaddingMM = 1;

        List<(string Text, FontItem Font)> _texts = new();

        public void Set_Texts(List<(string Text, FontItem Font)> texts)
        {
            _texts = texts;
        }

        public double Compute_WidthMM()
        {
            // Width is the widest line plus padding on both sides. No lines give 0, not just the
            // padding.
            return _texts.Count == 0 ? 0 : _texts.Max(x => x.Font.Get_TextWidthMM(x.Text)) + 2 * CONST_PaddingMM;
        }

        public double Compute_HeightMM()
        {
            // Each line is 1.2 times its font size. For example, two 10 pt lines give 24 pt, about
            // 8.47 mm, plus 2 mm of padding.
            return _texts.Count == 0 ? 0 : _texts.Sum(x => Get_LineHeightMM(x.Font)) + 2 * CONST_PaddingMM;
        }

        /// <summary>
        /// Řádky s polohou účaří v mm od levého horního rohu bloku textu.
        /// </summary>
        public List<(string Text, FontItem Font, double X, double BaselineFromTop)> Get_Lines()
        {
            var result = new List<(string, FontItem, double, double)>();
            double top = CONST_PaddingMM;
            foreach (var t in _texts)
            {
                double lineHeight = Get_LineHeightMM(t.Font);
                // The baseline sits at 80% of the line height. For example, a 10 pt font gives a
                // 12 pt (about 4.23 mm) line and a baseline about 1 + 3.39 = 4.39 mm from the top.
                result.Add((t.Text, t.Font, CONST_PaddingMM, top + lineHeight * 0.8));
                top += lineHeight;
            }
            return result;
        }

        static double Get_LineHeightMM(FontItem font)
        {
            return PDFUnitConvertor.Get().InchPoints_to_MM(font.Size * CONST_LineHeight);
        }
    }
}
