using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace CalvoTia.TE
{
    /// Print preview.
    internal partial class COp
    {
        /*****************************************************************************
            PaintPrintPreview:
            Paint the preview: TotalPreviewPages pages from e.CurPreviewPage, side by
            side on the grey desk below the preview toolbar, scaled to fit. Each page
            is laid out as page mode lays it out with page boxes (its page frames:
            paper, margins, body, tables, pictures, header, footer, footnotes) and
            drawn by the row painters on the window's Graphics turned into a scale
            transform; the footnotes go through the print path (DrawFootnote with
            screen false, PrintOneLine). The view's state is back as it was after.
        ******************************************************************************/
        internal bool PaintPrintPreview()
        {
            Graphics gr = e.TerGr;
            GraphicsState state;
            RECT area = e.TerRect;
            int first, count, page, i, s, x, y, gx, gy, TotalW = 0, MaxH = 0;
            int[] PageW, PageH;
            float scale;
            // Every mode and window value changed below is put back in the finally block.
            bool SavePageMode = e.TerArg.PageMode, SaveFitted = e.TerArg.FittedView, SaveBorder = e.BorderShowing;
            bool SaveHdrFtr = e.ViewPageHdrFtr;
            int SaveOrgX = e.TerWinOrgX, SaveOrgY = e.TerWinOrgY, SaveWidth = e.TerWinWidth, SaveHeight = e.TerWinHeight;
            int SaveGap = e.LeftBorderWidth, SaveFrame = e.CurFrame, SavePaintFlag = e.PaintFlag;

            dm("PaintPrintPreview");

            if (gr == null)
                return false;

            // the pages to show (as many as asked for while the document has them)
            first = Math.Max(Math.Min(e.CurPreviewPage, e.TotalPages - e.TotalPreviewPages), 0);
            // First is pulled back so a full set of pages shows at the end. For example, 10 pages
            // with 3 shown and CurPreviewPage 9 give first 7, and the count is at least 1.
            count = Math.Max(Math.Min(e.TotalPreviewPages, e.TotalPages - first), 1);
            PageW = new int[count];
            PageH = new int[count];
            for (i = 0; i < count; i++)
            {
                s = GetSection(e.PageInfo[first + i].FirstLine);
                // The size is at least 1 pixel, so the scale below never divides by zero.
                PageW[i] = Math.Max((int)(e.ScrResX * e.TerSect[s].PgWidth), 1);
                PageH[i] = Math.Max((int)(e.ScrResY * e.TerSect[s].PgHeight), 1);
                TotalW += PageW[i];
                MaxH = Math.Max(MaxH, PageH[i]);
            }

            // the desk below the toolbar, the scale that fits the pages and their gaps
            area.top += e.ToolBarHeight;
            // The Graphics state is saved here and restored on every way out.
            state = gr.Save();
            gr.ResetTransform();
            gr.ResetClip();
            using (SolidBrush desk = new SolidBrush(DeskColor))
                gr.FillRectangle(desk, ToRectangle(area));
            // The gaps are left out before scaling: count + 1 across the width and 2 down the
            // height. For example, an area of 1000 × 800, two pages 1600 wide in total and 1100
            // high, and a gap of 10 give min(970/1600, 780/1100) ≈ 0.61.
            scale = Math.Min((float)(area.right - area.left - (count + 1) * PAGE_GAP) / TotalW,
                (float)(area.bottom - area.top - 2 * PAGE_GAP) / MaxH);
            // A window too small for any page shows only the desk.
            if (scale <= 0)
            {
                gr.Restore(state);
                return true;
            }
            // The scaled pages and the count − 1 gaps between them are centred in the area.
            x = area.left + (area.right - area.left - (int)(scale * TotalW) - (count - 1) * PAGE_GAP) / 2;
            y = area.top + (area.bottom - area.top - (int)(scale * MaxH)) / 2;

            // each page laid out as page mode with page boxes lays it out (from the document's top)
            e.TerArg.PageMode = true;
            e.TerArg.FittedView = false;
            e.BorderShowing = true;
            e.ViewPageHdrFtr = true;
            // In page mode the page lies a border in from the origin. Gx and gy give that border
            // in pixels, and the translation by −gx, −gy puts the paper's corner at x, y.
            e.LeftBorderWidth = ScrToUnitX(PAGE_GAP);
            e.PaintFlag = PAINT_NON_SPECIAL;
            gx = UnitToScrX(e.LeftBorderWidth);
            gy = UnitToScrY(e.LeftBorderWidth);
            // The origin is 0, so each page is laid out from the document's top and not from the
            // scrolled view.
            e.TerWinOrgX = e.TerWinOrgY = 0;
            e.TerWinWidth = PageTextWidth();
            SetListTexts();
            try
            {
                for (i = 0; i < count; i++)
                {
                    page = first + i;
                    e.TerWinHeight = GetScrPageHt(page);
                    // The frames are rebuilt from nothing for each page.
                    e.TotalFrames = 0;
                    e.FirstPage2Frame = 9999;
                    PageFrames(page, 0, e.TerWinHeight);

                    // the paper's shadow, then the page at scale, clipped to its paper
                    gr.ResetTransform();
                    gr.ResetClip();
                    // The shadow is drawn before the transform, in unscaled pixels, 3 pixels down
                    // and to the right.
                    gr.FillRectangle(Brushes.DimGray, x + 3, y + 3, scale * PageW[i], scale * PageH[i]);
                    gr.TranslateTransform(x, y);
                    gr.ScaleTransform(scale, scale);
                    gr.TranslateTransform(-gx, -gy);
                    // The clip is in page coordinates, so no row draws beyond its paper.
                    gr.SetClip(new Rectangle(gx, gy, PageW[i], PageH[i]));
                    gr.FillRectangle(Brushes.White, gx, gy, PageW[i], PageH[i]);
                    PaintPreviewFrames(gr);

                    // The gap between pages is in unscaled pixels.
                    x += (int)(scale * PageW[i]) + PAGE_GAP;
                }
            }
            finally
            {
                gr.Restore(state);
                e.TerArg.PageMode = SavePageMode;
                e.TerArg.FittedView = SaveFitted;
                e.BorderShowing = SaveBorder;
                e.ViewPageHdrFtr = SaveHdrFtr;
                e.LeftBorderWidth = SaveGap;
                e.TerWinOrgX = SaveOrgX;
                e.TerWinOrgY = SaveOrgY;
                e.TerWinWidth = SaveWidth;
                e.TerWinHeight = SaveHeight;
                e.PaintFlag = SavePaintFlag;
                e.CurFrame = SaveFrame;
                e.TotalHlSegs = e.TotalPendPicts = 0;   // nothing of the preview is left for the view's painter
                RefreshFrames(true);                    // the frames of the view again
            }

            return true;
        }

        /*****************************************************************************
            PaintPreviewFrames:
            Draw the frames of one page (e.frame[], from PageFrames) in their order, as
            PaintFrames draws them, on a Graphics that shows the whole page.
        ******************************************************************************/
        internal bool PaintPreviewFrames(Graphics gr)
        {
            int p, pf;
            tc.StrFrame f;

            for (p = 0; p < e.TotalFrames; p++)
            {
                f = e.frame[p];
                // The screen fields take the layout positions as they are, because the transform
                // places the page. SpaceTop is left out of the top and the height.
                f.ScrX = f.x;
                f.ScrY = f.y + f.SpaceTop;
                f.ScrWidth = f.width;
                f.ScrHeight = f.height - f.SpaceTop;
                f.ScrFirstLine = f.empty ? -1 : f.PageFirstLine;
                f.ScrLastLine = f.empty ? -1 : f.PageLastLine;
                f.RowOffset = 0;
                pf = f.ParaFrameId;
                // CurFrame is set before the draw calls, which work on frame p.
                e.CurFrame = p;

                if (!f.empty && True(f.flags & FRAME_DRAW_OBJECT))
                {
                    // The order of checks matters: object frames first, then pictures, footnotes,
                    // text frames, and last the page border boxes.
                    if (True(e.ParaFrame[pf].flags & tc.PFLAGS_LINE))
                        e.draw.DrawLineObject(gr, p);
                    else if (True(e.ParaFrame[pf].flags & 512))
                        e.draw.DrawRectObject(gr, p);
                }
                else if (!f.empty && True(f.flags & FRAME_PICT))
                    e.draw.DrawPictFrame(gr, p);
                else if (True(f.flags & FRAME_FOOTNOTES))
                    e.draw.DrawFootnote(gr, p, false);
                else if (False(f.flags & FRAME_PAGE_BORDER))
                {
                    e.FrameShading = f.shading;
                    e.FrameBkColor = f.BackColor;
                    e.PaintFrameFlags = f.flags;
                    if (True(e.ParaFrame[pf].flags & 131200) && (IsSameColor(f.BackColor, tc.CLR_WHITE) || f.CellId == 0))
                    {
                        if (e.ParaFrame[pf].FillPattern > 0)
                            e.FrameBkColor = e.ParaFrame[pf].BackColor;
                        e.FrameShading = -1;
                    }
                    e.SectLine = e.draw.GetSectDisplayLine(p);
                    PaintRows(gr, 0, 9999);
                    // The frame border goes on top of the rows.
                    if (True(f.flags & FRAME_BORDER))
                        e.draw.DrawPageBorder(gr, p);
                }
                else
                    e.draw.DrawPageBorderBox(gr, p);
            }

            return true;
        }

        /*****************************************************************************
            PrintOneLine:
            Print a piece of a line (text with its font ids cfmt and pixel widths,
            count characters) with its cell top at y, from x on, height high with the
            ascent BaseHeight, in the frame given, through DisplayText. The piece is
            placed already (DrawFootnote adds the printer's left margin to x); the
            other arguments (columns, tag ids, paragraph, width, margins, flags) are
            not used.
        ******************************************************************************/
        internal bool PrintOneLine(int line, Graphics gr, int x, int y, char[] text, ushort[] cfmt, int count, int height, int BaseHeight, ushort[] ctid, int pfmt, int FirstCol, int LastCol, int width, int frame, int LeftMarg, int PageX, ushort[] widths, bool last, int flags, int flags2)
        {
            dm("PrintOneLine");

            if (gr == null || text == null || cfmt == null || widths == null || count <= 0 || line < 0 || line >= e.TotalLines)
                return false;
            // Count is cut to the shortest array. For example, count 40 with 32 widths gives 32.
            count = Math.Min(count, Math.Min(text.Length, Math.Min(cfmt.Length, widths.Length)));

            // A frame out of range keeps the current frame.
            if (frame >= 0 && frame < e.TotalFrames)
                e.CurFrame = frame;
            // DisplayText gets the formats, widths and starting x through these fields, so they
            // are set before the call. The x argument it gets is 0, and NextX carries the real x.
            e.TempCfmt = cfmt;
            e.pLineCharWidth = widths;
            e.ExpandLineFmt = true;
            e.NextX = x;
            e.draw.DisplayText(gr, 0, y, height, BaseHeight, text, count, line, last, 'T');
            // The widths and the expand flag are cleared, so they do not outlive this line.
            e.pLineCharWidth = null;
            e.ExpandLineFmt = false;

            return true;
        }

        /*****************************************************************************
            PreviewPageVert:
            The scroll thumb moved to pos (0 .. 1000 less the thumb): show the page
            at that place of the document first, the thumb at that page's place.
        ******************************************************************************/
        internal bool PreviewPageVert(int pos)
        {
            // The range leaves out the thumb. For example, a thumb of 100, pos 450 and 11 pages
            // give page 5, and the thumb goes back to 450.
            int range = 1000 - e.VerThumbSize, page = 0;

            dm("PreviewPageVert");

            if (range > 0 && e.TotalPages > 1)
                page = Math.Max(Math.Min(MulDiv(pos, e.TotalPages - 1, range), e.TotalPages - 1), 0);
            // The thumb snaps to the start of the chosen page.
            e.VerScrollPos = (e.TotalPages > 1) ? MulDiv(page, range, e.TotalPages - 1) : 0;

            // The preview is repainted only when the page changed.
            if (page != e.CurPreviewPage)
            {
                e.CurPreviewPage = page;
                PaintTer();
            }

            return true;
        }
    }
}
