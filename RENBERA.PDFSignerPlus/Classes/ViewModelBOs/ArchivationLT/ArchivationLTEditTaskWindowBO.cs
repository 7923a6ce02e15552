/*
 * Moves one archivation task between its database row and the edit window's view model. Load fills
 * the form from the row. Save reads the row again, overwrites the fields the form edits and
 * updates it within one transaction. LoadProfilesCombo and LoadTSPsCombo must run before Load,
 * because SetProfile and SetTSP select items by looking up their Guid keys in those lists. A
 * stored certificate password is never shown: the form only learns that one exists, and Save
 * replaces it only when a new one is typed.
 */
using RENBERA.PDFSignerPlus.Classes.Other;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileManipulators;
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings;
using RENBERA.PDFSignerPlus.Classes.Tools;
using RENBERA.PDFSignerPlus.ViewModel.Windows.ArchivationLT;
using RENBERA.PDFSignerPlus.WPFHelpers;
using RENBERA.PDFSignerPlus.WPFHelpers.DataSources;
using RENBERA.SQLiteDatabase;
using RENBERA.SQLiteDatabase.Helpers;
using RENBERA.SQLiteDatabase.Layer;
using RENBERA.SQLiteDatabase.Layer.BO;
using RENBERA.SQLiteDatabase.Layer.VO.ArchivationTasks;
using System;
using System.Data;
using System.Linq;

namespace RENBERA.PDFSignerPlus.Classes.ViewModelBOs.ArchivationLT
{
    static class ArchivationLTEditTaskWindowBO
    {
        public static void Load(ArchivationLTEditTaskWindow_ViewModel viewModel, long taskId)
        {
            using (DBContext dbContext = SQLiteContextFactory.CreateWithTransact(IsolationLevel.ReadCommitted))
            {
                ArchivationTaskVO data = ArchivationTaskBO.Get(dbContext, taskId, dbContext.Trans);

                //base props
                viewModel.FormModel_InputFolder.Value = data.InputFolder;
                viewModel.FormModel_OutputFolder.Value = data.OutputFolder;
                viewModel.FormModel_ErrorFolder.Value = data.ErrorFolder;
                viewModel.FormModel_Title.Value = data.Title;
                viewModel.FormModel_IsActive.Value = data.IsActive;

                //DTSa
                viewModel.FormModel_DocumentTimestamp_Enable.Value = data.DocumentTimestamp_Enable;
                // The disable field is kept as the inverse of the stored flag, and Save reads back
                // only the enable field.
                viewModel.FormModel_DocumentTimestamp_Disable.Value = !data.DocumentTimestamp_Enable;

                //podepsat před archivací
                viewModel.FormModel_SignBeforeArchivation.SignBeforeArchivation_UseCertPath.Value = data.SignBeforeArchivation_UseCertPath;
                viewModel.FormModel_SignBeforeArchivation.SignBeforeArchivation_UseFromCertStore.Value = data.SignBeforeArchivation_UseFromCertStore;
                viewModel.FormModel_SignBeforeArchivation.CertPath.Value = data.SignBeforeArchivation_CertPath;
                viewModel.FormModel_SignBeforeArchivation.Enable.Value = data.SignBeforeArchivation_Enable;
                viewModel.FormModel_SignBeforeArchivation.Store_FingerPrint_SHA256.Value = data.SignBeforeArchivation_Store_CertFingerPrint_SHA256;
                SetCertName(viewModel, data.SignBeforeArchivation_Store_CertFingerPrint_SHA256);
                // The password box is cleared instead of being filled. HasCertPASSSet only reports
                // whether an encrypted password is stored.
                viewModel.FormModel_SignBeforeArchivation.CertPASS.Value.Clear();
                viewModel.FormModel_SignBeforeArchivation.HasCertPASSSet.Value = !string.IsNullOrEmpty(data.SignBeforeArchivation_CertPASS);
                SetProfile(viewModel, data.SignBeforeArchivation_ProfileId);

                //TSP client
                SetTSP(viewModel, Convertors.StringToNullGuid(data.TSPId));
            }
        }

        /// <summary>
        /// Finds the certificate in the store by its SHA-256 fingerprint and shows its subject as
        /// the name. With an empty fingerprint or no match, Store_CertName keeps its previous
        /// value. The returned certificate is disposed either way.
        /// </summary>
        public static void SetCertName(ArchivationLTEditTaskWindow_ViewModel viewModel, string certFingerprint)
        {
            if (!string.IsNullOrEmpty(certFingerprint))
            {
                RENBERA.Signing.OldAPI_Certificate cert = RENBERA.Signing.CertificateStorageReader.GetCert_BySHA256(certFingerprint);
                if (cert != RENBERA.Signing.OldAPI_Certificate.Null)
                {
                    viewModel.FormModel_SignBeforeArchivation.Store_CertName.Value = RENBERA.Signing.Tools.CertHelper.Get_IssuerOrSubjectString(cert.Cert.SubjectName);
                }
                cert.Dispose();
            }
        }

