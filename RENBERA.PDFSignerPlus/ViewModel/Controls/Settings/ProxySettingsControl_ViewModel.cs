/*
 * Edits the proxy settings: the form is filled from the global settings store and written back to
 * it on save. The constructor fills the two authentication options and preselects the first. After
 * that, publicAPI_LoadData copies the stored values into the form, and Command_Save_Action turns
 * the form back into a ProxySettingsVO and saves it. Both calls run through
 * MethodCaller.Call_WithCatchExeption, which returns true on failure, so each caller inverts or
 * tests that result.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes.WPF;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.WPFHelpers.DataSources;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls.Settings
{
    class ProxySettingsControl_ViewModel : New.CustomBaseViewModel
    {
        public ICommand Command_Save { get; private set; }

        public PropertyModelView<ProxySettings> Form_ProxySettings { get; set; } = new PropertyModelView<ProxySettings>();
        public PropertyModelView<Boolean> Form_SaveSuccess { get; set; } = new PropertyModelView<Boolean>();

        /// <summary>
        /// Defaults apply until publicAPI_LoadData runs: the proxy is enabled and no authentication
        /// is selected. This also guarantees that AuthType_SelectedItem is never null when saving.
        /// </summary>
        public ProxySettingsControl_ViewModel()
        {
            Init_Commands();
            Form_ProxySettings.Value = new ProxySettings();
            Form_ProxySettings.Value.Enable.Value = true;
            // The combo keys are the enum values cast to int, so that saving can cast the selected
            // key straight back to eAuthType.
            Form_ProxySettings.Value.AuthType.Add(new WpfComboSourceItem<int>((int)Classes.GlobalSettings.VOs.ProxySettingsVO.eAuthType.NoAuth, "Bez authentizace"));
            Form_ProxySettings.Value.AuthType.Add(new WpfComboSourceItem<int>((int)Classes.GlobalSettings.VOs.ProxySettingsVO.eAuthType.BasicAuth, "Basic authentizace"));
            Form_ProxySettings.Value.AuthType_SelectedItem.Value = Form_ProxySettings.Value.AuthType[0];
        }
        private void Init_Commands()
        {
            Command_Save = new RelayCommand(Command_Save_Action);
        }

        /// <summary>
        /// Returns true when loading succeeded. On failure the error dialog has been shown, and the
        /// form may hold a partial mix of stored and default values.
        /// </summary>
        public bool publicAPI_LoadData()
        {
            bool callResult = MethodCaller.Call_WithCatchExeption(
                () =>
                {
                    Classes.GlobalSettings.VOs.ProxySettingsVO proxySettings = Classes.GlobalSettings.GlobalSettings.Current.Get_Proxy();
                    Form_ProxySettings.Value.UserName.Value = proxySettings.UserName;
                    Form_ProxySettings.Value.Password.Value = proxySettings.Password;
                    Form_ProxySettings.Value.Host.Value = proxySettings.Host;
                    Form_ProxySettings.Value.Port.Value = proxySettings.Port;
                    Form_ProxySettings.Value.Enable.Value = proxySettings.Enable;
                    int authMode = (int)proxySettings.AuthMode;
                    // Finds the combo entry whose key matches the stored mode. A stored mode
                    // without an entry falls back to the first option, which is no authentication.
                    WpfComboSourceItem<int> authTypeItem = Form_ProxySettings.Value.AuthType.FirstOrDefault(x => x.Key == authMode);
                    if (authTypeItem == null)
                    {
                        Form_ProxySettings.Value.AuthType_SelectedItem.Value = Form_ProxySettings.Value.AuthType[0];
                    }
                    else
                    {
                        Form_ProxySettings.Value.AuthType_SelectedItem.Value = authTypeItem;
                    }
                },
                true,
                "Nasala chyba během načítání"
            );
            return !callResult; //NOT, because if success it is false
        }

        /// <summary>
        /// Builds a fresh VO from every form field, so all stored proxy values are replaced
        /// together, and then persists the settings.
        /// </summary>
        void Command_Save_Action()
        {
            bool callResult = MethodCaller.Call_WithCatchExeption(
                () =>
                {
                    Classes.GlobalSettings.GlobalSettings gs = Classes.GlobalSettings.GlobalSettings.Current;
                    gs.Update_Proxy(new Classes.GlobalSettings.VOs.ProxySettingsVO
                    {
                        AuthMode = (Classes.GlobalSettings.VOs.ProxySettingsVO.eAuthType)Form_ProxySettings.Value.AuthType_SelectedItem.Value.Key,
                        Enable = Form_ProxySettings.Value.Enable.Value,
                        Host = Form_ProxySettings.Value.Host.Value,
                        Port = Form_ProxySettings.Value.Port.Value,
                        Password = Form_ProxySettings.Value.Password.Value,
                        UserName = Form_ProxySettings.Value.UserName.Value
                    });
                    gs.SaveSettings();
                },
                true,
                "Nasala chyba během ukládání"
            );
            // A true result means the update or the save threw, so the success flag is not shown.
            if (callResult) return;
            Form_SaveSuccess.Value = true;
            // Shows the success flag for two seconds. The delay waits on a pool thread, and the
            // reset runs back on the UI thread.
            Task.Run(() =>
            {
                Task.Delay(2000).Wait();
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    Form_SaveSuccess.Value = false;
                });
            });
        }
    }

    /// <summary>
    /// Each field is its own bindable wrapper, so the view binds to the .Value of each one.
    /// AuthType holds the options and AuthType_SelectedItem holds one of those same instances.
    /// </summary>
    class ProxySettings : ObservableObject
    {
        public PropertyModelView<Boolean> Enable { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<String> Host { get; set; } = new PropertyModelView<String>();
        public PropertyModelView<Int32> Port { get; set; } = new PropertyModelView<Int32>();
        public ObservableCollection<WpfComboSourceItem<int>> AuthType { get; set; } = new ObservableCollection<WpfComboSourceItem<int>>();
        public PropertyModelView<WpfComboSourceItem<int>> AuthType_SelectedItem { get; set; } = new PropertyModelView<WpfComboSourceItem<int>>();
        public PropertyModelView<String> UserName { get; set; } = new PropertyModelView<String>();
        public PropertyModelView<String> Password { get; set; } = new PropertyModelView<String>();
    }
}
