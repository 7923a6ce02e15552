/*
 * Describes how a visible PAdES signature is placed and drawn: which pages, the box position and
 * size in millimetres, text rows of SignLook_Text, wrapping, and a background image. Clone builds
 * a fresh object graph. Fill_From copies values into the existing nested Pages and Position
 * objects and replaces the Texts array, so references held to Pages or Position stay valid after
 * Fill_From. Json.NET runs the parameterless constructor before setting members, so constructor
 * defaults survive keys that are missing from the JSON.
 */
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileVOs;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Linq;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES
{
    public class SignLook
    {
        [JsonProperty(PropertyName = "Visibility")]
        public bool Visibility;

        [JsonProperty(PropertyName = "Pages")]
        public SignLook_Pages Pages { get; set; }

        [JsonProperty(PropertyName = "Position")]
        public SignLook_Position Position { get; set; }

        /// <summary>
        /// Clone and Fill_From clone every element, so a null entry in this array makes them throw
        /// NullReferenceException.
        /// </summary>
        [JsonProperty(PropertyName = "Texts")]
        public SignLook_Text[] Texts;

        [JsonProperty(PropertyName = "Texts_EnableTextWrap")]
        public bool Texts_EnableTextWrap { get; set; }

        /// <summary>
        /// The constructor sets this to 30, and JSON without this key keeps 30.
        /// </summary>
        [JsonProperty(PropertyName = "Texts_TextWrapRowLimit")]
        public int Texts_TextWrapRowLimit { get; set; }

        [JsonProperty(PropertyName = "BackgroundImageFile")]
        public string BackgroundImageFile;

        [JsonProperty(PropertyName = "BackgroundImageFile_Position")]
        public eImagePosition BackgroundImagePosition;

        /// <summary>
        /// Unless the serializer is set up with a string enum converter, these values are stored by
        /// number, from None = 0 to Right = 5. Reordering members would change what stored profiles
        /// mean. None is also the value when the key is missing.
        /// </summary>
        public enum eImagePosition
        {
            None,
            Background,
            Top,
            Down,
            Left,
            Right
        }

        public SignLook()
        {
            this.Pages = new SignLook_Pages();
            this.Position = new SignLook_Position();
            // An empty array rather than null, so Clone and Fill_From can enumerate Texts without
            // a null check.
            this.Texts = new SignLook_Text[0];
            this.Texts_EnableTextWrap = true;
            this.Texts_TextWrapRowLimit = 30;
        }

        public SignLook Clone()
        {
            return new SignLook()
            {
                Visibility = Visibility,
                Pages = Pages.Clone(),
                Position = Position.Clone(),
                Texts = Texts.Select(x => x.Clone()).ToArray(),
                BackgroundImageFile = BackgroundImageFile,
                BackgroundImagePosition = BackgroundImagePosition,
                Texts_EnableTextWrap = Texts_EnableTextWrap,
                Texts_TextWrapRowLimit = Texts_TextWrapRowLimit
            };
        }


        public void Fill_From(SignLook data)
        {
            this.Visibility = data.Visibility;
            this.Pages.Fill_From(data.Pages);
            this.Position.Fill_From(data.Position);
            // Texts is replaced by clones rather than shared, so later edits to data's text rows
            // do not reach this object.
            this.Texts = data.Texts.Select(x => x.Clone()).ToArray();
            this.Texts_EnableTextWrap = data.Texts_EnableTextWrap;
            this.Texts_TextWrapRowLimit = data.Texts_TextWrapRowLimit;
            this.BackgroundImageFile = data.BackgroundImageFile;
            this.BackgroundImagePosition = data.BackgroundImagePosition;
        }
    }

    /// <summary>
    /// Unlike the ProfileVOs version, the constructor leaves FirstPage false, so a new instance has
    /// all three page flags false.
    /// </summary>
    public class SignLook_Pages
    {
        [JsonProperty(PropertyName = "FirstPage")]
        public bool FirstPage;
        [JsonProperty(PropertyName = "LastPage")]
        public bool LastPage;
        [JsonProperty(PropertyName = "CustomPages")]
        public bool CustomPages;
        /// <summary>
        /// Stored and copied as raw text; nothing here parses or validates it.
        /// </summary>
        [JsonProperty(PropertyName = "CustomPagesValues")]
        public string CustomPagesValues;


        public SignLook_Pages()
        {
        }

        public SignLook_Pages Clone()
        {
            return new SignLook_Pages()
            {
                FirstPage = this.FirstPage,
                LastPage = this.LastPage,
                CustomPages = this.CustomPages,
                CustomPagesValues = this.CustomPagesValues,
            };
        }

        public void Fill_From(SignLook_Pages data)
        {
            this.FirstPage = data.FirstPage;
            this.LastPage = data.LastPage;
            this.CustomPages = data.CustomPages;
            this.CustomPagesValues = data.CustomPagesValues;
        }
    }

    public class SignLook_Position
    {
        /// <summary>
        /// The document dimensions are whole millimetres, while the box size and offsets below are
        /// double.
        /// </summary>
        [JsonProperty(PropertyName = "DocumentDimensionWidthMM")]
        public int DocumentDimension_WidthMM;

        [JsonProperty(PropertyName = "DocumentDimensionHeightMM")]
        public int DocumentDimension_HeightMM;

        /// <summary>
        /// The constructor sets LeftBottom, which is 2 when stored by number.
        /// </summary>
        [JsonProperty(PropertyName = "PositionRelativeTo")]
        public RelativeCorner PositionRelativeTo;

        [JsonProperty(PropertyName = "WidthMM")]
        public double WidthMM;

        [JsonProperty(PropertyName = "HeightMM")]
        public double HeightMM;

        [JsonProperty(PropertyName = "RelativePositionXMM")]
        public double RelativePositionXMM;

        [JsonProperty(PropertyName = "RelativePositionYMM")]
        public double RelativePositionYMM;

        /// <summary>
        /// The constructor sets both flags to true, so a profile read without them keeps both true.
        /// </summary>
        [JsonProperty(PropertyName = "AutomaticHeight")]
        public bool AutomaticHeight;

        [JsonProperty(PropertyName = "AutomaticWidth")]
        public bool AutomaticWidth;


        public SignLook_Position()
        {
            this.PositionRelativeTo = SignLook_Position.RelativeCorner.LeftBottom;
            this.AutomaticHeight = true;
            this.AutomaticWidth = true;
        }

        /// <summary>
        /// A field-by-field copy. Every member is a value type, so the copy is fully independent.
        /// </summary>
        public SignLook_Position Clone()
        {
            return new SignLook_Position()
            {
                AutomaticHeight = this.AutomaticHeight,
                AutomaticWidth = this.AutomaticWidth,
                HeightMM = this.HeightMM,
                PositionRelativeTo = this.PositionRelativeTo,
                RelativePositionXMM = this.RelativePositionXMM,
                RelativePositionYMM = this.RelativePositionYMM,
                WidthMM = this.WidthMM,
                DocumentDimension_WidthMM = this.DocumentDimension_WidthMM,
                DocumentDimension_HeightMM = this.DocumentDimension_HeightMM
            };
        }

        public void Fill_From(SignLook_Position data)
        {
            this.AutomaticHeight = data.AutomaticHeight;
            this.AutomaticWidth = data.AutomaticWidth;
            this.HeightMM = data.HeightMM;
            this.PositionRelativeTo = data.PositionRelativeTo;
            this.RelativePositionXMM = data.RelativePositionXMM;
            this.RelativePositionYMM = data.RelativePositionYMM;
            this.WidthMM = data.WidthMM;
            this.DocumentDimension_HeightMM = data.DocumentDimension_HeightMM;
            this.DocumentDimension_WidthMM = data.DocumentDimension_WidthMM;
        }

        /// <summary>
        /// The same storage-by-number rule as eImagePosition applies: LeftTop = 0, RightTop = 1,
        /// LeftBottom = 2, RightBottom = 3.
        /// </summary>
        public enum RelativeCorner
        {
            LeftTop,
            RightTop,
            LeftBottom,
            RightBottom
        }
    }
}
