using System.Linq;

namespace RENBERA.Signing.PDF.Settings
{
    /// <summary>
    /// Vzhled viditelného podpisu.
    /// </summary>
    public class SignLook
    {
        /// <summary>
        /// Centred and BackgroundUnder are aliases of Background, and OnLeft and OnRight are
        /// aliases of Left and Right. Each alias has the same value as its target, so any switch or
        /// comparison on the target also covers it.
        /// </summary>
        public enum eImagePosition
        {
            None,
            Background,
            Centred = Background,
            Top,
            Down,
            Left,
            Right,
            BackgroundOver,
            Both,
            WholeSignature,
            BackgroundUnder = Background,
            OnLeft = Left,
            OnRight = Right
        }

        public bool Visibility;
        public string BackgroundImageFile;
        public eImagePosition BackgroundImageFilePosition;
        public SignLook_Page Pages = new SignLook_Page();
        public SignLook_Position Position = new SignLook_Position();
        /// <summary>
        /// Starts empty rather than null, so the copy constructor and the Any() checks in Set_Fonts
        /// work on a freshly created instance.
        /// </summary>
        public SignLook_Text[] Texts = [];

        public SignLook()
        {
        }

        /// <summary>
        /// Copy constructor. Pages, Position and every Texts item get their own shallow copies, so
        /// editing the copy's nested objects does not change the source. Strings are shared, and
        /// data.Texts must not be null.
        /// </summary>
        public SignLook(SignLook data)
        {
            Visibility = data.Visibility;
            BackgroundImageFile = data.BackgroundImageFile;
            BackgroundImageFilePosition = data.BackgroundImageFilePosition;
            Pages = (SignLook_Page)data.Pages.MemberwiseCopy();
            Position = (SignLook_Position)data.Position.MemberwiseCopy();
            Texts = data.Texts.Select(x => (SignLook_Text)x.MemberwiseCopy()).ToArray();
        }
    }

    public class SignLook_Page
    {
        public bool FirstPage;
        public bool LastPage;
        public bool CustomPages;
        /// <summary>
        /// Např. "1,3,5-7".
        /// </summary>
        public string CustomPageValues;

        internal object MemberwiseCopy()
        {
            return MemberwiseClone();
        }
    }

    public class SignLook_Position
    {
        public enum RelativeCorner
        {
            LeftTop,
            RightTop,
            LeftBottom,
            RightBottom
        }

        public bool AutomaticHeight;
        public bool AutomaticWidth;
        public double WidthMM;
        public double HeightMM;
        public double RelativePositionXMM;
        public double RelativePositionYMM;
        public RelativeCorner PositionRelativeTo;

        internal object MemberwiseCopy()
        {
            return MemberwiseClone();
        }
    }

    public class SignLook_Text
    {
        public enum eKey
        {
            Title,
            CN,
            Organization,
            Time,
            Algorithm,
            Any
        }

        public enum eTimeFormatLanguage
        {
            CZ,
            En_GB
        }

        public eKey Key;
        public string CustomText;
        /// <summary>
        /// Default font size used when a text entry does not set its own.
        /// </summary>
        public int FontSize = 10;
        /// <summary>
        /// U času (eKey.Time) je to eTimeFormatLanguage.
        /// </summary>
        public int EnumVal;
        public bool UseTitle;
        public bool ValShowTimeZone;
        public bool EnableWordWrapping;
        public int WordWrapLimit;
        public bool FontStyle_Bold;
        public bool FontStyle_Oblique;

        internal object MemberwiseCopy()
        {
            return MemberwiseClone();
        }
    }
}
