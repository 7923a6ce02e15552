/*
 * Lets the user pick a signature profile type from a combo list and hands the choice back to the
 * window's caller. The constructor fills the list with eight entries in a fixed order and
 * preselects the second one. The caller may narrow the list with Public_Api_SetFilterProfiles
 * before showing the window. After the window closes, the caller reads WasSelected and
 * Public_Api_GetSelectedProfile. The description flags are recomputed only in the constructor and
 * when the view invokes TypeChange_Command, so the view must raise that command whenever the
 * selection changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes.ManageLicences;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.PDFSignerPlus.WPFHelpers.DataSources;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.ProfileSettings
{
	internal class NewProfileSelector_ViewModel : CustomBaseWindowViewModel
	{
		public PropertyModelViewMvvM<bool> Form_ShowDesciption_Basic { get; set; } = new PropertyModelViewMvvM<bool>();

		public PropertyModelViewMvvM<bool> Form_ShowDesciption_T { get; set; } = new PropertyModelViewMvvM<bool>();

		public PropertyModelViewMvvM<bool> Form_ShowDesciption_LT { get; set; } = new PropertyModelViewMvvM<bool>();

		public PropertyModelViewMvvM<bool> Form_ShowDesciption_Empty { get; set; } = new PropertyModelViewMvvM<bool>();

		public PropertyModelViewMvvM<bool> Form_ShowDesciption_Asic { get; set; } = new PropertyModelViewMvvM<bool>();

		public ObservableCollection<WpfComboSourceItem<eProfileType>> FormProfileType_SourceData { get; set; }

		public PropertyModelView<WpfComboSourceItem<eProfileType>> FormProfileType_SelectedItem { get; set; } = new PropertyModelView<WpfComboSourceItem<eProfileType>>();

		public ICommand ChooseCommand { get; private set; }

		public ICommand TypeChange_Command { get; private set; }

		public bool WasSelected => _wasSelected;

		public NewProfileSelector_ViewModel()
		{
			_licManager = SimpleInjectorConfiguration.GetInstance<ILicenceManager>();

			FormProfileType_SourceData = new ObservableCollection<WpfComboSourceItem<eProfileType>>();
			FormProfileType_SourceData.Add(new WpfComboSourceItem<eProfileType>(eProfileType.PAdES_Basic, "PAdES-B (základní podpis PDF)"));
			FormProfileType_SourceData.Add(new WpfComboSourceItem<eProfileType>(eProfileType.PAdES_T, "PAdES-T (podpis PDF s čas. razítkem)"));
			FormProfileType_SourceData.Add(new WpfComboSourceItem<eProfileType>(eProfileType.PAdES_LT, "PAdES-LT (podpis pro archivaci PDF)"));
			FormProfileType_SourceData.Add(new WpfComboSourceItem<eProfileType>(eProfileType.ASIC, "ASICE (podpis adresáře)"));
			FormProfileType_SourceData.Add(new WpfComboSourceItem<eProfileType>(eProfileType.CAdES, "CAdES (externí podpis el. dokumentů)"));
			FormProfileType_SourceData.Add(new WpfComboSourceItem<eProfileType>(eProfileType.XAdES, "XAdES (podpis XML)"));
			FormProfileType_SourceData.Add(new WpfComboSourceItem<eProfileType>(eProfileType.ABOK, "ABOK (podpis plateb pro ČNB)"));
			FormProfileType_SourceData.Add(new WpfComboSourceItem<eProfileType>(eProfileType.ZPMZ, "ZPMZ (podpis souboru pro KÚ)"));

			// Index 1 is the PAdES_T entry, so a fresh dialog starts on PAdES-T and
			// Update_TypeDescription then turns on only the T description flag.
			FormProfileType_SelectedItem.Value = FormProfileType_SourceData[1];
			Update_TypeDescription();

			ChooseCommand = new RelayCommand<Window>(ChooseCommand_Action);
			TypeChange_Command = new RelayCommand<Window>(TypeChange_Command_Action);
			SharedCommandsInit();
		}

		/// <summary>
		/// Returns the key of whatever item is currently selected. A null selection would throw
		/// here.
		/// </summary>
		public eProfileType Public_Api_GetSelectedProfile()
		{
			return FormProfileType_SelectedItem.Value.Key;
		}

		/// <summary>
		/// Keeps only the entries whose key is in typeProfiles, in the constructor's order rather
		/// than the order of typeProfiles. Duplicate keys add nothing. Removed entries are not
		/// restored, so a later call can only narrow the list further. Example: {XAdES,
		/// PAdES_Basic} with selectProfileType ASIC gives [PAdES_Basic, XAdES], and the selection
		/// falls back to PAdES_Basic because ASIC is no longer present.
		/// </summary>
		public void Public_Api_SetFilterProfiles(ICollection<eProfileType> typeProfiles, eProfileType? selectProfileType)
		{
			eProfileType[] filterList = typeProfiles.ToArray();

			// Matches are collected into a separate list first, because clearing
			// FormProfileType_SourceData while enumerating it would break the foreach.
			List<WpfComboSourceItem<eProfileType>> finalList = new List<WpfComboSourceItem<eProfileType>>();
			foreach (WpfComboSourceItem<eProfileType> profile in FormProfileType_SourceData)
			{
				if (filterList.Contains(profile.Key))
				{
					finalList.Add(profile);
				}
			}

			FormProfileType_SourceData.Clear();
			foreach (WpfComboSourceItem<eProfileType> profile in finalList)
			{
				FormProfileType_SourceData.Add(profile);
			}

			// If nothing survives the filter, the previous selection is left as it was.
			if (FormProfileType_SourceData.Count > 0)
			{
				// Falls back to the first remaining entry when no preferred type is given or the
				// preferred type was filtered out.
				FormProfileType_SelectedItem.Value = FormProfileType_SourceData[0];
				if (selectProfileType != null)
				{
					WpfComboSourceItem<eProfileType> selected = FormProfileType_SourceData.FirstOrDefault(x => x.Key == selectProfileType.Value);
					if (selected != null)
					{
						FormProfileType_SelectedItem.Value = selected;
					}
				}
			}
		}

		/// <summary>
		/// The window parameter is ignored; the command only refreshes the description flags for
		/// the new selection.
		/// </summary>
		private void TypeChange_Command_Action(Window window)
		{
			Update_TypeDescription();
		}

		/// <summary>
		/// The flag is set before closing, so a caller that checks WasSelected after the window
		/// closes sees true. Closing the window any other way leaves it false. With a null window
		/// the flag is still set, but nothing closes.
		/// </summary>
		private void ChooseCommand_Action(Window window)
		{
			_wasSelected = true;
			window?.Close();
		}

		/// <summary>
		/// Leaves at most one flag true. CAdES, XAdES, ABOK and ZPMZ all fall through to the Empty
		/// flag, and a null selection clears all five.
		/// </summary>
		private void Update_TypeDescription()
		{
			if (FormProfileType_SelectedItem.Value == null)
			{
				Form_ShowDesciption_Basic.Value = false;
				Form_ShowDesciption_T.Value = false;
				Form_ShowDesciption_LT.Value = false;
				Form_ShowDesciption_Empty.Value = false;
				Form_ShowDesciption_Asic.Value = false;
			}
			else if (FormProfileType_SelectedItem.Value.Key == eProfileType.PAdES_Basic)
			{
				Form_ShowDesciption_Basic.Value = true;
				Form_ShowDesciption_T.Value = false;
				Form_ShowDesciption_LT.Value = false;
				Form_ShowDesciption_Empty.Value = false;
				Form_ShowDesciption_Asic.Value = false;
			}
			else if (FormProfileType_SelectedItem.Value.Key == eProfileType.PAdES_T)
			{
				Form_ShowDesciption_Basic.Value = false;
				Form_ShowDesciption_T.Value = true;
				Form_ShowDesciption_LT.Value = false;
				Form_ShowDesciption_Empty.Value = false;
				Form_ShowDesciption_Asic.Value = false;
			}
			else if (FormProfileType_SelectedItem.Value.Key == eProfileType.PAdES_LT)
			{
				Form_ShowDesciption_Basic.Value = false;
				Form_ShowDesciption_T.Value = false;
				Form_ShowDesciption_LT.Value = true;
				Form_ShowDesciption_Empty.Value = false;
				Form_ShowDesciption_Asic.Value = false;
			}
			else if (FormProfileType_SelectedItem.Value.Key == eProfileType.ASIC)
			{
				Form_ShowDesciption_Basic.Value = false;
				Form_ShowDesciption_T.Value = false;
				Form_ShowDesciption_LT.Value = false;
				Form_ShowDesciption_Empty.Value = false;
				Form_ShowDesciption_Asic.Value = true;
			}
			else
			{
				Form_ShowDesciption_Basic.Value = false;
				Form_ShowDesciption_T.Value = false;
				Form_ShowDesciption_LT.Value = false;
				Form_ShowDesciption_Empty.Value = true;
				Form_ShowDesciption_Asic.Value = false;
			}
		}

		private bool _wasSelected;

		private ILicenceManager _licManager;

		/// <summary>
		/// The declaration order here differs from the combo order, and the numeric values follow
		/// this declaration, so CAdES is 0.
		/// </summary>
		public enum eProfileType
		{
			CAdES,
			PAdES_Basic,
			PAdES_T,
			PAdES_LT,
			XAdES,
			ASIC,
			ABOK,
			ZPMZ
		}
	}
}