        /// <summary>
        /// A string that is not a Guid, such as an empty one, leaves the selection as it is. A
        /// valid Guid with no matching combo item sets the selection to null.
        /// </summary>
        static void SetProfile(ArchivationLTEditTaskWindow_ViewModel viewModel, string profileIdStr)
        {
            Guid profileId;
            if (Guid.TryParse(profileIdStr, out profileId))
            {
                var item = viewModel.FormModel_SignBeforeArchivation.Profile_SourceData.FirstOrDefault(x => x.Key == profileId);
                viewModel.FormModel_SignBeforeArchivation.Profile_SelectedItem.Value = item; //select item
            }
        }

        /// <summary>
        /// With no id the selection stays as it is. An id that is missing from
        /// FormModel_TSP_SourceData selects null.
        /// </summary>
        static void SetTSP(ArchivationLTEditTaskWindow_ViewModel viewModel, Guid? tspId)
        {
            if (tspId.HasValue)
            {
                var item = viewModel.FormModel_TSP_SourceData.FirstOrDefault(x => x.Key == tspId.Value);
                viewModel.FormModel_TSP_SelectedItem.Value = item; //select item
            }
        }

        /// <summary>
        /// Appends to the source list without clearing it, so calling this twice lists every
        /// profile twice. Each tuple is (name, id).
        /// </summary>
        public static void LoadProfilesCombo(ArchivationLTEditTaskWindow_ViewModel viewModel)
        {
            PAdESManipulator manipulator = ProfileSettings.Current.PAdESManipulator;
            foreach (var item in manipulator.Get_Profiles())
            {
                viewModel.FormModel_SignBeforeArchivation.Profile_SourceData.Add(
                    new WpfComboSourceItem<Guid>(item.Item2 /*profile id*/, item.Item1 /*profile name*/));
            }
        }

        /// <summary>
        /// Works like LoadProfilesCombo: the tuples are (name, id) and items are appended.
        /// </summary>
        public static void LoadTSPsCombo(ArchivationLTEditTaskWindow_ViewModel viewModel)
        {
            foreach (var item in TSPSettings.Current.Get_TSPs())
            {
                viewModel.FormModel_TSP_SourceData.Add(new WpfComboSourceItem<Guid>(item.Item2, item.Item1));
            }
        }

        /// <summary>
        /// Overwrites only the fields the form edits. IsActive and CreateDateUtc keep the values
        /// read from the row.
        /// </summary>
        public static void Save(ArchivationLTEditTaskWindow_ViewModel viewModel, long taskId)
        {
            using (DBContext dbContext = SQLiteContextFactory.Create(true /*open*/))
            using (IDbTransaction tran = dbContext.db.BeginTransaction(IsolationLevel.ReadCommitted))
            {
                ArchivationTaskVO data = ArchivationTaskBO.Get(dbContext, taskId, tran);

                //base props
                data.InputFolder = viewModel.FormModel_InputFolder.Value;
                data.OutputFolder = viewModel.FormModel_OutputFolder.Value;
                data.ErrorFolder = viewModel.FormModel_ErrorFolder.Value;
                data.Title = viewModel.FormModel_Title.Value;

                //podepsat před archivací
                System.Security.SecureString certPass = viewModel.FormModel_SignBeforeArchivation.CertPASS.Value;
                // An empty password box keeps the stored password, so this path never clears it. A
                // typed password is encrypted with SecureIt before it is stored.
                if (certPass.Length > 0)
                    data.SignBeforeArchivation_CertPASS = SecureIt.EncryptString(certPass);
                data.SignBeforeArchivation_CertPath = viewModel.FormModel_SignBeforeArchivation.CertPath.Value;
                data.SignBeforeArchivation_Enable = viewModel.FormModel_SignBeforeArchivation.Enable.Value;
                data.SignBeforeArchivation_Store_CertFingerPrint_SHA256 = viewModel.FormModel_SignBeforeArchivation.Store_FingerPrint_SHA256.Value;
                data.SignBeforeArchivation_UseCertPath = viewModel.FormModel_SignBeforeArchivation.SignBeforeArchivation_UseCertPath.Value;
                data.SignBeforeArchivation_UseFromCertStore = viewModel.FormModel_SignBeforeArchivation.SignBeforeArchivation_UseFromCertStore.Value;
                //profile
                var selectedProfile = viewModel.FormModel_SignBeforeArchivation.Profile_SelectedItem;
                // The profile and TSP ids are written only when an item is selected. With no
                // selection, the stored ids stay as they were.
                if (selectedProfile.Value != null)
                    data.SignBeforeArchivation_ProfileId = selectedProfile.Value.Key.ToString();
                //tsp 
                if (viewModel.FormModel_TSP_SelectedItem.Value != null)
                    data.TSPId = viewModel.FormModel_TSP_SelectedItem.Value.Key.ToString();

                //document timestamp
                data.DocumentTimestamp_Enable = viewModel.FormModel_DocumentTimestamp_Enable.Value;

                //update
                ArchivationTaskBO.Update(dbContext, data, tran);
                // Nothing is committed until this call. An exception before it leaves the
                // transaction uncommitted when it is disposed.
                tran.Commit();
            }
        }
    }
}
