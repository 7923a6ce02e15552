/*
 * Shows CAdES signature validation results as a list of signatures with a detail panel for the
 * selected one. SetData fills the display list and a parallel private list from the model, in the
 * same order. Each list entry carries its position, and the selection command uses that position
 * to copy the matching source item into a new SignatureDetail.
 */
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Models.Controls.SignatureValidation;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls.SignatureValidation
{
    public class ValidationControl_Cades_ViewModel : ViewModel.New.CustomBaseViewModel
    {
        /// <summary>
        /// Kept in the same order as Form_SingnatureListInfo, so an entry's Index is also its
        /// position here. Both lists are cleared and refilled only together in SetData.
        /// </summary>
        List<ValidationControl_Cades_Model_SignItem> _source = new List<ValidationControl_Cades_Model_SignItem>();

        public ValidationControl_Cades_ViewModel() { InitCommands(); }

        SignatureDetail _formSignatureDetailData = new SignatureDetail();
        public SignatureDetail FormSignatureDetailData
        {
            get => _formSignatureDetailData;
            set { _formSignatureDetailData = value; OnPropertyChanged("FormSignatureDetailData"); }
        }

        ObservableCollection<SignatureList_ItemInfo> _form_SingnatureListInfo = new ObservableCollection<SignatureList_ItemInfo>();
        public ObservableCollection<SignatureList_ItemInfo> Form_SingnatureListInfo
        {
            get => _form_SingnatureListInfo;
            set { _form_SingnatureListInfo = value; OnPropertyChanged("Form_SingnatureListInfo"); }
        }

        SignatureList_ItemInfo _form_SingnatureListInfo_Selected = null;
        public SignatureList_ItemInfo Form_SingnatureListInfo_Selected
        {
            get => _form_SingnatureListInfo_Selected;
            set { _form_SingnatureListInfo_Selected = value; OnPropertyChanged("Form_SingnatureListInfo_Selected"); }
        }

        public System.Windows.Input.ICommand Command_ListInfo_Changed { get; private set; }

        /// <summary>
        /// Clears both lists and rebuilds them, rather than replacing the collection, so the view's
        /// existing binding stays attached. For example, with three items the second item gets
        /// Index 1 and is stored at _source[1].
        /// </summary>
        public void SetData(ValidationControl_Cades_Model model)
        {
            Form_SingnatureListInfo.Clear();
            _source.Clear();
            for (int i = 0; i < model.Items.Length; i++)
            {
                ValidationControl_Cades_Model_SignItem item = model.Items[i];
                SignatureList_ItemInfo info = new SignatureList_ItemInfo { Title = item.Title, Valid = item.Valid, Index = i };
                Form_SingnatureListInfo.Add(info);
                _source.Add(item);
            }
        }

        void InitCommands()
        {
            Command_ListInfo_Changed = new RelayCommand(Command_ListInfo_Changed_Action);
        }
        void Form_SignatureDetail_Refresh()
        {
            OnPropertyChanged("FormSignatureDetailData");
        }
        /// <summary>
        /// Without a selection the index is -1, and the detail is reset to an empty SignatureDetail
        /// instead of keeping the previous signature's data.
        /// </summary>
        private void Command_ListInfo_Changed_Action()
        {
            int _index = Form_SingnatureListInfo_Selected == null ? -1 : Form_SingnatureListInfo_Selected.Index;
            // The backing field is assigned directly so the property setter does not raise its
            // change event here. The single notification comes after all fields are copied.
            _formSignatureDetailData = new SignatureDetail();
            if (_index >= 0)
            {
                ValidationControl_Cades_Model_SignItem signData = _source[_index];
                _formSignatureDetailData.DetailValidation = signData.DetailValidation;
                _formSignatureDetailData.ValidState = signData.ValidState;
                _formSignatureDetailData.CertType = signData.CertType;
                _formSignatureDetailData.Subject = signData.Subject;
                _formSignatureDetailData.Qualified = signData.Qualified;
                _formSignatureDetailData.SubjectHasPseudonym = signData.SubjectHasPseudonym;
                _formSignatureDetailData.ValidReason = signData.ValidReason;
                _formSignatureDetailData.ValidState = signData.ValidState;
            }
            Form_SignatureDetail_Refresh();
        }

        /// <summary>
        /// One row of the signature list. Index links the row back to its source item.
        /// </summary>
        public class SignatureList_ItemInfo
        {
            public string Title { get; set; }
            public bool Valid { get; set; }
            public int Index { get; set; }
        }

        /// <summary>
        /// Flat view of one signature's validation result, rebuilt on each selection change.
        /// </summary>
        public class SignatureDetail
        {
            public string Subject { get; set; }
            public bool SubjectHasPseudonym { get; set; }
            public string Qualified { get; set; }
            public string ValidState { get; set; }
            public string ValidReason { get; set; }
            public string CertType { get; set; }
            public string DetailValidation { get; set; }
        }
    }
}
