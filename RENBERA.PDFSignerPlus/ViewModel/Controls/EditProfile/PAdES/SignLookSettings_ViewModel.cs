/*
 * Backs the visible-signature appearance part of a PAdES profile editor: it copies a profile's
 * look settings into bindable form properties, copies them back, and keeps a separate
 * sign-position window in step with them. The two sides talk only through the weak-reference
 * messenger. Every message is tagged with the token of the one private SignPositionViewModel
 * instance. Outgoing messages carry the preview PDF, document size, sign rectangle and computed
 * autosize. Incoming ones update the sign area, the document dimension and the autosize flags.
 * Edits to texts, wrapping, the background image or its position recompute an automatic size from
 * the enabled texts and the image, and that size is pushed to the window.
 */
#nullable enable

using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;
using RENBERA.PDFSignerPlus.Constants;
using RENBERA.PDFSignerPlus.Enums;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.PDFSignerPlus.UtilsMvvm;
using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.ProfileSettings;
using RENBERA.PDFSignerPlus.Views.Windows.Settings.ProfileSettings;
using RENBERA.PDFSignerPlus.WPFHelpers.DataSources;
using RENBERA.Shared.Helpers;
using RENBERA.Signing.Classes.Primitives;
using RENBERA.Signing.PDF.Tools;
using RENBERA.Signing.PDF.Tools.Signature;
using RENBERA.Signing.PDF.WidgetSignature;
using RENBERA.Signing.Tools;
using Microsoft.Win32;
using nsoftware.SecureBlackbox;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WpfCommands = System.Windows.Input;
using System.Text;

using SigningSignLook_Text = RENBERA.Signing.PDF.Settings.SignLook_Text;


namespace RENBERA.PDFSignerPlus.ViewModel.Controls.EditProfile.PAdES
{
	/// <summary>
	/// Subscriptions are made in the constructor and removed in UnRegister_Notification, and the
	/// single position window is closed through Close_SignLook.
	/// </summary>
	public class SignLookSettings_ViewModel : CustomBaseViewModel
	{

		#region props

		/// <summary>
		/// Path of the PDF shown as a preview in the position window. Null or empty means no
		/// document, and FormDocumentIsLoaded reports this.
		/// </summary>
		private string?		_pdfFileName;

		/// <summary>
		/// This is the application-wide default messenger, so messages meant for this editor are
		/// told apart only by the position view model's token.
		/// </summary>
		private IMessenger _messenger = WeakReferenceMessenger.Default;

		/// <summary>
		/// Created once and reused every time the window is opened, so its MessageTokenId stays the
		/// same for the life of this view model.
		/// </summary>
		private SignPositionViewModel					  _SignPosition2ViewModel = new();
		/// <summary>
		/// Null whenever no position window is open. The Closed handler resets it so the next show
		/// creates a fresh window.
		/// </summary>
		private SignPositionWindow? _spWindow;

		private const string CONST_Text_For_Measure = "mmmm mmmm mmmm mmmm ";


		/// <summary>
		/// Initially set to the first combo entry, Background. Set_FromProfile replaces it only
		/// when the profile's value is found in the list.
		/// </summary>
		public PropertyModelViewMvvM<WpfComboSourceItem<SignLook.eImagePosition>>	  Form_BackgroundImagePosition_SelectedItem { get; set; } = new();
		/// <summary>
		/// Filled once by the static constructor. It includes None, which the combo does not offer;
		/// None is used when no image file is set.
		/// </summary>
		public static TypeMapper<SignLook.eImagePosition, SignatureSizeCalculator.eImagePosition> _eImagePositionMap;
		/// <summary>
		/// Time-format language choices for the text grid, keyed by the int value of
		/// SignLook_Text.eTimeFormatLanguage.
		/// </summary>
		public         ObservableCollection<WpfComboSourceItem<int>>                                             Form_SignTextSettins_TimeCombo_SourceData { get; set; }
		public         ObservableCollection<WpfComboSourceItem<SignLook.eImagePosition>>          Form_BackgroundImagePosition_SourceData   { get; set; }

		/// <summary>
		/// True only when none of the first, last or custom page options is checked. It is kept
		/// current by Update_IsModeForThumb.
		/// </summary>
		public		  PropertyModelViewMvvM<bool>					  FormIsModeForDumb            { get; set; } = new();
		/// <summary>
		/// Changing this or the wrap limit recomputes the automatic size through the Action_WasSet
		/// hooks set in the constructor.
		/// </summary>
		public		  PropertyModelViewMvvM<bool>					  Form_SignTextsAllowWrap      { get; set; } = new();
		public		  PropertyModelViewMvvM<int>					  Form_SignTextsWrapLimit      { get; set; } = new();
		private		  Pages							_formPages;
		public Pages FormPages
		{
			get { return _formPages; }
			set { _formPages = value; OnPropertyChanged(); }
		}

		private string? _formBackgroundImageFile;

