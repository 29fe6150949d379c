// CDraw.Paint.cs - CDraw member functions (drawing related)
// 32-bit Version
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace CalvoTia.TE
{
    internal partial class CDraw : COp
    {
        /// <summary>
        /// Forwards the Tern argument to the COp base constructor and does nothing else.
        /// </summary>
        public CDraw(Tern Tern)
            : base(Tern)
        {
        }

        /// <summary>
        /// Handles a window paint event: drops nested calls, records the event's clip rectangle,
        /// swaps in a fresh window Graphics, and then hands the work to TerRepaint(false).
        /// </summary>
        internal bool RepaintTer(PaintEventArgs ev)
        {

            dm("RepaintTer");

            // PaintTer keeps InPainting true while it runs, so a paint event that arrives during a
            // paint is ignored and reported as handled.
            if (e.InPainting)
                return (true);

            // With no event argument, ClipRect keeps whatever value it already holds, and
            // TerRepaint still offsets it because OnWmPaint is set below.
            if (ev != null)
            {
                e.ClipRect = ToRect(ev.ClipRectangle);
            }

            // OnWmPaint tells TerRepaint to translate and clamp ClipRect and to build CurClipRgn.
            // PaintTer clears the flag at the end of each pass.
            e.OnWmPaint = true;
           Graphics gr = Graphics.FromHwnd(e.hTerWnd);
            // ApplyNewGr must run while the old TerGr is still alive. It finds fonts and OpGr
            // entries by comparing against the old e.TerGr reference, and it releases HDCs on that
            // old Graphics. Disposing it first would break the ReleaseHdc calls.
            if (e.TerGr != null)
            {
                ApplyNewGr(gr);
                e.TerGr.Dispose();
            }
            e.TerGr = gr;
            // Forces the ruler to be redrawn along with the text.
            e.RepaintRuler = true;

            // TerRepaint returns true on every path shown, so RepaintTer yields true either way.
            return (TerRepaint(false));

        }

        /// <summary>
        /// Some of the fonts may not actually be using the newly created
        /// gr (e.TerGr).  There appear to be three possibilities:
        ///  1) it may be using an FmFont
        ///  2) it may be using e.BufGr
        ///  3) it may be using e.TerGr
        /// In any case, the ones using e.TerGr need to be fixed.
        /// Likewise the opdcs need to be fixed.
        /// </summary>
        internal unsafe bool ApplyNewGr(Graphics gr)
        {
            int i;

            // Every in-use font still bound to the outgoing e.TerGr is moved to the new Graphics.
            // In PrintView the printer font at the same index is moved too, without checking what
            // it was bound to.
            for (i = 0; i < e.TotalFonts; i++)
            {
                if (e.TerFont[i].InUse && e.TerFont[i].gr == e.TerGr)
                {
                    e.TerFont[i].gr = gr;
                    if (e.TerArg.PrintView)
                        e.PrtFont[i].gr = gr;
                }
            }

            // OpGr entries tied to the outgoing Graphics give back any HDC they hold, on the same
            // Graphics that issued it. Their gr is then set to null rather than to the new
            // Graphics, so the next user must acquire it again.
            for (i = 0; i < e.TotalOpGrs; i++)
            {
                if (e.OpGr[i].gr == e.TerGr)
                {
                    if (e.OpGr[i].hDC != IntPtr.Zero)
                    {
                        e.OpGr[i].gr.ReleaseHdc(e.OpGr[i].hDC);
                        e.OpGr[i].hDC = IntPtr.Zero;
                    }
                    e.OpGr[i].gr = null;
                }
            }

            // There is no failure path, so the result is always true.
            return (true);
        }

        /// <summary>
        /// Recomputes the screen layout from the client rectangle and the window font metrics. It
        /// sets the visible size in characters and lines, the ruler band, the text window
        /// rectangle, the status bar height, the minimum scroll thumb, the toolbar bounds and frame
        /// 0's size. It then rebuilds the back buffer and resets the drawing transforms.
        /// </summary>
        internal bool GetWinDimension()
        {


            dm("GetWinDimension");

            // The old pixel width is kept so that a width change can trigger repagination in
            // fitted view at the end.
            int save_WinWidth = e.TerWinWidth;
            e.TerRect = ToRect(e.TerClientRectangle);


            /* use window font settings to calculate winheight
               and winwidth */
            int LineHeight = e.TerTextMet.tmHeight + e.TerTextMet.tmExternalLeading;
            // Clamping to 1 keeps the divisions below from dividing by zero when the metrics are
            // not yet set.
            if (LineHeight <= 0)
                LineHeight = 1;

            int AveCharWidth = e.TerTextMet.tmAveCharWidth;
            if (AveCharWidth <= 0)
                AveCharWidth = 1;


            int rh;
            // The ruler sits below the toolbar and is two ruler-font heights tall. For example, a
            // RulerFontHeight of 14 gives rh = 28 pixels, which is taken from the text height.
            if (e.TerArg.ruler)
            {
                e.RulerRect.top = e.TerRect.top + e.ToolBarHeight;
                e.RulerRect.bottom = e.RulerRect.top + 2 * e.RulerFontHeight;
                rh = e.RulerRect.bottom - e.RulerRect.top;
            }
            else
            {
                rh = 0;
            }


            // WinWidth is only recomputed when the real average width is positive; otherwise it
            // keeps its earlier value. Example: an 800-pixel client with 8-pixel characters gives
            // 800/8-1 = 99 columns.
            if (e.TerTextMet.tmAveCharWidth > 0)
            {
                e.WinWidth = (e.TerRect.right - e.TerRect.left) / AveCharWidth - 1;
            }
            // Example: a 600-pixel client, rh 28 and a 16-pixel line give (600-28)/16 = 35 lines.
            // A result of zero becomes 1.
            e.WinHeight = (e.TerRect.bottom - e.TerRect.top - rh) / LineHeight;
            if (e.WinHeight == 0)
                e.WinHeight = 1;
            if (e.WinWidth <= 0)
                e.WinWidth = 1;

            // With a border margin, the text window is inset by 75 twips on all four sides,
            // converted to pixels through TwipsToOrigScrX/Y. This branch needs a positive ScrResX;
            // otherwise the no-border branch is used.
            if (e.TerArg.BorderMargin && e.ScrResX > 0)
            {
                e.BorderMarg = 75;

                e.TerWinRect.left = e.TerRect.left + TwipsToOrigScrX(75);
                e.TerWinRect.right = e.TerRect.right - TwipsToOrigScrX(75);
                e.TerWinRect.top = e.TerRect.top + rh + e.ToolBarHeight + TwipsToOrigScrY(75);
                e.TerWinRect.bottom = e.TerRect.bottom - TwipsToOrigScrY(75);
            }
            else
            {
                // Without a border, the text window is the client rectangle with its top pushed
                // below the ruler and the toolbar.
                e.TerWinRect = e.TerRect;
                e.TerWinRect.top += rh + e.ToolBarHeight;
                e.BorderMarg = 0;
            }

            if (e.TerArg.ShowStatus)
                e.StatusBarHeight = e.StatusFontHeight + e.StatusLineWidth * 6;
            else
                e.StatusBarHeight = 0;

            e.TerWinRect.bottom -= e.StatusBarHeight;

            // The ruler always spans the full client width and is not inset by the border margin.
            e.RulerRect.left = e.TerRect.left;
            e.RulerRect.right = e.TerRect.right;



            // These pixel sizes drive frame 0, the background fill, the buffer blit and the
            // scroll-bar decision in PaintTer.
            e.TerWinWidth = e.TerWinRect.right - e.TerWinRect.left;
            e.TerWinHeight = e.TerWinRect.bottom - e.TerWinRect.top;


            // The thumb height is capped at half the track (the client height less both arrows)
            // and then stored in thousandths of the track. Example: 600 height with 17-pixel
            // arrows gives remain = 566, and a 17-pixel thumb gives about 30.
            int thmb = SystemInformation.VerticalScrollBarThumbHeight;
            int remain = (e.TerRect.bottom - e.TerRect.top - 2 * SystemInformation.VerticalScrollBarArrowHeight);
            if (thmb > (remain / 2))
                thmb = remain / 2;
            e.MinThumbHt = MulDiv(thmb,1000,remain );


            // Both toolbars share one placement: the top of the client area, full client width,
            // ToolBarHeight tall.
            if (e.TerTlb != null)
            {
                e.TerTlb.Location = new Point(e.TerRect.left, 0);
                e.TerTlb.Size = new Size(e.TerRect.right - e.TerRect.left,
                    e.ToolBarHeight);
            }
            if (e.PvTlb != null)
            {
                e.PvTlb.Location = new Point(e.TerRect.left, 0);
                e.PvTlb.Size = new Size(e.TerRect.right - e.TerRect.left,
                    e.ToolBarHeight);
            }

            // Frame 0 gets a nominal width of 9999 so that it never limits horizontal layout, and
            // it takes the text window's height.
            e.frame[0].width = e.frame[0].ScrWidth = 9999;
            e.frame[0].height = e.frame[0].ScrHeight = e.TerWinHeight;

            // ResetBufBM sizes the new buffer from TerRect, so it must run after TerRect was
            // refreshed above.
            ResetBufBM();

            // On the window Graphics, document coordinates are shifted so that the window origin
            // lands at the text window's top-left corner. Example: TerWinOrgY 500 and
            // TerWinRect.top 40 put document y = 500 at screen y = 40.
            if (e.UseWin)
            {
                /* terrect not terwinorg */
                e.TerGr.ResetTransform();
               e.TerGr.TranslateTransform(-(e.TerWinOrgX) + e.TerWinRect.left,
                    -(e.TerWinOrgY) + e.TerWinRect.top);
            }


            // The buffer Graphics subtracts only the origin, with no TerWinRect offset, so the
            // document point (TerWinOrgX, TerWinOrgY) maps to buffer (0, 0).
            if (e.BufGr != null)
            {
                e.BufGr.ResetTransform();
                e.BufGr.TranslateTransform(-e.TerWinOrgX, -e.TerWinOrgY);
                /* terrect not terwinorg */
            }

            // A tiled background picture is resized to the new text window dimensions.
            if (e.BkPictId != 0 && e.BkPictFlag == TiledBkPict)
            {
                SetPictSize(e.BkPictId, e.TerWinHeight, e.TerWinWidth, true);
            }
            // The check on save_WinWidth > 0 skips repagination on the first sizing, when no
            // earlier width existed.
            if (e.TerArg.FittedView && e.TerWinWidth != save_WinWidth
                && save_WinWidth > 0)
                RequestPagination(true);

            return (true);
        }

        /// <summary>
        /// Paints straight through PaintTer. It skips TerRepaint's dimension recompute, clip-region
        /// setup, border, status and toolbar handling.
        /// </summary>
        public bool TerQuickRepaint()
        {
            dm("TerQuickRepaint");

            /* in case message comes early */
            if (e.IsHandleCreated == false)
                e.TerCreateControl();

            PaintTer();

            return (true);
        }

        /// <summary>
        /// In WIndows.Forms the message processing continues until *after*
        /// TerRepaint returns.  So it is better to not allow a nested
        /// call.  Therefore we will usually just "queue" the repaint
        /// message.
        /// </summary>
        public bool TerRepaint(bool ClearBackground)
        {
            // Repaints the control: it recomputes the layout, turns the paint event's clip
            // rectangle into a clip region, and runs PaintTer. It then updates the status bar and
            // toolbars and notifies the parent of HTML size changes.
            dm("TerRepaint");
            int save_width, save_height;
            bool save_OnWmPaint;
            int save_RepageBeginLine;

            /* in case message comes early */
            if (e.IsHandleCreated == false)
                e.TerCreateControl();


            // OF_RTFORGR stays set for the whole repaint and is cleared at the end together with
            // OF_SCHGR.
            e.TerOpFlags |= OF_RTFORGR;

            // These values are captured before GetWinDimension changes them, so that the later
            // comparisons detect a resize caused by this repaint.
            save_OnWmPaint = e.OnWmPaint;
            save_width = e.TerWinWidth;
            save_height = e.TerWinHeight;

            /* we will create new bk, so get rid of this one */
            if (e.BkPictBM != null)
                DisposeBkPictBM();

            // Released fonts are rebuilt on the current window Graphics before any measuring or
            // drawing.
            if (e.FontsReleased)
                RecreateFonts(e.TerGr);

            // The shift uses the text window rectangle from before GetWinDimension runs. Example:
            // TerWinOrgX 100 and TerWinRect.left 10 shift every x by -90, so a clip from 50 to 300
            // becomes -40 to 210.
            if (e.OnWmPaint)
            {
                e.ClipRect.left += (-e.TerWinOrgX + e.TerWinRect.left);
                e.ClipRect.right += (-e.TerWinOrgX + e.TerWinRect.left);
                e.ClipRect.top += (-e.TerWinOrgY + e.TerWinRect.top);
                e.ClipRect.bottom += (-e.TerWinOrgY + e.TerWinRect.top);
            }

            // This second copy of the width is used only for the HTML-mode width test below.
            int save_wd = e.TerWinWidth;

            // The layout and the back buffer are rebuilt on every full repaint, not only on
            // resize.
            GetWinDimension();

            /* need to draw non-client areas too */
            if (ClearBackground || e.RedrawBorder)
                TerDrawBorder();

            // In HTML mode a width change reflows the content. Tables are readjusted and the
            // document repaginated only when more than one cell exists, and picture widths are
            // adjusted only when more than one font entry exists.
            if (e.HtmlMode && e.TerWinWidth != save_wd)
            {
                if (e.TotalCells > 1)
                    e.TerAdjustHtmlTable();
                AdjustHtmlRulerWidth();
                if (e.TotalFonts > 1)
                    AdjustHtmlPictWidth();
                if (e.TotalCells > 1)
                    RequestPagination(true);
            }

            // If the window shrank below the cursor row, the cursor is kept on the last visible
            // row. Example: WinHeight 20, CurRow 25 and CurLine 100 give CurRow 19 and BeginLine
            // 81.
            if (e.CurRow >= e.WinHeight)
            {
                e.CurRow = e.WinHeight - 1;
                e.BeginLine = e.CurLine - e.CurRow;
            }


            // Each edge of the clip rectangle is clamped into the text window, and an inverted
            // pair collapses to zero size. Example: -40 to 210 inside a window spanning 10 to 500
            // becomes 10 to 210.
            if (e.OnWmPaint)
            {

                if (e.ClipRect.left < e.TerWinRect.left)
                    e.ClipRect.left = e.TerWinRect.left;
                if (e.ClipRect.right > e.TerWinRect.right)
                    e.ClipRect.right = e.TerWinRect.right;
                if (e.ClipRect.left > e.ClipRect.right)
                    e.ClipRect.left = e.ClipRect.right;

                if (e.ClipRect.top < e.TerWinRect.top)
                    e.ClipRect.top = e.TerWinRect.top;
                if (e.ClipRect.bottom > e.TerWinRect.bottom)
                    e.ClipRect.bottom = e.TerWinRect.bottom;
                if (e.ClipRect.top > e.ClipRect.bottom)
                    e.ClipRect.top = e.ClipRect.bottom;

                if (e.InPrintPreview == false)
                    e.CurClipRgn = new Region(
                        new Rectangle(e.ClipRect.left, e.ClipRect.top,
                        e.ClipRect.right - e.ClipRect.left,
                        e.ClipRect.bottom - e.ClipRect.top));
            }

            // The text map is discarded before painting. RepageBeginLine is saved because
            // RepageLayout runs inside PaintTer and would otherwise keep extending the range of
            // lines to repage.
            DeleteTextMap(true);
            save_RepageBeginLine = e.RepageBeginLine;
            // A background clear also forces the ruler to be drawn again.
            if (ClearBackground)
            {
               e.RepaintRuler = true;
               e.RulerPending = true;
            }
            PaintTer();
            /* RepageLayout() is during PaintTer().  Don't let it
            cause accumulation of repage lines. */
            if (e.HtmlMode && e.TotalCells > 1)
                e.RepageBeginLine = save_RepageBeginLine;

            if (e.TerArg.ShowStatus)
                DisplayStatus();

            // The toolbars are invalidated after a background clear, a width change, or a repaint
            // that came from a paint message.
            if (ClearBackground
                || e.TerWinWidth != save_width || save_OnWmPaint)
            {
                if (e.TerTlb != null)
                    e.TerTlb.Invalidate();
                if (e.PvTlb != null)
                    e.PvTlb.Invalidate();
            }

            // In HTML mode the parent receives TER_HTML_SIZE, with the window handle as its
            // argument, whenever the text window's pixel size changed.
            if (e.HtmlMode)
            {
                if (e.TerWinWidth != save_width || e.TerWinHeight != save_height)
                    e.SendMessageToParent(TER_HTML_SIZE, (int)e.hTerWnd, 0, false);
            }

            // Both operation flags are cleared before returning, and the result is always true.
            ResetTerOpFlag(OF_RTFORGR | OF_SCHGR);

            return (true);
        }

        /// <summary>
        /// Tears down the old back buffer: the GDI+ Bitmap and Graphics, the GDI bitmap, and the
        /// buffer DC unless double buffering keeps it. Under TER_DOUBLE_BUFFERED it creates a new
        /// bitmap sized to TerRect and selects a GDI copy into hBufDC. It then fills the buffer
        /// with the page color.
        /// </summary>
        internal unsafe bool ResetBufBM()
        {
            Color bkColor;
            int i;

            dm("ResetBufBM");

            // Any OpGr entry that borrowed an HDC from BufGr must return it on BufGr before BufGr
            // is disposed, and that entry is then unbound.
            if (e.BufGr != null)
            {
                /* before any changes in address of BufGr, causing a memory
                   integrity assert */
                for (i = 0; i < e.TotalOpGrs; i++)
                {
                    if (e.OpGr[i].gr == e.BufGr)
                    {
                        if (e.OpGr[i].hDC != IntPtr.Zero)
                        {
                            e.OpGr[i].gr.ReleaseHdc(e.OpGr[i].hDC);
                            e.OpGr[i].hDC = IntPtr.Zero;
                        }
                        e.OpGr[i].gr = null;
                    }
                }
                e.BufGr.Dispose();
                e.BufBM.Dispose();
                e.BufGr = null;
                e.BufBM = e.OrigBufBM = null;
            }

            // The original bitmap is put back into hBufDC before the buffer bitmap is deleted,
            // because GDI does not delete a bitmap while it is selected into a DC.
            Win32.SelectObject(e.hBufDC, e.hOldBufBM);
            Win32.DeleteObject(e.hBufBM);
            e.hBufBM = IntPtr.Zero;
            // When double buffering is on, the buffer DC is kept and reused for the new bitmap;
            // otherwise it is deleted as well.
            if (e.hBufDC != IntPtr.Zero && ((uint)e.TerFlags & TER_DOUBLE_BUFFERED) == 0)
            {
                Win32.DeleteDC(e.hBufDC);
                e.hBufDC = IntPtr.Zero;
            }

            /* this is a strange case; may just be temporary to indicate that
            we should make a bitmap if the bitmap is NULL even if
            TER_BITMAP is false */
            if (((uint)e.TerFlags & TER_DOUBLE_BUFFERED) == 0)
            {
                // Without double buffering, BufGr stays null, so PaintTer draws directly on the
                // window Graphics.
                return (true);
            }

            // Both sides are one pixel larger than TerRect. Example: a TerRect of 0..800 by 0..600
            // gives an 801×601 bitmap.
            e.BufBM = new Bitmap(e.TerRect.right - e.TerRect.left + 1,
                        e.TerRect.bottom - e.TerRect.top + 1, e.TerGr);
            if ((e.BufGr = Graphics.FromImage(e.BufBM)) == null)
                return (false);

            // GetHbitmap makes a separate GDI bitmap from the current Bitmap content. That bitmap
            // is selected into hBufDC, which BlastToScreen copies from, and the displaced bitmap
            // is kept in hOldBufBM so it can be restored later.
            e.hBufBM = e.BufBM.GetHbitmap();
            e.hOldBufBM = Win32.SelectObject(e.hBufDC, e.hBufBM);

            // SetBkColor returns the previous background color, which is restored after an opaque,
            // text-less ExtTextOut fills TerRect with the page color.
            bkColor = SetBkColor(e.BufGr, PageColor());
            /* erase the background */
            OurExtTextOut(e.BufGr, 0, 0, ETO_OPAQUE, e.TerRect, null, 0, null);

            SetBkColor(e.BufGr, bkColor);

            return (true);
        }

    /// <summary>
    /// Rebuilds only the GDI+ side of the back buffer, the Bitmap and its Graphics, and erases it
    /// to the page color. It leaves hBufDC and hBufBM untouched. It logs under the same name as
    /// ResetBufBM.
    /// </summary>
    internal unsafe bool OldResetBufBM()
        {
            Color bkColor;
            int i;

            dm("ResetBufBM");

            if (e.BufGr != null)
            {
                /* before any changes in address of BufGr, causing a memory
                   integrity assert */
                for (i = 0; i < e.TotalOpGrs; i++)
                {
                    if (e.OpGr[i].gr == e.BufGr)
                    {
                        if (e.OpGr[i].hDC != IntPtr.Zero)
                        {
                            e.OpGr[i].gr.ReleaseHdc(e.OpGr[i].hDC);
                            e.OpGr[i].hDC = IntPtr.Zero;
                        }
                        e.OpGr[i].gr = null;
                    }
                }
                e.BufGr.Dispose();
                e.BufBM.Dispose();
                e.BufGr = null;
                e.BufBM = e.OrigBufBM = null;
            }

            /* this is a strange case; may just be temporary to indicate that
            we should make a bitmap if the bitmap is NULL even if
            TER_BITMAP is false */
            if (((uint)e.TerFlags & TER_DOUBLE_BUFFERED) == 0)
            {
                return (true);
            }

            e.BufBM = new Bitmap(e.TerRect.right - e.TerRect.left + 1,
                        e.TerRect.bottom - e.TerRect.top + 1, e.TerGr);
            if ((e.BufGr = Graphics.FromImage(e.BufBM)) == null)
                return (false);

           bkColor = SetBkColor(e.BufGr, PageColor());
            /* erase the background */
            OurExtTextOut(e.BufGr, 0, 0, ETO_OPAQUE, e.TerRect, null, 0, null);

            SetBkColor(e.BufGr, bkColor);

            return (true);
        }
        /// <summary>
        /// Draws the document into the back buffer when one exists, otherwise onto the window. It
        /// wraps the visible lines, paints rows or frames according to PaintFlag, and copies the
        /// result to the screen. It then refreshes the caret, ruler and scroll bars. In non-page
        /// mode it repeats passes, advancing BeginLine by one each time, until the cursor line is
        /// on screen. It finally fires the post-paint event.
        /// </summary>
        internal bool PaintTer()
        {
            dm("PaintTer");
            int save_PaintFlag, save, MaxLinesHere, i;
            MSG msg;
           Graphics dc;
            /* debugging */
            long[] dt = new long[100];
            // totaldt indexes dt, which receives a tick timestamp after each stage of a pass and
            // restarts at zero on each pass.
            int totaldt = 0;

            // All drawing in a pass goes to the buffer Graphics when it exists, and only otherwise
            // to the window Graphics.
            dc = (e.BufGr != null) ? e.BufGr : e.TerGr;

            // The buffer's HDC is acquired here, before the early return for disabled painting.
            if (e.BufGr != null)
                GetOpDC(e.BufGr);

            // Both the disabled state and the suspend flag return true without touching
            // InPainting.
            if (e.PaintEnabled == false || ((e.TerFlags4 & TF4_SUSPEND_PAINT) != 0))
                return (true);

            // InPainting makes RepaintTer ignore nested paint events. It is cleared on both exits,
            // after print preview and at the end.
            e.InPainting = true;
            if (e.InPrintPreview)
            {
                PaintPrintPreview();
                e.InPainting = false;	/* no longer in painting */
                return (true);
            }

            // A highlight that refers to rows beyond the last line is dropped.
            if (e.HilightBegRow >= e.TotalLines || e.HilightEndRow >= e.TotalLines)
                e.HilightType = (int)HilightEnums.HILIGHT_NORMAL;


            if (e.FontsReleased)
                RecreateFonts(e.TerGr);

            // A pending initial background bitmap is pasted once as a picture and then consumed. A
            // nonzero picture id becomes the background picture, and the text map is discarded.
            if (e.InitBkBM != null)
            {
                int bkid = e.TerPastePicture("", e.InitBkBM, 0, 0,false);
                e.InitBkBM = null;      
                if (bkid != 0)
                    e.TerSetBkPictId(bkid, 1, false);

                DeleteTextMap(true);
            }

            // A paint flagged as possibly missing background becomes a full paint whenever the
            // page-break-showing state disagrees with whether the current line is a page break.
            if ((e.PaintFlag & PAINT_MAY_NOT_HAVE_BK) != 0)
            {
                if (e.PageBreakShowing && !LineInfo(e.CurLine, LI_PGBREAK))
                    e.PaintFlag = PAINT_NON_SPECIAL;
                if (!e.PageBreakShowing && LineInfo(e.CurLine, LI_PGBREAK))
                    e.PaintFlag = PAINT_NON_SPECIAL;
            }
            // PAINT_ALL_NO_BK discards the whole text map and then proceeds as a normal full
            // paint. A full paint over a background picture without a usable text map calls
            // DeleteTextMap(false) instead.
            if (e.PaintFlag == PAINT_ALL_NO_BK)
            {
                DeleteTextMap(true);
            }
            else if (e.BkPictId != 0 && e.PaintFlag == PAINT_NON_SPECIAL
                && !e.UseTextMap)
            {
                DeleteTextMap(false);
            }
            if (e.PaintFlag == PAINT_ALL_NO_BK)
                e.PaintFlag = PAINT_NON_SPECIAL;

            if (e.PosPageHdrFtr)
            {
                // With PaintEnabled false, any PaintTer call reached from ReposPageHdrFtr returns
                // at once instead of recursing.
                e.PaintEnabled = false;	/* dont recurse */
                ReposPageHdrFtr(false);
                e.PaintEnabled = true;
            }


            AdjustHiddenPos();

            // Each pass wraps, paints, copies to the screen and updates the ruler and scroll bars.
            // Only the non-page-mode test at the end of a pass can start another pass.
            while (true)
            {
                totaldt = 0;        /* the timings of this pass */
                save_PaintFlag = e.PaintFlag;
                // Ten lines beyond the window height are wrapped, as margin for deleted lines.
                MaxLinesHere = e.WinHeight + 10;
                /* extra for deleted lines */

                if (e.TerArg.PageMode)
                {
                    // In page mode, painting starts from the line at the frame's x position and
                    // the current vertical origin, with a 20-line margin.
                    if (((e.CurFrame = GetFrame(e.CurLine))) >= 0)
                    {
                        MaxLinesHere = e.WinHeight + 20;
                        e.BeginLine = UnitsToLine(e.frame[e.CurFrame].x, e.TerWinOrgY);


                        /* in case of changes above or below page border
                           when above top margin */
                        if (e.CurLine < e.BeginLine)
                        {
                            e.BeginLine = e.PageInfo[e.CurPage].FirstLine;
                            if (e.CurLine < e.BeginLine)
                                e.BeginLine = e.CurLine;
                        }

                        // For a floating-anchor frame, painting starts early enough to include the
                        // frame's first screen line, if that line is valid.
                        if (((uint)e.frame[e.CurFrame].flags & FF_FLTANCHOR) != 0 &&
                            e.frame[e.CurFrame].ScrFirstLine < e.BeginLine
                            && e.frame[e.CurFrame].ScrFirstLine >= 0)
                            e.BeginLine = e.frame[e.CurFrame].ScrFirstLine;

                        if ((((uint)e.PfmtId[e.text[e.BeginLine].pfmt].flags & PAGE_HDR_FTR) != 0) !=
                            (((uint)e.PfmtId[e.text[e.CurLine].pfmt].flags & PAGE_HDR_FTR) != 0))
                        {
                            // When exactly one of BeginLine and CurLine is in a header or footer,
                            // painting starts at the cursor line instead.
                            e.BeginLine = e.CurLine;
                            /* patch for scr page 1 on 1 */
                            if (0 == ((uint)e.PfmtId[e.text[e.CurLine].pfmt].flags & PAGE_HDR_FTR)
                                && e.BeginLine >= e.PageInfo[e.CurPage].FirstLine &&
                                e.BeginLine <= e.PageInfo[e.CurPage].FirstLine)
                                e.BeginLine = e.PageInfo[e.CurPage].FirstLine;
                        }


                        // Wrapping the whole document covers the current page exactly. Example:
                        // page first lines of 120 and 180 give MaxLinesHere = 60, and on the last
                        // page the range runs to TotalLines.
                        if (e.WrapFlag == WRAP_WHOLE_DOC)
                        {
                            e.BeginLine = e.PageInfo[e.CurPage].FirstLine;
                            if (e.CurPage == (e.TotalPages - 1))
                                MaxLinesHere = e.TotalLines - e.BeginLine;
                            else
                                MaxLinesHere = e.PageInfo[e.CurPage + 1].FirstLine
                                    - e.BeginLine;
                        }
                    }
                }
                dt[totaldt] = DateTime.Now.Ticks;
                totaldt++;

                // Wrapping needs word wrap, a wrap mode other than WRAP_NONE, and bit 0 of
                // TerOpFlags2 clear. Outside a command, a WM_CHAR waiting in the queue defers the
                // wrap by setting WrapPending.
                if (e.TerArg.WordWrap && e.WrapFlag != WRAP_NONE
                    && 0 == ((uint)e.TerOpFlags2 & 1))
                {
                    if (e.CommandId > 0
                            || PeekMessage(out msg, e.hTerWnd, WM_CHAR, WM_CHAR, 2) == false)
                            WordWrap(e.BeginLine, MaxLinesHere);
                    else
                        e.WrapPending = true;

                }
                dt[totaldt] = DateTime.Now.Ticks;
                totaldt++;

                // A leftover scroll bitmap forces a full paint and is then disposed.
                if (e.ScrollBM != null)
                    e.PaintFlag = PAINT_NON_SPECIAL;

                if (e.ScrollBM != null)
                    e.ScrollBM.Dispose();
                e.ScrollBM = null;

                // The cursor is clamped to a valid line and, under word wrap, to the last
                // character of that line. An empty line gives len - 1 = -1, which the next check
                // turns into 0.
                if (e.CurLine >= e.TotalLines)
                    e.CurLine = e.TotalLines - 1;
                if (e.TerArg.WordWrap && e.CurCol >= e.text[e.CurLine].len)
                    e.CurCol = e.text[e.CurLine].len - 1;
                if (e.CurCol < 0)
                    e.CurCol = 0;

                HorScrollCheck();

                // Moving onto another page forces a full repaint and a previous-paragraph wrap on
                // the next operation.
                save = e.CurPage;
                e.CurPage = GetCurPage(e.CurLine);
                if (e.CurPage != save)
                {
                    e.WrapFlag = WRAP_PREV_P;
                    e.PaintFlag = PAINT_NON_SPECIAL;
                }
                if (e.CurCol < 0)
                    e.CurCol = 0;


                // Non-page mode scrolls so that the cursor is on the last row. Example: WinHeight
                // 20 and CurLine 50 with CurRow 20 give BeginLine 31. This is skipped when the
                // whole document fits in the window.
                if (e.TerArg.PageMode == false)
                {
                    if (e.CurRow >= e.WinHeight &&
                        DocFitsInWindow() == false)
                    {
                        e.BeginLine = e.CurLine - (e.WinHeight - 1);

                        if (e.BeginLine < 0)
                            e.BeginLine = 0;

                        e.PaintFlag = PAINT_NON_SPECIAL;
                    }
                    if (e.BeginLine < 0)
                        e.BeginLine = 0;


                    // A negative row means the cursor lies above the window, so the window is
                    // scrolled to start at the cursor line.
                    e.CurRow = e.CurLine - e.BeginLine;
                    if (e.CurRow < 0)
                    {
                        e.BeginLine = e.CurLine;
                        e.CurRow = 0;
                        e.PaintFlag = PAINT_NON_SPECIAL;
                    }
                }

                // The pixel offset WinYOffset is kept only while the top line is still the line it
                // was recorded for.
                if (e.BeginLine != e.WinYOffsetLine)
                    e.WinYOffsetLine = -1;
                if (e.WinYOffsetLine == -1)
                    e.WinYOffset = 0;

                // A stretched highlight is re-synchronised unless it is a table selection within
                // one table, and it always forces a full paint.
                if (e.HilightType != (int)HilightEnums.HILIGHT_NORMAL && e.StretchHilight)
                {
                    if (e.TblSelCursShowing == false ||
                        InSameTable(e.text[e.HilightBegRow].cid, e.text[e.HilightEndRow].cid) == false)
                        SyncHilight();
                    if (e.PaintFlag != PAINT_NON_SPECIAL)
                        e.PaintFlag = PAINT_NON_SPECIAL;
                }

                // A non-stretched highlight with equal start and end positions is empty, so it is
                // turned off.
                if (e.HilightType != (int)HilightEnums.HILIGHT_NORMAL && e.StretchHilight == false &&
                    e.HilightBegRow == e.HilightEndRow
                    && e.HilightBegCol == e.HilightEndCol)
                    e.HilightType = (int)HilightEnums.HILIGHT_NORMAL;

                // Non-page mode uses frame 0 as a single frame that covers every line, starting on
                // screen at BeginLine.
                if (e.TerArg.PageMode == false)
                {
                    e.CurFrame = 0;
                    e.frame[e.CurFrame].ScrFirstLine = e.BeginLine;
                    e.frame[e.CurFrame].PageFirstLine = 0;
                    e.frame[e.CurFrame].PageLastLine = e.TotalLines - 1;
                    e.frame[e.CurFrame].level = 0;
                }

                // A highlighted picture or frame-tab selection forces a full paint, and its drag
                // outline is drawn before the drag objects are deleted.
                if (e.PictureHilighted)
                {
                    e.PaintFlag = PAINT_NON_SPECIAL;
                    DrawDragPictRect();
                }
                if (e.FrameTabsHilighted)
                {
                    e.PaintFlag = PAINT_NON_SPECIAL;
                    DrawDragFrameTabs();
                }
                DeleteDragObjects(DRAG_FRAME_TEXT, DRAG_FRAME_TEXT | DRAG_PICTURE
                    | DRAG_FRAME_CURSOR);


                // A pending spell check turns a partial paint into a full one unless a word is
                // being edited, and any full paint clears SpellPending.
                if (e.PaintFlag < PAINT_NON_SPECIAL && e.SpellPending &&
                    !WordBeingEdited())
                   e.PaintFlag = PAINT_NON_SPECIAL;
                if (e.PaintFlag >= PAINT_NON_SPECIAL)
                    e.SpellPending = false;

                // Before a full paint, the flag bits given by 88 are cleared on every in-use
                // picture-object font. The hide test after drawing reads these flags again.
                if (e.PaintFlag >= PAINT_NON_SPECIAL)
                    for (i = 0; i < e.TotalFonts; i++)
                    {
                        if (e.TerFont[i].InUse && 0 != ((uint)e.TerFont[i].style & tc.WF_PICT_OBJ))
                           tc.ResetUintFlag(ref e.TerFont[i].flags, 88);

                    }
                e.RepaintNo++;

                // A DirtyRect.left of -1 marks that no dirty area has been recorded yet.
                // BlastToScreen copies only DirtyRect for one-line paints.
                e.DirtyRect.left = -1;		/* no dirty rectangle yet */
                if (e.PaintFlag >= PAINT_NON_SPECIAL)
                    e.PageBreakShowing = false;


                // A full paint into the buffer with no background picture fills the text area, in
                // document coordinates, with the page color once. DrawBknd is then cleared so that
                // later drawing can skip per-item background fills.
                e.DrawBknd = true;
                if (e.PaintFlag == PAINT_NON_SPECIAL
                    && e.BkPictId == 0 && dc == e.BufGr)
                {
                    RECT epr;
                    SetRect(out epr, e.TerWinOrgX, e.TerWinOrgY,
                        e.TerWinOrgX + e.TerWinWidth,
                        e.TerWinOrgY + e.TerWinHeight);

                    Color bkColor = SetBkColor(dc, PageColor());
                    OurExtTextOut(dc, 0, 0, ETO_OPAQUE,
                        epr, null, 0, null);
                    SetBkColor(dc, bkColor);
                    e.DrawBknd = false;
                }
                else
                {
                    ClearScrForXparentWrite(dc);
                }

                e.TotalHlSegs = 0;
                e.TotalPendPicts = 0;
                e.CloseDC = false;

                dt[totaldt] = DateTime.Now.Ticks;
                totaldt++;

                // Page mode paints only the cursor line for one-line or page-break paints, unless
                // its row height plus spacing no longer matches the screen line height, or
                // TF2_DONOT_REPAINT_ROWLINE is set. Example: a 16-pixel row with 4 pixels of
                // spacing against an 18-pixel screen line forces a full frame paint.
                if (e.TerArg.PageMode)
                {
                    if (e.PaintFlag == PAINT_ONE_LINE || e.PaintFlag ==
                        PAINT_W_PAGE_BREAK)
                    {
                        bool fitRowLine = (((uint)e.TerFlags2 & TF2_DONOT_REPAINT_ROWLINE) != 0);
                        if (fitRowLine == false)
                        {
                            /* this whole thing should conform to PaintRows! */
                            int lh = GetRowHeight(e.CurLine);
                            int half, full;
                            GetLineSpacing(e.CurLine, lh, out half, out full, true);
                            lh += (half + full);
                            if (ScrLineHeight(e.CurLine,false) != lh)
                                fitRowLine = true;
                        }
                        if (fitRowLine)
                        {
                            e.PaintFlag = PAINT_NON_SPECIAL;
                            e.WrapFlag = WRAP_PREV_P;
                            ClearScrForXparentWrite(dc);
                            PaintFrames(dc, -1);
                        }
                        else
                            PaintFrames(dc, e.CurLine);
                    }
                    else if (e.PaintFlag == PAINT_W_PARTIALS || e.PaintFlag
                        == PAINT_NON_SPECIAL)
                        PaintFrames(dc, -1);
                }
                else
                {
                    // The caret is hidden while rows are drawn and shown again after the blit, and
                    // only when UseWin is set.
                    if (e.CaretEnabled && !e.CaretHidden)
                        HideCaret(e.hTerWnd);


                    TerSetClipRgn();

                    // A one-line paint is widened to a partial paint when the line's height
                    // differs from its row height, so that the rows below are redrawn too.
                    if (e.PaintFlag == PAINT_ONE_LINE)
                    {
                        int dum;
                        if (GetLineHeight(e.CurLine, out dum, out tc.SkipInt) !=
                            GetRowHeight(e.CurLine))
                            e.PaintFlag = PAINT_W_PARTIALS;
                        else
                            PaintRows(dc, e.CurRow, e.CurRow);
                    }

                    // Partial paints start one row above the cursor, and 9999 serves as an upper
                    // bound that covers every remaining row.
                    if (e.PaintFlag == PAINT_W_PARTIALS)
                    {
                        PaintRows(dc, e.CurRow - 1, 9999);
                    }
                    else if (e.PaintFlag == PAINT_NON_SPECIAL)
                    {
                      PaintRows(dc, 0, 9999);
                    }
                }
                dt[totaldt] = DateTime.Now.Ticks;
                totaldt++;

                /* disable possible final CDC destructor mischief */
                e.CloseDC = true;

                // Both HDCs are released before DrawHlSegs and the other GDI+ drawing that
                // follows, because a Graphics cannot draw while its HDC is checked out.
                ReleaseOpDC(e.TerGr);
                ReleaseOpDC(e.BufGr);


                dt[totaldt] = DateTime.Now.Ticks;
                totaldt++;

                HideCtls();

                e.DrawBknd = true;			/* moved here */
                if (e.TotalHlSegs > 0)
                    DrawHlSegs(e.BufGr);

                // After a full paint, embedded controls that were not drawn in this pass, judged
                // by the font flag tests, are hidden. If any was visible, the window is validated
                // and the clip region is re-applied.
                if (e.PaintFlag >= PAINT_NON_SPECIAL)
                {
                    bool hid = false;
                    for (i = 0; i < e.TotalFonts; i++)
                    {
                        if (e.TerFont[i].InUse
                            && 0 != ((uint)e.TerFont[i].style & tc.WF_PICT_OBJ)
                            && 0 == ((uint)e.TerFont[i].flags & 24)
                            && 0 != ((uint)e.TerFont[i].flags & 4)
                            && HideControl(i)) /* TRUE if currently visible */
                            hid = true;
                    }
                    if (hid)
                    {
                        e.Validate();
                        TerSetClipRgn();
                    }
                }
                
                if (e.WheelShowing)
                    DrawWheel(dc);


                dt[totaldt] = DateTime.Now.Ticks;
                totaldt++;

                // With a buffer and UseWin, the buffer is copied to the window and the child
                // controls are copied as well. When tc.disable is set outside design mode, a
                // notice is drawn over the text area instead.
                if (e.BufGr != null && e.UseWin)
                {
                    string expiredMsg;
                    if (!tc.disable || e.InDesignMode())  {
                        BlastToScreen();
                        CopyControls();
                    } else if (tc.disable) {
                        expiredMsg = "EVALUATION EXPIRED!  TO PURCHASE, PLEASE VISIT:  WWW.VENDOR.EXAMPLE";
                        e.TerGr.FillRectangle(Brushes.White, new Rectangle(e.TerWinOrgX,e.TerWinOrgY,e.TerWinWidth,e.TerWinHeight));
                        e.TerGr.DrawString(expiredMsg, e.TerFont[0].font, Brushes.Black, new PointF (e.TerWinOrgX, e.TerWinOrgY + e.TerWinHeight / 2));
                    }
                }

                dt[totaldt] = DateTime.Now.Ticks;
                totaldt++;

               DisplayStatusInfo();

                TerResetClipRgn();

                // This restores the caret hidden before row painting.
                if (e.CaretEnabled && !e.CaretHidden && e.UseWin)
                    ShowCaret(e.hTerWnd);

                /* ruler stuff */
                if (e.RulerPending || e.RulerSection != GetSection(e.CurLine)
                    || e.RulerLineX != e.text[e.CurLine].x
                    || PAINT_NON_SPECIAL == save_PaintFlag)
                    DrawRuler(true);

                if (e.TerArg.ShowHorBar || e.TerArg.ShowVerBar)
                    SetScrollBars();
                OurSetCaretPos();
                // Areas outside the text that drawing spilled into are redrawn, and BorderSpill is
                // reset below.
                if (e.BorderSpill != 0)
                    RedrawNonText(e.BorderSpill);

                /* set painter for particular repositioning code */
                e.PaintFlag = PAINT_NON_SPECIAL;
                // These values make the next paint a full paint with a previous-paragraph wrap.
                // They also record the cursor position that the repositioning code compares
                // against.
                e.WrapFlag = WRAP_PREV_P;
                e.UseTextMap = true;
                e.PrevCursLine = e.CurLine;
                e.PrevCursCol = e.CurCol;
                e.PrevCursLineY = e.CurLineY + e.TerWinOrgY;
                e.PrevCursPage = e.CurPage;
                e.CursDirection = 0;
                // This disposes the clip region that TerRepaint built for this paint.
                if (e.CurClipRgn != null)
                    e.CurClipRgn.Dispose();
                e.CurClipRgn = null;
                e.BorderSpill = 0;

                // Each pass increments UndoRef unless TF5_DONOT_COUNT_PAINTS is set.
                if ((e.TerFlags5 & TF5_DONOT_COUNT_PAINTS) == 0)
                    ++e.UndoRef;	/* invalidate saved undo lines */

                e.FirstPalette = true;
                e.PageBoxShowing = false;

                e.OnWmPaint = false;
                e.PaintId++;

                if (e.HilightType != (int)HilightEnums.HILIGHT_COL
                    || e.StretchHilight == false)
                    e.HilightAtCurPos = false;
                // Example: ScrLastLine 40, CurLine 42 and BeginLine 22 set BeginLine to 23 and run
                // another full pass. This repeats until the cursor line is on screen or BeginLine
                // reaches CurLine.
                if (e.TerArg.PageMode == false && e.CurLine > (e.frame[0].ScrLastLine)
                    && e.BeginLine < e.CurLine)
                    e.BeginLine++;
                else
                    break;
            }

            // The vertical bar is needed unless everything is visible. If both the first and the
            // page-mode test run, the page-mode result is the one applied.
            if (((uint)e.TerFlags & TF_SCROLL_BARS_VIS) != 0)
            {
                bool NeedVerBar;
                bool OldShowVerBar;

                NeedVerBar = false;
                OldShowVerBar = e.TerArg.ShowVerBar;
                if (e.TerArg.WordWrap == false ||
                    e.TerArg.PageMode == false)
                {
                    NeedVerBar = !((e.BeginLine == 0) &&
                        (e.frame[0].ScrLastLine + 1 == e.TotalLines));
                    EnableVScrollBar(NeedVerBar);
                }

                // Page mode needs the bar unless the view is at the top, there is a single page,
                // and the summed page heights fit in the window.
                if (e.TerArg.PageMode)
                {
                    NeedVerBar = !((e.TerWinOrgY <= 0) &&
                        (e.TotalPages <= 1) &&
                         (SumPageScrHeight(0, e.TotalPages) <= e.TerWinHeight));
                    EnableVScrollBar(NeedVerBar);
                }
                else if (e.TerArg.FittedView)
                {
                    NeedVerBar = !((e.TerWinOrgY <= 0) &&
                        (e.TotalPages <= 1) &&
                        (e.CurTextHeight <= e.TerWinHeight));
                    EnableVScrollBar(NeedVerBar);
                }


                // A bar that has just become visible gets its range set through SetScrollBars.
                if (NeedVerBar && OldShowVerBar == false && e.TerArg.ShowVerBar)
                    SetScrollBars();
            }

            e.InPainting = false;	/* no longer in painting */

            // Post-paint listeners run after InPainting is cleared, so they may trigger a new
            // paint.
            e.FirePostPaint(e, e.TerGr);

            return (true);
        }
        /// <summary>
        /// Renders each queued picture into a temporary bitmap, repeated count times side by side.
        /// Non-control pictures are then copied into the buffer DC at their recorded position
        /// through hMemDC. Controls are drawn at their own coordinates in the temporary bitmap and
        /// are not copied.
        /// </summary>
        internal void DrawScrPicts(Graphics gr)
        {
            int x, y, i;
            Bitmap pictBM;
            Graphics pictGr;

            for (i = 0; i < e.TotalPendPicts; i++)
            {
                int pictId = e.PendPict[i].pict;

                // Example: a 50-pixel picture with count 3 needs a 150-pixel-wide bitmap.
                int w = e.PendPict[i].width * e.PendPict[i].count;

                pictBM = new Bitmap(w, e.PendPict[i].height, e.TerGr);
                pictGr = Graphics.FromImage(pictBM);
                x = y = 0;
                if (IsControl(pictId))
                {
                    x = e.PendPict[i].x;
                    y = e.PendPict[i].y;
                }


                // Metafile pictures are drawn over a page-color fill, so that areas the metafile
                // leaves undrawn show the page color rather than the bitmap's initial content.
                if (e.TerFont[pictId].ImageType == ImageFormat.Wmf.Guid
                    || e.TerFont[pictId].ImageType == ImageFormat.Emf.Guid)
                {
                    using (SolidBrush brush = new SolidBrush(PageColor()))
                        pictGr.FillRectangle(brush, new Rectangle(0,0,
                            w, e.PendPict[i].height));
                }


                PictOut(pictGr, x, y, e.PendPict[i].width,
                e.PendPict[i].height, pictId, e.PendPict[i].count,
                e.PendPict[i].LineNo, true);

                if (!IsControl(pictId))
                {
                    // A GDI copy of the rendered bitmap is selected into hMemDC and blitted with
                    // SRCCOPY. The previous bitmap is reselected before the copy is deleted.
                    IntPtr pBitmap = pictBM.GetHbitmap();
                    IntPtr hOldBM = Win32.SelectObject(e.hMemDC, pBitmap);
                    Win32.BitBlt(e.hBufDC, e.PendPict[i].x, e.PendPict[i].y,
                      w,
                        e.PendPict[i].height, e.hMemDC, 0, 0, SRCCOPY);

                    Win32.SelectObject(e.hMemDC, hOldBM);
                    Win32.DeleteObject(pBitmap);
                }
                // The temporary Graphics and Bitmap are disposed on every iteration.
                pictGr.Dispose();
                pictBM.Dispose();

            }
        }



        


        /// <summary>
        /// Copies the buffer DC to the window with BitBlt. One-line and page-break paints copy only
        /// DirtyRect, PAINT_FROM_BUFBM copies nothing, and every other flag copies the full text
        /// area. Source and destination use the same origin-based coordinates, and the window HDC
        /// is released afterwards.
        /// </summary>
        internal void BlastToScreen()
        {
            IntPtr OpDC = GetOpDC(e.TerGr);
            if (e.PaintFlag == PAINT_ONE_LINE || e.PaintFlag == PAINT_W_PAGE_BREAK)
            {
                Rectangle rect = ToRectangle(e.DirtyRect);
                Win32.BitBlt(OpDC, rect.X, rect.Y, rect.Width, rect.Height,
                    e.hBufDC, rect.X, rect.Y, SRCCOPY);
            }
            else if (e.PaintFlag != PAINT_FROM_BUFBM)
            {
                Win32.BitBlt(OpDC, e.TerWinOrgX, e.TerWinOrgY, e.TerWinWidth, e.TerWinHeight,
                    e.hBufDC, e.TerWinOrgX, e.TerWinOrgY, SRCCOPY);
            }
            ReleaseOpDC(e.TerGr);
        }
        /// <summary>
        /// Copies the GDI+ buffer bitmap to the window with DrawImage. For one-line paints the
        /// source rectangle is DirtyRect shifted back by the origin. Example: origin (100, 200) and
        /// a dirty area at (150, 260) read from buffer position (50, 60). Full paints take the
        /// text-area size from buffer position (0, 0).
        /// </summary>
        internal void OldBlastToScreen()
        {
            /* use TerWinRect instead of TerRect */
            if (e.PaintFlag == PAINT_ONE_LINE || e.PaintFlag == PAINT_W_PAGE_BREAK)
            {
                Rectangle rect = ToRectangle(e.DirtyRect);

                /* image is in new win co-ordinates but rect is from winorg */
                rect.X -= e.TerWinOrgX;
                rect.Y -= e.TerWinOrgY;

                e.TerGr.DrawImage(e.BufBM, ToRectangle(e.DirtyRect), rect, GraphicsUnit.Pixel);
            }
            else if (e.PaintFlag != PAINT_FROM_BUFBM)
            {
                e.TerGr.DrawImage(e.BufBM,
                    new Rectangle(e.TerWinOrgX, e.TerWinOrgY, e.TerWinWidth, e.TerWinHeight),
                    new Rectangle(0, 0, e.TerWinWidth, e.TerWinHeight), GraphicsUnit.Pixel);
            }

        }

    }
}
