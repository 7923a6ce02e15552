using System.Collections.Generic;
using System.Linq;
using RENBERA.PDFSignerPlus.Enums;

namespace RENBERA.PDFSignerPlus {
	class SettingsAppFeatures : ISettingsAppFeatures {
		
		HashSet<eFeatureType> _features = new HashSet<eFeatureType>();

		public bool HasFeature( eFeatureType type ) {
			return this._features.Contains( type );
		}

		/// <summary>
		/// Returns this for chaining; adding a present feature or removing an absent one changes
		/// nothing.
		/// </summary>
		public SettingsAppFeatures Set( eFeatureType type ) {
			this._features.Add( type );
			return this;
		}

		public SettingsAppFeatures Remove( eFeatureType type ) {
			this._features.Remove( type );
			return this;
		}

	}
}
