/*
 * Backs a settings window that lists the signature profiles stored in ProfileSettings.Current on
 * two tabs: standard (PAdES, CAdES, ASIC, XAdES) and special (ABOK, ZPMZ). Refresh_ProfileLists is
 * the central rebuild step. It reads the active profile, builds ProfileListItem rows with
 * licence-dependent flags in LoadProfilesData, refills both observable collections while keeping
 * the previous selection where it can, and then updates the note and the PRO info flag. Commands
 * set a profile active, delete, create and edit profiles, and each change to stored settings is
 * followed by SaveSettings and a refresh. Form_TabIndexSelected is shared state that most commands
 * read to decide which list's selection they act on. The lists stay empty until the load command
 * or another command calls Refresh_ProfileLists.
 */
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes.ManageLicences;
using RENBERA.PDFSignerPlus.Classes.Settings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ASIC;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.XAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ZPMZ;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.PDFSignerPlus.Views;
using RENBERA.PDFSignerPlus.Views.Windows.Settings.ProfileSettings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.ProfileSettings
{
	using ProfileSettings = RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileSettings;
	using SignSettingsVO = RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES.SignSettingsVO;

	/// <summary>
	/// OwnerWindow, which parents every dialog opened here, is not declared in this class, so it
	/// comes from CustomBaseWindowViewModel together with the shared commands initialised in the
	/// constructor.
	/// </summary>
	public class ProfileSettingsViewModel : CustomBaseWindowViewModel
	{
		/// <summary>
		/// Resolved from the container in the constructor; LoadProfilesData asks it for validity
		/// info on every refresh, so a licence change shows up at the next refresh.
		/// </summary>
		private ILicenceManager _licManager;

		/// <summary>
		/// Created once in the constructor and refilled in place with Clear and Add, so a bound
		/// grid keeps the same collection instance.
		/// </summary>
		public ObservableCollection<ProfileListItem> ProfileListStandard { get; set; }
		public ObservableCollection<ProfileListItem> ProfileListSpecial { get; set; }


		/// <summary>
		/// The refresh methods read this backing field directly to remember the selected ProfileId
		/// before the list is cleared.
		/// </summary>
		private ProfileListItem _ProfileListStandard_SelectedItem;
		/// <summary>
		/// The setter always raises PropertyChanged, even when the same item is assigned again.
		/// </summary>
		public ProfileListItem ProfileListStandard_SelectedItem
		{
			get { return _ProfileListStandard_SelectedItem; }
			set
			{
				_ProfileListStandard_SelectedItem = value;
				base.OnPropertyChanged(nameof(ProfileListStandard_SelectedItem));
			}
		}

		/// <summary>
		/// Mirrors the standard selection for the special list and is read in the same way by
		/// Refresh_ProfileList_Special.
		/// </summary>
		private ProfileListItem _ProfileListSpecial_SelectedItem;
		public ProfileListItem ProfileListSpecial_SelectedItem
		{
			get { return _ProfileListSpecial_SelectedItem; }
			set
			{
				_ProfileListSpecial_SelectedItem = value;
				base.OnPropertyChanged(nameof(ProfileListSpecial_SelectedItem));
			}
		}

		/// <summary>
		/// The Standard and Special variants of the activate and delete commands differ only in
		/// which list's selected item they pass to the shared intern methods.
		/// </summary>
		public ICommand Command_SetProfileActive_Standard { get; private set; }
		public ICommand Command_DeleteProfile_Standard { get; private set; }
		public ICommand Command_SetProfileActive_Special { get; private set; }
		public ICommand Command_DeleteProfile_Special { get; private set; }
		public ICommand Command_CreateNewProfile { get; private set; }

		/// <summary>
		/// Copies the note of the selected row on the current tab into Form_NoteForSelected.
		/// </summary>
		public ICommand Command_Selected { get; private set; }

		public ICommand Command_EditProfile { get; private set; }

		/// <summary>
		/// Receives the mouse event args from the binding so that the clicked cell can be
		/// inspected.
		/// </summary>
		public ICommand Command_EditProfileDoubleClick { get; private set; }

		public ICommand Command_CloseWindow { get; private set; }

		public ICommand Command_OnLoadWindow { get; private set; }

		/// <summary>
		/// The int is cast straight to eTabType, so index 0 means Standard and 1 means Special; its
		/// default of 0 makes Standard the assumed tab before anything is set, and setting it runs
		/// the Action_WasSet hook installed in the constructor.
		/// </summary>
		public PropertyModelViewMvvM<int> Form_TabIndexSelected { get; set; } = new PropertyModelViewMvvM<int>();
		public PropertyModelViewMvvM<string> Form_NoteForSelected { get; set; } = new PropertyModelViewMvvM<string>();

		public PropertyModelViewMvvM<bool> Form_SpecialTabIsPro { get;  set; } = new PropertyModelViewMvvM<bool>();
		/// <summary>
		/// Set to true by the load command.
		/// </summary>
		public PropertyModelViewMvvM<bool> Form_VisibleSpecialTab { get; set; } = new PropertyModelViewMvvM<bool>();

		/// <summary>
		/// True when the list on the current tab contains at least one greyed row, meaning a
		/// profile that needs PRO while the licence lacks it.
		/// </summary>
		public PropertyModelViewMvvM<bool> Form_ShowInfoAboutPro { get; set; } = new PropertyModelViewMvvM<bool>();

		/// <summary>
		/// Values match the tab indices of Form_TabIndexSelected; None (-1) makes every
		/// tab-dependent branch do nothing or clear the note.
		/// </summary>
		private enum eTabType
		{
			None=-1,
				Standard=0,
				Special=1
		}



		/// <summary>
		/// The collections exist before commands are created, and the licence manager is resolved
		/// after that; none of this is read until a command runs.
		/// </summary>
		public ProfileSettingsViewModel() : base()
		{
		
			ProfileListStandard = new ObservableCollection<ProfileListItem>();
			ProfileListSpecial = new ObservableCollection<ProfileListItem>();

			base.SharedCommandsInit();
			InitCommands();

			Set_UrlHelp("https://docs.example/index.php/uzivatelska-prirucka-k-programu-pdfsigner-nastaveni-profilu/");

			_licManager = SimpleInjectorConfiguration.GetInstance<ILicenceManager>();

			// Every tab change recomputes the PRO info flag, because that flag depends on which
			// list is showing.
			Form_TabIndexSelected.Action_WasSet = () => 
			{
				Update_VisibilityInfoAboutPro();
			};
		}
		private void InitCommands()
		{
			Command_SetProfileActive_Standard = new RelayCommand(Command_SetProfileActive_Standard_Action);
			Command_DeleteProfile_Standard = new RelayCommand(Command_DeleteProfile_Standard_Action);

			Command_SetProfileActive_Special = new RelayCommand(Command_SetProfileActive_Special_Action);
			Command_DeleteProfile_Special = new RelayCommand(Command_DeleteProfile_Special_Action);

			Command_CreateNewProfile= new RelayCommand(Command_CreateNewProfile_Action);

			// A lambda is needed here because Command_EditProfile_Action has an optional
			// parameter, and a method group with an extra parameter does not convert to a
			// parameterless Action; the lambda calls it with newProfile false.
			Command_EditProfile = new RelayCommand(()=>
			{
				Command_EditProfile_Action();
			});

			// The generic RelayCommand passes the command parameter, the MouseButtonEventArgs, to
			// the handler.
			Command_EditProfileDoubleClick = new RelayCommand<MouseButtonEventArgs>(Command_EditProfileDoubleClick_Action);


			Command_OnLoadWindow = new RelayCommand(Command_OnLoadWindow_Action);
			// The window to close arrives as the command parameter; Command_WindowCloseClick is
			// not declared in this class.
			Command_CloseWindow = new RelayCommand<System.Windows.Window>(Command_WindowCloseClick);

			Command_Selected = new RelayCommand(Command_OnSelected_Action);

		}

		/// <summary>
		/// When the tab is None, neither branch runs and the note keeps its previous value.
		/// </summary>
		private void Command_OnSelected_Action()
		{
			ProfileSettingsViewModel.eTabType activetab = Helper_ActiveTab();

			if (activetab == ProfileSettingsViewModel.eTabType.Standard)
			{
				Form_NoteForSelected.Value = ProfileListStandard_SelectedItem?.Note;
			}

			if (activetab == ProfileSettingsViewModel.eTabType.Special)
			{
				Form_NoteForSelected.Value = ProfileListSpecial_SelectedItem?.Note;
			}
		}

		/// <summary>
		/// Fills both lists, shows the special tab, and then selects the tab holding the active
		/// profile: standard wins if it has an active row, otherwise special; if neither list has
		/// an active row, the tab index stays as it was. For example, an active ABOK profile leaves
		/// standard without an active row, so the index becomes 1.
		/// </summary>
		private void Command_OnLoadWindow_Action()
		{
			_licManager.Get_ValidityInfo();

			Refresh_ProfileLists();
			Form_VisibleSpecialTab.Value = true;

			//select
			if (Form_VisibleSpecialTab.Value == true)
			{
				// IsActiveProfile was set per row by LoadProfilesData, and at most one row can
				// match the single active ProfileId.
				bool setStandard = ProfileListStandard.Any(x => x.IsActiveProfile.Value == true);

				if (setStandard == true)
				{
					Form_TabIndexSelected.Value = (int)eTabType.Standard;
				}
				else
				{
					bool setSpecial = ProfileListSpecial.Any(x => x.IsActiveProfile.Value == true);
					if (setSpecial == true)
					{
						Form_TabIndexSelected.Value = (int)eTabType.Special;
					}
				}
			}
		}

		private void Command_SetProfileActive_Standard_Action()
		{
			Command_SetProfileActive_Action_intern(ProfileListStandard_SelectedItem);
		}
		private void Command_SetProfileActive_Special_Action()
		{
			Command_SetProfileActive_Action_intern(ProfileListSpecial_SelectedItem);
		}
		/// <summary>
		/// A null selection is ignored; otherwise the profile is made active, the settings are
		/// persisted, and the lists are rebuilt so that IsActiveProfile and AllowDelete are
		/// recomputed for every row.
		/// </summary>
		private void Command_SetProfileActive_Action_intern(ProfileListItem pli)
		{
			if (pli != null)
			{
				ProfileSettings.Current.SetActiveProfile(pli.ProfileId);
				ProfileSettings.Current.SaveSettings();

				Refresh_ProfileLists();
			}
		}
		private void Command_DeleteProfile_Standard_Action()
		{
			Command_DeleteProfile_Action_Intern(ProfileListStandard_SelectedItem);
		}

		private void Command_DeleteProfile_Special_Action()
		{
			Command_DeleteProfile_Action_Intern(ProfileListSpecial_SelectedItem);
		}
		/// <summary>
		/// CanProfileDelete returns bool?, and only an explicit false blocks the delete; null or
		/// true go ahead.
		/// </summary>
		private void Command_DeleteProfile_Action_Intern(ProfileListItem pli)
		{
			if (pli != null)
			{
				Guid profileId = pli.ProfileId;

				bool? canDelete = SettingsManager.CanProfileDelete(profileId);

				if (canDelete == false)
				{
					GlobalDialogs.Show_InfoDialog("Profil nelze smazat. Profil je používán jinde v aplikaci");
					return;
				}

				// The type is dispatched to the matching manipulator; a type outside these six
				// deletes nothing but still saves and refreshes.
				if (pli.Type == ProfileListItem.ProfileType.PAdES)
				{
					ProfileSettings.Current.PAdESManipulator.DeleteProfile(profileId);
				}
				else if (pli.Type == ProfileListItem.ProfileType.CAdES)
				{
					ProfileSettings.Current.CAdESManipulator.DeleteProfile(profileId);
				}
				else if (pli.Type == ProfileListItem.ProfileType.ASIC)
				{
					ProfileSettings.Current.ASICManipulator.DeleteProfile(profileId);
				}
				else if (pli.Type == ProfileListItem.ProfileType.XAdES)
				{
					ProfileSettings.Current.XAdESManipulator.DeleteProfile(profileId);
				}
				else if (pli.Type == ProfileListItem.ProfileType.ABOK)
				{
					ProfileSettings.Current.ABOKManipulator.DeleteProfile(profileId);
				}
				else if (pli.Type == ProfileListItem.ProfileType.ZPMZ)
				{
					ProfileSettings.Current.ZPMZManipulator.DeleteProfile(profileId);
				}

				ProfileSettings.Current.SaveSettings();
				// After the rebuild, the deleted row's id is no longer in the list, so the
				// selection falls back to the first row.
				Refresh_ProfileLists();
			}
		}
		/// <summary>
		/// Create new profile (profile was created with default settings?..)
		/// </summary>
		private void Command_CreateNewProfile_Action()
		{
			// Left unassigned here; every branch that reaches the refresh assigns it, and the
			// final else returns, which satisfies definite assignment.
			Guid profileId;

			//get type of profile
			NewProfileSelector_ViewModel.eProfileType? selectedProfile = Command_CreateNewProfile_Action_GetTypeProfile();
			// The selector returns null when its dialog closed without a choice, and nothing is
			// created then.
			if (selectedProfile == null)
			{
				return;
			}

			//create profile based on type
			if (selectedProfile.Value == NewProfileSelector_ViewModel.eProfileType.PAdES_Basic
				|| selectedProfile.Value == NewProfileSelector_ViewModel.eProfileType.PAdES_T
				|| selectedProfile.Value == NewProfileSelector_ViewModel.eProfileType.PAdES_LT)
			{
				// The profile is added with an empty name; the edit dialog opened at the end fills
				// in the default title and note for its type.
				profileId = ProfileSettings.Current.PAdESManipulator.Add_NewProfile("");
				// The three PAdES variants build on each other: Basic sets only SigType, T also
				// turns on IncludeTSP, and LT also turns on AddValidationData. The values are set
				// on the fetched profile before SaveSettings.
				ProfilePAdESVO profile = ProfileSettings.Current.PAdESManipulator.Get(profileId);

				//set default for profile
				if (selectedProfile.Value == NewProfileSelector_ViewModel.eProfileType.PAdES_Basic)
				{
					profile.SignSettings.SigType =SignSettingsVO.eSigType.PAdES_Basic;
				}
				if (selectedProfile.Value == NewProfileSelector_ViewModel.eProfileType.PAdES_T)
				{
					profile.SignSettings.SigType = SignSettingsVO.eSigType.PAdES_T;
					profile.SignSettings.TSP_Settings.IncludeTSP = true;
				}
				if (selectedProfile.Value == NewProfileSelector_ViewModel.eProfileType.PAdES_LT)
				{
					profile.SignSettings.SigType = SignSettingsVO.eSigType.PAdES_LT;
					profile.SignSettings.TSP_Settings.IncludeTSP = true;
					profile.SignSettings.TSP_Settings.AddValidationData = true;
				}
				//end set default for profile

				ProfileSettings.Current.SaveSettings();
			}
			else if (selectedProfile.Value == NewProfileSelector_ViewModel.eProfileType.CAdES)
			{
				profileId = ProfileSettings.Current.CAdESManipulator.Add_NewProfile("");
				ProfileSettings.Current.SaveSettings();
			}
			else if (selectedProfile.Value == NewProfileSelector_ViewModel.eProfileType.ASIC)
			{
				profileId = ProfileSettings.Current.ASICManipulator.Add_NewProfile("");
				ProfileSettings.Current.SaveSettings();
			}
			else if (selectedProfile.Value == NewProfileSelector_ViewModel.eProfileType.XAdES)
			{
				profileId = ProfileSettings.Current.XAdESManipulator.Add_NewProfile("");
				ProfileSettings.Current.SaveSettings();
			}
			else if (selectedProfile.Value == NewProfileSelector_ViewModel.eProfileType.ABOK)
			{
				profileId = ProfileSettings.Current.ABOKManipulator.Add_NewProfile("");
				ProfileSettings.Current.SaveSettings();
			}
			else if (selectedProfile.Value == NewProfileSelector_ViewModel.eProfileType.ZPMZ)
			{
				profileId = ProfileSettings.Current.ZPMZManipulator.Add_NewProfile("");
				ProfileSettings.Current.SaveSettings();
			}
			else
			{
				return;
			}
	
			// The new row is looked up in both lists because its type decides its tab; standard is
			// checked first. The tab switch matters, because the edit dialog that follows is
			// opened with newProfile true and acts on the selection of the current tab; that
			// dialog removes the profile again if it is not saved.
			Refresh_ProfileLists();

			//new item in can be in either side list
			ProfileListStandard_SelectedItem = ProfileListStandard.FirstOrDefault(x => x.ProfileId == profileId);
			ProfileListSpecial_SelectedItem = ProfileListSpecial.FirstOrDefault(x => x.ProfileId == profileId);
			if (ProfileListStandard_SelectedItem != null)
			{
				Form_NoteForSelected.Value = ProfileListStandard_SelectedItem?.Note;
				// Setting the tab index also fires Action_WasSet, which updates the PRO info flag
				// for the new tab.
				Helper_SwitchTab(eTabType.Standard);
			}else if (ProfileListSpecial_SelectedItem != null)
			{
				Form_NoteForSelected.Value = ProfileListSpecial_SelectedItem?.Note;
				Helper_SwitchTab(eTabType.Special);
			}

			//zobrazi dialog "Nastaveni profilu"
			Command_EditProfile_Action(true);
		}

		/// <summary>
		/// Shows the type selector filtered by the current tab: the standard tab offers the PAdES,
		/// ASIC, CAdES and XAdES types with PAdES_T as default, the special tab offers ABOK and
		/// ZPMZ with no default, and None passes an empty array and null.
		/// </summary>
		private NewProfileSelector_ViewModel.eProfileType? Command_CreateNewProfile_Action_GetTypeProfile()
		{
			NewProfileSelector_ViewModel npsvm = new NewProfileSelector_ViewModel();
			NewProfileSelector_Window win = new NewProfileSelector_Window(npsvm);
			// Owners are set before ShowDialog so that the selector opens modal over this window.
			WindowHelpers.SetOwners(win, npsvm, OwnerWindow);

			NewProfileSelector_ViewModel.eProfileType[] preSelect =
				Array.Empty<NewProfileSelector_ViewModel.eProfileType>();

			//tady musim zjistit, jaka mam vybrana tabulka - na zakladne toho nastavin filter nebo bez filtru
			NewProfileSelector_ViewModel.eProfileType? defFilter = null;

			ProfileSettingsViewModel.eTabType activetab = Helper_ActiveTab();

			if (activetab == ProfileSettingsViewModel.eTabType.Standard)
			{
				preSelect = new[]
				{
					NewProfileSelector_ViewModel.eProfileType.PAdES_Basic,
					NewProfileSelector_ViewModel.eProfileType.PAdES_LT,
					NewProfileSelector_ViewModel.eProfileType.PAdES_T,
					NewProfileSelector_ViewModel.eProfileType.ASIC,
					NewProfileSelector_ViewModel.eProfileType.CAdES,
					NewProfileSelector_ViewModel.eProfileType.XAdES
				};

				defFilter = NewProfileSelector_ViewModel.eProfileType.PAdES_T;
			}
			if (activetab == ProfileSettingsViewModel.eTabType.Special)
			{
				preSelect = new[]
				{
					NewProfileSelector_ViewModel.eProfileType.ABOK,
					NewProfileSelector_ViewModel.eProfileType.ZPMZ,
				};
			}

			npsvm.Public_Api_SetFilterProfiles(preSelect, defFilter);

			// Blocks until the selector closes; WasSelected then tells a confirmed choice apart
			// from a cancel.
			win.ShowDialog();

			if (npsvm.WasSelected)
			{
				return npsvm.Public_Api_GetSelectedProfile();
			}
			return null;
		}

	
		/// <summary>
		/// Opens the editor only when the double-clicked cell sits at display position 1.
		/// DisplayIndex is the visual position, so reordering columns changes which column opens
		/// the editor.
		/// </summary>
		private void Command_EditProfileDoubleClick_Action(MouseButtonEventArgs args)
		{
			var gridCell = args.Source as DataGridCell;
			// Compared against DataGridColumn.DisplayIndex, which is zero-based, so this is the
			// second visible column.
			const int targetDisplayNumberColumnToOpenFlyout = 1;

			if (gridCell.Column.DisplayIndex != targetDisplayNumberColumnToOpenFlyout)
			{
				return;
			}

			Command_EditProfile_Action();
		}

		/// <summary>
		/// Shows "Nastaveni profilu" dialog
		/// </summary>
		private void Command_EditProfile_Action(bool newProfile=false)
		{
			// Edits the selection of the current tab; with None, no dialog opens.
			ProfileSettingsViewModel.eTabType activetab= Helper_ActiveTab();
			if (activetab == ProfileSettingsViewModel.eTabType.Standard)
			{
				Command_EditProfile_Action_intern(ProfileListStandard_SelectedItem, newProfile);
			}
			if (activetab == ProfileSettingsViewModel.eTabType.Special)
			{
				Command_EditProfile_Action_intern(ProfileListSpecial_SelectedItem, newProfile);
			}

		}

	

		/// <summary>
		/// A null row is ignored, and a type outside the six handled ones only shows an info
		/// dialog.
		/// </summary>
		private void Command_EditProfile_Action_intern(ProfileListItem pli, bool newProfile = false)
		{

			if (pli == null) { return; }


			Guid profileId = pli.ProfileId;

			if (pli.Type == ProfileListItem.ProfileType.PAdES)
			{
				Command_EditProfile_Action_PAdES(profileId, pli, newProfile);
			}
			else if (pli.Type == ProfileListItem.ProfileType.CAdES)
			{
				Command_EditProfile_Action_CAdES(profileId, pli, newProfile);
			}
			else if (pli.Type == ProfileListItem.ProfileType.ASIC)
			{
				Command_EditProfile_Action_ASIC(profileId, pli, newProfile);
			}
			else if (pli.Type == ProfileListItem.ProfileType.XAdES)
			{
				Command_EditProfile_Action_XAdES(profileId, pli, newProfile);
			}
			else if (pli.Type == ProfileListItem.ProfileType.ABOK)
			{
				Command_EditProfile_Action_ABOK(profileId, pli, newProfile);
			}
			else if (pli.Type == ProfileListItem.ProfileType.ZPMZ)
			{
				Command_EditProfile_Action_ZPMZ(profileId, pli, newProfile);
			}
			else
			{
				GlobalDialogs.Show_InfoDialog("Nepodporovaný druh profilu.");
				return;
			}
		}

		/// <summary>
		/// Each per-type edit method follows one pattern. It fetches the stored profile and
		/// disables saving when the row's checkbox is disabled. For a new profile it overrides the
		/// name and note with defaults for the type. Once the modal dialog closes, a saved profile
		/// triggers a refresh, while an unsaved new profile is deleted, persisted and refreshed, so
		/// cancelling creation leaves no empty-named profile.
		/// </summary>
		private void Command_EditProfile_Action_ASIC(Guid profileId, ProfileListItem pli, bool newProfile)
		{
			ProfileASICVO profile = ProfileSettings.Current.ASICManipulator.Get(profileId);

			EditASICProfileWindow_ViewModel epwvm = new EditASICProfileWindow_ViewModel();
			// EnableCheckbox is false only for PRO-type rows under a PdfSignerPlus licence or an
			// expired trial, so such profiles can be viewed but not saved.
			epwvm.PublicAPI_Set_DisableSaving(pli.EnableCheckbox == false);

			EditASICProfile_Window win = new EditASICProfile_Window(epwvm);
			WindowHelpers.SetOwners(win, epwvm, OwnerWindow);

			epwvm.Set_FromProfile(profile);

			if (newProfile == true)
			{
				// ASIC defaults are looked up under the ASiCE_CAdES_T key of the title and note
				// maps.
				epwvm.Set_FromProfileName(SettingsManager.MapDefaultProfileTitle.MapByKey(ProfileHelper.ProfileType.ASiCE_CAdES_T));
				epwvm.Set_FromNote(SettingsManager.MapDefaultProfileNote.MapByKey(ProfileHelper.ProfileType.ASiCE_CAdES_T));
			}


			win.ShowDialog();

			if (epwvm.ProfileWasSaved == true)
			{
				Refresh_ProfileLists();
			}
			else
			{
				if (newProfile == true)
				{
					ProfileSettings.Current.ASICManipulator.DeleteProfile(profile.ProfileId);
					ProfileSettings.Current.SaveSettings();
					Refresh_ProfileLists();
				}
			}

		}
		/// <summary>
		/// Same flow as the ASIC editor, using the XAdES manipulator and dialog.
		/// </summary>
		private void Command_EditProfile_Action_XAdES(Guid profileId, ProfileListItem pli, bool newProfile)
		{
			ProfileXAdESVO profile = ProfileSettings.Current.XAdESManipulator.Get(profileId);

			EditXAdESProfileWindow_ViewModel epwvm = new EditXAdESProfileWindow_ViewModel();
			epwvm.PublicAPI_Set_DisableSaving(pli.EnableCheckbox == false);

			EditXAdESProfile_Window win = new EditXAdESProfile_Window(epwvm);
			WindowHelpers.SetOwners(win, epwvm, OwnerWindow);

			epwvm.Set_FromProfile(profile);

			if (newProfile == true)
			{
				// The default title is looked up under XAdES_BES and the default note under
				// XAdES_T.
				epwvm.Set_FromProfileName(SettingsManager.MapDefaultProfileTitle.MapByKey(ProfileHelper.ProfileType.XAdES_BES));
				epwvm.Set_FromNote(SettingsManager.MapDefaultProfileNote.MapByKey(ProfileHelper.ProfileType.XAdES_T));
			}


			win.ShowDialog();

			if (epwvm.ProfileWasSaved == true)
			{
				Refresh_ProfileLists();
			}
			else
			{
				if (newProfile == true)
				{
					ProfileSettings.Current.XAdESManipulator.DeleteProfile(profile.ProfileId);
					ProfileSettings.Current.SaveSettings();
					Refresh_ProfileLists();
				}
			}

		}
		/// <summary>
		/// Same flow as the ASIC editor, with defaults looked up under CAdES_BES.
		/// </summary>
		private void Command_EditProfile_Action_CAdES(Guid profileId, ProfileListItem pli, bool newProfile)
		{
			ProfileCAdESVO profile = ProfileSettings.Current.CAdESManipulator.Get(profileId);

			EditCAdESProfileWindow_ViewModel epwvm = new EditCAdESProfileWindow_ViewModel();
			epwvm.PublicAPI_Set_DisableSaving(pli.EnableCheckbox == false);

			EditCAdESProfile_Window win = new EditCAdESProfile_Window(epwvm);
			WindowHelpers.SetOwners(win, epwvm, OwnerWindow);

			epwvm.Set_FromProfile(profile);

			if (newProfile == true)
			{
				epwvm.Set_FromProfileName(SettingsManager.MapDefaultProfileTitle.MapByKey(ProfileHelper.ProfileType.CAdES_BES));
				epwvm.Set_FromNote(SettingsManager.MapDefaultProfileNote.MapByKey(ProfileHelper.ProfileType.CAdES_BES));
			}


			win.ShowDialog();

			if (epwvm.ProfileWasSaved == true)
			{
				Refresh_ProfileLists();
			}
			else
			{
				if (newProfile == true)
				{
					ProfileSettings.Current.CAdESManipulator.DeleteProfile(profile.ProfileId);
					ProfileSettings.Current.SaveSettings();
					Refresh_ProfileLists();
				}
			}

		}

		/// <summary>
		/// Same flow as the ASIC editor, with defaults looked up under the ZPMZ key.
		/// </summary>
		private void Command_EditProfile_Action_ZPMZ(Guid profileId, ProfileListItem pli, bool newProfile)
		{
			ProfileZPMZVO profile = ProfileSettings.Current.ZPMZManipulator.Get(profileId);

			EditZPMZProfileWindow_ViewModel epwvm = new EditZPMZProfileWindow_ViewModel();
			epwvm.PublicAPI_Set_DisableSaving(pli.EnableCheckbox == false);

			EditZPMZProfile_Window win = new EditZPMZProfile_Window(epwvm);
			WindowHelpers.SetOwners(win, epwvm, OwnerWindow);

			epwvm.Set_FromProfile(profile);

			if (newProfile == true)
			{
				epwvm.Set_FromProfileName(SettingsManager.MapDefaultProfileTitle.MapByKey(ProfileHelper.ProfileType.ZPMZ));
				epwvm.Set_FromNote(SettingsManager.MapDefaultProfileNote.MapByKey(ProfileHelper.ProfileType.ZPMZ));
			}


			win.ShowDialog();

			if (epwvm.ProfileWasSaved == true)
			{
				Refresh_ProfileLists();
			}
			else
			{
				if (newProfile == true)
				{
					ProfileSettings.Current.ZPMZManipulator.DeleteProfile(profile.ProfileId);
					ProfileSettings.Current.SaveSettings();
					Refresh_ProfileLists();
				}
			}

		}
		/// <summary>
		/// Same flow as the ASIC editor, with defaults looked up under the ABOK key.
		/// </summary>
		private void Command_EditProfile_Action_ABOK(Guid profileId, ProfileListItem pli, bool newProfile)
		{
			ProfileABOKVO profile = ProfileSettings.Current.ABOKManipulator.Get(profileId);

			EditABOKProfileWindow_ViewModel epwvm = new EditABOKProfileWindow_ViewModel();
			epwvm.PublicAPI_Set_DisableSaving(pli.EnableCheckbox == false);

			EditABOKProfile_Window win = new EditABOKProfile_Window(epwvm);
			WindowHelpers.SetOwners(win, epwvm, OwnerWindow);

			epwvm.Set_FromProfile(profile);

			if (newProfile == true)
			{
				epwvm.Set_FromProfileName(SettingsManager.MapDefaultProfileTitle.MapByKey(ProfileHelper.ProfileType.ABOK));
				epwvm.Set_FromNote(SettingsManager.MapDefaultProfileNote.MapByKey(ProfileHelper.ProfileType.ABOK));
			}


			win.ShowDialog();

			if (epwvm.ProfileWasSaved == true)
			{
				Refresh_ProfileLists();
			}
			else
			{
				if (newProfile == true)
				{
					ProfileSettings.Current.ABOKManipulator.DeleteProfile(profile.ProfileId);
					ProfileSettings.Current.SaveSettings();
					Refresh_ProfileLists();
				}
			}
		}

		/// <summary>
		/// Same flow as the other editors, except that a new profile's defaults depend on which
		/// PAdES level it has.
		/// </summary>
		private void Command_EditProfile_Action_PAdES(Guid profileId, ProfileListItem pli, bool newProfile)
		{
			ProfilePAdESVO profile = ProfileSettings.Current.PAdESManipulator.Get(profileId);

			EditPAdESProfileWindow_ViewModel epwvm = new EditPAdESProfileWindow_ViewModel();
			//profil je proVerzi a aplikace (z proVerze PLUS) nemaon licenci
			epwvm.PublicAPI_Set_DisableSaving(pli.EnableCheckbox == false);


			EditPAdESProfileWindow win = new EditPAdESProfileWindow(epwvm);
			WindowHelpers.SetOwners(win, epwvm, OwnerWindow);

			epwvm.Set_FromProfile(profile);



			if (newProfile == true)
			{
				// GetProfileType reads the profile configured during creation, whose SigType and
				// TSP flags were set from the selector choice; a result other than these three
				// levels leaves the name and note as stored.
				ProfileHelper.ProfileType pAdESProfileType = ProfileHelper.GetProfileType(profile);

				if (pAdESProfileType == ProfileHelper.ProfileType.PAdES_BES)
				{
					epwvm.Set_FromProfileName(SettingsManager.MapDefaultProfileTitle.MapByKey(ProfileHelper.ProfileType.PAdES_BES));
					epwvm.Set_FromNote(SettingsManager.MapDefaultProfileNote.MapByKey(ProfileHelper.ProfileType.PAdES_BES));
				}
				if (pAdESProfileType == ProfileHelper.ProfileType.PAdES_T)
				{
					epwvm.Set_FromProfileName(SettingsManager.MapDefaultProfileTitle.MapByKey(ProfileHelper.ProfileType.PAdES_T));
					epwvm.Set_FromNote(SettingsManager.MapDefaultProfileNote.MapByKey(ProfileHelper.ProfileType.PAdES_T));
				}
				if (pAdESProfileType == ProfileHelper.ProfileType.PAdES_LT)
				{
					epwvm.Set_FromProfileName(SettingsManager.MapDefaultProfileTitle.MapByKey(ProfileHelper.ProfileType.PAdES_LT));
					epwvm.Set_FromNote(SettingsManager.MapDefaultProfileNote.MapByKey(ProfileHelper.ProfileType.PAdES_LT));
				}
			}



			win.ShowDialog();

			if (epwvm.ProfileWasSaved == true)
			{
				Refresh_ProfileLists();
			}
			else
			{
				if (newProfile == true)
				{
					ProfileSettings.Current.PAdESManipulator.DeleteProfile(profile.ProfileId);
					ProfileSettings.Current.SaveSettings();
					Refresh_ProfileLists();
				}
			}
		}



		/// <summary>
		/// The order matters: the active profile id is read first because LoadProfilesData needs it
		/// for the flags, both lists are rebuilt, then the note is recomputed for the current tab,
		/// overwriting what each list refresh wrote, and finally the PRO info flag is updated.
		/// </summary>
		private void Refresh_ProfileLists()
		{
			ProfileWrapper activeprofile = ProfileSettings.Current.GetActiveProfile();

			(List<ProfileListItem> profilesStandard, List<ProfileListItem> profilesSpecial) = LoadProfilesData(activeprofile?.ProfileId);

			Refresh_ProfileList_Standard(profilesStandard);
			Refresh_ProfileList_Special(profilesSpecial);

			Refresh_ProfileLists_UpdateNote();

			Update_VisibilityInfoAboutPro();
		}

		/// <summary>
		/// With no valid tab the note is cleared; otherwise it shows the note of that tab's
		/// selected row, or null when nothing is selected.
		/// </summary>
		private void Refresh_ProfileLists_UpdateNote()
		{
			ProfileSettingsViewModel.eTabType activetab = Helper_ActiveTab();

			if (activetab == ProfileSettingsViewModel.eTabType.None)
			{
				Form_NoteForSelected.Value = null;
			}
			else if (activetab == ProfileSettingsViewModel.eTabType.Standard)
			{
				Form_NoteForSelected.Value = ProfileListStandard_SelectedItem?.Note;
			}
			else if (activetab == ProfileSettingsViewModel.eTabType.Special)
			{
				Form_NoteForSelected.Value = ProfileListSpecial_SelectedItem?.Note;
			}

		}

		/// <summary>
		/// Works on a copy so that OrderList reorders the copy and not the caller's list. The
		/// previously selected id is restored when it is still present, otherwise the first row is
		/// selected. For example, with B selected and a new order of C, B, A, B stays selected; if
		/// B was deleted, C is selected. When data is empty, the selection property is left
		/// untouched.
		/// </summary>
		private void Refresh_ProfileList_Standard(List<ProfileListItem> data)
		{
			List<ProfileListItem> profiles= data.ToList(); //conversion for reordering
			OrderList(profiles);

			Guid? oldSelectedItem = null;
			if (_ProfileListStandard_SelectedItem != null)
			{
				oldSelectedItem = _ProfileListStandard_SelectedItem.ProfileId;
			}

			// Clear and one Add per item raise a change notification for each row, which the bound
			// grid follows.
			ProfileListStandard.Clear();
			foreach (ProfileListItem item in profiles)
			{
				ProfileListStandard.Add(item);
			}

			if (data.Count > 0)
			{
				ProfileListItem newSelectedItem = null;
				if (oldSelectedItem != null)
				{
					newSelectedItem = ProfileListStandard.FirstOrDefault(x => x.ProfileId == oldSelectedItem.Value);
				}

				ProfileListStandard_SelectedItem = newSelectedItem != null ? newSelectedItem : ProfileListStandard[0];
				Form_NoteForSelected.Value = ProfileListStandard_SelectedItem?.Note;
			}
		}
		/// <summary>
		/// Same rebuild as the standard list, applied to the special collection and its selection
		/// field.
		/// </summary>
		private void Refresh_ProfileList_Special(List<ProfileListItem> data)
		{
			List<ProfileListItem> profiles = data.ToList(); //conversion for reordering
			OrderList(profiles);

			Guid? oldSelectedItem = null;
			if (_ProfileListSpecial_SelectedItem != null)
			{
				oldSelectedItem = _ProfileListSpecial_SelectedItem.ProfileId;
			}
			ProfileListSpecial.Clear();

			foreach (ProfileListItem item in profiles)
			{
				ProfileListSpecial.Add(item);
			}

			if (data.Count > 0)
			{
				ProfileListItem newSelectedItem = null;
				if (oldSelectedItem != null)
				{
					newSelectedItem = ProfileListSpecial.FirstOrDefault(x => x.ProfileId == oldSelectedItem.Value);
				}

				ProfileListSpecial_SelectedItem = newSelectedItem != null ? newSelectedItem : ProfileListSpecial[0];
				Form_NoteForSelected.Value = ProfileListStandard_SelectedItem?.Note;
			}

		}



		/// <summary>
		/// Builds one row per stored profile of the six known types. A row is greyed, locked
		/// against delete and has its checkbox disabled when the type needs PRO and the licence is
		/// PdfSignerPlus or an expired trial. The active profile can never be deleted. Rows are
		/// then split by tab without sorting.
		/// </summary>
		private (List<ProfileListItem> profilesStandard, List<ProfileListItem> profilesSpecial) LoadProfilesData(Guid? activeProfileId)
		{
			LicenceValidityInfo activeLicence= _licManager.Get_ValidityInfo();
			bool isLicencePDFSignerPlus = activeLicence.LicenceType== eLicenceType.PdfSignerPlus ;
			bool isTrialExpired = activeLicence.IsTrial == true && activeLicence.Get_IsTrialExpired() == true;
			// For example, a PdfSignerPlus licence makes this true regardless of trial state,
			// while a trial that has not expired leaves it false.
			bool isLicenceOrTrialNotPro = isLicencePDFSignerPlus == true || isTrialExpired == true;
			// Under a trial licence this suffix is appended to the names of all types except
			// PAdES.
			string isTrialInfoDialog = activeLicence.IsTrial == true ? " (v PRO verzi)" : "";

			List<ProfileListItem> profiles = new List<ProfileListItem>();
			foreach (var profileSettings in ProfileSettings.Current.Get_Profiles())
			{
				// Wrapper types other than these six are skipped, so they never reach
				// IsProfileFromProVersion, which would throw for them.
				if (profileSettings.pType == ProfileWrapper.ProfileType.CAdES
				|| profileSettings.pType == ProfileWrapper.ProfileType.PAdES
				|| profileSettings.pType == ProfileWrapper.ProfileType.ASIC
				|| profileSettings.pType == ProfileWrapper.ProfileType.XAdES
				|| profileSettings.pType == ProfileWrapper.ProfileType.ABOK
				|| profileSettings.pType == ProfileWrapper.ProfileType.ZPMZ)
				{
					ProfileListItem item = new ProfileListItem();

					item.ProfileId = profileSettings.profileId;
					if (profileSettings.pType == ProfileWrapper.ProfileType.PAdES)
					{
						ProfilePAdESVO temp = ProfileSettings.Current.PAdESManipulator.Get(profileSettings.profileId);
						string profileTypeText = ProfileHelper.GetProfileTypeName(temp);

						item.Type = ProfileListItem.ProfileType.PAdES;
						// Display names take the form "type name - profile name"; for example,
						// type text X and profile "Firma" give "X - Firma", plus the suffix for
						// non-PAdES types under a trial licence.
						item.Name = profileTypeText + " - " + profileSettings.profileName;
						item.Note = profileSettings.Note;

						item.ProfileCreateAsDefault = temp.IsDefault;
					}
					else if (profileSettings.pType == ProfileWrapper.ProfileType.CAdES)
					{
						ProfileCAdESVO temp = ProfileSettings.Current.CAdESManipulator.Get(profileSettings.profileId);
						string profileTypeText = ProfileHelper.GetProfileTypeName(temp);

						item.Type = ProfileListItem.ProfileType.CAdES;
						item.Name = profileTypeText + " - " + profileSettings.profileName + isTrialInfoDialog;
						item.Note = profileSettings.Note;

						item.ProfileCreateAsDefault = temp.IsDefault;
					}
					else if (profileSettings.pType == ProfileWrapper.ProfileType.ZPMZ)
					{
						ProfileZPMZVO temp = ProfileSettings.Current.ZPMZManipulator.Get(profileSettings.profileId);
						string profileTypeText = ProfileHelper.GetProfileTypeName(temp);

						item.Type = ProfileListItem.ProfileType.ZPMZ;
						item.Name = profileTypeText + " - " + profileSettings.profileName + isTrialInfoDialog;
						item.Note = profileSettings.Note;

						item.ProfileCreateAsDefault = temp.IsDefault;
					}
					else if (profileSettings.pType == ProfileWrapper.ProfileType.ABOK)
					{
						ProfileABOKVO temp = ProfileSettings.Current.ABOKManipulator.Get(profileSettings.profileId);
						string profileTypeText = ProfileHelper.GetProfileTypeName(temp);

						item.Type = ProfileListItem.ProfileType.ABOK;
						item.Name = profileTypeText + " - " + profileSettings.profileName + isTrialInfoDialog;
						item.Note = profileSettings.Note;

						item.ProfileCreateAsDefault = temp.IsDefault;
					}
					else if (profileSettings.pType == ProfileWrapper.ProfileType.ASIC)
					{
						ProfileASICVO temp = ProfileSettings.Current.ASICManipulator.Get(profileSettings.profileId);
						string profileTypeText = ProfileHelper.GetProfileTypeName(temp);

						item.Type = ProfileListItem.ProfileType.ASIC;
						item.Name = profileTypeText + " - " + profileSettings.profileName + isTrialInfoDialog;
						item.Note = profileSettings.Note;

						item.ProfileCreateAsDefault = temp.IsDefault;
					}
					else if (profileSettings.pType == ProfileWrapper.ProfileType.XAdES)
					{
						ProfileXAdESVO temp = ProfileSettings.Current.XAdESManipulator.Get(profileSettings.profileId);
						string profileTypeText = ProfileHelper.GetProfileTypeName(temp);

						item.Type = ProfileListItem.ProfileType.XAdES;
						item.Name = profileTypeText + " - " + profileSettings.profileName + isTrialInfoDialog;
						item.Note = profileSettings.Note;

						item.ProfileCreateAsDefault = temp.IsDefault;
					}


					// IsDefault is fixed at false here, so AllowDelete starts true, and the checks
					// below can only switch it off.
					item.IsDefault = false;
					item.AllowDelete = item.IsDefault == false;
					// With no active profile, no row is marked active.
					item.IsActiveProfile.Value = (activeProfileId == null) ? false : ((item.ProfileId == activeProfileId.Value));
					item.LastUpdateTimestamp = profileSettings.LastUpdateTimestamp;

					item.EnableCheckbox = true;

					// For example, an active CAdES profile under a PdfSignerPlus licence ends up
					// greyed, with the checkbox disabled and delete blocked by both rules.
					if (IsProfileFromProVersion(profileSettings.pType) == true && isLicenceOrTrialNotPro == true)
					{
						item.ShowGreyLine = true;

						//pokud je z PRO a aktualni licence je PDFSignerPlus (non PRO)
						item.AllowDelete = false;
						item.EnableCheckbox = false;
					}

					if (item.IsActiveProfile.Value == true)
					{
						item.AllowDelete = false;
					}

					profiles.Add(item);
				}
			}

			// Helper_IsProfileAtStandard decides the tab, and insertion order from Get_Profiles is
			// preserved within each list.
			List<ProfileListItem> profilesStandard = new List<ProfileListItem>();
			List<ProfileListItem> profilesSpecial = new List<ProfileListItem>();

			foreach (ProfileListItem item in profiles)
			{
				if (Helper_IsProfileAtStandard(item.Type) == true)
				{
					profilesStandard.Add(item);
				}
				else
				{
					profilesSpecial.Add(item);
				}
			}

			return (profilesStandard, profilesSpecial);
		}

		/// <summary>
		/// Sorts newest LastUpdateTimestamp first and writes the result back into the same list
		/// object so that the caller sees the new order; OrderByDescending is stable, so equal
		/// timestamps keep their incoming order.
		/// </summary>
		private void OrderList(List<ProfileListItem> list)
		{
			var orderAndList = list.OrderByDescending(x => x.LastUpdateTimestamp).ToList();


			list.Clear();
			list.AddRange(orderAndList); //u reference
		}
		/// <summary>
		/// tohle bylo pro verzi kdy nejrpve vzdy TOP byly defaultni a pak nahore aktivni - odebrano
		/// </summary>
		/// <param name="list"></param>
		[Obsolete("verze sede dole aktivni nahore, razeno samostatne, pokud to nebudou chtit vratit smazat")]
		private void OrderListOld(List<ProfileListItem> list)
		{
			// PAdES rows always go into the non-default group, so only non-PAdES profiles created
			// as defaults are placed after all the others.
			List<ProfileListItem> def = list.Where(x => x.ProfileCreateAsDefault == true && x.Type != ProfileListItem.ProfileType.PAdES).ToList();
			List<ProfileListItem> notDef = list.Where(x => x.ProfileCreateAsDefault == false || x.Type == ProfileListItem.ProfileType.PAdES).ToList();

			OrderListGeneral(def);
			OrderListGeneral(notDef);

			list.Clear();
			list.AddRange(notDef); //u reference
			list.AddRange(def);
		}

		/// <summary>
		/// Groups rows into fixed buckets and writes them back in the order PAdES, XAdES, CAdES,
		/// ASIC, ABOK, ZPMZ, each sorted by Name; a row with a type outside these keys throws
		/// KeyNotFoundException at the dictionary lookup.
		/// </summary>
		private void OrderListGeneral(List<ProfileListItem> list)
		{
			Dictionary<ProfileListItem.ProfileType, List<ProfileListItem>> dictionary = new Dictionary<ProfileListItem.ProfileType, List<ProfileListItem>>();
			dictionary.Add(ProfileListItem.ProfileType.ABOK, new List<ProfileListItem>());
			dictionary.Add(ProfileListItem.ProfileType.ASIC, new List<ProfileListItem>());
			dictionary.Add(ProfileListItem.ProfileType.CAdES, new List<ProfileListItem>());
			dictionary.Add(ProfileListItem.ProfileType.PAdES, new List<ProfileListItem>());
			dictionary.Add(ProfileListItem.ProfileType.ZPMZ, new List<ProfileListItem>());
			dictionary.Add(ProfileListItem.ProfileType.XAdES, new List<ProfileListItem>());



			foreach (ProfileListItem item in list)
			{
				dictionary[item.Type].Add(item);
			}


			list.Clear();
			list.AddRange(dictionary[ProfileListItem.ProfileType.PAdES].OrderBy(x => x.Name).ToArray());
			list.AddRange(dictionary[ProfileListItem.ProfileType.XAdES].OrderBy(x => x.Name).ToArray());
			list.AddRange(dictionary[ProfileListItem.ProfileType.CAdES].OrderBy(x => x.Name).ToArray());
			list.AddRange(dictionary[ProfileListItem.ProfileType.ASIC].OrderBy(x => x.Name).ToArray());
			list.AddRange(dictionary[ProfileListItem.ProfileType.ABOK].OrderBy(x => x.Name).ToArray());
			list.AddRange(dictionary[ProfileListItem.ProfileType.ZPMZ].OrderBy(x => x.Name).ToArray());
		}

		/// <summary>
		/// PAdES is the only type that does not need PRO; the other five listed types do, and any
		/// other value throws ArgumentOutOfRangeException.
		/// </summary>
		public static bool IsProfileFromProVersion(ProfileWrapper.ProfileType ptype)
		{
			if (ptype == ProfileWrapper.ProfileType.PAdES)
			{
				return false;
			}
			if (ptype == ProfileWrapper.ProfileType.CAdES
				|| ptype == ProfileWrapper.ProfileType.ASIC
				|| ptype == ProfileWrapper.ProfileType.XAdES
				|| ptype == ProfileWrapper.ProfileType.ABOK
				|| ptype == ProfileWrapper.ProfileType.ZPMZ)
			{
				return true;
			}

			throw new ArgumentOutOfRangeException(nameof(ptype));
		}

		/// <summary>
		/// With tab None the empty collection created here is checked, so the flag becomes false.
		/// </summary>
		private void Update_VisibilityInfoAboutPro()
		{
			ProfileSettingsViewModel.eTabType activetab = Helper_ActiveTab();

			ObservableCollection<ProfileListItem> selectedProfile= new ObservableCollection<ProfileListItem>();

			if (activetab == ProfileSettingsViewModel.eTabType.Standard)
			{
				selectedProfile = ProfileListStandard;
			}
			else if (activetab == ProfileSettingsViewModel.eTabType.Special)
			{
				selectedProfile = ProfileListSpecial;
			}

			Form_ShowInfoAboutPro.Value = selectedProfile.Any(x => x.ShowGreyLine == true);
		}
		/// <summary>
		/// Performs the same tab split as the end of LoadProfilesData on an existing list of rows,
		/// without reordering it.
		/// </summary>
		private (List<ProfileListItem> profilesStandard, List<ProfileListItem> profilesSpecial) LoadProfilesData_SetData(List<ProfileListItem> dataItems)
		{
			List<ProfileListItem> profilesStandard = new List<ProfileListItem>();
			List<ProfileListItem> profilesSpecial = new List<ProfileListItem>();
			foreach (ProfileListItem item in dataItems)
			{
				if (Helper_IsProfileAtStandard(item.Type) == true)
				{
					profilesStandard.Add(item);
				}
				else
				{
					profilesSpecial.Add(item);
				}
			}
			return (profilesStandard, profilesSpecial);
		}
		/// <summary>
		/// A plain cast with no range check; an index outside -1..1 yields an undefined eTabType
		/// that matches no branch in the callers.
		/// </summary>
		private ProfileSettingsViewModel.eTabType Helper_ActiveTab()
		{
			return (ProfileSettingsViewModel.eTabType)this.Form_TabIndexSelected.Value;
		}

		private void Helper_SwitchTab(ProfileSettingsViewModel.eTabType etab)
		{
			this.Form_TabIndexSelected.Value = (int)etab;
		}

		/// <summary>
		/// ABOK, ZPMZ and any other type belong to the special tab.
		/// </summary>
		private bool Helper_IsProfileAtStandard(ProfileListItem.ProfileType pt)
		{
			if (pt == ProfileListItem.ProfileType.PAdES
				|| pt == ProfileListItem.ProfileType.CAdES
				|| pt == ProfileListItem.ProfileType.ASIC
				|| pt == ProfileListItem.ProfileType.XAdES)
			{
				return true;
			}
			return false;
		}
	}
}
