/*
 * A row in a list of signing profiles. It holds the profile's format type, id, name, note, display
 * and deletion flags, and last update time. IsActiveProfile is the only PropertyModelView member,
 * and it is created with each instance.
 */
using System;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.ProfileSettings
{
    public class ProfileListItem
    {
        /// <summary>
        /// Each format is given an explicit integer value, from 0 to 5.
        /// </summary>
        public enum ProfileType : int
        {
            CAdES = 0,
            PAdES = 1,
            XAdES = 2,
            ASIC = 3,
            ABOK = 4,
            ZPMZ = 5,
        }

        public ProfileType Type { get; set; }
        public Guid ProfileId { get; set; }
        public string Name { get; set; }
        public string Note { get; set; }

        public bool IsDefault { get; set; }
        public bool AllowDelete { get; set; }
        public bool ShowGreyLine { get; set; }
        public bool EnableCheckbox { get; set; }
        public bool ProfileCreateAsDefault { get; set; }
        public DateTime LastUpdateTimestamp { get; set; }

        public PropertyModelView<bool> IsActiveProfile { get; set; } = new PropertyModelView<bool>();
    }
}
