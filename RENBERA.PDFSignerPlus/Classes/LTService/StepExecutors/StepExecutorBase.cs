/*
 * Shared helpers for step executors: a fake-mode flag, an existence check that fails permanently,
 * random file names and the validity end of a signed PDF.
 */
using System;
using System.IO;
using RENBERA.Shared.Helpers;
using RENBERA.Signing.Logs;
using RENBERA.Signing.PDF;
using RENBERA.Signing.PDF.Logs;
using RENBERA.Signing.PDF.Settings;

namespace RENBERA.PDFSignerPlus.Classes.LTService.StepExecutors
{
    internal abstract class StepExecutorBase
    {
        private bool _isFakeMode;
        public StepExecutorBase(bool fakeMode)
        {
            _isFakeMode = fakeMode;
        }

        protected void CheckExistenceFile(string fullName)
        {
            // A missing file throws StepPermanentException, which the executors turn into a
            // permanent error result.
            if (File.Exists(fullName)) return;

            throw new StepPermanentException("File \"" + fullName + "\"not exist");
        }

        static RENBERA.Shared.Helpers.RandString _rndStr;
        static StepExecutorBase()
        {
            // A single generator shared by all executors, seeded from the clock ticks truncated to
            // int.
            _rndStr = new RandString("abcdefghijklmnopqrstuvwxyz123456789", (int)DateTime.Now.Ticks);
        }
        protected string Get_RandSuffixFilename(string name, int countRand, string ext)
        {
            return name + _rndStr.Generate(countRand) + ext;
        }

        /// <summary>
        /// Keeps the base name trimmed by Prefix(20), then adds 6 random characters and the
        /// original extension. For example, "invoice.pdf" becomes something like
        /// "invoicek3xmab.pdf".
        /// </summary>
        protected string Get_NewFileName_BaseOn(string fileName)
        {
            return Get_RandSuffixFilename(Path.GetFileNameWithoutExtension(fileName).Prefix(20), 6, Path.GetExtension(fileName));
        }

        /// <summary>
        /// Returns null on any failure. The check uses settings where only OCSP is mandatory, the
        /// current local time and a zero TimeSpan.
        /// </summary>
        public static DateTime? Get_DocumentValidToDate(string fullFileName)
        {
            DateTime? returnValue = null;
            try
            {
                SignSettings signSettings = new SignSettings();

                signSettings.OcspCrlSettings.Init_MandatoryOCSPOnly();

                CertValidationLog certValidationLog = new CertValidationLog();

                PDFLog pdfLog = new PDFLog();

                PDFSign pdfSign = new PDFSign(signSettings, pdfLog, certValidationLog);

                returnValue = pdfSign.Get_ValidTo_DateTime(fullFileName, DateTime.Now, TimeSpan.Zero);
            }
            catch  {  }


            return returnValue;
        }
        public bool IsFakeMode { get => _isFakeMode; }
        public bool IsNotFakeMode { get => !_isFakeMode; }
    }
}
