using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalvoTia.TE
{
    /// Tern's input: mouse (selection, wheel auto-scroll, mouse-stop tips), scroll bars, timers and caret state.
    public partial class Tern : UserControl
    {
        // ---------------------------------------------------------------- scroll bars (SetScrollBars shows them)
        internal VScrollBar TerVScroll;         // docked right, 0..1000 as VerThumbPos reads it; null until first shown
        internal HScrollBar TerHScroll;         // docked at the bottom
        internal bool VerBarOn;                 // the bars are shown (also while the form is hidden)
        internal bool HorBarOn;

        // ---------------------------------------------------------------- caret (InitCaret, OurSetCaretPos)
        internal bool CaretCreated;
        internal bool CaretShown;               // the bar is drawn at CaretRect (document pixels)
        internal Rectangle CaretRect;
        internal int CaretPaintId;              // PaintId when it was drawn
        internal int CaretWidth = 2;

        // ---------------------------------------------------------------- mouse drag in progress
        internal MouseButtons HilightButton = MouseButtons.None;   // button that drags a selection, None: no drag
        internal int HilightLParam;             // last mouse point of the drag, as lParam

        // ---------------------------------------------------------------- mouse-stop tips
        internal string LinkHint;               // how to follow a link (MsgString[221] as first read), under a link tip's target

        // Window messages set in MessageId while their work runs.
        const int WM_TIMER = 0x113;
        const int WM_MOUSEMOVE = 0x200;

        /*****************************************************************************
            TerClientRectangle:
            The client area less the scroll bars shown: where the ruler, text and status line go.
        ******************************************************************************/
        internal Rectangle TerClientRectangle
        {
            get
            {
                Rectangle rc = ClientRectangle;

                // A scroll bar is taken off only once it exists and is shown; Math.Max keeps a
                // window narrower than the bar at width 0.
                if (VerBarOn && TerVScroll != null)
                    rc.Width = Math.Max(rc.Width - TerVScroll.Width, 0);
                if (HorBarOn && TerHScroll != null)
                    rc.Height = Math.Max(rc.Height - TerHScroll.Height, 0);
                return rc;
            }
        }

        /*****************************************************************************
            MakeLParam:
            A client point as the lParam of a mouse message (y in the high word).
        ******************************************************************************/
        internal static int MakeLParam(int x, int y)
        {
            // x keeps only its low word, so a negative x stays in the low word; e.g. x 10, y 20
            // gives 0x0014000A.
            return (y << 16) | (x & 0xFFFF);
        }

        /*****************************************************************************
            InTextArea:
            True when a client point lies in the text area (not on the ruler or status line).
        ******************************************************************************/
        internal bool InTextArea(int x, int y)
        {
            // right and bottom are exclusive.
            return x >= TerWinRect.left && x < TerWinRect.right && y >= TerWinRect.top && y < TerWinRect.bottom;
        }

        //---------------------------------------------------------------------------
        // Mouse
        //---------------------------------------------------------------------------

        /*****************************************************************************
            OnMouseDown:
            A click ends the wheel auto-scroll; the middle button starts it; the left or
            right button puts the caret under the mouse and anchors a selection there
            (left: characters, right: whole lines) that the drag extends; Ctrl with the
            left button follows a link.
        ******************************************************************************/
        protected override void OnMouseDown(MouseEventArgs me)
        {
            int lParam = MakeLParam(me.X, me.Y);

            base.OnMouseDown(me);
            if (!IsHandleCreated || InPrintPreview || TotalLines <= 0)
                return;
            // Focus comes first, so keys go here even when the click is ignored below.
            if (CanFocus && !Focused)
                Focus();

            // the tip and its timer go
            KillMouseStopTimer();

            // While the wheel shows, any click, the middle one too, only ends it.
            if (WheelShowing)
            {
                draw.ResetWheel();
                return;
            }
            if (me.Button == MouseButtons.Middle)
            {
                draw.ActivateWheel(lParam);
                return;
            }
            if ((me.Button != MouseButtons.Left && me.Button != MouseButtons.Right) || !InTextArea(me.X, me.Y))
                return;

            // the anchor: the character under the mouse (Ctrl+click on a link follows it)
            draw.KillHilightTimer();
            MouseX = me.X;
            MouseY = me.Y;
            draw.TerMousePos(lParam, true);
            // A link that is followed returns before HilightButton is set, so no drag follows it;
            // otherwise Ctrl+click is an ordinary click.
            if (me.Button == MouseButtons.Left && (ModifierKeys & Keys.Control) != 0
                && draw.InvokeTextLink(true, MouseLine, MouseCol))
                return;
            HilightButton = me.Button;
            HilightLParam = lParam;

            // the caret goes there, the old selection goes
            StretchHilight = false;
            HilightType = (int)HilightEnums.HILIGHT_NORMAL;
            PictureClicked = FrameClicked = false;
            CaretEngaged = true;
            CurLine = MouseLine;
            CurCol = MouseCol;
            // CurRow is relative to the first line of the window: CurLine 120 with BeginLine 100
            // gives row 20.
            CurRow = CurLine - BeginLine;
            PaintFlag = COp.PAINT_NON_SPECIAL;
            draw.PaintTer();
        }

        /*****************************************************************************
            OnMouseMove:
            While the wheel shows: steer it; while a button drags: extend the selection;
            with no button down: the mouse-stop timer and the cursor shape.
        ******************************************************************************/
        protected override void OnMouseMove(MouseEventArgs me)
        {
            int lParam = MakeLParam(me.X, me.Y);
            // The painter reads MessageId; the finally restores the outer value even when a call
            // throws.
            int SaveMessageId = MessageId;

            base.OnMouseMove(me);
            // An early return comes before MessageId is set, so it stays untouched.
            if (!IsHandleCreated || InPrintPreview || TotalLines <= 0)
                return;

            MessageId = WM_MOUSEMOVE;
            try
            {
                if (WheelShowing)
                {
                    draw.SetWheelTimer(lParam, false);
                    draw.TerSetCursorShape(lParam, true);
                }
                else if (HilightButton != MouseButtons.None)
                {
                    // Kept so that hilight timer ticks stretch the selection from the last mouse
                    // point.
                    HilightLParam = lParam;
                    draw.TerSetHilight(HilightButton, lParam, false);
                }
                else if (me.Button == MouseButtons.None)
                {
                    if (InTextArea(me.X, me.Y))
                        draw.SetMouseStopTimer(lParam);
                    draw.TerSetCursorShape(lParam, true);
                }
            }
            finally
            {
                MessageId = SaveMessageId;
            }
        }

        /*****************************************************************************
            OnMouseUp:
            The end of a drag: the hilight timer stops and the selection is settled.
        ******************************************************************************/
        protected override void OnMouseUp(MouseEventArgs me)
        {
            base.OnMouseUp(me);
            // A different button going up during a drag leaves the drag running.
            if (HilightButton == MouseButtons.None || me.Button != HilightButton)
                return;

            EndHilightDrag();
        }

        /*****************************************************************************
            OnMouseCaptureChanged:
            A drag whose mouse capture is lost (another window took it) ends there.
        ******************************************************************************/
        protected override void OnMouseCaptureChanged(EventArgs ev)
        {
            base.OnMouseCaptureChanged(ev);
            // The drag ends only when its button is no longer held.
            if (HilightButton != MouseButtons.None && !Capture && (MouseButtons & HilightButton) == 0)
                EndHilightDrag();
        }

        /*****************************************************************************
            EndHilightDrag:
            Stop the drag of a selection: no more timer, no more stretching, the
            selection settled (AdjustHilight).
        ******************************************************************************/
        internal void EndHilightDrag()
        {
            // Cleared first: releasing Capture below raises OnMouseCaptureChanged, which then sees
            // no drag and does not come back here.
            HilightButton = MouseButtons.None;
            draw.KillHilightTimer();
            StretchHilight = false;
            Capture = false;
            draw.AdjustHilight();

            // a click without a drag leaves no selection: show the caret
            if (HilightType != (int)HilightEnums.HILIGHT_NORMAL && HilightBegRow == HilightEndRow && HilightBegCol == HilightEndCol)
            {
                HilightType = (int)HilightEnums.HILIGHT_NORMAL;
                draw.PaintTer();
            }
        }

        /*****************************************************************************
            OnMouseLeave:
            The mouse left the window: no tip waits for it.
        ******************************************************************************/
        protected override void OnMouseLeave(EventArgs ev)
        {
            base.OnMouseLeave(ev);
            // Unlike KillMouseStopTimer, this only stops the timer; a tip already shown stays
            // painted.
            if (MouseStopTimerOn)
            {
                Win32.KillTimer(hTerWnd, COp.TIMER_MOUSE_STOP);
                MouseStopTimerOn = false;
            }
        }

        /*****************************************************************************
            OnMouseWheel:
            The mouse wheel scrolls three lines a notch.
        ******************************************************************************/
        protected override void OnMouseWheel(MouseEventArgs me)
        {
            base.OnMouseWheel(me);
            // While the wheel auto-scroll shows, the mouse wheel does nothing.
            if (!IsHandleCreated || InPrintPreview || me.Delta == 0 || WheelShowing)
                return;

            KillMouseStopTimer();
            // 120 per notch, multiplied before the division: +120 gives -3 and -240 gives 6. A
            // delta of 40 gives -1, and a delta of 30 gives 0 because the division truncates.
            draw.VerScrollLines(-3 * me.Delta / 120);
        }

        /*****************************************************************************
            OnKeyDown:
            A key ends the wheel auto-scroll.
        ******************************************************************************/
        protected override void OnKeyDown(KeyEventArgs ke)
        {
            base.OnKeyDown(ke);
            if (WheelShowing)
                draw.ResetWheel();
        }

        /*****************************************************************************
            KillMouseStopTimer:
            Stop the mouse-stop timer; a tip shown is painted over.
        ******************************************************************************/
        internal void KillMouseStopTimer()
        {
            if (MouseStopTimerOn)
            {
                Win32.KillTimer(hTerWnd, COp.TIMER_MOUSE_STOP);
                MouseStopTimerOn = false;
            }
            if (MouseStopMsgOn)
            {
                MouseStopMsgOn = false;
                // The repaint paints over the tip.
                Invalidate();
            }
        }

        //---------------------------------------------------------------------------
        // Timers
        //---------------------------------------------------------------------------

        /*****************************************************************************
            TerTimer:
            A tick of a timer that SetTimer started on this window (WM_TIMER): the
            hilight timer stretches the selection while the mouse is outside the text,
            the wheel timers scroll a line, the mouse-stop timer shows a tip, the
            timer of an animated picture shows its next frame.
        ******************************************************************************/
        internal void TerTimer(int id)
        {
            int SaveMessageId = MessageId;

            // A tick for a control without a window stops its timer, and nothing else runs.
            if (IsDisposed || !IsHandleCreated)
            {
                Win32.KillTimer(hTerWnd, id);
                return;
            }

            MessageId = WM_TIMER;
            try
            {
                if (id == COp.TIMER_HILIGHT)
                {
                    // The hilight timer runs only while a drag stretches the selection; otherwise
                    // it stops itself.
                    if (HilightButton != MouseButtons.None && StretchHilight)
                        draw.TerSetHilight(HilightButton, HilightLParam, true);
                    else
                        draw.KillHilightTimer();
                }
                else if (id == COp.TIMER_WHEEL_UP || id == COp.TIMER_WHEEL_DOWN)
                {
                    if (WheelShowing)
                        draw.VerScrollLines(id == COp.TIMER_WHEEL_UP ? -1 : 1);
                    else
                        draw.SetWheelTimer(0, true);
                }
                else if (id == COp.TIMER_MOUSE_STOP)
                    draw.MouseStopAction();
                else if (id >= COp.TIMER_ANIM)
                    draw.DrawAnimPict(id);
                else
                    Win32.KillTimer(hTerWnd, id);
            }
            finally
            {
                MessageId = SaveMessageId;
            }
        }

        //---------------------------------------------------------------------------
        // Scroll bars
        //---------------------------------------------------------------------------

        /*****************************************************************************
            TerScrollBar:
            The vertical or horizontal scroll bar, made (hidden) the first time.
        ******************************************************************************/
        internal ScrollBar TerScrollBar(bool vertical)
        {
            if (vertical && TerVScroll == null)
            {
                TerVScroll = new VScrollBar();
                TerVScroll.Visible = false;
                TerVScroll.Dock = DockStyle.Right;
                TerVScroll.Minimum = 0;
                // Values 0..999 make the 1000 steps that VerThumbPos and VerThumbSize count in.
                TerVScroll.Maximum = 999;
                TerVScroll.TabStop = false;
                TerVScroll.Scroll += VerScrollBarScroll;
                // ClientRectangle still covers a docked bar; TerClientRectangle takes it off.
                Controls.Add(TerVScroll);
            }
            if (!vertical && TerHScroll == null)
            {
                TerHScroll = new HScrollBar();
                TerHScroll.Visible = false;
                TerHScroll.Dock = DockStyle.Bottom;
                TerHScroll.Minimum = 0;
                TerHScroll.Maximum = 999;
                TerHScroll.TabStop = false;
                TerHScroll.Scroll += HorScrollBarScroll;
                Controls.Add(TerHScroll);
            }
            return vertical ? (ScrollBar)TerVScroll : TerHScroll;
        }

        /*****************************************************************************
            VerScrollBarScroll:
            The vertical scroll bar (WM_VSCROLL): the arrows scroll a line, the bar a
            window, the thumb moves the text (VerThumbPos; in page mode the page box
            shows the page while the thumb is dragged).
        ******************************************************************************/
        internal void VerScrollBarScroll(object sender, ScrollEventArgs se)
        {
            int SaveMessageId = MessageId;

            // In print preview only the thumb moves the text.
            if (InPrintPreview && se.Type != ScrollEventType.ThumbTrack && se.Type != ScrollEventType.ThumbPosition)
                return;

            MessageId = COp.WM_VSCROLL;
            try
            {
                KillMouseStopTimer();
                switch (se.Type)
                {
                    case ScrollEventType.SmallDecrement:
                        draw.VerScrollLines(-1);
                        break;
                    case ScrollEventType.SmallIncrement:
                        draw.VerScrollLines(1);
                        break;
                    case ScrollEventType.LargeDecrement:
                        draw.VerScrollPage(-1);
                        break;
                    case ScrollEventType.LargeIncrement:
                        draw.VerScrollPage(1);
                        break;
                    case ScrollEventType.ThumbTrack:
                        if (TerArg.PageMode && !InPrintPreview)
                        {
                            draw.DrawPageBox(TerGr, se.NewValue);
                            // This return skips the reset of se.NewValue below, so the thumb stays
                            // where the mouse put it; the finally still restores MessageId.
                            return;             // the thumb follows the mouse; the text moves when it is let go
                        }
                        // The position goes in the high word, as in WM_VSCROLL: 250 gives
                        // 0x00FA0000.
                        draw.VerThumbPos(se.NewValue << 16);
                        break;
                    case ScrollEventType.ThumbPosition:
                        draw.VerThumbPos(se.NewValue << 16);
                        break;
                    case ScrollEventType.First:
                        draw.VerThumbPos(0);
                        break;
                    case ScrollEventType.Last:
                        // The thumb at the end: with VerThumbSize 100 its top goes to 900.
                        draw.VerThumbPos((1000 - VerThumbSize) << 16);
                        break;
                    case ScrollEventType.EndScroll:
                        // The end of a drag in page mode repaints, which takes away the page box.
                        if (PageBoxShowing)
                            draw.PaintTer();
                        break;
                }

                // the thumb where the text is
                se.NewValue = Math.Min(Math.Max(VerScrollPos, TerVScroll.Minimum), TerVScroll.Maximum - TerVScroll.LargeChange + 1);
            }
            finally
            {
                MessageId = SaveMessageId;
            }
        }

        /*****************************************************************************
            HorScrollBarScroll:
            The horizontal scroll bar (WM_HSCROLL): the text moves across.
        ******************************************************************************/
        internal void HorScrollBarScroll(object sender, ScrollEventArgs se)
        {
            int SaveMessageId = MessageId;

            if (InPrintPreview)
                return;

            MessageId = COp.WM_HSCROLL;
            try
            {
                KillMouseStopTimer();
                draw.HorScrollTo(se.Type, se.NewValue);
                // Same clamp as the vertical bar, on the bar's own Value after HorScrollTo.
                se.NewValue = Math.Min(Math.Max(TerHScroll.Value, TerHScroll.Minimum), TerHScroll.Maximum - TerHScroll.LargeChange + 1);
            }
            finally
            {
                MessageId = SaveMessageId;
            }
        }
    }
}
