using System;
using System.Diagnostics;
using RENBERA.PDFSignerPlus.Classes.ManageLicences;
using SimpleInjector;

namespace RENBERA.PDFSignerPlus {
    internal static class SimpleInjectorConfiguration {
        private static Container container;

        public static IServiceProvider ServiceProvider { get; private set; }

        private static bool _isConditionalDebug;

        [Conditional("DEBUG")]
        private static void Set_disableAutoCheckVersion() {
            _isConditionalDebug = true;
        }

        /// <summary>
        /// Init must run first; before that the container is null.
        /// </summary>
        public static T GetInstance<T>() where T : class {
            return container.GetInstance<T>();
        }

        public static void Init() {
            container = new Container();
            container.Register(typeof(ISettingsAppFeatures), () => {
                var features = new SettingsAppFeatures()
                    .Set(RENBERA.PDFSignerPlus.Enums.eFeatureType.MainHeader_ShowTabButtons)
                    .Set(RENBERA.PDFSignerPlus.Enums.eFeatureType.MainWindow_HideTabs);

                if (features.HasFeature(RENBERA.PDFSignerPlus.Enums.eFeatureType.MainHeader_ShowButtons) ||
                    features.HasFeature(RENBERA.PDFSignerPlus.Enums.eFeatureType.MainHeader_ShowTabButtons)) {
                    features.Set(RENBERA.PDFSignerPlus.Enums.eFeatureType.NewValidationMode);
                }

                // Resolved only when the features are built, so registering ILicenceManager below
                // still works.
                var licenceManager = container.GetInstance<ILicenceManager>();
                if (licenceManager.Get_ValidityInfo().LicenceType == eLicenceType.DebugAll) {
                    features.Set(RENBERA.PDFSignerPlus.Enums.eFeatureType.LT_Signatures);
                    features.Remove(RENBERA.PDFSignerPlus.Enums.eFeatureType.DisableAddImage_PDFVisibleSignature);
                }


                // Stays false unless Set_disableAutoCheckVersion runs, and calls to it are dropped
                // outside DEBUG builds.
                if (_isConditionalDebug) {
                    features.Set(RENBERA.PDFSignerPlus.Enums.eFeatureType.DisableCheckNewVersion);
                }

                return features;
            }, Lifestyle.Singleton);

            container.Register(typeof(ILicenceManager), () => {
                return new LicenceManager();
            }, Lifestyle.Singleton);
            // Verification is done explicitly below instead of on first resolution.
            container.Options.EnableAutoVerification = false;
            container.Verify();

            // Published only after Verify succeeds; Container itself implements IServiceProvider.
            ServiceProvider = container;
        }
    }
}
