using log4net;
using nsoftware.SecureBlackbox;
using System;
using System.Net.Http;

namespace RENBERA.PDFSignerPlus.Classes.ManageLicences
{
    /// <summary>
    /// A snapshot returned by Get_ValidityInfo. The trial checks read DateTime.Now on every call.
    /// </summary>
    public class LicenceValidityInfo {
        /// <summary>
        /// Je aplikace v trialu / jedná se o plnou verzi
        /// </summary>
        public bool IsTrial;
        /// <summary>
        /// Je aplikace licencovaná / Isvalid znamená že validity data platí, nemvěděno co se tím myslí.
        /// </summary>
        public bool IsValid;
        /// <summary>
        /// Je tato licence kompatibilní s aplikací
        /// </summary>
        public bool IsCompatibleWithApp;
        
        /// <summary>
        /// Datum vypršení licence v odpádu že se jedná o plnou verzi
        /// </summary>
        public DateTime? LicenceDateExpire;
        /// <summary>
        /// V případě že se jedná o verzi trial tak toto udává datum vypršení verze trial
        /// </summary>
        public DateTime TrialDateExpire;
        /// <summary>
        /// Typ licence - v případě že je zadaná licence nebo existuje trial. V odpádě že jsou obě podmínky nesplněné tak licencetype je NONE
        /// </summary>
        public eLicenceType LicenceType;
        /// <summary>
        /// Trial je to vypršený
        /// </summary>
        public bool Get_IsTrialExpired() {
            // Only dates are compared, so a trial expiring 10 March at 09:00 still allows signing
            // until the end of 10 March.
            return DateTime.Now.Date > TrialDateExpire.Date;
        }
        /// <summary>
        /// Trial je to ještě nevypršený / poslední povolený den trialu
        /// </summary>
        public bool Get_IsNotTrialExpired() {
            return !(DateTime.Now.Date > TrialDateExpire.Date);
        }
        /// <summary>
        /// Závazné na povolení možnosti podepisování
        /// </summary>
        public bool Get_AllowSignning() {
            // A trial is judged only by its date, and a licence only by IsValid together with
            // IsCompatibleWithApp.
            if(IsTrial) {
                if(Get_IsTrialExpired() == false)
                    return true;
            }
            else {
                //Valid licece je bez eventuálni vypršení licence.
                if(IsValid && IsCompatibleWithApp)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// V rámci dialogu obchodu.
        /// V odpádě že je to trial, ale není povoleno podepisování - tak je tam uveden typ.
        /// Odpádě že je trial - tak vratí true pokud trial typ existuje 
        /// </summary>
        public bool IsLicenceType(eLicenceType licenceType) {
            // A trial matches only None. A licence that is not both valid and compatible also
            // matches only None.
            if(this.IsTrial) {
                return licenceType == eLicenceType.None;
            }
            if((this.IsValid && this.IsCompatibleWithApp)) {
                return this.LicenceType == licenceType;
            }

            return licenceType == eLicenceType.None;
        }
        /// <summary>
        /// V rámci dialogu obchodu.
        /// V odpádě že je to trial, ale není povoleno podepisování - tak je tam uveden typ.
        /// Odpádě že je trial - tak vratí true pokud trial typ existuje 
        /// </summary>
        public bool IsLicenceType(eLicenceType licenceType, eLicenceType licenceType2) {
            // True if either type matches under the single-type rules.
            return IsLicenceType(licenceType) || IsLicenceType(licenceType2);
        }
        /// <summary>
        /// V rámci dialogu obchodu.
        /// V odpádě že je to trial, ale není povoleno podepisování - tak je tam uveden typ.
        /// Odpádě že je trial - tak vratí true pokud trial typ existuje 
        /// </summary>
        public bool IsLicenceType(eLicenceType licenceType, eLicenceType licenceType2, eLicenceType licenceType3) {
            return IsLicenceType(licenceType) || IsLicenceType(licenceType2) || IsLicenceType(licenceType3);
        }
    }
}
