/*
 * Builds the signature's text lines, each paired with a font. The lines always come in the order
 * title, common name, organization, time, algorithm, and only the keys present in the look's text
 * settings give a line. Each line's text comes from custom text or from the certificate data, may
 * get a title prefix, and is then optionally word-wrapped into several lines that share one font.
 * The time line is built from the current local clock in its own helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SBX509;
using RENBERA.Signing.PDF.Settings;
using RENBERA.Signing.PDF.Tools;

namespace RENBERA.Signing.PDF.WidgetSignature
{
    public static class TextLinesCreator
    {
        public const string CONST_Title_Prefix_CN = "CN = ";
        public const string CONST_Title_Prefix_O = "O = ";
        public const string CONST_Title_Prefix_Algorithm = "Algorithm =";
        public const string CONST_Title_Prefix_Time = "Time =";
        /// <summary>
        /// The result lists the lines in display order, with wrapped pieces following each other.
        /// If no text keys are configured, the list is empty.
        /// </summary>
        public static List<(string Text, FontItem font)> Create(TextLinesCreator_CertData certForSign, TextLinesCreator_TextData textData)
        {
            var result = new List<(string Text, FontItem font)>();
            (bool add, FontItem font, string text, bool wrap, int wrapLimit) line;

            // The title has no certificate value; its default is the fixed text below, and its
            // prefix is empty.
            line = Helper_Get_OneTextLine(textData, SignLook_Text.eKey.Title, "Elektronicky podepsáno", string.Empty);
            if (line.add)
            {
                WrapAndAddLine(result, line);
            }
            line = Helper_Get_OneTextLine(textData, SignLook_Text.eKey.CN, certForSign.Subject_CommonName, CONST_Title_Prefix_CN);
            if (line.add)
            {
                WrapAndAddLine(result, line);
            }
            line = Helper_Get_OneTextLine(textData, SignLook_Text.eKey.Organization, certForSign.Subject_Organization, CONST_Title_Prefix_O);
            if (line.add)
            {
                WrapAndAddLine(result, line);
            }
            // Time is handled by its own helper, because the general helper always skips the Time
            // key.
            line = Helper_Get_OneTextLine_Time(textData);
            if (line.add)
            {
                WrapAndAddLine(result, line);
            }
            line = Helper_Get_OneTextLine(textData, SignLook_Text.eKey.Algorithm, certForSign.Algorithm, CONST_Title_Prefix_Algorithm);
            if (line.add)
            {
                WrapAndAddLine(result, line);
            }
            return result;
        }
        /// <summary>
        /// A key missing from the settings gives add=false with a 10-point default font, and the
        /// caller drops that line. Blank or whitespace-only custom text falls back to defaultStr,
        /// for example the certificate's common name for the CN key.
        /// </summary>
        static (bool add, FontItem font, string text, bool wrap, int wrapLimit) Helper_Get_OneTextLine(TextLinesCreator_TextData textData, SignLook_Text.eKey key, string defaultStr, string titlePrefix)
        {
            (bool add, FontItem font, string text, bool wrap, int wrapLimit) result;
            var i = textData.Texts.FirstOrDefault(x => x.Key == key);
            // Time is excluded here so that it can only come from Helper_Get_OneTextLine_Time.
            if (i == null || key == SignLook_Text.eKey.Time)
            {
                result.add = false;
                result.font = new FontItem(EmbededFonts.Get_Default(), 10, false, false);
                result.text = defaultStr;
                result.wrap = false;
                result.wrapLimit = 0;
                return result;
            }
            string temp = i.CustomText;
            if (string.IsNullOrWhiteSpace(temp))
            {
                temp = defaultStr;
            }
            if (i.UseTitle)
            {
                temp = titlePrefix + temp;
            }

            result.wrap = i.EnableWordWrapping;

            result.add = true;
            result.font = new FontItem(EmbededFonts.Get_Default(), i.FontSize, i.FontStyle_Bold, i.FontStyle_Oblique);
            result.text = temp;
            result.wrapLimit = i.WordWrapLimit;
            return result;
        }
        /// <summary>
        /// Formats the current local time as "HH:mm dd.MM.yyyy" for CZ or "HH:mm MM/dd/yyyy" for
        /// En_GB with invariant culture. For any other EnumVal the text stays empty, although the
        /// line is still added.
        /// </summary>
        static (bool add, FontItem font, string text, bool wrap, int wrapLimit) Helper_Get_OneTextLine_Time(TextLinesCreator_TextData textData)
        {
            SignLook_Text.eKey key = SignLook_Text.eKey.Time;
            string titlePrefix = CONST_Title_Prefix_Time;
            var i = textData.Texts.FirstOrDefault(x => x.Key == key);
            if (i == null)
            {
                return (false, new FontItem(EmbededFonts.Get_Default(), 10, false, false), "", false, 0);
            }
            string temp = string.Empty;
            if (i.EnumVal == (int)SignLook_Text.eTimeFormatLanguage.CZ)
            {
                temp = DateTime.Now.ToString("HH:mm dd.MM.yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            }
            else if (i.EnumVal == (int)SignLook_Text.eTimeFormatLanguage.En_GB)
            {
                temp = DateTime.Now.ToString("HH:mm MM/dd/yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            }
            // Only the whole-hour part of the offset is appended, so an offset of +1:00 gives "
            // (UTC+1)" and +5:30 gives " (UTC+5)".
            if (i.ValShowTimeZone)
            {
                DateTime utcNow = DateTime.UtcNow;
                TimeSpan utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(utcNow.ToLocalTime());
                temp += string.Format(" (UTC+{0})", utcOffset.Hours);
            }
            if (i.UseTitle)
            {
                temp = titlePrefix + temp;
            }

            return (true, new FontItem(EmbededFonts.Get_Default(), i.FontSize, i.FontStyle_Bold, i.FontStyle_Oblique), temp, i.EnableWordWrapping, i.WordWrapLimit);
        }

        static void WrapAndAddLine(List<(string Text, FontItem font)> result, (bool add, FontItem font, string text, bool wrap, int wrapLimit) textLine)
        {
            // Wrapping happens only when it is enabled and the limit is positive. Otherwise the
            // text is added as a single line of any length.
            if (textLine.wrap && textLine.wrapLimit > 0)
            {
                foreach (var l in WrapLine(textLine.text, textLine.wrapLimit))
                {
                    result.Add((l, textLine.font));
                }

                return;
            }

            result.Add((textLine.text, textLine.font));
        }
        /// <summary>
        /// Breaks at the first whitespace at or after position wrapLimit-1, keeping that whitespace
        /// at the end of the piece. For "alpha beta gamma" with limit 6, "alpha " is split off.
        /// "beta gamma" has no whitespace from index 5 on, so it is kept whole even though it is
        /// longer than the limit.
        /// </summary>
        static List<string> WrapLine(string text, int wrapLimit)
        {
            var result = new List<string>();
            var src = text.AsSpan();
            while (src.Length > wrapLimit)
            {

                // The scan starts at the last position allowed by the limit and moves right until
                // it finds whitespace.
                int to = wrapLimit - 1;
                while (to < src.Length && !char.IsWhiteSpace(src[to]))
                {
                    ++to;
                }

                // With no whitespace left, the whole remainder becomes the last piece, so a single
                // long word is never cut.
                if (to >= src.Length)
                {
                    result.Add(src.ToString());
                    src = Span<char>.Empty;
                    break;
                }

                result.Add(src.Slice(0, to + 1).ToString());

                // When the break is the last character, nothing is left, and the loop ends with an
                // empty span.
                src = to + 1 < src.Length ? src.Slice(to + 1) : ReadOnlySpan<char>.Empty;
            }

            if (src.Length > 0)
            {
                result.Add(src.ToString());
            }

            return result;
        }
    }
}
