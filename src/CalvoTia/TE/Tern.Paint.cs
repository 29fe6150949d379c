using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CalvoTia.TE
{
    /// A notification the control sends its host (TER_UPDATE_STATUSBAR, TER_HTML_SIZE); a handler may set Result.
    public class TerMessageEventArgs : EventArgs
    {
        public int Msg;
        public int WParam;
        public int LParam;
        public int Result;
    }

    /// Tern's window: painting, size changes, the message being handled and the host's notifications.
    public partial class Tern : UserControl
    {
        /// Raised after the control has painted, with the window's Graphics in client coordinates.
        public event PaintEventHandler PostPaint;

        /// Raised for the notifications the painter sends its parent (TER_UPDATE_STATUSBAR when there is no status
        /// line, TER_HTML_SIZE in HTML mode); a handler that acts on one sets Result to non-zero.
        public event EventHandler<TerMessageEventArgs> TerMessage;

        /*****************************************************************************
            OnHandleCreated:
            Keep the window handle, and a Graphics of the window for painting before the first WM_PAINT.
        ******************************************************************************/
        protected override void OnHandleCreated(EventArgs ev)
        {
            base.OnHandleCreated(ev);

            hTerWnd = Handle;
            // Made once per handle; OnHandleDestroyed disposes it and sets it to null, so a new
            // handle gets a new Graphics.
            if (TerGr == null)
                TerGr = Graphics.FromHwnd(hTerWnd);
        }

        /*****************************************************************************
            OnHandleDestroyed:
            Let go of the window's Graphics and handle.
        ******************************************************************************/
        protected override void OnHandleDestroyed(EventArgs ev)
        {
            if (TerGr != null)
            {
                // The painter lets go of the Graphics before it is disposed, so it never holds a
                // disposed one.
                draw.ApplyNewGr(null);
                TerGr.Dispose();
                TerGr = null;
            }
            hTerWnd = IntPtr.Zero;

            // The base runs last, so the handle is still valid while the cleanup runs.
            base.OnHandleDestroyed(ev);
        }

        /*****************************************************************************
            WndProc:
            Keep the window message being handled in MessageId, and the navigation command of a key in
            CommandId, while the message is handled (the painter reads them); the previous ones after.
        ******************************************************************************/
        protected override void WndProc(ref Message m)
        {
            int SaveMessageId = MessageId;
            // Saved and restored in the finally, so a message sent while this one is handled does
            // not leave its own values behind.
            int SaveCommandId = CommandId;

            MessageId = m.Msg;
            if (m.Msg == COp.WM_KEYDOWN)     // page up, page down, line up, line down
            {
                // WParam is an IntPtr; going through long gives the key code whatever the pointer
                // size. Other keys leave CommandId as it was.
                switch ((Keys)(int)(long)m.WParam)
                {
                    case Keys.PageUp:
                        CommandId = 600;
                        break;
                    case Keys.PageDown:
                        CommandId = COp.ID_PGDN;
                        break;
                    case Keys.Up:
                        CommandId = COp.ID_UP;
                        break;
                    case Keys.Down:
                        CommandId = COp.ID_DOWN;
                        break;
                }
            }

            try
            {
                base.WndProc(ref m);
            }
            finally
            {
                MessageId = SaveMessageId;
                CommandId = SaveCommandId;
            }
        }

        /*****************************************************************************
            OnPaintBackground:
            Nothing: the painter fills the whole window itself.
        ******************************************************************************/
        protected override void OnPaintBackground(PaintEventArgs pe)
        {
        }

        /*****************************************************************************
            OnBackgroundImageChanged:
            A picture the host sets as BackgroundImage becomes the window's background picture
            (InitBkBM, which the next paint installs).
        ******************************************************************************/
        protected override void OnBackgroundImageChanged(EventArgs ev)
        {
            base.OnBackgroundImageChanged(ev);

            if (BackgroundImage != null)
                InitBkBM = new Bitmap(BackgroundImage);
        }

        /*****************************************************************************
            OnPaint:
            Paint the window through the painter; the first paint is followed by the evaluation notice.
        ******************************************************************************/
        protected override void OnPaint(PaintEventArgs pe)
        {
            if (!EvalPosted)
            {
                EvalPosted = true;
                // Posted, so the notice is drawn after this paint ends; EvalPosted makes it once
                // per control.
                BeginInvoke((MethodInvoker)delegate { draw.DrawEval(); });
            }

            draw.RepaintTer(pe);
            base.OnPaint(pe);
        }

        /*****************************************************************************
            OnSizeChanged:
            Repaint the shown window at its new size.
        ******************************************************************************/
        protected override void OnSizeChanged(EventArgs ev)
        {
            base.OnSizeChanged(ev);

            // With no handle or Graphics yet, or while hidden, the control waits for its next
            // paint.
            if (IsHandleCreated && Visible && TerGr != null)
                TerRepaint(true);
        }

        /*****************************************************************************
            FirePostPaint:
            Tell the host that the control has painted: PostPaint with the window's Graphics, in client
            coordinates and unclipped while the handlers run.
        ******************************************************************************/
        internal void FirePostPaint(object sender, Graphics gr)
        {
            PaintEventHandler handler = PostPaint;
            GraphicsState state;

            if (handler == null || gr == null)
                return;

            // The painter's transform and clip are saved and come back after the handlers;
            // whatever the handlers change is dropped.
            state = gr.Save();
            gr.ResetTransform();
            gr.ResetClip();
            handler(sender, new PaintEventArgs(gr, ClientRectangle));
            gr.Restore(state);
        }

        /*****************************************************************************
            SendMessageToParent:
            Send a notification to the host (TerMessage); its Result, 0 when no host listens. Posted
            (handled later, from the message loop) when asked: then non-zero when it could be posted.
        ******************************************************************************/
        internal int SendMessageToParent(int msg, int wParam, int lParam, bool post)
        {
            EventHandler<TerMessageEventArgs> handler = TerMessage;
            TerMessageEventArgs args;

            if (handler == null)
                return 0;

            args = new TerMessageEventArgs();
            args.Msg = msg;
            args.WParam = wParam;
            args.LParam = lParam;

            if (post)
            {
                // BeginInvoke needs a window handle.
                if (!IsHandleCreated)
                    return 0;
                BeginInvoke(handler, this, args);
                // The handler runs later and its Result is never read, so 1 means only that it was
                // queued.
                return 1;
            }

            handler(this, args);
            return args.Result;
        }

        /*****************************************************************************
            TerAdjustHtmlTable:
            HTML mode: fit the top-level tables read from HTML (cell flag 256) to the window: a row wider than
            the window's width is scaled down to it, others take their widths as read (FixWidth).
        ******************************************************************************/
        internal bool TerAdjustHtmlTable()
        {
            int row, cid, total, avail, x, count;
            bool html;

            if (!HtmlMode)
                return false;

            // Rows are counted from 1.
            for (row = 1; row < TotalTableRows; row++)
            {
                if (!TableRow[row].InUse || TableRow[row].FirstCell <= 0)
                    continue;

                // the row's width as read, when all its cells are top-level HTML cells
                total = 0;
                html = true;
                count = 0;
                // count stops a NextCell chain that never reaches 0.
                for (cid = TableRow[row].FirstCell; cid > 0 && count < TotalCells; cid = cell[cid].NextCell, count++)
                {
                    // One nested cell, or one without flag 256, leaves the whole row as it is.
                    if (cell[cid].level > 0 || (cell[cid].flags & 256) == 0)
                        html = false;
                    total += cell[cid].FixWidth;
                }
                if (!html || total <= 0)
                    continue;

                // scaled to the window, laid out from the row's indent
                avail = draw.ScrToTwipsX(TerWinWidth) - TableRow[row].indent;
                x = TableRow[row].indent;
                count = 0;
                for (cid = TableRow[row].FirstCell; cid > 0 && count < TotalCells; cid = cell[cid].NextCell, count++)
                {
                    cell[cid].x = x;
                    // Scaled in proportion: FixWidth 3000 and 5000 (total 8000) with 6000 twips
                    // free give 2250 and 3750.
                    cell[cid].width = (avail > 0 && total > avail) ? draw.MulDiv(cell[cid].FixWidth, avail, total) : cell[cid].FixWidth;
                    x += cell[cid].width;
                }
            }

            // true in HTML mode even when no row changed.
            return true;
        }
    }
}
