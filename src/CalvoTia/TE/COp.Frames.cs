using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace CalvoTia.TE
{
    /// Frames: the painted frames of the view and the paragraph frames, rotation and right-to-left mirroring.
    internal partial class COp
    {
        //---------------------------------------------------------------------------
        // Paragraph frames
        //---------------------------------------------------------------------------

        /*****************************************************************************
            GetParaFrameSlot:
            A free slot in the paragraph-frame table (from 1; fid 0 is "no frame"), reset to an
            unused frame; the table grows when full. Less than 0 when none can be had.
        ******************************************************************************/
        internal int GetParaFrameSlot()
        {
            int fid, size, i;

            for (fid = 1; fid < e.TotalParaFrames; fid++)
            {
                if (!e.ParaFrame[fid].InUse)
                    break;
            }

            if (fid == e.TotalParaFrames)
            {
                if (e.TotalParaFrames >= e.ParaFrame.Length)
                {
                    // Growth by half plus 10: a full table of 20 grows to 40.
                    size = e.TotalParaFrames + e.TotalParaFrames / 2 + 10;
                    e.ParaFrame = ReAlloc(e.ParaFrame, size);
                    // Every null entry up to the new size gets an object, so the InUse scans never
                    // meet null.
                    for (i = 0; i < size; i++)
                    {
                        if (e.ParaFrame[i] == null)
                            e.ParaFrame[i] = new tc.StrParaFrame();
                    }
                }
                e.TotalParaFrames++;
            }

            // A fresh entry is not yet InUse, so every call returns this same fid until the caller
            // marks it InUse. That holds even for a slot taken at the end, since TotalParaFrames
            // already counts it.
            e.ParaFrame[fid] = new tc.StrParaFrame();
            return fid;
        }

        /*****************************************************************************
            LinePointsToRect:
            Set a line object's frame rectangle (x, ParaY, width, height in twips) from the line's
            two end points, and its direction: LINE_DOWNHAND when it falls to the right (or is
            level or upright), LINE_UPHAND when it rises to the right.
        ******************************************************************************/
        internal bool LinePointsToRect(int fid, int left, int top, int right, int bottom)
        {
            // fid 0 means no frame, so only 1..TotalParaFrames-1 are valid.
            if (fid <= 0 || fid >= e.TotalParaFrames)
                return false;

            e.ParaFrame[fid].x = Math.Min(left, right);
            e.ParaFrame[fid].ParaY = Math.Min(top, bottom);
            e.ParaFrame[fid].width = Math.Abs(right - left);
            e.ParaFrame[fid].height = Math.Abs(bottom - top);

            // Signs that differ mean the line rises to the right. (0,100)-(50,0) gives +50 and
            // -100, so it is UPHAND. A zero width or height is always DOWNHAND.
            if ((right - left < 0) != (bottom - top < 0) && right != left && bottom != top)
                e.ParaFrame[fid].LineType = tc.LINE_UPHAND;
            else
                e.ParaFrame[fid].LineType = tc.LINE_DOWNHAND;

            return true;
        }

        //---------------------------------------------------------------------------
        // Painted frames
        //---------------------------------------------------------------------------

        // the grey area around the page boxes, and the gap between two page boxes (pixels)
        static readonly Color DeskColor = Color.FromArgb(160, 160, 160);
        const int PAGE_GAP = 16;

        /*****************************************************************************
            RefreshFrames:
            Build e.frame[] for the page or pages in view and for the page of the
            caret (PaintFrames looks for the caret's frame): per page the grey desk
            and the white margins with the page edges (page boxes: BorderShowing), the
            text of the body (a frame per run of lines of a column, a frame per table
            cell, fillers for the rest of the columns), the footnote area, the header
            and footer (ViewPageHdrFtr), the paragraph frames and the section's page
            border (FRAME_PAGE_BORDER: DrawPageBorderBox draws it); without page boxes
            the pages follow each other, each ended by a page-end frame. Frames are
            drawn in list order (FramesSorted); the last one also owns the rest of
            the window. Non-page mode uses frame[0] only. The argument (false while
            scrolling or paging) changes nothing: the frames always follow the view.
        ******************************************************************************/
        internal bool RefreshFrames(bool full)
        {
            int page, top, ht, CurPage, WinBottom, FirstPage = -1, LastPage = -1, EndPage = 0, i, end = 0;
            bool visible;

            dm("RefreshFrames");

            if (!e.TerArg.PageMode || e.TotalLines <= 0 || e.TotalPages < 1)
                return SetNonPageFrame();

            e.BorderShowing = e.TerArg.PrintView && e.ShowPageBorder && !e.TerArg.FittedView && !e.HtmlMode;
            // The gap is kept in layout units, and PageFrames turns it back into pixels.
            e.LeftBorderWidth = e.BorderShowing ? ScrToUnitX(PAGE_GAP) : 0;
            SetListTexts();

            CurPage = GetCurPage(e.CurLine);
            WinBottom = e.TerWinOrgY + e.TerWinHeight;
            e.TotalFrames = 0;
            e.FirstPage2Frame = 9999;
            e.ContainsParaFrames = false;

            for (page = 0, top = 0; page < e.TotalPages; page++)
            {
                ht = GetScrPageHt(page);
                // The page's slot overlaps [TerWinOrgY, WinBottom). With origin 1000 and height
                // 600, a slot at 900 that is 200 high is visible.
                visible = top + ht > e.TerWinOrgY && top < WinBottom;
                // The caret's page gets frames even when it is off screen, since PaintFrames looks
                // for the caret's frame.
                if (visible || page == CurPage)
                {
                    // the pages in view: the first one, where the second one's frames start, the last one
                    if (visible && FirstPage < 0)
                        FirstPage = page;
                    else if (visible && e.FirstPage2Frame == 9999)
                        e.FirstPage2Frame = e.TotalFrames;
                    if (visible)
                        LastPage = page;
                    PageFrames(page, top, ht);
                    end = top + ht;
                    EndPage = page;
                }
                // top counts every page, framed or not, so each page keeps its place in the
                // document.
                top += ht;
                // The loop goes on past the window until the caret's page is reached. The pages in
                // between get no frames.
                if (top >= WinBottom && page >= CurPage)
                    break;
            }
            // With no page in view, the caret's page stands for both ends.
            if (FirstPage < 0)
                FirstPage = LastPage = CurPage;

            // the desk below the last page box (the last frame reaches the window's bottom)
            if (e.BorderShowing)
                AddEmptyFrame(0, end, PageTextWidth(), UnitToScrY(e.LeftBorderWidth), DeskColor, FRAME_TO_RIGHT,
                    GetSection(e.PageInfo[EndPage].FirstLine), EndPage);

            e.FirstFramePage = FirstPage;
            e.LastFramePage = LastPage;
            e.HasOverlayingFrames = e.ContainsParaFrames;       // a selection repaints all (TerSetHilight)
            e.FramesSorted = true;
            // Each frame is its own display and box frame, and list order is paint order.
            for (i = 0; i < e.TotalFrames; i++)
            {
                e.frame[i].DispFrame = i;
                e.frame[i].BoxFrame = i;
            }

            return true;
        }

        /*****************************************************************************
            SetNonPageFrame:
            The one frame of non-page mode: the window from the first line in it,
            the whole document as its line range.
        ******************************************************************************/
        internal bool SetNonPageFrame()
        {
            tc.StrFrame f;

            // Only slot 0 is made here. TotalFrames = 1 hides the rest.
            if (e.frame[0] == null)
                e.frame[0] = new tc.StrFrame();
            f = e.frame[0];
            f.x = f.ScrX = 0;
            f.y = f.ScrY = e.TerWinOrgY;
            // RtlArea treats a width of 9999 or more as the non-page frame and uses the wrap width
            // instead.
            f.width = f.ScrWidth = 9999;
            f.height = f.ScrHeight = e.TerWinHeight;
            f.SpaceTop = f.SpaceBot = f.SpaceLeft = f.SpaceRight = 0;
            f.PageFirstLine = 0;
            f.PageLastLine = e.TotalLines - 1;
            f.level = 0;
            f.flags = 0;
            f.empty = false;
            f.border = 0;
            f.ParaFrameId = f.CellId = f.RowId = 0;
            f.sect = GetSection(e.BeginLine);
            f.page = 0;
            f.shading = 0;
            f.BackColor = tc.CLR_WHITE;
            f.RowOffset = 0;
            f.DispFrame = f.BoxFrame = 0;
            e.TotalFrames = 1;
            e.FramesSorted = true;
            e.FirstFramePage = e.LastFramePage = 0;
            e.FirstPage2Frame = 9999;
            e.BorderShowing = false;
            return true;
        }

        /*****************************************************************************
            PageFrames:
            The frames of one page whose slot starts at top (document pixels) and is
            ht high.
        ******************************************************************************/
        internal bool PageFrames(int page, int top, int ht)
        {
            int s, gx, gy, BoxX, BoxY, BoxW, BoxH, TextX, TextY, TextW, TextH, DocW, bottom;
            // The array is indexed by fid, and -1 means not anchored on this page. It is at least
            // one long.
            int[] anchor = new int[Math.Max(e.TotalParaFrames, 1)];
            tc.StrSect sect;

            s = GetSection(e.PageInfo[page].FirstLine);
            sect = e.TerSect[s];
            // In fitted view the text follows the window, at least 20 pixels wide.
            TextW = e.TerArg.FittedView ? Math.Max(e.TerWinWidth, 20) : SectPageTextWidth(s);
            TextH = Math.Max(sect.TextHeight, 1);

            if (e.BorderShowing)
            {
                gx = UnitToScrX(e.LeftBorderWidth);
                gy = UnitToScrY(e.LeftBorderWidth);
                BoxX = gx;
                BoxY = top + gy;
                BoxW = (int)(e.ScrResX * sect.PgWidth);
                // The slot's height includes the gap above the box.
                BoxH = ht - gy;
                TextX = BoxX + (int)(e.ScrResX * sect.LeftMargin);
                TextY = BoxY + (int)(e.ScrResY * sect.TopMargin);
                // Wide enough to show a gap to the right of the box too.
                DocW = Math.Max(PageTextWidth(), BoxX + BoxW + gx);

                // the desk around the page box, the margins with the page edges
                AddEmptyFrame(0, top, DocW, gy, DeskColor, FRAME_TO_RIGHT, s, page);
                AddEmptyFrame(0, BoxY, BoxX, BoxH, DeskColor, 0, s, page);
                AddEmptyFrame(BoxX + BoxW, BoxY, DocW - BoxX - BoxW, BoxH, DeskColor, FRAME_TO_RIGHT, s, page);
                AddEmptyFrame(BoxX, BoxY, BoxW, TextY - BoxY, tc.CLR_WHITE, FRAME_BORDER_TOP | FRAME_BORDER_LEFT | FRAME_BORDER_RIGHT, s, page);
                AddEmptyFrame(BoxX, TextY, TextX - BoxX, TextH, tc.CLR_WHITE, FRAME_BORDER_LEFT, s, page);
                AddEmptyFrame(TextX + TextW, TextY, BoxX + BoxW - TextX - TextW, TextH, tc.CLR_WHITE, FRAME_BORDER_RIGHT, s, page);
                AddEmptyFrame(BoxX, TextY + TextH, BoxW, BoxY + BoxH - TextY - TextH, tc.CLR_WHITE,
                    FRAME_BORDER_BOT | FRAME_BORDER_LEFT | FRAME_BORDER_RIGHT, s, page);
            }
            else
            {
                BoxX = TextX = 0;
                BoxY = TextY = top;
                BoxW = TextW;
                BoxH = ht;
                // With no page box, a one-pixel strip marked FRAME_TO_RIGHT covers the width to
                // the right of the text.
                AddEmptyFrame(TextW, top, 1, ht, tc.CLR_WHITE, FRAME_TO_RIGHT, s, page);
            }

            bottom = BodyFrames(page, s, TextX, TextY, anchor, e.PageInfo[page].FirstLine, 0);
            FootnoteFrame(page, s, TextX, TextW, TextY + TextH, bottom);
            if (e.BorderShowing && e.ViewPageHdrFtr)
                HdrFtrFrames(page, TextX, TextW, TextY, TextY + TextH, BoxY, BoxY + BoxH);
            // Run after BodyFrames, which fills the anchors. Paragraph frames come later in the
            // list, so they paint over the body.
            ParaFrames(page, s, TextX, TextW, TextY, BoxY, anchor);

            // the section's page border around the text, at its distance from it
            if (e.BorderShowing && (sect.border & 15) != 0)
            {
                // gx now holds a frame index. By their use, BorderSpace holds the top, bottom,
                // left and right distances in that order.
                gx = AddFrame(TextX - TwipsToScrX(sect.BorderSpace[2]), TextY - TwipsToScrY(sect.BorderSpace[0]),
                    TextW + TwipsToScrX(sect.BorderSpace[2]) + TwipsToScrX(sect.BorderSpace[3]),
                    TextH + TwipsToScrY(sect.BorderSpace[0]) + TwipsToScrY(sect.BorderSpace[1]), s, page);
                e.frame[gx].flags = FRAME_PAGE_BORDER;
                e.frame[gx].empty = true;
                e.frame[gx].level = -1;
            }

            if (!e.BorderShowing)
                AddEmptyFrame(0, top + ht - 2, TextW, 2, tc.CLR_WHITE, FRAME_TO_RIGHT | FRAME_PAGE_END, s, page);

            return true;
        }

        /*****************************************************************************
            BodyFrames:
            The frames of the body text of a page, placed as PaginateLines placed it
            (the same column rule, PlaceOnPage): a text frame per run of lines of a
            column, the cell frames of each table row, and empty frames for the rest
            of each column and the gaps between columns. Records where the lines of
            paragraph frames and framed pictures are anchored. Returns the lowest
            content bottom (document pixels). The lines from first on, of section s,
            whose columns start BandTop below TextY; a continuous section that
            follows on the page starts its columns below the lowest of these.
        ******************************************************************************/
        internal int BodyFrames(int page, int s, int TextX, int TextY, int[] anchor, int first, int BandTop)
        {
            int last, line, next, y = BandTop, h, col, RunFirst = -1, RunLast = -1, RunCol = 0, RunTop = 0, RunBot = 0;
            int RowLast, i, ColHt, cols, ColW, gap, InBlock = 0, bottom = TextY, x, fid, more = -1, BandEnd;
            int[] ColEnd, ColLast, ColX;
            tc.StrSect sect = e.TerSect[s];
            tc.StrLine t;
            char c;

            last = Math.Min(e.PageInfo[page].LastLine, e.TotalLines - 1);
            ColHt = Math.Max(sect.TextHeight, 1);
            cols = Math.Max(sect.columns, 1);
            ColW = e.TerArg.FittedView ? Math.Max(e.TerWinWidth, 20) : sect.TextWidth;
            gap = (int)(e.ScrResX * sect.ColumnSpace);
            ColEnd = new int[cols];
            ColLast = new int[cols];
            ColX = new int[cols];
            for (i = 0; i < cols; i++)
            {
                ColLast[i] = -1;
                // An empty column ends at the band's top.
                ColEnd[i] = BandTop;
                // Column i starts at TextX + i * (ColW + gap). With TextX 50, ColW 300 and gap 20,
                // the columns start at 50, 370 and 690.
                ColX[i] = TextX + i * (ColW + gap);
            }
            // Anchors are cleared only on the page's first call, not on the recursive call for a
            // continuous section, so the anchors found in the bands above are kept.
            for (i = 0; i < anchor.Length && first == e.PageInfo[page].FirstLine; i++)
                anchor[i] = -1;

            for (line = first; line <= last; line = next)
            {
                next = line + 1;
                t = e.text[line];
                // The column y runs through the columns one after another: column = y / ColHt, and
                // the place in that column is y - col * ColHt. With ColHt 800, y 1000 is column 1,
                // 200 pixels down. Overflow past the last column stays in the last column.
                col = Math.Min(y / ColHt, cols - 1);

                // lines of other frames: header/footer blocks, paragraph frames
                if (IsHdrFtrDelimLine(line))
                {
                    c = t.txt[0];
                    // A delimiter opens a block and the same character closes it. The lines in
                    // between belong to a header or footer.
                    InBlock = (InBlock == c) ? 0 : c;
                    continue;
                }
                if (InBlock != 0 || (WrapPfmt(t.pfmt).flags & PAGE_HDR_FTR) != 0)
                    continue;
                // Lines of paragraph frames take no room in the body. Only the first one's top is
                // kept as the frame's anchor.
                if (t.fid > 0)
                {
                    if (t.fid < anchor.Length && anchor[t.fid] < 0)
                        anchor[t.fid] = TextY + y - col * ColHt;
                    continue;
                }
                NoteFramedPicts(line, TextY + y - col * ColHt, anchor);

                // a table row: its cells
                if (t.cid > 0 && CellLevel(t.cid) >= 0 && !IsHardWrapLine(line))
                {
                    if (RunFirst >= 0)
                        ColLast[RunCol] = AddTextRun(RunFirst, line - 1, ColX[RunCol], TextY + RunTop - RunCol * ColHt, ColW, RunBot - RunTop, s, page);
                    RunFirst = -1;

                    RowLast = TableRowEnd(line, e.TotalLines - 1, 0);
                    h = TableRowHeight(line, RowLast, 0);
                    // y may move, so the column is worked out again after it.
                    FitInColumn(ref y, h, ColHt, BandTop);
                    col = Math.Min(y / ColHt, cols - 1);
                    RowFrames(line, RowLast, 0, 0, ColX[col], TextY + y - col * ColHt, h, s, page, ColX[col], ColW);
                    y += h;
                    // The row is the lowest thing in its column so far.
                    ColEnd[col] = y - col * ColHt;
                    // The column now ends with a row, so its rest gets an empty frame instead of a
                    // stretched text run.
                    ColLast[col] = -1;
                    next = RowLast + 1;
                    continue;
                }

                // a line of text (hard-break lines take no room)
                c = (t.len == 1) ? t.txt[0] : '\0';
                // A height of 0 joins the current run without fitting it to a column.
                h = ScrLineHeight(line, true);
                if (h > 0)
                {
                    FitInColumn(ref y, h, ColHt, BandTop);
                    col = Math.Min(y / ColHt, cols - 1);
                }
                if (RunFirst >= 0 && h > 0 && col != RunCol)
                {
                    ColLast[RunCol] = AddTextRun(RunFirst, RunLast, ColX[RunCol], TextY + RunTop - RunCol * ColHt, ColW, RunBot - RunTop, s, page);
                    RunFirst = -1;
                }
                if (RunFirst < 0)
                {
                    RunFirst = line;
                    RunCol = col;
                    RunTop = RunBot = y;
                }
                RunLast = line;
                y += h;
                RunBot = y;
                ColEnd[RunCol] = Math.Max(ColEnd[RunCol], RunBot - RunCol * ColHt);

                // a column break, a section break: the run ends here
                if (c == tc.COL_CHAR || c == tc.SECT_CHAR)
                {
                    ColLast[RunCol] = AddTextRun(RunFirst, line, ColX[RunCol], TextY + RunTop - RunCol * ColHt, ColW, RunBot - RunTop, s, page);
                    RunFirst = -1;
                    if (c == tc.COL_CHAR)
                        y = (y / ColHt + 1) * ColHt + BandTop;
                    else if (line + 1 < e.TotalLines)
                    {
                        sect = e.TerSect[GetSection(line + 1)];
                        // A following section that breaks to a column starts in the next column,
                        // unless nothing has been placed yet.
                        if (sect.BreakType == tc.SECT_BRK_COL && y > 0)
                            y = (y / ColHt + 1) * ColHt + BandTop;
                        else if (sect.BreakType == tc.SECT_BRK_NONE && line < last)
                        {
                            // A continuous section that follows on this page ends this band. Its
                            // lines get a band of their own below the lowest column, through the
                            // recursive call below. The line < last check keeps that next line on
                            // this page.
                            more = line + 1;
                            break;
                        }
                    }
                }
            }
            if (RunFirst >= 0)
                ColLast[RunCol] = AddTextRun(RunFirst, last, ColX[RunCol], TextY + RunTop - RunCol * ColHt, ColW, RunBot - RunTop, s, page);

            // the rest of each column (to the page's bottom, or to the lowest text before a continuous
            // section): the last text run reaches the column's bottom, else an empty frame
            BandEnd = (more >= 0) ? BandTop : ColHt;
            // Before a continuous section the band ends at its lowest column. Otherwise it ends at
            // the column's bottom.
            for (col = 0; col < cols && more >= 0; col++)
                BandEnd = Math.Max(BandEnd, ColEnd[col]);
            for (col = 0; col < cols; col++)
            {
                bottom = Math.Max(bottom, TextY + ColEnd[col]);
                if (ColEnd[col] >= BandEnd)
                    continue;
                // The column's last text run is stretched to the band's end instead of adding a
                // filler.
                if (ColLast[col] >= 0)
                    e.frame[ColLast[col]].height = TextY + BandEnd - e.frame[ColLast[col]].y;
                else
                    AddEmptyFrame(ColX[col], TextY + ColEnd[col], ColW, BandEnd - ColEnd[col], tc.CLR_WHITE, 0, s, page);
            }
            for (col = 0; col + 1 < cols; col++)
            {
                x = ColX[col] + ColW;
                if (gap > 0)
                    AddEmptyFrame(x, TextY + BandTop, gap, BandEnd - BandTop, tc.CLR_WHITE, 0, s, page);
            }
            if (more >= 0)
                bottom = Math.Max(bottom, BodyFrames(page, GetSection(more), TextX, TextY, anchor, more, BandEnd));

            // the anchors of frames whose lines lie on other pages are of no use here
            for (fid = 0; fid < anchor.Length; fid++)
            {
                // An anchor above the text's top is moved down to it, so no frame placed from its
                // anchor starts above the text.
                if (anchor[fid] >= 0 && anchor[fid] < TextY)
                    anchor[fid] = TextY;
            }

            return bottom;
        }

        /*****************************************************************************
            NoteFramedPicts:
            Note where the framed pictures of a line are anchored (the line's top).
        ******************************************************************************/
        internal bool NoteFramedPicts(int line, int y, int[] anchor)
        {
            tc.StrLine t = e.text[line];
            int i, f, fid;

            // A line without per-character formats and whose one font is not a picture cannot hold
            // a framed picture.
            if (t.fmt == null && !True(e.TerFont[WrapFont(t.UniFmt)].style & tc.WF_PICT_OBJ))
                return true;
            for (i = 0; i < t.len; i++)
            {
                f = RowCharFont(t, i);
                if (!True(e.TerFont[f].style & tc.WF_PICT_OBJ) || e.TerFont[f].FrameType == 0)
                    continue;
                fid = e.TerFont[f].ParaFID;
                // The first character of a frame's picture sets its anchor.
                if (fid > 0 && fid < anchor.Length && anchor[fid] < 0)
                    anchor[fid] = y;
            }
            return true;
        }

        /*****************************************************************************
            RowFrames:
            The frames of a table row (lines first..last, cells of nesting level k;
            offset: the level base of the text, LEVEL_PARA_FRAME, LEVEL_HDR_FTR or 0)
            whose cells start x0 (+ the cell's x; a centred or right-aligned row in
            the area) and whose top is y, h high; with AreaW > 0 empty frames fill
            the area AreaX..AreaX+AreaW beside the row.
        ******************************************************************************/
        internal bool RowFrames(int first, int last, int k, int offset, int x0, int y, int h, int s, int page, int AreaX, int AreaW)
        {
            int i, cell, GroupFirst = -1, GroupCell = 0, left = int.MaxValue, right = int.MinValue, fx, fw, row, step = 0;
            tc.StrCell c;

            // a centred or right-aligned row (\trqc, \trqr) in the area
            cell = CellAtLevel(e.text[first].cid, k);
            row = (cell > 0) ? e.cell[cell].row : 0;
            if (AreaW > 0 && row > 0 && row < e.TotalTableRows && e.TableRow[row].align != 0)
            {
                // step caps the walk along NextCell at TotalCells links.
                for (i = e.TableRow[row].FirstCell; i > 0 && i < e.TotalCells && step < e.TotalCells; i = e.cell[i].NextCell, step++)
                {
                    left = Math.Min(left, x0 + TwipsToScrX(e.cell[i].x));
                    right = Math.Max(right, x0 + TwipsToScrX(e.cell[i].x + e.cell[i].width));
                }
                // The row is moved only when it is narrower than the area. Centred with AreaX 50,
                // AreaW 600 and cells spanning 50..450, x0 gains 50 + 100 - 50 = 100, so the row
                // spans 150..550.
                if (left < right && right - left < AreaW)
                {
                    if (True(e.TableRow[row].align & tc.PARA_CENTER))
                        x0 += AreaX + (AreaW - (right - left)) / 2 - left;
                    else if (True(e.TableRow[row].align & tc.PARA_RIGHT))
                        x0 += AreaX + AreaW - (right - left) - left;
                }
                // The extents are reset so the cell loop below measures them again with the
                // shifted x0. The fillers beside the row use those new extents.
                left = int.MaxValue;
                right = int.MinValue;
            }

            // The pass at last + 1 has no cell, so it emits the final group.
            for (i = first; i <= last + 1; i++)
            {
                cell = (i <= last) ? CellAtLevel(e.text[i].cid, k) : -1;
                // Hard-wrap lines and lines without a cell at this level join the group of the
                // cell before them.
                if (i <= last && GroupFirst >= 0 && (IsHardWrapLine(i) || cell <= 0))
                    continue;                       // the row end stays with the cell before it
                if (i <= last && cell == GroupCell)
                    continue;

                if (GroupFirst >= 0 && GroupCell > 0 && GroupCell < e.TotalCells)
                {
                    c = e.cell[GroupCell];
                    fx = x0 + TwipsToScrX(c.x);
                    fw = TwipsToScrX(c.width);
                    left = Math.Min(left, fx);
                    right = Math.Max(right, fx + fw);
                    // A cell merged with the rows below it may be taller than this row's h.
                    CellFrames(GroupCell, GroupFirst, i - 1, k, offset, fx, y, fw, CellSpanHeight(GroupCell, k, h, page, last), s, page);
                }
                GroupFirst = i;
                GroupCell = cell;
            }

            if (AreaW > 0 && left < right)
            {
                if (left > AreaX)
                    AddEmptyFrame(AreaX, y, left - AreaX, h, tc.CLR_WHITE, 0, s, page);
                if (right < AreaX + AreaW)
                    AddEmptyFrame(right, y, AreaX + AreaW - right, h, tc.CLR_WHITE, 0, s, page);
            }
            return true;
        }

        /*****************************************************************************
            CellSpanHeight:
            The height of a cell's frame: its row's height h, and for a cell merged
            with the cells below it (RowSpan) the rows it spans on the same page (the
            rows that follow the row's last line RowLast in the text).
        ******************************************************************************/
        internal int CellSpanHeight(int cell, int k, int h, int page, int RowLast)
        {
            int span, row, line, last, step, cid;

            span = e.cell[cell].RowSpan;
            row = e.cell[cell].row;
            // step starts at 1, so a RowSpan of 0 or 1 adds nothing. The walk stops at the first
            // following row that is not the next row or lies on another page. With a span of 3 and
            // rows 40, 30 and 50 high it gives 120.
            for (step = 1, line = RowLast + 1; step < span && row > 0 && row < e.TotalTableRows && line < e.TotalLines; step++)
            {
                row = e.TableRow[row].NextRow;
                cid = CellAtLevel(e.text[line].cid, k);
                if (row <= 0 || cid <= 0 || e.cell[cid].row != row || e.text[line].page != page)
                    break;
                last = TableRowEnd(line, e.TotalLines - 1, k);
                h += TableRowHeight(line, last, k);
                line = last + 1;
            }
            return h;
        }

        /*****************************************************************************
            CellFrames:
            The frames of one cell (its lines first..last) in a box: one frame with
            the cell's margins, borders and shading; a cell that holds a nested table
            gets an empty frame for its box and the frames of its content.
        ******************************************************************************/
        internal int CellFrames(int cell, int first, int last, int k, int offset, int x, int y, int width, int height, int s, int page)
        {
            int fr, i, margin;
            tc.StrCell c = e.cell[cell];
            tc.StrFrame f;

            margin = TwipsToScrX(c.margin);
            // The cell's lines are one level above the cells' nesting k, counted from the base
            // offset.
            fr = ContainerFrames(first, last, offset + k + 1, x, y, width, height, margin, 0, margin, s, page);
            for (i = fr; i < e.TotalFrames; i++)
            {
                f = e.frame[i];
                // Frames from fr on belong to this cell, including those of tables nested in it.
                if (f.CellId > 0)
                    continue;       // a frame of a nested table's cell keeps its own cell
                f.CellId = cell;
                f.RowId = c.row;
                f.shading = c.shading / 100;
                f.BackColor = IsSameColor(c.BackColor, tc.CLR_WHITE) ? tc.CLR_WHITE : c.BackColor;
            }

            // Borders go on the border-only frame when the cell has content frames, so the content
            // does not cover them.
            f = e.frame[BorderFrame(fr)];
            f.border = c.border & 15;
            for (i = 0; i < 4; i++)
            {
                f.BorderWidth[i] = c.BorderWidth[i];
                f.BorderColor[i] = c.BorderColor[i];
            }
            return fr;
        }

        /*****************************************************************************
            BorderFrame:
            The frame that draws the borders of a box made by ContainerFrames: the
            box's frame, or for a box with content frames the border-only frame
            after them (so that the content does not cover the borders).
        ******************************************************************************/
        internal int BorderFrame(int fr)
        {
            int last = e.TotalFrames - 1;

            // Only the frame added last can be the border-only frame. This must therefore be
            // called right after ContainerFrames, before any other frame is added.
            if (last > fr && True(e.frame[last].flags & FRAME_BORDER_ONLY) && e.frame[last].x == e.frame[fr].x
                && e.frame[last].y == e.frame[fr].y)
                return last;
            return fr;
        }

        /*****************************************************************************
            ContainerFrames:
            The frames of a box that holds the lines first..last of a level (a cell,
            a paragraph frame, a header or footer): one frame with the inner margins
            when the lines hold no table, else an empty frame for the box, the
            frames of its content (BlockFrames) and a border-only frame
            (BorderFrame). Returns the box's frame.
        ******************************************************************************/
        internal int ContainerFrames(int first, int last, int level, int x, int y, int width, int height,
            int SpaceLeft, int SpaceTop, int SpaceRight, int s, int page)
        {
            int fr = AddFrame(x, y, width, height, s, page), n;
            tc.StrFrame f = e.frame[fr];

            f.SpaceLeft = SpaceLeft;
            f.SpaceRight = SpaceRight;
            f.SpaceTop = SpaceTop;
            f.PageFirstLine = first;
            f.PageLastLine = last;
            f.level = level;

            if (!HasChildRows(first, last, level))
            {
                // The box is empty when none of its lines are of its own level.
                f.empty = !HasLevelLines(first, last, level);
                return fr;
            }

            f.empty = true;
            // The content area loses the side and top margins. Its height is a minimum and does
            // not lose a bottom margin.
            BlockFrames(first, last, level, x + SpaceLeft, y + SpaceTop, width - SpaceLeft - SpaceRight, height - SpaceTop, s, page);

            // the box's borders, drawn after its content
            n = AddFrame(x, y, width, height, s, page);
            e.frame[n].empty = true;
            e.frame[n].level = -1;
            // FRAME_BORDER_ONLY, at the box's x and y and added last, is what BorderFrame looks
            // for.
            e.frame[n].flags = FRAME_BORDER_ONLY;
            return fr;
        }

        /*****************************************************************************
            BlockFrames:
            Lay out the lines first..last of a level in a box (x, y, width; height at
            least): a text frame per run of lines, the frames of the table rows in
            between, an empty frame below them. Returns the content's height.
        ******************************************************************************/
        internal int BlockFrames(int first, int last, int level, int x, int y, int width, int height, int s, int page)
        {
            int line, next, lev, yy = y, RunFirst = -1, RunLast = -1, RunTop = 0, h, k, RowLast, LastRun = -1;
            int offset = LevelOffset(level);

            k = level - offset;                     // nesting level of the cells of the rows in this block
            for (line = first; line <= last; line = next)
            {
                next = line + 1;
                lev = TableLevel(line);
                if (lev == level)
                {
                    if (RunFirst < 0)
                    {
                        RunFirst = line;
                        RunTop = yy;
                    }
                    RunLast = line;
                    yy += ScrLineHeight(line, true);
                    continue;
                }
                // A row belongs to this block when its level is deeper, it has the same base, and
                // its cells are at nesting k or deeper. Other deeper lines take no room.
                if (lev > level && LevelOffset(lev) == offset && e.text[line].cid > 0 && CellLevel(e.text[line].cid) >= k)
                {
                    if (RunFirst >= 0)
                        LastRun = AddTextRun(RunFirst, RunLast, x, RunTop, width, yy - RunTop, s, page);
                    RunFirst = -1;
                    RowLast = TableRowEnd(line, last, k);
                    h = TableRowHeight(line, RowLast, k);
                    RowFrames(line, RowLast, k, offset, x, yy, h, s, page, x, width);
                    yy += h;
                    // Below a row the filler is an empty frame, not a stretched run.
                    LastRun = -1;
                    next = RowLast + 1;
                }
            }
            if (RunFirst >= 0)
                LastRun = AddTextRun(RunFirst, RunLast, x, RunTop, width, yy - RunTop, s, page);

            // The block is filled to at least height. The returned content height may exceed it.
            if (yy - y < height)
            {
                if (LastRun >= 0)
                    e.frame[LastRun].height = y + height - e.frame[LastRun].y;
                else
                    AddEmptyFrame(x, yy, width, y + height - yy, tc.CLR_WHITE, 0, s, page);
            }
            return yy - y;
        }

        /*****************************************************************************
            BlockHeight:
            The height the lines first..last of a level take (their lines and the
            table rows among them), as BlockFrames lays them out.
        ******************************************************************************/
        internal int BlockHeight(int first, int last, int level)
        {
            int line, lev, h = 0, RowLast, k, offset = LevelOffset(level);

            k = level - offset;
            for (line = first; line <= last; line++)
            {
                lev = TableLevel(line);
                if (lev == level)
                    h += ScrLineHeight(line, true);
                else if (lev > level && LevelOffset(lev) == offset && e.text[line].cid > 0 && CellLevel(e.text[line].cid) >= k)
                {
                    RowLast = TableRowEnd(line, last, k);
                    h += TableRowHeight(line, RowLast, k);
                    // The loop's ++ moves past the row, so the measure steps as BlockFrames does.
                    line = RowLast;
                }
            }
            return h;
        }

        /*****************************************************************************
            HasChildRows:
            True when the lines first..last of a level hold table rows of their own.
        ******************************************************************************/
        internal bool HasChildRows(int first, int last, int level)
        {
            int line, lev, offset = LevelOffset(level);

            for (line = first; line <= last; line++)
            {
                lev = TableLevel(line);
                if (lev > level && LevelOffset(lev) == offset && e.text[line].cid > 0)
                    return true;
            }
            return false;
        }

        /*****************************************************************************
            HasLevelLines:
            True when a line of the range is of the level.
        ******************************************************************************/
        internal bool HasLevelLines(int first, int last, int level)
        {
            int line;

            for (line = Math.Max(first, 0); line <= last && line < e.TotalLines; line++)
            {
                if (TableLevel(line) == level)
                    return true;
            }
            return false;
        }

        /*****************************************************************************
            LevelOffset:
            The base of a frame level: LEVEL_HDR_FTR, LEVEL_PARA_FRAME or 0.
        ******************************************************************************/
        internal int LevelOffset(int level)
        {
            // The first base the level reaches wins, starting with the header and footer.
            if (level >= LEVEL_HDR_FTR)
                return LEVEL_HDR_FTR;
            if (level >= LEVEL_PARA_FRAME)
                return LEVEL_PARA_FRAME;
            return 0;
        }

        /*****************************************************************************
            FootnoteFrame:
            The footnote area of a page, when lines of the page hold footnotes: at the
            foot of the text (below the lowest content when that is lower).
        ******************************************************************************/
        internal bool FootnoteFrame(int page, int s, int TextX, int TextW, int TextBottom, int ContentBottom)
        {
            int line, fr, h, gap, SaveFrame;
            bool found = false;

            for (line = e.PageInfo[page].FirstLine; line <= e.PageInfo[page].LastLine && line < e.TotalLines; line++)
            {
                if (e.text[line].page == page && True(e.text[line].flags & tc.TX_NOTE) && HasFootnoteText(line))
                {
                    found = true;
                    break;
                }
            }
            if (!found)
                return true;

            // Placed at 0 high until the notes are measured.
            fr = AddFrame(TextX, TextBottom, TextW, 0, s, page);
            e.frame[fr].PageFirstLine = e.PageInfo[page].FirstLine;
            e.frame[fr].PageLastLine = e.PageInfo[page].LastLine;
            e.frame[fr].flags = FRAME_FOOTNOTES;
            e.frame[fr].empty = true;
            e.frame[fr].level = -1;

            // The notes are measured with this frame as the current one, and the current frame is
            // put back afterwards.
            SaveFrame = e.CurFrame;
            e.CurFrame = fr;
            gap = TwipsToScrY(50);
            // Two gaps plus the notes' heights.
            h = 2 * gap;
            for (line = e.PageInfo[page].FirstLine; line <= e.PageInfo[page].LastLine && line < e.TotalLines; line++)
            {
                if (e.text[line].page == page && True(e.text[line].flags & tc.TX_NOTE))
                    h += ExtractFootnote(e.TerGr, TextX, 0, line, s, true, false);
            }
            e.CurFrame = SaveFrame;

            e.frame[fr].height = h;
            // The area ends at the text's bottom but never starts above the content. With
            // TextBottom 1000, h 120 and content to 950, it starts at 950 and reaches 1070.
            e.frame[fr].y = Math.Max(TextBottom - h, ContentBottom);
            return true;
        }

        /*****************************************************************************
            HdrFtrFrames:
            The header (from its distance to the page top down to the text) and the
            footer (up from its distance to the page bottom) of a page, kept out of
            the text area (the pages do not make room for them).
        ******************************************************************************/
        internal bool HdrFtrFrames(int page, int TextX, int TextW, int TextTop, int TextBottom, int BoxTop, int BoxBottom)
        {
            tc.StrHdrFtr block;
            int s, y, h, content, fr, i;

            for (i = 0; i < 2; i++)
            {
                // Pass 0 is the header and pass 1 the footer.
                s = PageHdrFtrSect(page, i == 1, out block);
                if (s < 0 || block.FirstLine < 0 || block.LastLine < block.FirstLine)
                    continue;

                content = BlockHeight(block.FirstLine, block.LastLine, LEVEL_HDR_FTR);
                if (i == 0)
                {
                    y = BoxTop + (int)(e.ScrResY * e.TerSect[s].HdrMargin);
                    // A header that would reach into the text moves up, but not above the box.
                    // With a top of 150, content 80 and text at 200, it moves to 120.
                    if (y + content > TextTop)
                        y = Math.Max(BoxTop, TextTop - content);
                    // The header reaches down to the text's top.
                    h = Math.Max(content, TextTop - y);
                }
                else
                {
                    h = content;
                    y = BoxBottom - (int)(e.ScrResY * e.TerSect[s].FtrMargin) - h;
                    // A footer that would reach into the text moves down, but not below the box.
                    if (y < TextBottom)
                        y = Math.Min(TextBottom, BoxBottom - h);
                }
                fr = ContainerFrames(block.FirstLine, block.LastLine, LEVEL_HDR_FTR, TextX, y, TextW, h, 0, 0, 0, s, page);
                // Every frame of the block, nested ones too, is marked.
                for (; fr < e.TotalFrames; fr++)
                    e.frame[fr].flags |= FRAME_HDR_FTR;
            }
            return true;
        }

        /*****************************************************************************
            ParaFrames:
            The paragraph frames (text boxes, framed pictures, drawing objects) whose
            lines or pictures lie on a page: x from the left margin (right aligned,
            centred), y from the page, the margin or the anchor paragraph.
        ******************************************************************************/
        internal bool ParaFrames(int page, int s, int TextX, int TextW, int TextY, int BoxY, int[] anchor)
        {
            int fid, line, first, last, x, y, w, h, margin, fr, n0, i, level, pict;
            int[] FirstLine = new int[anchor.Length], LastLine = new int[anchor.Length];
            tc.StrParaFrame pf;
            tc.StrLine t;

            // Slot 0 is no frame, so with one slot there is nothing to place.
            if (e.TotalParaFrames <= 1)
                return true;

            for (fid = 0; fid < anchor.Length; fid++)
                FirstLine[fid] = LastLine[fid] = -1;
            for (line = e.PageInfo[page].FirstLine; line <= e.PageInfo[page].LastLine && line < e.TotalLines; line++)
            {
                t = e.text[line];
                if (t.fid <= 0 || t.fid >= anchor.Length)
                    continue;
                if (FirstLine[t.fid] < 0)
                    FirstLine[t.fid] = line;
                LastLine[t.fid] = line;
            }

            for (fid = 1; fid < e.TotalParaFrames && fid < anchor.Length; fid++)
            {
                pf = e.ParaFrame[fid];
                // A frame is on this page when it has lines here or BodyFrames or NoteFramedPicts
                // anchored it here.
                if (pf == null || !pf.InUse || (FirstLine[fid] < 0 && anchor[fid] < 0))
                    continue;

                first = FirstLine[fid];
                last = LastLine[fid];
                pict = pf.pict;
                margin = TwipsToScrX(pf.margin);
                w = TwipsToScrX(pf.width);
                h = TwipsToScrY(pf.height);
                // An unset size comes from the picture, with the margin on both sides.
                if (pict > 0 && pict < e.TotalFonts && w <= 0)
                    w = TwipsToScrX(e.TerFont[pict].PictWidth) + 2 * margin;
                if (pict > 0 && pict < e.TotalFonts && h <= 0)
                    h = TwipsToScrY(e.TerFont[pict].PictHeight) + 2 * margin;
                if (w <= 0)
                    w = TextW;

                x = TextX + ParaFrameX(pf, TextW, w);

                // This bit places the frame from the page box's top, and the next one from the
                // text's top. Otherwise it is placed from its anchor.
                if (True(pf.flags & (1 << 5)))
                    y = BoxY + TwipsToScrY(pf.ParaY);
                else if (True(pf.flags & (1 << 6)))
                    y = TextY + TwipsToScrY(pf.ParaY);
                else
                    y = ((anchor[fid] >= 0) ? anchor[fid] : TextY) + TwipsToScrY(pf.ParaY);

                if (True(pf.flags & PARA_FRAME_OBJECT) || (pict > 0 && pict < e.TotalFonts && True(e.TerFont[pict].style & tc.WF_PICT_OBJ)))
                {
                    // a drawing object or a framed picture: drawn, no text
                    fr = AddFrame(x, y, w, Math.Max(h, 0), s, page);
                    e.frame[fr].flags = True(pf.flags & PARA_FRAME_OBJECT) ? FRAME_DRAW_OBJECT : FRAME_PICT;
                    // A picture frame with no lines on the page takes the line of its character.
                    // It is empty when that line is not found.
                    e.frame[fr].PageFirstLine = e.frame[fr].PageLastLine = (first >= 0) ? first : PictAnchorLine(page, pict);
                    e.frame[fr].level = -1;
                    e.frame[fr].empty = e.frame[fr].PageFirstLine < 0;
                    e.frame[fr].SpaceLeft = e.frame[fr].SpaceRight = e.frame[fr].SpaceBot = margin;
                }
                else
                {
                    level = TableLevel(first);
                    // The box grows to hold its content and the top and bottom margins.
                    h = Math.Max(h, BlockHeight(first, last, level) + 2 * margin);
                    fr = ContainerFrames(first, last, level, x, y, w, h, margin, margin, margin, s, page);
                    if (pf.LineWdth > 0 && !True(pf.flags & tc.PM_PICTFRAM))
                    {
                        n0 = BorderFrame(fr);
                        e.frame[n0].border = 15;
                        for (i = 0; i < 4; i++)
                        {
                            e.frame[n0].BorderWidth[i] = pf.LineWdth;
                            e.frame[n0].BorderColor[i] = pf.LineColor;
                        }
                    }
                }

                // Every frame from fr on belongs to this paragraph frame: the box, its content and
                // its border frame.
                for (i = fr; i < e.TotalFrames; i++)
                {
                    e.frame[i].ParaFrameId = fid;
                    if (pf.FillPattern > 0 && !IsSameColor(pf.BackColor, tc.CLR_WHITE))
                        e.frame[i].BackColor = pf.BackColor;
                    if (fid == e.WmParaFID || True(pf.flags & (1 << 22)))
                        e.frame[i].flags |= FRAME_WATERMARK;
                }
                // This makes HasOverlayingFrames true.
                e.ContainsParaFrames = true;
            }
            return true;
        }

        /*****************************************************************************
            ParaFrameX:
            Where a paragraph frame w pixels wide stands from the left of a text area
            TextW wide: at its x, right-aligned or centred.
        ******************************************************************************/
        internal int ParaFrameX(tc.StrParaFrame pf, int TextW, int w)
        {
            // Right-aligned is checked first. With TextW 600 and w 200 it gives 400, and centred
            // gives 200.
            if (True(pf.flags & tc.PM_ALIGNCRBX))
                return TextW - w;
            if (True(pf.flags & tc.PM_INSIDEMARG))
                return (TextW - w) / 2;
            return TwipsToScrX(pf.x);
        }

        /*****************************************************************************
            PictAnchorLine:
            The line of a page that holds a picture's character; -1 when none.
        ******************************************************************************/
        internal int PictAnchorLine(int page, int pict)
        {
            int line, i;
            tc.StrLine t;

            for (line = e.PageInfo[page].FirstLine; line <= e.PageInfo[page].LastLine && line < e.TotalLines; line++)
            {
                t = e.text[line];
                for (i = 0; i < t.len; i++)
                {
                    if (((t.fmt != null) ? t.fmt[i] : t.UniFmt) == pict)
                        return line;
                }
            }
            return -1;
        }

        /*****************************************************************************
            AddFrame:
            A new frame at the end of the list (document pixels), of a section and a
            page; the frame table grows when full.
        ******************************************************************************/
        internal int AddFrame(int x, int y, int width, int height, int s, int page)
        {
            int n = e.TotalFrames, i, size;
            tc.StrFrame f;

            if (n >= e.frame.Length)
            {
                // Growth by half plus 20: a full table of 40 grows to 80.
                size = n + n / 2 + 20;
                e.frame = ReAlloc(e.frame, size);
                for (i = n; i < size; i++)
                    e.frame[i] = new tc.StrFrame();
            }

            // Every frame is a fresh object, so nothing carries over from an earlier refresh.
            f = new tc.StrFrame();
            f.x = f.ScrX = x;
            f.y = f.ScrY = y;
            // A negative size is stored as 0.
            f.width = f.ScrWidth = Math.Max(width, 0);
            f.height = f.ScrHeight = Math.Max(height, 0);
            // A frame holds no lines until the caller sets its range.
            f.PageFirstLine = f.PageLastLine = -1;
            f.sect = s;
            f.page = page;
            f.DispFrame = f.BoxFrame = n;
            e.frame[n] = f;
            e.TotalFrames++;
            return n;
        }

        /*****************************************************************************
            AddEmptyFrame:
            An empty frame (no text: PaintRows clears it) in a colour (CLR_WHITE: the
            page colour) with frame flags.
        ******************************************************************************/
        internal int AddEmptyFrame(int x, int y, int width, int height, Color color, int flags, int s, int page)
        {
            int fr;

            // Zero or negative sizes add nothing and return -1. Callers pass differences that may
            // be 0, such as a zero margin.
            if (width <= 0 || height <= 0)
                return -1;

            fr = AddFrame(x, y, width, height, s, page);
            e.frame[fr].empty = true;
            e.frame[fr].flags = flags;
            e.frame[fr].level = -1;
            // For white, the colour and shading are left as AddFrame made them.
            if (!IsSameColor(color, tc.CLR_WHITE))
            {
                e.frame[fr].BackColor = color;
                e.frame[fr].shading = -1;
            }
            return fr;
        }

        /*****************************************************************************
            AddTextRun:
            A text frame for a run of lines of the body (level 0).
        ******************************************************************************/
        internal int AddTextRun(int first, int last, int x, int y, int width, int height, int s, int page)
        {
            int fr = AddFrame(x, y, width, height, s, page);
            tc.StrFrame f = e.frame[fr];
            int offset;

            f.PageFirstLine = first;
            f.PageLastLine = last;
            f.level = TableLevel(first);
            offset = LevelOffset(f.level);
            // The run takes its first line's level when some line has it, else the base level.
            if (f.level != offset && !HasLevelLines(first, last, f.level))
                f.level = offset;
            f.empty = !HasLevelLines(first, last, f.level);
            return fr;
        }

        /*****************************************************************************
            GetFrame:
            The painted frame that holds a line (its range and level; a frame of the
            line's page first); -1 when none. Non-page mode: frame 0.
        ******************************************************************************/
        internal int GetFrame(int line)
        {
            int i, level, page, found = -1;
            tc.StrFrame f;

            if (line < 0 || line >= e.TotalLines)
                return -1;
            if (!e.TerArg.PageMode)
                return 0;

            level = TableLevel(line);
            page = e.text[line].page;
            for (i = 0; i < e.TotalFrames; i++)
            {
                f = e.frame[i];
                if (f == null || f.empty || f.level != level || line < f.PageFirstLine || line > f.PageLastLine)
                    continue;
                // A frame on the line's page wins. Otherwise the first match in list order is
                // returned.
                if (f.page == page)
                    return i;
                if (found < 0)
                    found = i;
            }
            return found;
        }

        /*****************************************************************************
            GetFrameSpace:
            The part of a rectangle (document pixels) that a paragraph frame other
            than the current one covers: left = its start from the rectangle's left,
            right = its width (layout units), count = the frames that overlap; 0, 0
            when none does. frame: the frame the rectangle belongs to (-1: the current).
        ******************************************************************************/
        internal bool GetFrameSpace(int frame, RECT rect, out int left, out int right, out int count)
        {
            int i, l = int.MaxValue, r = int.MinValue;
            tc.StrFrame f;

            left = right = count = 0;
            if (frame < 0)
                frame = e.CurFrame;

            for (i = 0; i < e.TotalFrames; i++)
            {
                f = e.frame[i];
                // The frame itself, frames that are not paragraph frames, and watermarks are
                // skipped.
                if (i == frame || f.ParaFrameId <= 0 || True(f.flags & FRAME_WATERMARK))
                    continue;
                // Only true overlap counts, not touching edges.
                if (f.y >= rect.bottom || f.y + f.height <= rect.top || f.x >= rect.right || f.x + f.width <= rect.left)
                    continue;
                // The span covers all overlaps clipped to the rectangle, gaps between them
                // included. With a rectangle 100..500 and frames 150..250 and 300..600, left is 50
                // and right is 350 pixels, in units.
                l = Math.Min(l, Math.Max(f.x, rect.left));
                r = Math.Max(r, Math.Min(f.x + f.width, rect.right));
                count++;
            }
            if (count == 0)
                return false;

            left = ScrToUnitX(l - rect.left);
            right = ScrToUnitX(r - l);
            return true;
        }

        /*****************************************************************************
            GetLinePoints:
            The end points of a line object's frame (document pixels): from the top
            left to the bottom right, or from the bottom left up to the top right
            (LINE_UPHAND).
        ******************************************************************************/
        internal bool GetLinePoints(int frame, out int x1, out int y1, out int x2, out int y2)
        {
            tc.StrFrame f;
            int fid;

            x1 = y1 = x2 = y2 = 0;
            if (frame < 0 || frame >= e.TotalFrames)
                return false;

            f = e.frame[frame];
            fid = f.ParaFrameId;
            x1 = f.x;
            x2 = f.x + f.width;
            if (fid > 0 && fid < e.TotalParaFrames && e.ParaFrame[fid].LineType == tc.LINE_UPHAND)
            {
                y1 = f.y + f.height;
                y2 = f.y;
            }
            else
            {
                y1 = f.y;
                y2 = f.y + f.height;
            }
            return true;
        }

        //---------------------------------------------------------------------------
        // Rotation and right-to-left
        //---------------------------------------------------------------------------

        // the transform of the Graphics before FrameRotateDC rotated it
        Matrix NoRotateTransform;

        /*****************************************************************************
            FrameAngle:
            The text angle of a frame: that of its cell or paragraph frame (90: the
            text runs up, 270: down), else 0.
        ******************************************************************************/
        internal int FrameAngle(int frame)
        {
            tc.StrFrame f;

            if (frame < 0 || frame >= e.TotalFrames)
                return 0;
            f = e.frame[frame];
            if (f.ParaFrameId > 0 && f.ParaFrameId < e.TotalParaFrames)
                return e.ParaFrame[f.ParaFrameId].TextAngle;
            if (f.CellId > 0 && f.CellId < e.TotalCells)
                return e.cell[f.CellId].TextAngle;
            return 0;
        }

        /*****************************************************************************
            FrameRotateX:
            The x of a point of a rotated-text frame: its text is laid out in a box
            of the frame's height by its width at the frame's corner and turned by
            the frame's angle (90: running up, else running down).
        ******************************************************************************/
        internal int FrameRotateX(int x, int y, int frame)
        {
            tc.StrFrame f;

            if (frame < 0 || frame >= e.TotalFrames || FrameAngle(frame) == 0)
                return x;
            f = e.frame[frame];
            // 90 maps the frame's top-left corner to its bottom-left, and 270 maps it to its
            // top-right. For a frame at (100, 200) that is 50 wide and 300 high, the point (100,
            // 200) goes to (100, 500) at 90 and to (150, 200) at 270.
            if (FrameAngle(frame) == 90)
                return f.x + (y - f.y);
            return f.x + f.width - (y - f.y);
        }

        /*****************************************************************************
            FrameRotateY:
            The y of a point of a rotated-text frame (see FrameRotateX).
        ******************************************************************************/
        internal int FrameRotateY(int x, int y, int frame)
        {
            tc.StrFrame f;

            if (frame < 0 || frame >= e.TotalFrames || FrameAngle(frame) == 0)
                return y;
            f = e.frame[frame];
            if (FrameAngle(frame) == 90)
                return f.y + f.height - (x - f.x);
            return f.y + (x - f.x);
        }

        /*****************************************************************************
            FrameRotateRect:
            A rectangle of a rotated-text frame: both corners turned (left may end up
            right of right, top below bottom: the corners are not reordered).
        ******************************************************************************/
        internal bool FrameRotateRect(ref RECT rect, int frame)
        {
            int x1, y1, x2, y2;

            x1 = FrameRotateX(rect.left, rect.top, frame);
            y1 = FrameRotateY(rect.left, rect.top, frame);
            x2 = FrameRotateX(rect.right, rect.bottom, frame);
            y2 = FrameRotateY(rect.right, rect.bottom, frame);
            rect.left = x1;
            rect.top = y1;
            rect.right = x2;
            rect.bottom = y2;
            return true;
        }

        /*****************************************************************************
            FrameRotateDC:
            Turn a Graphics for a rotated-text frame, so that what is drawn in the
            frame's unturned box lands turned (FrameNoRotateDC undoes it).
        ******************************************************************************/
        internal bool FrameRotateDC(Graphics gr, int frame)
        {
            Matrix m;
            tc.StrFrame f;
            int angle = FrameAngle(frame);

            if (gr == null || angle == 0)
                return false;

            f = e.frame[frame];
            // The transform is saved only on the first rotation, so FrameNoRotateDC restores the
            // state from before any rotation. Graphics.Transform returns a copy, so later changes
            // to gr do not alter it.
            if (NoRotateTransform == null)
                NoRotateTransform = gr.Transform;
            if (angle == 90)
                m = new Matrix(0, -1, 1, 0, f.x - f.y, f.x + f.y + f.height);
            else
                m = new Matrix(0, 1, -1, 0, f.x + f.y + f.width, f.y - f.x);
            // The saved transform is restored before the rotation is prepended, so rotations for
            // several frames never pile up. Prepend applies the rotation in frame coordinates,
            // before the transform the Graphics already had.
            gr.Transform = NoRotateTransform;
            gr.MultiplyTransform(m, MatrixOrder.Prepend);
            m.Dispose();
            return true;
        }

        /*****************************************************************************
            FrameNoRotateDC:
            Undo FrameRotateDC: the Graphics' transform as it was.
        ******************************************************************************/
        internal bool FrameNoRotateDC(Graphics gr)
        {
            if (gr == null || NoRotateTransform == null)
                return false;

            gr.Transform = NoRotateTransform;
            NoRotateTransform.Dispose();
            // Cleared so the next FrameRotateDC saves the transform afresh. This must run once per
            // rotation, since a second call returns false without restoring.
            NoRotateTransform = null;
            return true;
        }

        /*****************************************************************************
            RtlX:
            The x of a run [x, x + width) mirrored in a right-to-left frame: the runs
            of a line are laid out from the left of the frame's text area and shown
            from its right (a run keeps its inner order; the segment does not change
            the mirror).
        ******************************************************************************/
        internal int RtlX(int x, int width, int frame, tc.StrLineSeg seg)
        {
            int left, right;

            RtlArea(frame, out left, out right);
            // A mirror about the area's middle. In 100..600, a run at 150 that is 50 wide goes to
            // 500, so 50 from the left becomes 50 from the right.
            return left + right - x - width;
        }

        /*****************************************************************************
            RtlArea:
            The text area of a frame that right-to-left text is mirrored in.
        ******************************************************************************/
        internal bool RtlArea(int frame, out int left, out int right)
        {
            tc.StrFrame f;

            // An out-of-range frame falls back to frame 0.
            if (frame < 0 || frame >= e.TotalFrames)
                frame = 0;
            f = e.frame[frame];
            left = f.x + f.SpaceLeft;
            // The non-page frame has no real width, so the wrap width of the caret's line is used,
            // at least 1.
            if (f.width >= 9999 || !e.TerArg.PageMode)
                right = left + Math.Max(TerWrapWidth(Math.Max(Math.Min(e.CurLine, e.TotalLines - 1), 0), -1), 1);
            else
                right = f.x + f.width - f.SpaceRight;
            return true;
        }

        /*****************************************************************************
            RtlX:
            The x of a run mirrored in a right-to-left frame (RtlX without a segment).
        ******************************************************************************/
        internal int RtlX(int x, int width, int frame)
        {
            return RtlX(x, width, frame, default(tc.StrLineSeg));
        }

        /*****************************************************************************
            RtlRect:
            A rectangle mirrored in a right-to-left frame and segment.
        ******************************************************************************/
        internal bool RtlRect(ref RECT rect, int frame, tc.StrLineSeg seg)
        {
            // Each edge is mirrored as a point, so the right edge becomes the new left.
            int left = RtlX(rect.right, 0, frame, seg);
            int right = RtlX(rect.left, 0, frame, seg);

            rect.left = left;
            rect.right = right;
            return true;
        }

        /*****************************************************************************
            IsRtlChar:
            True for a character of a right-to-left script (Hebrew, Arabic, Syriac,
            Thaana and their presentation forms).
        ******************************************************************************/
        internal bool IsRtlChar(char c)
        {
            return (c >= 0x0590 && c <= 0x08FF) || (c >= 0xFB1D && c <= 0xFDFF) || (c >= 0xFE70 && c <= 0xFEFF);
        }

        /*****************************************************************************
            GetLineSeg2:
            The left-to-right and right-to-left segments of a line of text, in logical
            order, contiguous and covering the len characters: characters of a
            right-to-left script or font are right to left, letters and digits of
            other scripts left to right; spaces and marks between two characters of
            one direction take it, else the paragraph's direction (right to left for
            line -1 or a right-to-left paragraph). count: the number of segments.
        ******************************************************************************/
        internal tc.StrLineSeg[] GetLineSeg2(int line, ushort[] widths, out int count, int len, int x, char[] text, ushort[] cfmt)
        {
            // The arrays are at least one long, so an empty line's single segment fits.
            tc.StrLineSeg[] seg = new tc.StrLineSeg[Math.Max(len, 1)];
            int[] dir = new int[Math.Max(len, 1)];          // 1 right to left, 2 left to right, 0 neutral
            int i, j, f, prev;
            bool ParaRtl, rtl;
            char c;

            ParaRtl = line < 0 || line >= e.TotalLines || True(e.text[line].flags2 & (int)TXTF2.PARA_IS_RTL)
                || WrapPfmt(e.text[line].pfmt).flow == 1;
            for (i = 0; i < len; i++)
            {
                c = text[i];
                // A character without a format entry uses font 0.
                f = (cfmt != null && i < cfmt.Length) ? WrapFont(cfmt[i]) : 0;
                // A right-to-left font turns only letters; digits in it stay left to right.
                if (IsRtlChar(c) || (e.TerFont[f].rtl && char.IsLetter(c)))
                    dir[i] = 1;
                else if (char.IsLetterOrDigit(c))
                    dir[i] = 2;
                else
                    dir[i] = 0;
            }

            // the neutrals: the direction around them when both sides agree, else the paragraph's
            for (i = 0, prev = 0; i < len; i = j)
            {
                if (dir[i] != 0)
                {
                    prev = dir[i];
                    j = i + 1;
                    continue;
                }
                for (j = i; j < len && dir[j] == 0; j++)
                    ;
                // Neutrals take the direction around them only when both sides agree. Leading and
                // trailing neutrals take the paragraph's. In a right-to-left paragraph, the space
                // in "ab cd" stays left to right, while a final "." turns right to left.
                f = (prev != 0 && j < len && dir[j] == prev) ? prev : (ParaRtl ? 1 : 2);
                for (; i < j; i++)
                    dir[i] = f;
            }

            count = 0;
            for (i = 0; i < len; i++)
            {
                rtl = dir[i] == 1;
                // A segment starts at each change of direction, so each col is the sum of the
                // counts before it.
                if (count == 0 || rtl != seg[count - 1].rtl)
                {
                    seg[count].col = i;
                    seg[count].count = 0;
                    seg[count].rtl = rtl;
                    count++;
                }
                seg[count - 1].count++;
            }
            // An empty line gets one empty segment in the paragraph's direction.
            if (count == 0)
            {
                seg[0].col = 0;
                seg[0].count = 0;
                seg[0].rtl = ParaRtl;
                count = 1;
            }
            return seg;
        }

        /*****************************************************************************
            GetCharSeg:
            The segment that holds a column (the last one for a column past them).
        ******************************************************************************/
        internal int GetCharSeg(int line, int col, int TotalSegs, tc.StrLineSeg[] segs)
        {
            int i;

            if (segs == null || TotalSegs <= 0)
                return 0;
            for (i = 0; i < TotalSegs && i < segs.Length; i++)
            {
                if (col >= segs[i].col && col < segs[i].col + segs[i].count)
                    return i;
            }
            // A column past all segments falls in the last one.
            return Math.Min(TotalSegs, segs.Length) - 1;
        }
    }
}
