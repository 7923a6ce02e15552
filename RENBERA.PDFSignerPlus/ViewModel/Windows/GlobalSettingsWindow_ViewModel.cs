/*
 * Backs the proxy settings dialog. The constructor builds an empty form with the proxy enabled and
 * two auth choices. public_LoadData copies the stored proxy from GlobalSettings.Current into that
 * form. Command_Save writes the form back as a new ProxySettingsVO, persists it and closes the
 * window. Each form field sits in its own PropertyModelView inside the nested ProxySettings
 * object, and both load and save run inside MethodCaller.Call_WithCatchExeption with an error
 * message text.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes.GlobalSettings;
using RENBERA.PDFSignerPlus.Classes.GlobalSettings.VOs;
using RENBERA.PDFSignerPlus.Classes.WPF;
using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.PDFSignerPlus.WPFHelpers.DataSources;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows
{
    /// <summary>
    /// Viewmodel pro globalni nastaveni proxy
    /// </summary>
    class GlobalSettingsWindow_ViewModel : CustomBaseWindowViewModel
    {
        #region Commands

        /// <summary>
        /// Ulozeni nastaveni a zavreni okna
        /// </summary>
        public ICommand Command_Save { get; private set; }


        /// <summary>
        /// On load command
        /// </summary>
        public ICommand Command_OnLoad { get; private set; }
        #endregion

        #region Properties

        /// <summary>
        /// Proxy properties
        /// </summary>
        public PropertyModelView<ProxySettings> Form_ProxySettings { get; set; } = new PropertyModelView<ProxySettings>();


        #endregion
        #region Consutructor

        /// <summary>
        /// Costruktor
        /// </summary>
        public GlobalSettingsWindow_ViewModel() : base()
        {
            this.SharedCommandsInit();
            this.Init_Commands();
            // The form object must exist before the lines below fill it; Enable starts as true and
            // keeps that value until public_LoadData overwrites it with the stored one.
            this.Form_ProxySettings.Value = new ProxySettings();
            this.Form_ProxySettings.Value.Enable.Value = true;
            // Order matters: NoAuth is added first, so index 0 of AuthType is the no-auth entry
            // that both this constructor and public_LoadData use as the default selection.
            Form_ProxySettings.Value.AuthType.Add(new WpfComboSourceItem<int>((int)ProxySettingsVO.eAuthType.NoAuth, "Bez authentizace"));
            Form_ProxySettings.Value.AuthType.Add(new WpfComboSourceItem<int>((int)ProxySettingsVO.eAuthType.BasicAuth, "Basic authentizace"));
            Form_ProxySettings.Value.AuthType_SelectedItem.Value = Form_ProxySettings.Value.AuthType[0];

        }
        #endregion
        #region Public API

        /// <summary>
        /// Call after default init
        /// </summary>
        public bool public_LoadData()
        {
           // The result is the negation of what Call_WithCatchExeption returns; the form fields
           // are written one by one, so fields assigned before a step that throws keep their new
           // values.
           return !MethodCaller.Call_WithCatchExeption(() =>
            {
                var proxy = GlobalSettings.Current.Get_Proxy();

                this.Form_ProxySettings.Value.UserName.Value = proxy.UserName;
                this.Form_ProxySettings.Value.Password.Value = proxy.Password;
                this.Form_ProxySettings.Value.Host.Value = proxy.Host;
                this.Form_ProxySettings.Value.Port.Value = proxy.Port;
                this.Form_ProxySettings.Value.Enable.Value = proxy.Enable;
                // The stored enum is compared by its int value against the Key of each combo item;
                // for example a stored BasicAuth matches the second item added in the constructor,
                // while a value with no matching item falls back to AuthType[0], the no-auth
                // entry.
                int authValue = (int)proxy.AuthMode;
                var value = Form_ProxySettings.Value.AuthType.FirstOrDefault(x => x.Key == authValue);
                if (value == null)
                {
                    Form_ProxySettings.Value.AuthType_SelectedItem.Value = Form_ProxySettings.Value.AuthType[0];
                }
                else
                {
                    Form_ProxySettings.Value.AuthType_SelectedItem.Value = value;
                }

            }, true, "Nasala chyba během načítání");
            
        }

        /// <summary>
        /// Poupuziti commandu
        /// </summary>
        public void Init_Commands()
        {
            // Both commands receive the Window passed from the view as the command parameter.
            this.Command_Save = new RelayCommand<Window>(Command_Save_Action);
            this.Command_OnLoad = new RelayCommand<Window>(OnLoadCommand_Action);
        }

        /// <summary>
        /// Akce po stiskuti
        /// </summary>
        /// <param name="window"></param>
        private void Command_Save_Action(Window window)
        {
            MethodCaller.Call_WithCatchExeption(() =>
            {
                var tmpSettings = GlobalSettings.Current;
                // A new ProxySettingsVO is built from the current form values; the selected item's
                // Key is cast back to the auth enum, so AuthType_SelectedItem must hold an item
                // here, which the constructor sets and public_LoadData replaces.
                tmpSettings.Update_Proxy(new ProxySettingsVO()
                {
                    AuthMode = (ProxySettingsVO.eAuthType)this.Form_ProxySettings.Value.AuthType_SelectedItem.Value.Key,
                    Enable = Form_ProxySettings.Value.Enable.Value,
                    Host = Form_ProxySettings.Value.Host.Value,
                    Port = Form_ProxySettings.Value.Port.Value,
                    Password = Form_ProxySettings.Value.Password.Value,
                    UserName = Form_ProxySettings.Value.UserName.Value
                });
                // SaveSettings runs after Update_Proxy so the persisted settings include the new
                // proxy values.
                tmpSettings.SaveSettings();
            }, true, "Nasala chyba během ukládání");
          
            // The window is closed after the guarded call returns, whatever that call reports.
            if (window != null)
            {
                window.Close();
            }
        }

        /// <summary>
        /// On window load command
        /// </summary>
        /// <param name="window"></param>
        private void OnLoadCommand_Action(Window window)
        {

        }

        /// <summary>
        /// Registrace notifikaci
        /// </summary>
        public void Register_MessageNotifications()
        {
        }
        #endregion
        #region Nested Types

        /// <summary>
        /// Proxy base option
        /// </summary>
        internal class ProxySettings : ObservableObject
        {
            #region Properties

            /// <summary>
            /// Enable proxy
            /// </summary>
            public PropertyModelView<bool> Enable { get; set; } = new PropertyModelView<bool>();

            /// <summary>
            /// Host adresa
            /// </summary>
            public PropertyModelView<string> Host { get; set; } = new PropertyModelView<string>();

            /// <summary>
            /// Port pro host - pouze cislo, musi se validovat
            /// </summary>
            public PropertyModelView<int> Port { get; set; } = new PropertyModelView<int>();

            /// <summary>
            /// Typ proxy - basic nebo standart
            /// </summary>
            public ObservableCollection<WpfComboSourceItem<int>> AuthType { get; set; } = new ObservableCollection<WpfComboSourceItem<int>>();

            /// <summary>
            /// Selected item auth
            /// </summary>
            public PropertyModelView<WpfComboSourceItem<int>> AuthType_SelectedItem { get; set; } = new PropertyModelView<WpfComboSourceItem<int>>();

            /// <summary>
            /// UserName pro autentikaci na proxy
            /// </summary>
            public PropertyModelView<string> UserName { get; set; } = new PropertyModelView<string>();

            /// <summary>
            /// Heslo pro autentikaci na proxy
            /// </summary>
            public PropertyModelView<string> Password { get; set; } = new PropertyModelView<string>();

           
            #endregion
        }
        #endregion
    }
}
