/*
 * Holds the state behind a signature-placement canvas: a page thumbnail, a canvas size scaled from
 * the page size, and a selection rectangle kept in canvas pixels. Page sizes come in as whole
 * millimetres from the PDF page info; the canvas size is the page size times one fit ratio, and
 * the thumbnail is decoded at the canvas width. Mouse-driven rectangle changes arrive as messenger
 * messages, update the shared frame, and are raised through Event_CurrentFrameChange converted
 * back into page units measured from the top-left corner. Set_SignPosition runs the opposite
 * conversion, so document and canvas dimensions must be current before positions are converted
 * either way.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using RENBERA.PDFSignerPlus.Classes.GemBox.PDF;
using RENBERA.PDFSignerPlus.Classes.WPF;
using RENBERA.PDFSignerPlus.Helpers;
using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.UtilsMvvm;
using RENBERA.PDFSignerPlus.ViewModel.Controls.EditProfile.PAdES;
using RENBERA.PDFSignerPlus.ViewModel.New;
using GemBox.Pdf;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using PointFloat = System.Windows.Point;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls.Signing.PAdES
{
    internal class SignaturePositionCanvasControl_ViewModel : CustomBaseViewModel
    {
        /// <summary>
        /// Carries one rectangle update from the view: with Set_New, LeftTop and RightDown are
        /// absolute canvas coordinates; with Set_Diff, they are offsets added to the current frame
        /// edges. The two WasChanged flags are passed through unchanged into
        /// CurrentFrameChange_EventArgs.
        /// </summary>
        public class Message_ChangeRectangleVO
        {
            public eActionType ActionType;
            public PointFloat LeftTop;
            public PointFloat RightDown;
            public bool WasChanged_Width;
            public bool WasChanged_Height;

            public Message_ChangeRectangleVO(eActionType actionType, PointFloat leftTop, PointFloat rightDown, bool wasChanged_width, bool wasChanged_height)
            {
                ActionType = actionType;
                LeftTop = leftTop;
                RightDown = rightDown;
                WasChanged_Height = wasChanged_height;
                WasChanged_Width = wasChanged_width;
            }

            public enum eActionType
            {
                Set_New,
                Set_Diff
            }
        }

        /// <summary>
        /// Carries no data; only its arrival matters, after which the frame size is checked against
        /// the minimum.
        /// </summary>
        public class Message_MouseUp
        {
        }

        public class Message_Set_SignPositionVO
        {
            /// <summary>
            /// This field is typed with the RelativeCorner enum of SignLookSettings_ViewModel, not
            /// with the RelativeCorner enum nested in this class.
            /// </summary>
            public SignLookSettings_ViewModel.RelativeCorner RelativeCorner;
            public int RelativeX;
            public int RelativeY;
            public int Width;
            public int Height;
        }

        /// <summary>
        /// A signature position in page units: an offset from the named corner plus a size.
        /// </summary>
        public class SignPositionVO
        {
            public RelativeCorner RelativeCorner;
            public int RelativeX;
            public int RelativeY;
            public int Width;
            public int Height;

            /// <summary>
            /// True only when both Width and Height are zero or below, so a frame with zero width
            /// but a positive height counts as not empty.
            /// </summary>
            public bool IsEmpty { get { return Width <= 0 && Height <= 0; } }
            public bool IsNotEmpty { get { return !IsEmpty; } }
        }

        /// <summary>
        /// Converts a canvas-pixel frame into corner-relative offsets; the results are still in
        /// canvas units and are divided by the scale ratios afterwards.
        /// </summary>
        private class CRelativePosition_FromCanvas
        {
            private Dimension _documentDimension;

            private Dimension _canvasDimension;

            public CRelativePosition_FromCanvas(Dimension documentDimension, Dimension canvasDimension)
            {
                _documentDimension = documentDimension;
                _canvasDimension = canvasDimension;
            }

            /// <summary>
            /// Left-based corners return the left edge unchanged; right-based corners return the
            /// gap between the frame's right edge and the canvas right edge. Example: canvas width
            /// 420, X=300, Width=100 gives 20 for RightTop.
            /// </summary>
            public int GetRelativeX_FromAbsX_Points(SelectFrameData frame, RelativeCorner relativeCorner)
            {
                switch (relativeCorner)
                {
                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.LeftTop:
                        return frame.X;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.RightTop:
                        return _canvasDimension.Width - (frame.X + frame.Width);

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.LeftBottom:
                        return frame.X;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.RightBottom:
                        return _canvasDimension.Width - (frame.X + frame.Width);

                    default:
                        throw new NotImplementedException();
                }
            }

            /// <summary>
            /// Top-based corners return the top edge unchanged; bottom-based corners return the gap
            /// between the frame's bottom edge and the canvas height.
            /// </summary>
            public int GetRelativeY_FromAbsY_Points(SelectFrameData frame, RelativeCorner relativeCorner)
            {
                switch (relativeCorner)
                {
                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.LeftTop:
                        return frame.Y;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.RightTop:
                        return frame.Y;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.LeftBottom:
                        return _canvasDimension.Height - (frame.Y + frame.Height);

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.RightBottom:
                        return _canvasDimension.Height - (frame.Y + frame.Height);

                    default:
                        throw new NotImplementedException();
                }
            }

            /// <summary>
            /// Unlike the two methods above, this one and the X2/Y2 methods below measure from the
            /// document dimension rather than from the canvas.
            /// </summary>
            public int RelativeY(RelativeCorner relativeCorner, int y, int height)
            {
                switch (relativeCorner)
                {
                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.LeftTop:
                        return y;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.RightTop:
                        return y;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.LeftBottom:
                        return _documentDimension.Height - y - height;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.RightBottom:
                        return _documentDimension.Height - y - height;

                    default:
                        throw new NotImplementedException();
                }
            }

            /// <summary>
            /// Takes the right edge x2 = x + width; for right-based corners it returns document
            /// width minus x, which is where the frame's right edge lands when measured from the
            /// left.
            /// </summary>
            public int RelativeX2(RelativeCorner relativeCorner, int x2, int width)
            {
                switch (relativeCorner)
                {
                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.LeftTop:
                        return x2;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.RightTop:
                        return _documentDimension.Width - x2 + width;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.LeftBottom:
                        return x2;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.RightBottom:
                        return _documentDimension.Width - x2 + width;

                    default:
                        throw new NotImplementedException();
                }
            }

            /// <summary>
            /// Mirrors RelativeX2 vertically, taking the bottom edge y2 = y + height.
            /// </summary>
            public int RelativeY2(RelativeCorner relativeCorner, int y2, int height)
            {
                switch (relativeCorner)
                {
                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.LeftTop:
                        return y2;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.RightTop:
                        return y2;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.LeftBottom:
                        return _documentDimension.Height - y2 + height;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.RightBottom:
                        return _documentDimension.Height - y2 + height;

                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Converts a corner-relative position in page units into left/top-based page coordinates;
        /// the caller multiplies the results by the canvas ratios to get pixels.
        /// </summary>
        private class CRelativePosition_ToCanvas
        {
            private Dimension _documentDimension;

            public CRelativePosition_ToCanvas(Dimension documentDimension)
            {
                _documentDimension = documentDimension;
            }

            /// <summary>
            /// Right-based corners flip the offset: with document width 210, x=10 and width=50, the
            /// left edge is at 210-10-50=150.
            /// </summary>
            public int RelativeX(RelativeCorner relativeCorner, int x, int width)
            {
                switch (relativeCorner)
                {
                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.LeftTop:
                        return x;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.RightTop:
                        return _documentDimension.Width - x - width;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.LeftBottom:
                        return x;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.RightBottom:
                        return _documentDimension.Width - x - width;

                    default:
                        throw new NotImplementedException();
                }
            }

            /// <summary>
            /// Bottom-based corners flip the same way against the document height: with height 298,
            /// y=20 and height=30, the top edge is at 248.
            /// </summary>
            public int RelativeY(RelativeCorner relativeCorner, int y, int height)
            {
                switch (relativeCorner)
                {
                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.LeftTop:
                        return y;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.RightTop:
                        return y;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.LeftBottom:
                        return _documentDimension.Height - y - height;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.RightBottom:
                        return _documentDimension.Height - y - height;

                    default:
                        throw new NotImplementedException();
                }
            }

            /// <summary>
            /// Called with x2 = x + width, so right-based corners give width - x, making the
            /// returned right edge minus RelativeX equal to width. Example: 210-(10+50)+50=200, and
            /// 200-150=50.
            /// </summary>
            public int RelativeX2(RelativeCorner relativeCorner, int x2, int width)
            {
                switch (relativeCorner)
                {
                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.LeftTop:
                        return x2;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.RightTop:
                        return _documentDimension.Width - x2 + width;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.LeftBottom:
                        return x2;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.RightBottom:
                        return _documentDimension.Width - x2 + width;

                    default:
                        throw new NotImplementedException();
                }
            }

            /// <summary>
            /// Called with y2 = y + height; bottom-based corners give height - y, for example
            /// 298-(20+30)+30=278, which lies 30 below the top edge of 248.
            /// </summary>
            public int RelativeY2(RelativeCorner relativeCorner, int y2, int height)
            {
                switch (relativeCorner)
                {
                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.LeftTop:
                        return y2;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.RightTop:
                        return y2;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.LeftBottom:
                        return _documentDimension.Height - y2 + height;

                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.RightBottom:
                        return _documentDimension.Height - y2 + height;

                    default:
                        throw new NotImplementedException();
                }
            }
        }

        public class CurrentFrameChange_EventArgs : EventArgs
        {
            public bool WasChanged_Width;
            public bool WasChanged_Height;
            /// <summary>
            /// Created per event and filled by Helper_Fill_SignPosition just before the event is
            /// raised.
            /// </summary>
            public SignPositionVO SignPosition = new SignPositionVO();
        }

        public class DocumentDimensionChange_EventArgs : EventArgs
        {
            public int Width;
            public int Height;
        }

        /// <summary>
        /// Width and Height are plain auto-properties that raise no change notification themselves.
        /// Code that changes them refreshes the owning wrapper afterwards, as
        /// Update_CanvasDimensions does.
        /// </summary>
        public class Dimension : ObservableObject
        {
            public int Width { get; set; }

            public int Height { get; set; }

            public double WidthDouble => (double)Width;

            public double HeightDouble => (double)Height;
        }

        /// <summary>
        /// The selection rectangle in canvas pixels, stored as two corners, (X,Y) and (X2,Y2).
        /// Setting the coordinates raises no notification, so Refresh must follow any batch of
        /// changes before the view sees them.
        /// </summary>
        public class SelectFrameData : ObservableObject
        {
            public int X { get; set; }

            public int Y { get; set; }

            public int X2 { get; set; }

            public int Y2 { get; set; }

            /// <summary>
            /// Derived from the corners, so it is negative whenever X2 is left of X.
            /// </summary>
            public int Width => X2 - X;

            public int Height => Y2 - Y;

            public Helper_Lines HelperLines { get; set; }

            public SelectFrameData()
            {
                HelperLines = new Helper_Lines();
            }

            /// <summary>
            /// Pulls X2 and Y2 up to X and Y when they have crossed, which leaves a zero width or
            /// height instead of a negative one.
            /// </summary>
            public void CorrectDimensions()
            {
                if (X > X2) X2 = X;
                if (Y > Y2) Y2 = Y;
            }

            /// <summary>
            /// Raises change notifications for every bound member at once, including the derived
            /// Width and Height and the helper-line flags.
            /// </summary>
            public void Refresh()
            {
                OnPropertyChanged(nameof(X));
                OnPropertyChanged(nameof(X2));
                OnPropertyChanged(nameof(Y));
                OnPropertyChanged(nameof(Y2));
                OnPropertyChanged(nameof(Width));
                OnPropertyChanged(nameof(Height));
                OnPropertyChanged(nameof(HelperLines));
            }
        }

        /// <summary>
        /// Flags that choose which corner's guide lines the view shows; there is one horizontal (H)
        /// flag and one width (W) flag per corner.
        /// </summary>
        public class Helper_Lines
        {
            public bool TopLeftH { get; set; }
            public bool BottomLeftH { get; set; }
            public bool TopRightH { get; set; }
            public bool BottomRightH { get; set; }

            public bool TopLeftW { get; set; }
            public bool BottomLeftW { get; set; }
            public bool TopRightW { get; set; }
            public bool BottomRightW { get; set; }

            /// <summary>
            /// Clears first, so afterwards only the two flags of the given corner are set; a value
            /// outside the four named corners leaves all flags false.
            /// </summary>
            public void Set(SignaturePositionCanvasControl_ViewModel.RelativeCorner relativeCorner)
            {
                Clear();

                switch (relativeCorner)
                {
                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.LeftTop:
                        {
                            TopLeftH = true;
                            TopLeftW = true;
                            break;
                        }
                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.RightTop:
                        {
                            TopRightH = true;
                            TopRightW = true;
                            break;
                        }
                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.LeftBottom:
                        {
                            BottomLeftH = true;
                            BottomLeftW = true;
                            break;
                        }
                    case SignaturePositionCanvasControl_ViewModel.RelativeCorner.RightBottom:
                        {
                            BottomRightH = true;
                            BottomRightW = true;
                            break;
                        }
                }
            }

            public void Clear()
            {
                BottomLeftH = false;
                BottomLeftW = false;
                BottomRightH = false;
                BottomRightW = false;

                TopLeftH = false;
                TopLeftW = false;
                TopRightH = false;
                TopRightW = false;
            }
        }

        public enum RelativeCorner
        {
            LeftTop,
            RightTop,
            LeftBottom,
            RightBottom,
        }

        /// <summary>
        /// Each event starts with an empty delegate, so raising it with no subscribers does not
        /// throw a NullReferenceException.
        /// </summary>
        public event EventHandler<CurrentFrameChange_EventArgs> Event_CurrentFrameChange = delegate { };

        /// <summary>
        /// Raised on mouse-up when the frame is narrower or shorter than 15 canvas pixels.
        /// </summary>
        public event EventHandler<EventArgs> Event_EndMoving_FrameTooSmall = delegate { };

        /// <summary>
        /// Raised after a page's size has been read, with the new document width and height in
        /// whole millimetres.
        /// </summary>
        public event EventHandler<DocumentDimensionChange_EventArgs> Event_DocumentDimension_Change = delegate { };

        public PropertyModelViewMvvM<bool> FormPades_EnableBorder { get; set; } = new PropertyModelViewMvvM<bool>();

        public PropertyModelViewMvvM<SelectFrameData> Form_SelectFrame { get; set; } = new PropertyModelViewMvvM<SelectFrameData>();

        public PropertyModelViewMvvM<Dimension> Form_CanvasDimension { get; set; } = new PropertyModelViewMvvM<Dimension>();

        public PropertyModelViewMvvM<BitmapImage> Form_ThumbnailImage { get; set; } = new PropertyModelViewMvvM<BitmapImage>();

        // Constants
        public Dimension ScaleFitTo = new Dimension()
        {
            Width = 420,
            Height = 600
        };

        /// <summary>
        /// Page size in whole millimetres; it is the reference for every ratio and for every corner
        /// flip in the page-unit conversions.
        /// </summary>
        private Dimension _documentDimension;

        /// <summary>
        /// Path of the PDF shown as background; empty means no thumbnail is loaded.
        /// </summary>
        private string _imageFilename;

        private int _pageNumber;

        /// <summary>
        /// When true, the fit ratio comes from the target width alone, so a tall page can make the
        /// canvas taller than ScaleFitTo.Height.
        /// </summary>
        public bool ScaleByX;

        /// <summary>
        /// The weak-reference messenger does not keep this view model alive through its
        /// registrations.
        /// </summary>
        private IMessenger _messenger = WeakReferenceMessenger.Default;

        public SignaturePositionCanvasControl_ViewModel()
        {
            // The command setup has no body, so this call sets up nothing.
            InitCommands();

            Form_SelectFrame.Value = new SelectFrameData()
            {
                X = 0,
                Y = 0,
                X2 = 0,
                Y2 = 0
            };
            Form_SelectFrame.Value.HelperLines.Set(RelativeCorner.LeftTop);

            // These defaults are set directly and are not derived through Update_CanvasDimensions.
            // Until a page is loaded, the ratios are therefore 420/210 = 2.0 horizontally and
            // 600/298 ≈ 2.013 vertically.
            _documentDimension = new Dimension()
            {
                Height = 298,
                Width = 210
            };

            Form_CanvasDimension.Value = new Dimension()
            {
                Height = 600,
                Width = 420
            };

            // Each instance gets its own token, which both message handlers pass to
            // RegisterHelper.Filter together with the recipient and the message.
            MessageTokenId = Guid.NewGuid();
            Register_MessageNotifications();
        }

        private void InitCommands()
        {
        }

        public bool HasImage()
        {
            return !string.IsNullOrEmpty(_imageFilename);
        }

        /// <summary>
        /// Drops the thumbnail reference and stops message delivery; Register_MessageNotifications
        /// has to be called again before this instance reacts to canvas messages.
        /// </summary>
        public void Public_Unload()
        {
            Form_ThumbnailImage.Value = null;
            UnRegister_MessageNotifications();
        }

        /// <summary>
        /// Rescales the canvas for the new size and re-notifies the frame, but the frame's pixel
        /// coordinates are not rescaled and Event_DocumentDimension_Change is not raised.
        /// </summary>
        public void Set_DocumentSize(int width, int height)
        {
            this._documentDimension.Height = height;
            this._documentDimension.Width = width;

            Update_CanvasDimensions();
            Refresh_SelectFrame();
        }

        public void Set_EnableBorder(bool enabled = true)
        {
            FormPades_EnableBorder.Value = enabled;
        }

        /// <summary>
        /// Reloads the thumbnail for the new page. With no PDF set, this only clears the thumbnail.
        /// </summary>
        public void Set_PageNumber(int pageNumber)
        {
            _pageNumber = pageNumber;
            Update_ImageAndCanvasSize();
        }

        /// <summary>
        /// Set_BGImage
        /// </summary>
        /// <param name="pdfFileName">may be NULL</param>
        /// <param name="pageNumber"></param>
        public void Set_BGImage(string pdfFileName, int pageNumber)
        {
            // On an empty path, the previous page number is kept and only the file name is
            // cleared, which in turn clears the thumbnail.
            if (string.IsNullOrEmpty(pdfFileName))
            {
                _imageFilename = string.Empty;
            }
            else
            {
                _imageFilename = pdfFileName;
                _pageNumber = pageNumber;
            }

            Update_ImageAndCanvasSize();
        }

        /// <summary>
        /// Set_BGImage
        /// </summary>
        /// <param name="pageInfo"></param>
        /// <param name="imageStream"></param>
        /// <param name="pageNumber">values below 1 are ignored</param>
        public void Set_BGImage(PdfPageInfo pageInfo, Stream imageStream, int pageNumber)
        {
            // Returning early here leaves the page number, the dimensions and the thumbnail all
            // unchanged.
            if (pageNumber < 1) return;

            _pageNumber = pageNumber;

            // A null imageStream still updates the dimensions and raises the dimension event, but
            // it clears the thumbnail.
            Update_ImageAndCanvasSize(pageInfo, imageStream);
        }

        /// <summary>
        /// Set_SignPosition_Clear
        /// </summary>
        public void Set_SignPosition_Clear()
        {
            // Skips the reset when the frame is already at the origin with the top-left guides
            // showing, so no redundant change notifications are raised.
            var frame = Form_SelectFrame.Value;
            if (frame.X == 0
                && frame.Y == 0
                && frame.X2 == 0
                && frame.Y2 == 0
                && frame.HelperLines.TopLeftH
                && frame.HelperLines.TopLeftW)
            {
                return;
            }

            frame.X = 0;
            frame.Y = 0;
            frame.X2 = 0;
            frame.Y2 = 0;
            frame.HelperLines.Set(RelativeCorner.LeftTop);

            frame.Refresh();
        }

        /// <summary>
        /// Converts a page-unit position into canvas pixels: first into left/top-based page
        /// coordinates, then times the per-axis ratios, truncated to int. Example: document 210x298
        /// and canvas 420x600, RightBottom with x=10, y=20, w=50, h=30. This gives X=150*2=300,
        /// X2=200*2=400, Y=248*2.013≈499 and Y2=278*2.013≈559. It raises no CurrentFrameChange
        /// event.
        /// </summary>
        public void Set_SignPosition(RelativeCorner relativeCorner, int relativeX, int relativeY, int width, int height)
        {
            var ratios = Helper_DimensionsRation();

            var cPosition = new CRelativePosition_ToCanvas(_documentDimension);

            var frame = Form_SelectFrame.Value;

            frame.X = (int)(cPosition.RelativeX(relativeCorner, relativeX, width) * ratios.Item1);
            frame.Y = (int)(cPosition.RelativeY(relativeCorner, relativeY, height) * ratios.Item2);
            frame.X2 = (int)(cPosition.RelativeX2(relativeCorner, (relativeX + width), width) * ratios.Item1);
            frame.Y2 = (int)(cPosition.RelativeY2(relativeCorner, (relativeY + height), height) * ratios.Item2);

            frame.HelperLines.Set(relativeCorner);

            frame.Refresh();
        }

        /// <summary>
        /// The result is always expressed from the LeftTop corner, whatever corner was used to set
        /// the position.
        /// </summary>
        public SignPositionVO Get_SignPosition()
        {
            var vo = new SignPositionVO();
            Helper_Fill_SignPosition(vo);

            return vo;
        }

        /// <summary>
        /// The handlers receive the recipient as r instead of capturing this. Registering twice for
        /// the same message type on the same recipient throws in this messenger, so this must not
        /// be called again without unregistering first.
        /// </summary>
        public void Register_MessageNotifications()
        {
            _messenger.Register<SignaturePositionCanvasControl_ViewModel, TokenMessage<Message_ChangeRectangleVO>>(this, (r, m) =>
            {
                RegisterHelper.Filter(MessageTokenId, r, m, (vm, msg) => { NotificationMessageReceived(vm, msg); });
            });

            _messenger.Register<SignaturePositionCanvasControl_ViewModel, TokenMessage<Message_MouseUp>>(this, (r, m) =>
                {
                    RegisterHelper.Filter(MessageTokenId, r, m, (vm, msg) => { NotificationMessageReceived(vm, msg); });
                });
        }

        public void UnRegister_MessageNotifications()
        {
            _messenger.Unregister<TokenMessage<Message_ChangeRectangleVO>>(this);

            _messenger.Unregister<TokenMessage<Message_MouseUp>>(this);
        }

        /// <summary>
        /// Both action types round every coordinate up with Math.Ceiling, so a delta of 2.4 moves
        /// an edge by 3 but a delta of -2.4 moves it by only -2.
        /// </summary>
        private void NotificationMessageReceived(SignaturePositionCanvasControl_ViewModel vm, TokenMessage<Message_ChangeRectangleVO> msg)
        {
            var vo = msg.Content;

            // Update values
            if (vo.ActionType == Message_ChangeRectangleVO.eActionType.Set_Diff)
            {
                vm.Form_SelectFrame.Value.X += (int)Math.Ceiling(vo.LeftTop.X);
                vm.Form_SelectFrame.Value.Y += (int)Math.Ceiling(vo.LeftTop.Y);
                vm.Form_SelectFrame.Value.X2 += (int)Math.Ceiling(vo.RightDown.X);
                vm.Form_SelectFrame.Value.Y2 += (int)Math.Ceiling(vo.RightDown.Y);

                // Keeps the frame at least one pixel wide: if the left edge meets or passes the
                // right edge, the right edge is placed just past it.
                if (vm.Form_SelectFrame.Value.X >= vm.Form_SelectFrame.Value.X2)
                {
                    vm.Form_SelectFrame.Value.X2 = vm.Form_SelectFrame.Value.X + 1;
                }

                if (vm.Form_SelectFrame.Value.Y >= vm.Form_SelectFrame.Value.Y2)
                {
                    vm.Form_SelectFrame.Value.Y2 = vm.Form_SelectFrame.Value.Y + 1;
                }

                vm.Form_SelectFrame.Value.CorrectDimensions();

                vm.Refresh_SelectFrame();
            }

            // The clamps below also turn a rectangle drawn right-to-left or bottom-to-top into a
            // 1-pixel-wide or 1-pixel-high frame at the start point, instead of swapping the
            // corners.
            if (vo.ActionType == Message_ChangeRectangleVO.eActionType.Set_New)
            {
                vm.Form_SelectFrame.Value.X = (int)Math.Ceiling(vo.LeftTop.X);
                vm.Form_SelectFrame.Value.Y = (int)Math.Ceiling(vo.LeftTop.Y);
                vm.Form_SelectFrame.Value.X2 = (int)Math.Ceiling(vo.RightDown.X);
                vm.Form_SelectFrame.Value.Y2 = (int)Math.Ceiling(vo.RightDown.Y);

                if (vm.Form_SelectFrame.Value.X >= vm.Form_SelectFrame.Value.X2)
                {
                    vm.Form_SelectFrame.Value.X2 = vm.Form_SelectFrame.Value.X + 1;
                }

                if (vm.Form_SelectFrame.Value.Y >= vm.Form_SelectFrame.Value.Y2)
                {
                    vm.Form_SelectFrame.Value.Y2 = vm.Form_SelectFrame.Value.Y + 1;
                }

                vm.Form_SelectFrame.Value.CorrectDimensions();

                vm.Refresh_SelectFrame();
            }

            // Raised after whichever of the two updates ran, carrying the frame already converted
            // to page units.
            vm.Broadcast_CurrentFrameChange(vo.WasChanged_Width ,vo.WasChanged_Height);
        }

        private void Helper_PrintDebugInfo()
        {
            Trace.WriteLine($"x:{Form_SelectFrame.Value.X} y:{Form_SelectFrame.Value.Y} x2:{Form_SelectFrame.Value.X2}  y2:{Form_SelectFrame.Value.Y2}");
        }

        /// <summary>
        /// Only checks the size; a frame that is too small is left as it is, and listeners of
        /// Event_EndMoving_FrameTooSmall decide what to do with it.
        /// </summary>
        private void NotificationMessageReceived(SignaturePositionCanvasControl_ViewModel vm, TokenMessage<Message_MouseUp> msg)
        {
            var frame = vm.Form_SelectFrame.Value;

            // The 15-pixel limit is in canvas pixels, so its size in page units depends on the
            // current scale ratio.
            if (frame.Width < 15 || frame.Height < 15)
            {
                vm.Event_EndMoving_FrameTooSmall(this, new EventArgs());

                return;
            }
        }

        private void Broadcast_CurrentFrameChange(bool wasChanged_width, bool wasChanged_height)
        {
            var ea = new CurrentFrameChange_EventArgs();
            ea.WasChanged_Width = wasChanged_width;
            ea.WasChanged_Height = wasChanged_height;
            Helper_Fill_SignPosition(ea.SignPosition);

            Event_CurrentFrameChange(this, ea);
        }

        private void Refresh_SelectFrame()
        {
            Form_SelectFrame.Value.Refresh();
        }

        /// <summary>
        /// Example: an A4 page of 210x297 mm against 420x600 gives width ratio 2.0 and height ratio
        /// ≈2.02; the smaller ratio, 2.0, wins, and the canvas becomes 420x594, so the whole page
        /// fits.
        /// </summary>
        private void Update_CanvasDimensions()
        {
            var dimensionRatio = Helper_GetDimensionRatio(_documentDimension);

            Form_CanvasDimension.Value.Width = (int)Math.Ceiling(_documentDimension.Width * dimensionRatio);
            Form_CanvasDimension.Value.Height = (int)Math.Ceiling(_documentDimension.Height * dimensionRatio);

            // Needed because setting Dimension's properties raises no notification of its own.
            Form_CanvasDimension.Refresh();
        }

        /// <summary>
        /// Reads page info and renders the page image from the stored file, then hands both to the
        /// overload below.
        /// </summary>
        private void Update_ImageAndCanvasSize()
        {
            var pageInfo = PdfPageInfo.Default;
            var imageStream = Stream.Null;

            // The cursor object is only held while the PDF is read, and it is disposed before the
            // bitmap is built and events are raised.
            using (var disp = new OverrideCursor(Cursors.AppStarting))
            {
                if (string.IsNullOrEmpty(_imageFilename))
                {
                    Form_ThumbnailImage.Value = null;
                    return;
                }

                // An invalid page number returns without touching the thumbnail or the dimensions.
                if (_pageNumber < 1) return;

                var generator = new ImageFromPdfGenerator(_imageFilename);
                pageInfo = generator.Get_PageInfo(_pageNumber);

                // Pages whose info equals PdfPageInfo.Default are not rendered; the overload below
                // then clears the thumbnail.
                if (pageInfo != PdfPageInfo.Default)
                {
                    imageStream = generator.Get_Page(_pageNumber, 128, ImageSaveFormat.Png);
                }
            }

            Update_ImageAndCanvasSize(pageInfo, imageStream);
        }

        /// <summary>
        /// Order matters here: the document size must be updated before Update_CanvasDimensions,
        /// and the canvas width must be final before it is used as the decode width.
        /// </summary>
        private void Update_ImageAndCanvasSize(PdfPageInfo pageInfo, Stream imageStream)
        {
            if (pageInfo == PdfPageInfo.Default)
            {
                Form_ThumbnailImage.Value = null;
                return;
            }

            // Zjisteni velikosti stranky
            _documentDimension.Width = (int)Math.Floor(pageInfo.MMWidth);
            // Both sizes are floored to whole millimetres, for example 210.9 becomes 210.
            _documentDimension.Height = (int)Math.Floor(pageInfo.MMHeight);

            Update_CanvasDimensions();

            // Generovani a nacitani obrazku
            if (imageStream != null)
            {
                // With OnLoad, the image is fully read during EndInit, so the stream is no longer
                // needed afterwards. Freeze makes the bitmap immutable and usable from other
                // threads.
                BitmapImage finalImage = new BitmapImage();
                finalImage.BeginInit();
                finalImage.CacheOption = BitmapCacheOption.OnLoad;
                // Decoding at the canvas width avoids keeping a full-size bitmap in memory; the
                // height follows the image's aspect ratio.
                finalImage.DecodePixelWidth = Form_CanvasDimension.Value.Width;
                finalImage.StreamSource = imageStream;
                finalImage.EndInit();
                finalImage.Freeze();
                Form_ThumbnailImage.Value = finalImage;
            }
            else
            {
                Form_ThumbnailImage.Value = null;
            }

            // Raised only on this path, after both the dimensions and the thumbnail are set.
            Broadcast_ChangeDocumentDimension();
        }

        private void Broadcast_ChangeDocumentDimension()
        {
            var eaDoc = new DocumentDimensionChange_EventArgs();
            eaDoc.Width = _documentDimension.Width;
            eaDoc.Height = _documentDimension.Height;
            Event_DocumentDimension_Change(this, eaDoc);
        }

        /// <summary>
        /// Fits to the width only: 420 against a 210 mm page gives 2.0.
        /// </summary>
        private double Helper_Compute_DimensionRatio(float fitToWidth, Dimension documentDimension)
        {
            return fitToWidth / (double)documentDimension.Width;
        }

        /// <summary>
        /// Takes the smaller of the two axis ratios, so both sides fit inside the target box.
        /// </summary>
        private double Helper_Compute_DimensionRatio(Dimension fitToCanvas, Dimension documentDimension)
        {
            var h = (double)fitToCanvas.Height / (double)documentDimension.Height;
            var w = (double)fitToCanvas.Width / (double)documentDimension.Width;

            return Math.Min(w, h);
        }

        private double Helper_GetDimensionRatio(Dimension documentDimension)
        {
            if (ScaleByX) return Helper_Compute_DimensionRatio((float)ScaleFitTo.Width, documentDimension);

            return Helper_Compute_DimensionRatio(ScaleFitTo, documentDimension);
        }

        /// <summary>
        /// Recomputed from the current canvas, whose sizes were rounded up separately. The x and y
        /// ratios can therefore differ slightly, for example 420/210 = 2.0 versus 594/297 = 2.0, or
        /// 600/298 ≈ 2.013 with the constructor defaults.
        /// </summary>
        private (double, double) Helper_DimensionsRation()
        {
            var x = Form_CanvasDimension.Value.Width / (double)_documentDimension.Width;
            var y = Form_CanvasDimension.Value.Height / (double)_documentDimension.Height;
            return (x, y);
        }

        /// <summary>
        /// Converts the pixel frame into page units by dividing by the ratios and rounding up.
        /// Example: ratios 2,2 and a frame with X=100, X2=201 give Width=ceil(50.5)=51 and
        /// RelativeX=50.
        /// </summary>
        private void Helper_Fill_SignPosition(SignPositionVO sp)
        {
            var ratios = Helper_DimensionsRation();

            var cPosition = new CRelativePosition_FromCanvas(_documentDimension, Form_CanvasDimension.Value);
            sp.RelativeCorner = RelativeCorner.LeftTop;
            sp.Width = (int)Math.Ceiling((Form_SelectFrame.Value.X2 - Form_SelectFrame.Value.X) / ratios.Item1);
            sp.Height = (int)Math.Ceiling((Form_SelectFrame.Value.Y2 - Form_SelectFrame.Value.Y) / ratios.Item2);
            sp.RelativeX = (int)Math.Ceiling(cPosition.GetRelativeX_FromAbsX_Points(Form_SelectFrame.Value, sp.RelativeCorner) / ratios.Item1);
            sp.RelativeY = (int)Math.Ceiling(cPosition.GetRelativeY_FromAbsY_Points(Form_SelectFrame.Value, sp.RelativeCorner) / ratios.Item2);
        }
    }
}
