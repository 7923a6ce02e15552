/*
 * Drives a window in which the signature frame is placed on a page preview. It wraps a canvas view
 * model (SPCC) and links it to other view models through the WeakReferenceMessenger. Incoming Set
 * messages supply the document size, a background PDF, the frame position and autosize dimensions.
 * Outgoing Get messages report frame changes, document dimensions and requests to switch to
 * autosize. Every message is a TokenMessage carrying this instance's Guid and is filtered through
 * RegisterHelper.Filter, so only peers that use the same token interact. Nothing is received until
 * Register_MessageNotifications has been called.
 */
using System;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using RENBERA.PDFSignerPlus.Classes.GemBox.PDF;
using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.UtilsMvvm;
using RENBERA.PDFSignerPlus.ViewModel.Controls.EditProfile.PAdES;
using RENBERA.PDFSignerPlus.ViewModel.Controls.Signing.PAdES;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.Shared.Helpers;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.ProfileSettings
{
	internal class SignPositionViewModel : CustomBaseWindowViewModel
	{
		/// <summary>
		/// Incoming payload naming the PDF used as the preview background; a null or empty name
		/// resets the page range.
		/// </summary>
		public class Message_Set_BGImageVO
		{
			public string FileName;
		}

		public class Message_Set_DocumentSizeVO
		{
			public int Width;
			public int Height;
		}

		public class Message_Set_AutosizeSignPositionVO
		{
			public int Width;
			public int Height;
		}

		public class Message_Set_SignPositionVO
		{
			public SignLookSettings_ViewModel.RelativeCorner RelativeCorner;
			public int RelativeX;
			public int RelativeY;
			public int Width;
			public int Height;
		}

		#region

		/// <summary>
		/// The Message_Get types are only sent by this class and never registered for, so other
		/// view models receive them.
		/// </summary>
		public class Message_Get_SignPositionVO
		{
			public SignLookSettings_ViewModel.RelativeCorner RelativeCorner;
			public int RelativeX;
			public int RelativeY;
			public int Width;
			public int Height;
			public bool WasChanged_Width;
			public bool WasChanged_Height;
		}

		public class Message_Get_SetToAutosizeVO
		{
			public bool AutosizeWidth;
			public bool AutosizeHeight;
		}

		public class Message_Get_DocumentDimensionVO
		{
			public int WidthMM; // real document dimension in millimeters

			public int HeightMM;
		}

		#endregion

		public class Dimension
		{
			public int Width { get; set; }

			public int Height { get; set; }

			public double WidthDouble => Width;

			public double HeightDouble => Height;
		}

		public SignaturePositionCanvasControl_ViewModel SPCC { get; set; } = new SignaturePositionCanvasControl_ViewModel();

		public int PageNumber
		{
			get => _pageNumber;
			set
			{
				_pageNumber = value;
				OnPropertyChanged(nameof(PageNumber));
			}
		}

		public int PageNumberMax
		{
			get => _pageNumberMax;
			set
			{
				_pageNumberMax = value;
				OnPropertyChanged(nameof(PageNumberMax));
			}
		}

		/// <summary>
		/// Computed from canvas state and raises no change notification by itself;
		/// Refresh_Page_Visibility raises it after a background change.
		/// </summary>
		public bool Page_Visible => SPCC.HasImage();

		public ICommand Command_PageChanged { get; private set; }

		private IMessenger _messenger = WeakReferenceMessenger.Default;

		/// <summary>
		/// The canvas and the settings view model each have their own four-value corner enum. This
		/// static map, built once in the static constructor, converts between them: MapByKey
		/// converts canvas to settings, and MapByValue converts settings to canvas.
		/// </summary>
		private static TypeMapper<SignaturePositionCanvasControl_ViewModel.RelativeCorner, SignLookSettings_ViewModel.RelativeCorner> RelativeCornerMap;

		/// <summary>
		/// Both values stay 0 until a Set_AutosizeSignPosition message arrives, and they are used
		/// when a moved frame ends up too small.
		/// </summary>
		private int _AutoSize_Width;
		private int _AutoSize_Height;

		private int _pageNumber = 1;

		private int _pageNumberMax = 1;

		static SignPositionViewModel()
		{
			RelativeCornerMap = new TypeMapper<SignaturePositionCanvasControl_ViewModel.RelativeCorner, SignLookSettings_ViewModel.RelativeCorner>();
			Init_RelativeCornerMap();
		}

		private static void Init_RelativeCornerMap()
		{
			RelativeCornerMap.Add(SignaturePositionCanvasControl_ViewModel.RelativeCorner.LeftTop, SignLookSettings_ViewModel.RelativeCorner.LeftTop);
			RelativeCornerMap.Add(SignaturePositionCanvasControl_ViewModel.RelativeCorner.RightTop, SignLookSettings_ViewModel.RelativeCorner.RightTop);
			RelativeCornerMap.Add(SignaturePositionCanvasControl_ViewModel.RelativeCorner.LeftBottom, SignLookSettings_ViewModel.RelativeCorner.LeftBottom);
			RelativeCornerMap.Add(SignaturePositionCanvasControl_ViewModel.RelativeCorner.RightBottom, SignLookSettings_ViewModel.RelativeCorner.RightBottom);
		}

		public SignPositionViewModel()
		{
			WindowBasicSettings.ShowMinimize = true;
			SharedCommandsInit();
			InitCommands();

			// Each window instance gets its own token, so several open windows do not react to
			// each other's messages.
			MessageTokenId = Guid.NewGuid();
			// The canvas gets a document size before the event handlers are attached, so any
			// dimension change raised by this call is not forwarded as a message.
			SPCC.Set_DocumentSize(298, 210);
			SPCC.Event_DocumentDimension_Change += SPCC_Event_DocumentDimension_Change;
			SPCC.Event_CurrentFrameChange += SPCC_Event_CurrentFrameChange;
			SPCC.Event_EndMoving_FrameTooSmall += SPCC_Event_EndMoving_FrameTooSmall;

			PageNumber = 1;
			PageNumberMax = 1;
		}

		/// <summary>
		/// When a move ends with a frame the canvas judges too small, the frame keeps its corner
		/// and offsets but takes the last autosize width and height. Peers are then asked to switch
		/// both dimensions to autosize. An empty position is left untouched.
		/// </summary>
		private void SPCC_Event_EndMoving_FrameTooSmall(object sender, EventArgs e)
		{
			SignaturePositionCanvasControl_ViewModel.SignPositionVO sp = SPCC.Get_SignPosition();
			if (sp.IsNotEmpty)
			{
				SPCC.Set_SignPosition(sp.RelativeCorner, sp.RelativeX, sp.RelativeY, _AutoSize_Width, _AutoSize_Height);
				Message_Get_SetToAutosizeVO msg = new Message_Get_SetToAutosizeVO();
				msg.AutosizeWidth = true;
				msg.AutosizeHeight = true;
				_messenger.Send(new TokenMessage<Message_Get_SetToAutosizeVO>(MessageTokenId, msg));
			}
		}

		/// <summary>
		/// Forwards every frame change, converting the corner to the settings enum. The WasChanged
		/// flags tell the receiver which dimensions the user actually altered.
		/// </summary>
		private void SPCC_Event_CurrentFrameChange(object sender, SignaturePositionCanvasControl_ViewModel.CurrentFrameChange_EventArgs e)
		{
			Message_Get_SignPositionVO msg = new Message_Get_SignPositionVO();
			msg.Height = e.SignPosition.Height;
			msg.Width = e.SignPosition.Width;
			msg.RelativeX = e.SignPosition.RelativeX;
			msg.RelativeY = e.SignPosition.RelativeY;
			msg.WasChanged_Height = e.WasChanged_Height;
			msg.WasChanged_Width = e.WasChanged_Width;
			msg.RelativeCorner = RelativeCornerMap.MapByKey(e.SignPosition.RelativeCorner);
			_messenger.Send(new TokenMessage<Message_Get_SignPositionVO>(MessageTokenId, msg));
		}

		private void SPCC_Event_DocumentDimension_Change(object sender, SignaturePositionCanvasControl_ViewModel.DocumentDimensionChange_EventArgs e)
		{
			Message_Get_DocumentDimensionVO msg = new Message_Get_DocumentDimensionVO();
			msg.HeightMM = e.Height;
			msg.WidthMM = e.Width;
			_messenger.Send(new TokenMessage<Message_Get_DocumentDimensionVO>(MessageTokenId, msg));
		}

		private void InitCommands()
		{
			Command_PageChanged = new RelayCommand(Comand_PageChange_Action);
		}

		/// <summary>
		/// Pushes the bound PageNumber to the canvas; no range check against PageNumberMax is made
		/// here.
		/// </summary>
		private void Comand_PageChange_Action()
		{
			SPCC.Set_PageNumber(PageNumber);
		}

		/// <summary>
		/// Removes exactly the four registrations made by Register_MessageNotifications.
		/// </summary>
		public void Unregister_MessageNotification()
		{
			_messenger.Unregister<TokenMessage<Message_Set_BGImageVO>>(this);
			_messenger.Unregister<TokenMessage<Message_Set_SignPositionVO>>(this);
			_messenger.Unregister<TokenMessage<Message_Set_DocumentSizeVO>>(this);
			_messenger.Unregister<TokenMessage<Message_Set_AutosizeSignPositionVO>>(this);
		}

		/// <summary>
		/// Each handler runs only when RegisterHelper.Filter accepts the message for this
		/// instance's token. Registering the same message type twice for one recipient makes the
		/// messenger throw InvalidOperationException, so this must not run twice without
		/// Unregister_MessageNotification in between.
		/// </summary>
		public void Register_MessageNotifications()
		{
			_messenger.Register<SignPositionViewModel, TokenMessage<Message_Set_BGImageVO>>(this, (r, m) => RegisterHelper.Filter(MessageTokenId, r, m, Message_Set_BGImage));
			_messenger.Register<SignPositionViewModel, TokenMessage<Message_Set_SignPositionVO>>(this, (r, m) => RegisterHelper.Filter(MessageTokenId, r, m, Message_Set_SignPosition));
			_messenger.Register<SignPositionViewModel, TokenMessage<Message_Set_DocumentSizeVO>>(this, (r, m) => RegisterHelper.Filter(MessageTokenId, r, m, Message_Set_DocumentSize));
			_messenger.Register<SignPositionViewModel, TokenMessage<Message_Set_AutosizeSignPositionVO>>(this, (r, m) => RegisterHelper.Filter(MessageTokenId, r, m, Message_Set_AutoSize));
		}

		private void Message_Set_DocumentSize(SignPositionViewModel vm, TokenMessage<Message_Set_DocumentSizeVO> msg)
		{
			vm.SPCC.Set_DocumentSize(msg.Content.Width, msg.Content.Height);
		}

		private void Message_Set_AutoSize(SignPositionViewModel vm, TokenMessage<Message_Set_AutosizeSignPositionVO> msg)
		{
			vm._AutoSize_Height = msg.Content.Height;
			vm._AutoSize_Width = msg.Content.Width;
		}

		/// <summary>
		/// Either way the page is reset to 1. For example, a five-page PDF gives PageNumberMax 5
		/// and PageNumber 1, while an empty name gives PageNumberMax 0.
		/// </summary>
		private void Message_Set_BGImage(SignPositionViewModel vm, TokenMessage<Message_Set_BGImageVO> msg)
		{
			if (string.IsNullOrEmpty(msg.Content.FileName))
			{
				vm.PageNumberMax = 0;
				vm.PageNumber = 1;
			}
			else
			{
				ImageFromPdfGenerator generator = new ImageFromPdfGenerator(msg.Content.FileName);
				vm.PageNumberMax = generator.Get_PageCount();
				vm.PageNumber = 1;
			}

			// Runs after the reset, so the canvas loads the first page of the new background.
			vm.SPCC.Set_BGImage(msg.Content.FileName, vm.PageNumber);
			vm.Refresh_Page_Visibility();
		}

		/// <summary>
		/// Converts the settings corner back to the canvas enum before placing the frame.
		/// </summary>
		private void Message_Set_SignPosition(SignPositionViewModel vm, TokenMessage<Message_Set_SignPositionVO> msg)
		{
			Message_Set_SignPositionVO m = msg.Content;
			vm.SPCC.Set_SignPosition(RelativeCornerMap.MapByValue(m.RelativeCorner), m.RelativeX, m.RelativeY, m.Width, m.Height);
		}

		private void Refresh_Page_Visibility()
		{
			OnPropertyChanged(nameof(Page_Visible));
			OnPropertyChanged(nameof(PageNumber));
		}
	}
}
