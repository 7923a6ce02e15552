/*
 * Builds the change messages for each handle and starts or ends a drag on the signature placement
 * canvas. Every builder turns one mouse step into a Set_Diff message with two points and two
 * flags. The first point is filled by the left, top and whole-rectangle drags, the second by the
 * right, bottom and whole-rectangle drags. The flags are set for drags that change the horizontal
 * and the vertical extent respectively. Press handlers on the rectangle, its handles and the
 * canvas choose the drag mode, the button-up handler clears it and sends a mouse-up message, and
 * every message goes through the shared weak-reference messenger under the DataContext's token.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using CommunityToolkit.Mvvm.Messaging;
using RENBERA.PDFSignerPlus.UtilsMvvm;
using RENBERA.PDFSignerPlus.ViewModel.Controls.Signing.PAdES;
using RENBERA.PDFSignerPlus.ViewModel.New;

namespace RENBERA.PDFSignerPlus.Views.Controls.Signature.PAdES;

public partial class SignaturePositionCanvasControl : UserControl
{
    /// <summary>
    /// Process-wide default messenger; messages reach the view model only through the token from
    /// Helper_Get_ViewDataTokenId.
    /// </summary>
    private readonly IMessenger _messenger = WeakReferenceMessenger.Default;

    /// <summary>
    /// Passed in place of a step for the corner point that a drag leaves where it is.
    /// </summary>
    private readonly Point _zeroDiff = new(0, 0);

    public SignaturePositionCanvasControl()
    {
        InitializeComponent();

        // This is a static setting, so it switches WPF rendering to software for the whole
        // process, not just this control, and each new instance sets it again.
        RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
    }

    /// <summary>
    /// The same step goes into both points and both flags stay false, so the rectangle shifts
    /// without changing size.
    /// </summary>
    private SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO MouseMove_Action_MoveRectangle(Point position, Point positionDiff)
    {
        return
            new SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO(
                SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO.eActionType.Set_Diff, positionDiff,
                positionDiff, false, false);
    }

    /// <summary>
    /// Only the first point gets the step, e.g. dragging by (-5,3) sends (-5,3) and (0,0).
    /// </summary>
    private SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO MouseMove_Action_Stretch_LeftTop(Point position, Point positionDiff)
    {
        return
            new SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO(
                SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO.eActionType.Set_Diff, positionDiff,
                _zeroDiff, true, true);
    }

    private SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO MouseMove_Action_Stretch_RightBottom(Point position, Point positionDiff)
    {
        return
            new SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO(
                SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO.eActionType.Set_Diff, _zeroDiff,
                positionDiff, true, true);
    }

    /// <summary>
    /// The Y part of the step goes into the first point and the X part into the second, e.g. a step
    /// of (4,-6) sends (0,-6) and (4,0).
    /// </summary>
    private SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO MouseMove_Action_Stretch_RightTop(Point position, Point positionDiff)
    {
        Point diffX = new(0, positionDiff.Y);
        Point diffY = new(positionDiff.X, 0);
        return
            new SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO(
                SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO.eActionType.Set_Diff, diffX, diffY,
                true, true);
    }

    /// <summary>
    /// Mirror of the right-top case: a step of (4,-6) sends (4,0) and (0,-6).
    /// </summary>
    private SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO MouseMove_Action_Stretch_LeftBottom(Point position, Point positionDiff)
    {
        Point diffX = new(positionDiff.X, 0);
        Point diffY = new(0, positionDiff.Y);
        return
            new SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO(
                SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO.eActionType.Set_Diff, diffX, diffY,
                true, true);
    }

    /// <summary>
    /// Only the X part of the step is kept, in the second point, and only the first flag is set, so
    /// vertical mouse motion is dropped.
    /// </summary>
    private SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO MouseMove_Action_Stretch_Right(Point position, Point positionDiff)
    {
        Point diffX = _zeroDiff;
        Point diffY = new(positionDiff.X, 0);
        return
            new SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO(
                SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO.eActionType.Set_Diff, diffX, diffY,
                true, false);
    }

    /// <summary>
    /// Only the X part of the step is kept, in the first point, with only the first flag set.
    /// </summary>
    private SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO MouseMove_Action_Stretch_Left(Point position, Point positionDiff)
    {
        Point diffX = new(positionDiff.X, 0);
        Point diffY = _zeroDiff;
        return
            new SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO(
                SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO.eActionType.Set_Diff, diffX, diffY,
                true, false);
    }

    /// <summary>
    /// Only the Y part of the step is kept, in the first point, with only the second flag set, so
    /// horizontal mouse motion is dropped.
    /// </summary>
    private SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO MouseMove_Action_Stretch_Top(Point position, Point positionDiff)
    {
        Point diffX = new(0, positionDiff.Y);
        Point diffY = _zeroDiff;
        return
            new SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO(
                SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO.eActionType.Set_Diff, diffX, diffY,
                false, true);
    }

    /// <summary>
    /// Only the Y part of the step is kept, in the second point, with only the second flag set.
    /// </summary>
    private SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO MouseMove_Action_Stretch_Bottom(Point position, Point positionDiff)
    {
        Point diffX = _zeroDiff;
        Point diffY = new(0, positionDiff.Y);
        return
            new SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO(
                SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO.eActionType.Set_Diff, diffX, diffY,
                false, true);
    }


    /// <summary>
    /// Also called from the move handler with a null argument when a release was missed, so the
    /// argument must not be used. The mouse-up message goes out on every call, even when no drag
    /// was active.
    /// </summary>
    private void MyCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        _leftButtonDown = false;

        _ = _messenger.Send(new TokenMessage<SignaturePositionCanvasControl_ViewModel.Message_MouseUp>(
            Helper_Get_ViewDataTokenId(), new SignaturePositionCanvasControl_ViewModel.Message_MouseUp()));
    }

    /// <summary>
    /// Each handle press records only the start point and mode; nothing is sent until the first
    /// move.
    /// </summary>
    private void SR_LeftTop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _lastMousePosition = e.GetPosition(MyCanvas);

        _leftButtonDown = true;
        _mouseOperation = TypeLeftClickAction.Move_LefTop;
    }

    private void SR_RightBottom_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _lastMousePosition = e.GetPosition(MyCanvas);

        _leftButtonDown = true;
        _mouseOperation = TypeLeftClickAction.Move_RightBottom;
    }

    private void SR_RightTop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _lastMousePosition = e.GetPosition(MyCanvas);

        _leftButtonDown = true;
        _mouseOperation = TypeLeftClickAction.Move_RightTop;
    }

    private void SR_LeftBottom_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _lastMousePosition = e.GetPosition(MyCanvas);

        _leftButtonDown = true;
        _mouseOperation = TypeLeftClickAction.Move_LeftBottom;
    }

    private void SR_Line_Left_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _lastMousePosition = e.GetPosition(MyCanvas);

        _leftButtonDown = true;
        _mouseOperation = TypeLeftClickAction.Move_Line_Left;
    }

    private void SR_Line_Bottom_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _lastMousePosition = e.GetPosition(MyCanvas);

        _leftButtonDown = true;
        _mouseOperation = TypeLeftClickAction.Move_Line_Bottom;
    }


    private void SR_Line_Right_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _lastMousePosition = e.GetPosition(MyCanvas);

        _leftButtonDown = true;
        _mouseOperation = TypeLeftClickAction.Move_Line_Right;
    }

    private void SR_Line_Top_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _lastMousePosition = e.GetPosition(MyCanvas);

        _leftButtonDown = true;
        _mouseOperation = TypeLeftClickAction.Move_Line_Top;
    }

    /// <summary>
    /// A press on empty canvas starts a new rectangle; the flag check skips it when a rectangle or
    /// handle handler has already started a drag. Example: a press at (50,40) sends Set_New with
    /// both corners at (50,40), then a move to (60,55) runs the right-bottom builder and sends
    /// (0,0) and (10,15), so the rectangle is drawn out from the press point.
    /// </summary>
    private void MyCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (!_leftButtonDown)
        {
            Point position = e.GetPosition(MyCanvas);
            _lastMousePosition = position;
            _leftButtonDown = true;
            _mouseOperation = TypeLeftClickAction.Move_RightBottom;


            SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO data =
                new(SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO.eActionType.Set_New, position,
                    position, false, false);

            _ = _messenger.Send(new TokenMessage<SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO>(
                Helper_Get_ViewDataTokenId(), data));
        }
    }

    /// <summary>
    /// First point minus second, so the result is the step from data2 to data.
    /// </summary>
    private Point Helper_Diff(Point data, Point data2)
    {
        return new Point(data.X - data2.X, data.Y - data2.Y);
    }

    /// <summary>
    /// Requires DataContext to be a CustomBaseViewModel: another type throws InvalidCastException
    /// and a null DataContext throws NullReferenceException.
    /// </summary>
    private Guid Helper_Get_ViewDataTokenId()
    {
        return ((CustomBaseViewModel)DataContext).MessageTokenId;
    }

    private void Image_Unloaded(object sender, RoutedEventArgs e)
    {
    }
}