		/// <summary>
		/// When the field is empty or names a missing file, the getter returns a placeholder image
		/// path so the binding always has something to show. Set_ToProfile reads the field, not
		/// this property, so the placeholder is never saved.
		/// </summary>
		public string? FormBackgroundImageFile {
			get
			{
				if ( string.IsNullOrEmpty( _formBackgroundImageFile ) ||
						!File.Exists(_formBackgroundImageFile)
					)
				{
					return Image_FilePaths.Root_NoImage;
				}
				return _formBackgroundImageFile;
			}
			// Also raises a change for FormIsBackgroundImageFile_Set, because that property
			// derives from the same field.
			private set
			{
				_formBackgroundImageFile = value;
				OnPropertyChanged(nameof(FormIsBackgroundImageFile_Set));
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Checks only that a path is stored, not that the file exists, so it can be true while the
		/// getter shows the placeholder.
		/// </summary>
		public bool FormIsBackgroundImageFile_Set => !string.IsNullOrEmpty(_formBackgroundImageFile);

		private bool				_formVisibleSign;

		public bool FormVisibleSign {
			get { return _formVisibleSign; }
			set { _formVisibleSign = value; OnPropertyChanged(); }
		}

		/// <summary>
		/// Computed from _pdfFileName, so Refresh_ChangeFile raises its change notification by hand
		/// after a load or cancel.
		/// </summary>
		public bool FormDocumentIsLoaded => !string.IsNullOrEmpty(_pdfFileName);


		private SignArea			_formSignArea;

		public SignArea FormSignArea
		{
			get { return _formSignArea; }
			set { _formSignArea = value; OnPropertyChanged(); }
		}


		private DocumentDimension	_formDocumentDimension;

		public DocumentDimension FormDocumentDimension
		{
			get { return _formDocumentDimension; }
			set { _formDocumentDimension = value; OnPropertyChanged(); }
		}

		private bool				_formAutomaticSignWidth;

		public bool FormAutomaticSignWidth
		{
			get { return _formAutomaticSignWidth; }
			// Toggling autosize recomputes the size and pushes the position to the window. This
			// also happens when an incoming window message switches the flag off.
			set { _formAutomaticSignWidth = value; OnPropertyChanged(); Refresh_Automatic_WidthHeight(); RefreshSignPosition(); }
		}

		private bool				_formAutomaticSignHeight;

		public bool FormAutomaticSignHeight
		{
			get { return _formAutomaticSignHeight; }
			set { _formAutomaticSignHeight = value; OnPropertyChanged(); Refresh_Automatic_WidthHeight(); RefreshSignPosition(); }
		}



		/// <summary>
		/// Holds a fixed set of five rows built in Init_SignSettings. Profile loading only updates
		/// rows whose key matches and never adds rows.
		/// </summary>
		public ObservableCollection<SignSettingsTextItem>	SignTextsSettingsList { get; set; }

		#endregion

		#region Commands

		public ICommand				Command_LoadDocument					{ get; private set; }
		public ICommand				Command_CancelDocument					{ get; private set; }
		public ICommand				Command_SignPosition_ShowWindow			{ get; private set; }
		public ICommand				Command_SignPosition_UpdateSelectFrame	{ get; private set; }
		public ICommand				Command_BGImagePosition_Change			{ get; private set; }	
		public ICommand				Command_DocumentDimension_change		{ get; private set; }
		public ICommand				Command_CheckAutoWidthHeight_change		{ get; private set; }
		public ICommand				Command_DataGrid_ChangeData				{ get; private set; }
		public ICommand				Command_LoadBGImagePath					{ get; private set; }
		public ICommand				Command_ClearBGImagePath				{ get; private set; }

		private void InitCommands()
		{
			Command_LoadDocument					= new RelayCommand( Command__LoadDocument_Action );
			Command_CancelDocument					= new RelayCommand( Command__CancelDocument_Action );

			Command_SignPosition_ShowWindow			= new RelayCommand( Command__SignPosition_ShowWindow_Action );
			Command_SignPosition_UpdateSelectFrame	= new RelayCommand( Command_SignPosition_UpdateSelectFrame_Action );

			Command_DocumentDimension_change		= new RelayCommand( Command_DocumentDimension_change_Action );
			Command_CheckAutoWidthHeight_change		= new RelayCommand( Command_CheckAutoWidthHeight_change_Action );
			Command_DataGrid_ChangeData				= new RelayCommand( Command_DataGrid_ChangeData_Action );
			Command_LoadBGImagePath					= new RelayCommand( Command__LoadBGImagePath_Action );
			Command_ClearBGImagePath				= new RelayCommand( Command__ClearBGImagePath_Action );
			Command_BGImagePosition_Change			= new RelayCommand( Command_BGImagePosition_Change_Action );
		}

		/// <summary>
		/// When the feature flag is present the dialog is never opened. After a pick, the size is
		/// recomputed because the image dimensions feed the automatic size.
		/// </summary>
		private void Command__LoadBGImagePath_Action()
		{
			var settingsAppFeatures = SimpleInjectorConfiguration.GetInstance<ISettingsAppFeatures>();
			if ( settingsAppFeatures.HasFeature(eFeatureType.DisableAddImage_PDFVisibleSignature))
			{
				return;
			}

			OpenFileDialog ofd = new OpenFileDialog()
			{
				InitialDirectory = Environment.GetFolderPath( Environment.SpecialFolder.Personal ),
				AddExtension = true,
				Filter = "jpg files(*.jpg,*.jpeg)|*.jpg;*.jpeg|tiff files(*.tiff)|*.tiff|PNG file(*.png)|*.png",
				DefaultExt = "*.png"
			};

			if ( ofd.ShowDialog() == true)
			{
				FormBackgroundImageFile = ofd.FileName;
				Refresh_Automatic_WidthHeight();
				RefreshSignPosition();
			}

		}

		/// <summary>
		/// With the field null, the getter falls back to the placeholder and the size calculation
		/// treats the image position as None.
		/// </summary>
		private void Command__ClearBGImagePath_Action()
		{
			FormBackgroundImageFile = null;
			Refresh_Automatic_WidthHeight();
			RefreshSignPosition();

		}

		/// <summary>
		/// The file name is sent before the window is shown. The window's view model registered its
		/// handlers in this constructor, so it receives the message even when no window is open
		/// yet.
		/// </summary>
		private void Command__LoadDocument_Action( )
		{
			OpenFileDialog ofd = new OpenFileDialog()
			{
				InitialDirectory = Environment.GetFolderPath( Environment.SpecialFolder.Personal ),
				AddExtension = true,
				Filter = "Text files(*.pdf)|*.pdf",
				DefaultExt = "*.pdf"
			};

			if ( ofd.ShowDialog() == true)
			{
				_pdfFileName = ofd.FileName;


				var message					= new SignPositionViewModel.Message_Set_BGImageVO();
				message.FileName			= _pdfFileName;

				_messenger.Send( new TokenMessage<SignPositionViewModel.Message_Set_BGImageVO>( _SignPosition2ViewModel.MessageTokenId, message) );

				RefreshSignPosition();
				Refresh_ChangeFile();
				Command__SignPosition_ShowWindow_Action();
			}
		}

		/// <summary>
		/// Sends an empty file name so the window drops its preview, and FormDocumentIsLoaded turns
		/// false.
		/// </summary>
		private void Command__CancelDocument_Action()
		{
			_pdfFileName				= string.Empty;

			var message					= new SignPositionViewModel.Message_Set_BGImageVO();
			message.FileName			= _pdfFileName;

			_messenger.Send( new TokenMessage<SignPositionViewModel.Message_Set_BGImageVO>( _SignPosition2ViewModel.MessageTokenId, message) );

			RefreshSignPosition();
			Refresh_ChangeFile();
		}


		/// <summary>
		/// Only one window exists at a time; a second call just focuses it. Either way the autosize
		/// and the position are pushed so the window starts in step.
		/// </summary>
		private void Command__SignPosition_ShowWindow_Action( )
		{
			if ( _spWindow == null )
			{
				_spWindow								= new SignPositionWindow( _SignPosition2ViewModel );
				_spWindow.Closed						+= _spWindow_Closed;
				_spWindow.Show();
			}
			else
			{
				_spWindow.Focus();
			}

			Refresh_Automatic_WidthHeight();

			RefreshSignPosition();
		}

		private void _spWindow_Closed( object? sender, EventArgs e)
		{
			_spWindow = null;
		}


		private void Command_SignPosition_UpdateSelectFrame_Action( )
		{
			RefreshSignPosition();
		}

		private void Command_BGImagePosition_Change_Action()
		{
			Refresh_Automatic_WidthHeight();
			RefreshSignPosition();
		}

		/// <summary>
		/// Sends the document size to the window first, then the sign rectangle, and then lets the
		/// dimension object refresh its own state.
		/// </summary>
		private void Command_DocumentDimension_change_Action( )
		{
			Refresh_DocumentDimension();
			RefreshSignPosition();
			FormDocumentDimension.Refresh_DocumentDimension();
		}

		/// <summary>
		/// Wrapping is forced on only when both automatic width and height are set. Clearing either
		/// flag later leaves wrapping as it is.
		/// </summary>
		private void Command_CheckAutoWidthHeight_change_Action( )
		{
			if ( FormAutomaticSignHeight && FormAutomaticSignWidth )
			{
				Form_SignTextsAllowWrap.Value = true;
			}
		}

		private void Command_DataGrid_ChangeData_Action( )
		{
			Refresh_Automatic_WidthHeight();
			RefreshSignPosition();
		}
		#endregion


		#region Init

		/// <summary>
		/// Runs once per process and fills the shared image-position map used by every instance.
		/// </summary>
		static SignLookSettings_ViewModel()
		{
			_eImagePositionMap			= new TypeMapper<SignLook.eImagePosition, SignatureSizeCalculator.eImagePosition>();
			Init_ImagePosition();

		}
		/// <summary>
		/// Order matters: Init_SignSettings creates the sign area, dimension and pages objects that
		/// the later refresh methods read, and the combo list must exist before its first entry is
		/// selected.
		/// </summary>
		public SignLookSettings_ViewModel()
		{
			Init_SignSettings();
			InitCommands();

			_SignPosition2ViewModel.Register_MessageNotifications();

			Register_Notifications();

			Init_SignText_GridCombo();

			Init_BGImagePosition_GridCombo();

			Form_BackgroundImagePosition_SelectedItem.Value = Form_BackgroundImagePosition_SourceData[0];

			// Wrap changes recompute and send the autosize but do not send the sign rectangle
			// itself.
			Form_SignTextsWrapLimit.Action_WasSet = ( )=> 
					{
						Refresh_Automatic_WidthHeight();
					};
			Form_SignTextsAllowWrap.Action_WasSet = ( )=> 
					{
						Refresh_Automatic_WidthHeight();
					};

		}



		void Init_SignText_GridCombo()
		{
			Form_SignTextSettins_TimeCombo_SourceData = new ObservableCollection<WpfComboSourceItem<int>>();
			Form_SignTextSettins_TimeCombo_SourceData.Add( new WpfComboSourceItem<int>( (int)SignLook_Text.eTimeFormatLanguage.CZ, "CZ" ) );
			Form_SignTextSettins_TimeCombo_SourceData.Add( new WpfComboSourceItem<int>( (int)SignLook_Text.eTimeFormatLanguage.En_GB, "EN" ) );
		}

		/// <summary>
		/// Display labels are Czech. Index 0 is Background, and the constructor selects it by
		/// default.
		/// </summary>
		void Init_BGImagePosition_GridCombo()
		{
			Form_BackgroundImagePosition_SourceData = new ObservableCollection<WpfComboSourceItem<SignLook.eImagePosition>>();

			Form_BackgroundImagePosition_SourceData.Add( new WpfComboSourceItem<SignLook.eImagePosition>( SignLook.eImagePosition.Background, "Na pozadí") );
			Form_BackgroundImagePosition_SourceData.Add( new WpfComboSourceItem<SignLook.eImagePosition>( SignLook.eImagePosition.Right, "Vpravo") );
			Form_BackgroundImagePosition_SourceData.Add( new WpfComboSourceItem<SignLook.eImagePosition>( SignLook.eImagePosition.Top, "Nahoře") );
			Form_BackgroundImagePosition_SourceData.Add( new WpfComboSourceItem<SignLook.eImagePosition>( SignLook.eImagePosition.Left, "Vlevo") );
			Form_BackgroundImagePosition_SourceData.Add( new WpfComboSourceItem<SignLook.eImagePosition>( SignLook.eImagePosition.Down, "Dole") );
		}


		/// <summary>
		/// The default document dimension is 210 by 289 mm. Changing any of the three page flags
		/// recomputes FormIsModeForDumb.
		/// </summary>
		private void Init_SignSettings()
		{

			SignTextsSettingsList					= new ObservableCollection<SignSettingsTextItem>();
			SignTextsSettingsList.Add( new SignSettingsTextItem( SignSettingsTextItem.eKey.Title,			"Nadpis", 10, "", 0, true						) );
			SignTextsSettingsList.Add( new SignSettingsTextItem( SignSettingsTextItem.eKey.CN,				"Vlastní jméno (CN)", 10,"", 0, true			) );
			SignTextsSettingsList.Add( new SignSettingsTextItem( SignSettingsTextItem.eKey.Organization,	"Organizace (O)", 10, "", 0, true 				) );
			SignTextsSettingsList.Add( new SignSettingsTextItem( SignSettingsTextItem.eKey.Time,			"Čas", 10, "", 0, true							) );
			SignTextsSettingsList.Add( new SignSettingsTextItem( SignSettingsTextItem.eKey.Algorithm,		"Algoritmus podpisu", 10, "", 0, false	) );

			FormDocumentDimension					= new DocumentDimension()
			{
				Width								= 210,
				Height								= 289
			};

			FormSignArea							= new SignArea();
			FormPages								= new Pages();

			FormPages.ShowCustom					.Action_WasSet			+= ( ) => {Update_IsModeForThumb(); };
			FormPages.ShowOnFirst					.Action_WasSet			+= ( ) => {Update_IsModeForThumb(); };
			FormPages.ShowOnLast					.Action_WasSet			+= ( ) => {Update_IsModeForThumb(); };
		}
		/// <summary>
		/// Maps every SignLook.eImagePosition value used by this class to the calculator's enum. A
		/// value missing here would fail at the indexer in
		/// Helper_Get_ComputedAutomatic_WidthHeight.
		/// </summary>
		static void Init_ImagePosition()
		{
			_eImagePositionMap.Add( SignLook.eImagePosition.None,		SignatureSizeCalculator.eImagePosition.None );
			_eImagePositionMap.Add( SignLook.eImagePosition.Left,		SignatureSizeCalculator.eImagePosition.Left );
			_eImagePositionMap.Add( SignLook.eImagePosition.Right,		SignatureSizeCalculator.eImagePosition.Right );
			_eImagePositionMap.Add( SignLook.eImagePosition.Down,		SignatureSizeCalculator.eImagePosition.Down );
			_eImagePositionMap.Add( SignLook.eImagePosition.Background,	SignatureSizeCalculator.eImagePosition.Background );
			_eImagePositionMap.Add( SignLook.eImagePosition.Top,			SignatureSizeCalculator.eImagePosition.Top );
		}

		#endregion

		#region Message treatment Incomming

		/// <summary>
		/// Removes the three subscriptions made in Register_Notifications and also the
		/// subscriptions of the private position view model.
		/// </summary>
		public void UnRegister_Notification()
		{
			_messenger.Unregister<TokenMessage<SignPositionViewModel.Message_Get_SignPositionVO>>( this );
			_messenger.Unregister<TokenMessage<SignPositionViewModel.Message_Get_DocumentDimensionVO>>( this );
			_messenger.Unregister<TokenMessage<SignPositionViewModel.Message_Get_SetToAutosizeVO>>( this );
			_SignPosition2ViewModel.Unregister_MessageNotification();
		}

		/// <summary>
		/// Each subscription passes the message, together with the window's token, through
		/// RegisterHelper.Filter. Filter then calls the NotificationMessageReceived overload chosen
		/// by the message type.
		/// </summary>
		private void Register_Notifications()
		{
			_messenger.Register<SignLookSettings_ViewModel, TokenMessage<SignPositionViewModel.Message_Get_SignPositionVO>>(this, ( r, m ) => 
				{
					RegisterHelper.Filter( _SignPosition2ViewModel.MessageTokenId, r, m, NotificationMessageReceived );
				} );

			_messenger.Register<SignLookSettings_ViewModel, TokenMessage<SignPositionViewModel.Message_Get_DocumentDimensionVO>>(this, ( r, m )=> 
				{
					RegisterHelper.Filter( _SignPosition2ViewModel.MessageTokenId, r, m, NotificationMessageReceived );
				} );

			_messenger.Register<SignLookSettings_ViewModel, TokenMessage<SignPositionViewModel.Message_Get_SetToAutosizeVO>>(this, ( r, m )=> 
				{
					RegisterHelper.Filter( _SignPosition2ViewModel.MessageTokenId, r, m, NotificationMessageReceived );
				} );
		}

		/// <summary>
		/// Applies a rectangle dragged or edited in the window. The send guard is lowered so the
		/// setters below, which call RefreshSignPosition, do not echo the position back. The
		/// finally block raises it again even if a setter throws.
		/// </summary>
		private void NotificationMessageReceived( SignLookSettings_ViewModel vm, TokenMessage<SignPositionViewModel.Message_Get_SignPositionVO> msg)
		{
			var requestMessage						= msg.Content;

			vm._formSignArea.IsAllowed_SendMessage_ToLookupWindow	= false;
			try
			{
				// A manual change in the window ends autosize for that dimension. For example,
				// with automatic width on and WasChanged_Width true, width becomes manual and then
				// takes the window's value.
				if ( vm.FormAutomaticSignWidth && requestMessage.WasChanged_Width )
				{
					vm.FormAutomaticSignWidth		= false;
				}
				if ( vm.FormAutomaticSignHeight && requestMessage.WasChanged_Height )
				{
					vm.FormAutomaticSignHeight		= false;
				}

				vm._formSignArea.Width					= requestMessage.Width;
				vm._formSignArea.Height					= requestMessage.Height;
				vm._formSignArea.RelativeX				= requestMessage.RelativeX;
				vm._formSignArea.RelativeY				= requestMessage.RelativeY;
				vm._formSignArea.Set_Kind( requestMessage.RelativeCorner );
				vm._formSignArea.Refresh();
			} finally
			{
				vm._formSignArea.IsAllowed_SendMessage_ToLookupWindow	= true;
			}
		}

		/// <summary>
		/// Takes the page size reported by the window. Nothing is sent back, so the values do not
		/// bounce between the two.
		/// </summary>
		private void NotificationMessageReceived( SignLookSettings_ViewModel vm, TokenMessage<SignPositionViewModel.Message_Get_DocumentDimensionVO> msg)
		{
			var requestMessage							= msg.Content;

			vm.FormDocumentDimension.Height				= requestMessage.HeightMM;
			vm.FormDocumentDimension.Width				= requestMessage.WidthMM;
			vm.FormDocumentDimension.Refresh_DocumentDimension();

		}

		/// <summary>
		/// The guard stays raised here, so each flag setter recomputes the size and sends the
		/// position back to the window.
		/// </summary>
		private void NotificationMessageReceived( SignLookSettings_ViewModel vm, TokenMessage<SignPositionViewModel.Message_Get_SetToAutosizeVO> msg)
		{
			var requestMessage							= msg.Content;
			vm.FormAutomaticSignWidth					= requestMessage.AutosizeWidth;
			vm.FormAutomaticSignHeight					= requestMessage.AutosizeHeight;
		}

		#endregion

		#region Method helper

		/// <summary>
		/// The autosize flags are set before the area values and texts. Their setters compute a
		/// size from the texts as they stand, and then the stored width and height from the profile
		/// overwrite the area. The document size is sent to the window at the end.
		/// </summary>
		public void Set_FromProfile( ProfilePAdESVO profile)
		{

			var profSignLook							= profile.SignSettings.SignLook;

			FormVisibleSign								= profSignLook.Visibility;
			FormBackgroundImageFile						= profSignLook.BackgroundImageFile;

			FormPages.ShowOnFirst.Value					= profSignLook.Pages.FirstPage;
			FormPages.ShowOnLast.Value					= profSignLook.Pages.LastPage;
			FormPages.ShowCustom.Value					= profSignLook.Pages.CustomPages;

			FormPages.CustomPages						= profSignLook.Pages.CustomPagesValues;
			FormAutomaticSignHeight						= profSignLook.Position.AutomaticHeight;
			FormAutomaticSignWidth						= profSignLook.Position.AutomaticWidth;

			FormSignArea.Height							= profSignLook.Position.HeightMM;
			FormSignArea.Set_Kind( Helper_Map( profSignLook.Position.PositionRelativeTo ) );
			FormSignArea.RelativeX						= profSignLook.Position.RelativePositionXMM;
			FormSignArea.RelativeY						= profSignLook.Position.RelativePositionYMM;
			FormSignArea.Width							= profSignLook.Position.WidthMM;

			FormDocumentDimension.Height				= profSignLook.Position.DocumentDimension_HeightMM;
			FormDocumentDimension.Width					= profSignLook.Position.DocumentDimension_WidthMM;
			FormDocumentDimension.Repair_WidthHeight();
			FormDocumentDimension.Refresh_DocumentDimension();

			// If the stored image position is not among the combo entries, the current selection
			// is kept.
			var item						= Form_BackgroundImagePosition_SourceData.Where( x=> x.Key == profile.SignSettings.SignLook.BackgroundImagePosition ).FirstOrDefault();

			if ( item != null )
			{
				Form_BackgroundImagePosition_SelectedItem.Value		= item;
			}

			Form_SignTextsWrapLimit.Value				= profSignLook.Texts_TextWrapRowLimit;
			Form_SignTextsAllowWrap.Value				= profSignLook.Texts_EnableTextWrap;

			FillTo_SignSettingsText( profSignLook.Texts );

			Refresh_DocumentDimension();

		}

		/// <summary>
		/// Mirrors Set_FromProfile. The texts array is rebuilt from every row, checked or not, so
		/// unchecked rows keep their font size and text.
		/// </summary>
		public void Set_ToProfile( ProfilePAdESVO  profile)
		{
			var profSignLook							= profile.SignSettings.SignLook;

			profSignLook.Visibility						= FormVisibleSign;
			profSignLook.BackgroundImageFile			= _formBackgroundImageFile;

			profSignLook.Pages.FirstPage				= FormPages.ShowOnFirst.Value;
			profSignLook.Pages.LastPage					= FormPages.ShowOnLast.Value;
			profSignLook.Pages.CustomPages				= FormPages.ShowCustom.Value;

			profSignLook.Pages.CustomPagesValues		= FormPages.CustomPages;
			profSignLook.Position.AutomaticHeight		= FormAutomaticSignHeight;
			profSignLook.Position.AutomaticWidth		= FormAutomaticSignWidth;

			profSignLook.Position.HeightMM				= FormSignArea.Height;
			profSignLook.Position.PositionRelativeTo	= Helper_Map( FormSignArea.KindRelativeCorner_SelectedItem.Key );
			profSignLook.Position.RelativePositionXMM	= FormSignArea.RelativeX;
			profSignLook.Position.RelativePositionYMM	= FormSignArea.RelativeY;
			profSignLook.Position.WidthMM				= FormSignArea.Width;

			profSignLook.Position.DocumentDimension_HeightMM = FormDocumentDimension.Height;
			profSignLook.Position.DocumentDimension_WidthMM = FormDocumentDimension.Width;

			profSignLook.BackgroundImagePosition		= Form_BackgroundImagePosition_SelectedItem.Value.Key;

			profSignLook.Texts_EnableTextWrap			= Form_SignTextsAllowWrap.Value;
			profSignLook.Texts_TextWrapRowLimit			= Form_SignTextsWrapLimit.Value;

			FillFrom_SignSettingsText( profSignLook );
		}


		/// <summary>
		/// Closing raises Closed, which also clears the reference. The explicit null covers the
		/// case where no window was open.
		/// </summary>
		public void Close_SignLook()
		{
			_spWindow?.Close();
			_spWindow = null;
		}

		/// <summary>
		/// The custom page list is checked only when the custom option is on. On a bad format a
		/// Czech info dialog lists the accepted syntax, and the method returns false.
		/// </summary>
		public bool Validate()
		{
			if ( _formPages.ShowCustom.Value &&	!PdfPageNumbersParser.IsValidFormat(_formPages.CustomPages) )
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine("Nesprávný formát umístění podpisu na vlastních stránkách.");
				sb.AppendLine("Podporované možnosti:");
				sb.AppendLine("[číslo]\n[číslo],[číslo],[číslo]... \n");
				sb.AppendLine("Interval:");
				sb.AppendLine("[číslo]-[číslo]");
				sb.AppendLine("Maximální velikost intervalu 65000");
				sb.AppendLine("Intervaly a jednotlivé stránky lze kombinovat");
				GlobalDialogs.Show_InfoDialog( sb.ToString() );
				return false;
			}
			return true;
		}
		#endregion

		#region Private methods



		/// <summary>
		/// Profile texts whose key has no row, such as Any, are skipped. An empty Title gets the
		/// Czech default caption after the loop.
		/// </summary>
		private void FillTo_SignSettingsText( SignLook_Text[] texts )
		{

			foreach ( var x in texts )
			{
				var mapKey = Helper_Map( x.Key );
				var item = SignTextsSettingsList.Where( x=> x.Key == mapKey).FirstOrDefault();
				if ( item != null )
				{
					item.FontSize			= x.FontSize;
					item.Text				= x.CustomText;
					item.EnumVal			= x.EnumVal;
					item.IsChecked			= x.IsEnabled;
					item.ValShowTimeZone	= x.ValShowTimeZone;
				}
			}

			var titleItem					= SignTextsSettingsList.Where( x => x.Key == SignSettingsTextItem.eKey.Title).FirstOrDefault();
			if ( titleItem != null ) titleItem.Text= string.IsNullOrEmpty( titleItem.Text ) ? "Elektronicky podepsáno" : titleItem.Text;
		}

		private void FillFrom_SignSettingsText( SignLook signLook)
		{
			signLook.Texts			= SignTextsSettingsList.Select( x => new SignLook_Text()
			{ 
				CustomText			= x.Text,
				FontSize			= x.FontSize,
				Key					= Helper_Map( x.Key ),
				EnumVal				= x.EnumVal,
				IsEnabled			= x.IsChecked,
				ValShowTimeZone		= x.ValShowTimeZone
			} ).ToArray();
		}


		/// <summary>
		/// Returns without sending while an incoming window message is being applied. The int casts
		/// truncate, so a width of 35.7 mm is sent as 35.
		/// </summary>
		private void RefreshSignPosition()
		{
			if ( !_formSignArea.IsAllowed_SendMessage_ToLookupWindow )
				return;

			SignPositionViewModel.Message_Set_SignPositionVO message	= new();
			message.Height								= (int)_formSignArea.Height;
			message.Width								= (int)_formSignArea.Width;
			message.RelativeX							= (int)_formSignArea.RelativeX;
			message.RelativeY							= (int)_formSignArea.RelativeY;
			message.RelativeCorner					= _formSignArea.KindRelativeCorner_SelectedItem.Key;

			_messenger.Send( new TokenMessage<SignPositionViewModel.Message_Set_SignPositionVO>( _SignPosition2ViewModel.MessageTokenId, message) );
		}

		private void Refresh_DocumentDimension()
		{
			SignPositionViewModel.Message_Set_DocumentSizeVO message		= new();
			message.Height								= FormDocumentDimension.Height;
			message.Width								= FormDocumentDimension.Width;

			_messenger.Send( new TokenMessage<SignPositionViewModel.Message_Set_DocumentSizeVO>( _SignPosition2ViewModel.MessageTokenId, message) );
		}

		/// <summary>
		/// Computes the automatic size.
		/// </summary>
		private void Refresh_Automatic_WidthHeight( )
		{
			(int rWidth, int rHeight)						= Helper_Get_ComputedAutomatic_WidthHeight();

			// The computed size always goes to the window, but the area takes it only for the
			// dimensions in auto mode. For example, with computed (60, 25), auto height on and
			// auto width off, the height becomes 25 and the width is unchanged.
			SignPositionViewModel.Message_Set_AutosizeSignPositionVO message			= new();
			message.Width										= rWidth;
			message.Height										= rHeight;

			_messenger.Send( new TokenMessage<SignPositionViewModel.Message_Set_AutosizeSignPositionVO>( _SignPosition2ViewModel.MessageTokenId, message) );

			if ( _formAutomaticSignHeight  )
				_formSignArea.Height							= rHeight;

			if ( _formAutomaticSignWidth  )
				_formSignArea.Width							= rWidth;

			_formSignArea.Refresh();
		}



		private void Refresh_ChangeFile()
		{
			OnPropertyChanged( nameof(FormDocumentIsLoaded) );
		}

		/// <summary>
		/// Any checked page option makes this false. Only when all three are off does it become
		/// true.
		/// </summary>
		private void Update_IsModeForThumb()
		{
			FormIsModeForDumb.Value				= !FormPages.ShowOnFirst.Value   && 
													!FormPages.ShowOnLast.Value    && 
													!FormPages.ShowCustom.Value;

		}

		#endregion

		#region Static methods

		#region primitive values

		/// <summary>
		/// These overloads translate between the profile's enums and the form's enums. Any value
		/// without a case throws NotImplementedException.
		/// </summary>
		private static RelativeCorner Helper_Map( SignLook_Position.RelativeCorner input)
		{
			switch (input )
			{
				case SignLook_Position.RelativeCorner.LeftTop:		return RelativeCorner.LeftTop;
				case SignLook_Position.RelativeCorner.RightTop:		return RelativeCorner.RightTop;
				case SignLook_Position.RelativeCorner.LeftBottom:		return RelativeCorner.LeftBottom;
				case SignLook_Position.RelativeCorner.RightBottom:		return RelativeCorner.RightBottom;
			}
			throw new NotImplementedException();
		}

		private static SignLook_Position.RelativeCorner Helper_Map( RelativeCorner input)
		{
			switch (input )
			{
				case RelativeCorner.LeftTop:		return SignLook_Position.RelativeCorner.LeftTop;
				case RelativeCorner.RightTop:		return SignLook_Position.RelativeCorner.RightTop;
				case RelativeCorner.LeftBottom:	return SignLook_Position.RelativeCorner.LeftBottom;
				case RelativeCorner.RightBottom:	return SignLook_Position.RelativeCorner.RightBottom;
			}
			throw new NotImplementedException();
		}

		private static SignSettingsTextItem.eKey Helper_Map( SignLook_Text.eKey input )
		{
			switch (input )
			{
				case SignLook_Text.eKey.Algorithm:		return SignSettingsTextItem.eKey.Algorithm;
				case SignLook_Text.eKey.Any:			return SignSettingsTextItem.eKey.Any;
				case SignLook_Text.eKey.CN:			return SignSettingsTextItem.eKey.CN;
				case SignLook_Text.eKey.Organization:	return SignSettingsTextItem.eKey.Organization;
				case SignLook_Text.eKey.Time:			return SignSettingsTextItem.eKey.Time;
				case SignLook_Text.eKey.Title:			return SignSettingsTextItem.eKey.Title;
			}
			throw new NotImplementedException();
		}

		private static SignLook_Text.eKey Helper_Map( SignSettingsTextItem.eKey input )
		{
			switch (input )
			{
				case SignSettingsTextItem.eKey.Algorithm:			return SignLook_Text.eKey.Algorithm;
				case SignSettingsTextItem.eKey.Any:					return SignLook_Text.eKey.Any;
				case SignSettingsTextItem.eKey.CN:					return SignLook_Text.eKey.CN;
				case SignSettingsTextItem.eKey.Organization:		return SignLook_Text.eKey.Organization;
				case SignSettingsTextItem.eKey.Time:				return SignLook_Text.eKey.Time;
				case SignSettingsTextItem.eKey.Title:				return SignLook_Text.eKey.Title;
			}
			throw new NotImplementedException();
		}

		/// <summary>
		/// Writes through ref instead of returning, and is wrapped by Helper_MapToSigningKey for
		/// use inside the LINQ projection.
		/// </summary>
		private static void Helper_Map( SignSettingsTextItem.eKey input, ref SigningSignLook_Text.eKey output)
		{
			switch (input )
			{
				case SignSettingsTextItem.eKey.Algorithm:			output = SigningSignLook_Text.eKey.Algorithm;		break;
				case SignSettingsTextItem.eKey.Any:					output = SigningSignLook_Text.eKey.Any;			break;
				case SignSettingsTextItem.eKey.CN:					output = SigningSignLook_Text.eKey.CN;				break;
				case SignSettingsTextItem.eKey.Organization:		output = SigningSignLook_Text.eKey.Organization;	break;
				case SignSettingsTextItem.eKey.Time:				output = SigningSignLook_Text.eKey.Time;			break;
				case SignSettingsTextItem.eKey.Title:				output = SigningSignLook_Text.eKey.Title;			break;
				default: throw new NotImplementedException();
			}
		}
		#endregion

		#region Other

		/// <summary>
		/// Builds text lines from the checked rows only, using an empty TextLinesCreator_CertData.
		/// It measures their area in mm and passes that, along with the image size and position, to
		/// SignatureSizeCalculator.
		/// </summary>
		private (int rWidth, int rHeight) Helper_Get_ComputedAutomatic_WidthHeight( )
		{
			SignatureTextAreaCalculator				calc		= new();
			TextLinesCreator_CertData				certData	= new();
			TextLinesCreator_TextData				textParams	= new()
			{
					Position_AutomaticHeight		= FormAutomaticSignHeight,
					Position_AutomaticWidth			= FormAutomaticSignWidth,
					Texts							= SignTextsSettingsList.Where( x=> x.IsChecked ).Select( x=> new SigningSignLook_Text()
													{
														CustomText					= x.Text,
														EnumVal						= x.EnumVal,
														FontSize					= x.FontSize,
														FontStyle_Bold				= false ,
														FontStyle_Oblique			= false ,
														Key							= Helper_MapToSigningKey(x.Key) ,
														UseTitle					= x.Show_TextBox,
														ValShowTimeZone				= x.ValShowTimeZone,
														EnableWordWrapping			= Form_SignTextsAllowWrap.Value,
														WordWrapLimit				= Form_SignTextsWrapLimit.Value
													} ).ToArray()
			};

			var texts									= TextLinesCreator.Create( certData, textParams );

			calc.Set_Texts( texts );

			double heightMM								= calc.Compute_HeightMM();
			double widthMM								= calc.Compute_WidthMM();


			var bgImagePosition							= Form_BackgroundImagePosition_SelectedItem.Value.Key;
			// Without an image path, the chosen position is replaced by None so the calculator
			// does not place an image.
			if ( string.IsNullOrEmpty(_formBackgroundImageFile) )
			{
				bgImagePosition							= SignLook.eImagePosition.None;
			}
			var item_BGImageSize						= Others.GetImageDimensionsMM(_formBackgroundImageFile);

			TextAreaDimension textDimension				= new TextAreaDimension( new Dimension_TD(widthMM, heightMM), true, true );

			// texts.Any() tells the calculator whether there are any text lines at all, for
			// example when every row is unchecked.
			var calcSigPositionn	= SignatureSizeCalculator.Compute( texts.Any(), textDimension, item_BGImageSize, _eImagePositionMap[bgImagePosition] );

			// Each side is rounded up to whole millimetres, so 42.1 by 18.0 becomes 43 by 18.
			return ( (int)Math.Ceiling( calcSigPositionn.SignatureDimension.Width ), (int)Math.Ceiling( calcSigPositionn.SignatureDimension.Height ) );
		}

		#region String maps
		private static SigningSignLook_Text.eKey Helper_MapToSigningKey( SignSettingsTextItem.eKey key )
		{
			var resultKey								= default(SigningSignLook_Text.eKey);

			Helper_Map( key, ref resultKey );
			return resultKey;
		}

		#endregion

		#endregion

		#endregion

		/// <summary>
		/// Corner the sign rectangle's offsets are measured from. The sign area and the
		/// position-window messages use this enum, and Helper_Map converts it to and from the
		/// profile's enum.
		/// </summary>
		public enum RelativeCorner
		{
			LeftTop,
			RightTop,
			LeftBottom,
			RightBottom
		}

	}
}
