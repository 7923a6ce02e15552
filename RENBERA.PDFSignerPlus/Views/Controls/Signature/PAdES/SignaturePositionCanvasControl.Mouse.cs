/*
 * Tracks a left-button drag over the signature canvas and turns each mouse move into a rectangle
 * change message. A press handler records the start point, sets the drag flag and picks which
 * action the drag performs. MyCanvas_MouseMove then routes every move to the matching builder, and
 * SendMessageWrapper computes the step since the previous move and sends the built message on the
 * messenger under the view model's token. The drag ends in MyCanvas_MouseLeftButtonUp, which
 * clears the flag.
 */
using System;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using RENBERA.PDFSignerPlus.UtilsMvvm;
using RENBERA.PDFSignerPlus.ViewModel.Controls.Signing.PAdES;

namespace RENBERA.PDFSignerPlus.Views.Controls.Signature.PAdES;

public partial class SignaturePositionCanvasControl
{
    /// <summary>
    /// Which part of the rectangle a drag changes: the whole rectangle, one of four corners, or one
    /// of four edges.
    /// </summary>
    private enum TypeLeftClickAction
    {
        Move_Rectangle,
        Move_LefTop,
        Move_LeftBottom,
        Move_RightTop,
        Move_RightBottom,
        Move_Line_Left,
        Move_Line_Right,
        Move_Line_Top,
        Move_Line_Bottom
    }

    /// <summary>
    /// Canvas position of the previous press or move; each move sends only the step since this
    /// point, not the distance from the press.
    /// </summary>
    private Point _lastMousePosition;

    private TypeLeftClickAction _mouseOperation;

    /// <summary>
    /// Set by every press handler and cleared on button up; moves do nothing while it is false.
    /// </summary>
    private bool _leftButtonDown;

    private void Rectangle_MouseLeftButtonDown(
        object sender,
        MouseButtonEventArgs e)
    {
        _lastMousePosition = e.GetPosition(MyCanvas);

        _leftButtonDown = true;
        _mouseOperation = TypeLeftClickAction.Move_Rectangle;
    }


    private void MyCanvas_MouseMove(
        object sender,
        MouseEventArgs e)
    {
        Point position = e.GetPosition(MyCanvas);

        // The button can be released without a button-up reaching the canvas. This ends the drag
        // here, and because that clears the flag, the block below is skipped for this move.
        if (_leftButtonDown && e.LeftButton != MouseButtonState.Pressed)
        {
            MyCanvas_MouseLeftButtonUp(sender, null);
        }

        if (_leftButtonDown)
        {
            if (_mouseOperation == TypeLeftClickAction.Move_Rectangle)
            {
                SendMessageWrapper(position, MouseMove_Action_MoveRectangle);
            }
            else if (_mouseOperation == TypeLeftClickAction.Move_LefTop)
            {
                SendMessageWrapper(position, MouseMove_Action_Stretch_LeftTop);
            }
            else if (_mouseOperation == TypeLeftClickAction.Move_RightBottom)
            {
                SendMessageWrapper(position, MouseMove_Action_Stretch_RightBottom);
            }

            else if (_mouseOperation == TypeLeftClickAction.Move_LeftBottom)
            {
                SendMessageWrapper(position, MouseMove_Action_Stretch_LeftBottom);
            }
            else if (_mouseOperation == TypeLeftClickAction.Move_RightTop)
            {
                SendMessageWrapper(position, MouseMove_Action_Stretch_RightTop);
            }
            else if (_mouseOperation == TypeLeftClickAction.Move_Line_Bottom)
            {
                SendMessageWrapper(position, MouseMove_Action_Stretch_Bottom);
            }
            else if (_mouseOperation == TypeLeftClickAction.Move_Line_Left)
            {
                SendMessageWrapper(position, MouseMove_Action_Stretch_Left);
            }
            else if (_mouseOperation == TypeLeftClickAction.Move_Line_Right)
            {
                SendMessageWrapper(position, MouseMove_Action_Stretch_Right);
            }
            else if (_mouseOperation == TypeLeftClickAction.Move_Line_Top)
            {
                SendMessageWrapper(position, MouseMove_Action_Stretch_Top);
            }


            // Updated after sending so the next step is measured from here, e.g. moves from
            // (10,10) to (13,8) to (15,8) send steps (3,-2) then (2,0).
            _lastMousePosition = position;
        }
    }


    /// <summary>
    /// The builder receives both the absolute position and the step, and the built message is
    /// addressed with the token taken from the DataContext.
    /// </summary>
    private void SendMessageWrapper(Point position,
        Func<Point, Point, SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO> action)
    {
        Point positionDiff = Helper_Diff(position, _lastMousePosition);

        SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO data = action(position, positionDiff);

        _ = _messenger.Send(new TokenMessage<SignaturePositionCanvasControl_ViewModel.Message_ChangeRectangleVO>(
            Helper_Get_ViewDataTokenId(), data));
    }
}
