/*
 * Contract answering whether the settings include a given eFeatureType feature.
 */
using RENBERA.PDFSignerPlus.Enums;

namespace RENBERA.PDFSignerPlus
{
    internal interface ISettingsAppFeatures
    {
        bool HasFeature(eFeatureType type);
    }
}
