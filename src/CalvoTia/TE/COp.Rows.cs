using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace CalvoTia.TE
{
    /// Rows: the painter of the rows of a frame, the layout of a row (where each character
    /// goes), the list numbers and the row arrays.
    internal partial class COp
    {
        // the row laid out last (LayoutRow): its line and frame, the x of its first character
        // (document pixels), the width and font of each of its characters, and where the
        // characters to show end (the paragraph or cell mark is not shown)
        int RowLine = -1;
        int RowFrame = -1;
        bool RowValid;
        int RowStartX;
        int RowShowCount;
        ushort[] RowWidths;
        ushort[] RowFmt;

        // a row beside a paragraph frame: the column its text goes on at after the frame's room
        // (-1: none) and the x where it goes on (document pixels)
        int RowGapCol = -1;
        /// <summary>
        /// Read only while RowGapCol is 0 or more.
        /// </summary>
        int RowGapEnd;

        // line flag: the line shows a list number (tabw.ListText in tabw.ListFontId)
        internal const int LFLAG_LIST = 33554432;

        /*****************************************************************************
            PaintRows:
            Paint the rows FirstRow..LastRow (9999: to the end) of the current frame
            (non-page mode: frame 0 from e.BeginLine). Row r is the line
            frame.ScrFirstLine + r; lines of another level (other frames) take no
            room. Fills RowX/RowY/RowHeight from frame.RowOffset (RowX: x of the
            row's first character, RowY: its top, RowHeight: its height with the
            spacing; the slot after the last row holds its bottom), e.CurLineY, the
            frame's ScrLastLine (the last row in view; non-page mode: the last one
            wholly in view, with e.WinHeight the number of those rows); clears the
            rest of the frame below the rows (a full paint) and draws the frame's
            borders.
        ******************************************************************************/
        internal bool PaintRows(Graphics gr, int FirstRow, int LastRow)
        {
            int FrameNo, first, last, line, row, y, h, top, bottom, left, right, off, LastFull, FullRows, angle, NumberRow = 0;
            bool PageMode = e.TerArg.PageMode, full = (LastRow >= 9999);
            tc.StrFrame f;

            dm("PaintRows");

            if (gr == null || e.TotalLines <= 0)
                return false;

            if (!PageMode)
            {
                e.CurFrame = 0;
                SetNonPageFrame();
                // BeginLine may lie past the end; it is clamped into 0..TotalLines-1, which the
                // check above keeps non-empty.
                e.frame[0].ScrFirstLine = Math.Max(Math.Min(e.BeginLine, e.TotalLines - 1), 0);
                e.FrameShading = 0;
                e.FrameBkColor = tc.CLR_WHITE;
                e.PaintFrameFlags = 0;
                e.SectLine = -1;
                // List numbers are counted through the whole document on a full paint only;
                // partial paints reuse each line's tabw.ListText.
                if (full)
                    SetListTexts();
            }
            FrameNo = e.CurFrame;
            if (FrameNo < 0 || FrameNo >= e.TotalFrames)
                return false;
            f = e.frame[FrameNo];

            // the part of the frame to paint (a turned frame: its unturned box)
            angle = PageMode ? FrameAngle(FrameNo) : 0;
            e.ScrFrameAngle = angle;
            left = f.ScrX;
            top = f.ScrY;
            if (angle != 0)
            {
                right = f.x + f.height;
                bottom = f.y + f.width;
                FrameRotateDC(gr, FrameNo);
            }
            else
            {
                right = f.ScrX + f.ScrWidth;
                bottom = f.ScrY + f.ScrHeight;
                if (right > e.TerWinOrgX + e.TerWinWidth)
                    right = e.TerWinOrgX + e.TerWinWidth + 1;
                if (!PageMode)
                    bottom = e.TerWinOrgY + e.TerWinHeight;
            }

            if (f.empty || f.ScrFirstLine < 0)
            {
                // A frame that only draws its border is not cleared.
                if (full && right > left && bottom > top && !True(f.flags & FRAME_BORDER_ONLY))
                    e.draw.ClearEOL(gr, left, top, right, bottom - top, false);
                return EndPaintRows(gr, FrameNo, angle);
            }

            first = f.ScrFirstLine;
            last = PageMode ? Math.Min(f.ScrLastLine, f.PageLastLine) : e.TotalLines - 1;
            if (last >= e.TotalLines)
                last = e.TotalLines - 1;
            off = f.RowOffset;
            ExpandRowArrays(off + (last - first + 1) + 2);

            // the line numbers count the numbered lines of the frame from its first one
            if (PageMode && e.SectLine >= 0)
            {
                // Line numbers go on from the page's first line: lines before ScrFirstLine at the
                // frame's level with a height are counted first.
                for (line = f.PageFirstLine; line < first; line++)
                {
                    if (TableLevel(line) == f.level && ScrLineHeight(line, true) > 0)
                        NumberRow++;
                }
            }

            y = top;
            LastFull = first;
            FullRows = 0;
            for (line = first, row = 0; line <= last; line++, row++)
            {
                // Lines of another level keep their slot with no height so that row stays line -
                // ScrFirstLine.
                if (PageMode && TableLevel(line) != f.level)
                {
                    e.RowX[off + row] = left;
                    e.RowY[off + row] = y;
                    e.RowHeight[off + row] = 0;
                    continue;
                }
                // The first line is always laid out, even when it starts at or below the bottom.
                if (y >= bottom && line > first)
                    break;

                h = PageMode ? ScrLineHeight(line, true) : NonPageRowHeight(line);
                e.RowY[off + row] = y;
                e.RowHeight[off + row] = h;
                if (row >= FirstRow && row <= LastRow && h > 0)
                    PaintOneRow(gr, FrameNo, line, NumberRow, y, h, left, right);
                // Only a line PaintOneRow laid out in this pass gives RowX; a row outside
                // FirstRow..LastRow with a height keeps the RowX the slot already held.
                if (RowValid && RowLine == line)
                    e.RowX[off + row] = RowStartX;
                else if (h == 0)
                    e.RowX[off + row] = left;
                if (line == e.CurLine)
                    e.CurLineY = y - e.TerWinOrgY;

                y += h;
                if (h > 0)
                    NumberRow++;
                // The first line always counts as full, so WinHeight is at least 1 and ScrLastLine
                // at least ScrFirstLine.
                if (y <= bottom || line == first)
                {
                    LastFull = line;
                    FullRows++;
                }
            }
            e.RowY[off + row] = y;
            e.RowX[off + row] = left;
            e.RowHeight[off + row] = 0;

            if (PageMode)
            {
                if (full)
                    f.ScrLastLine = Math.Max(line - 1, first);
            }
            else
            {
                f.ScrLastLine = LastFull;
                e.WinHeight = Math.Max(FullRows, 1);
            }

            // the rest of the frame
            ResetRowState();
            if (full && y < bottom && right > left)
                e.draw.ClearEOL(gr, left, y, right, bottom - y, false);

            return EndPaintRows(gr, FrameNo, angle);
        }

        /*****************************************************************************
            EndPaintRows:
            After the rows of a frame: the row state back to none, the Graphics
            unturned, the frame's borders.
        ******************************************************************************/
        internal bool EndPaintRows(Graphics gr, int FrameNo, int angle)
        {
            ResetRowState();
            if (angle != 0)
                FrameNoRotateDC(gr);
            e.ScrFrameAngle = 0;
            DrawFrameBorders(gr, FrameNo);
            // Without this, a later PaintRows could match RowLine to a line it did not lay out and
            // take that line's RowStartX.
            RowValid = false;
            return true;
        }

        /*****************************************************************************
            ResetRowState:
            The per-row state that the painters read back to "no row".
        ******************************************************************************/
        internal void ResetRowState()
        {
            e.SpaceBef = e.SpaceAft = e.ParaSpcBef = e.ParaSpcAft = 0;
            e.ScrYOffset = 0;
            e.TextBorder = 0;
            e.ParaShading = 0;
            e.ParaBackColor = tc.CLR_WHITE;
            e.ScrRtl = false;
            e.pScrSeg = null;
            e.TotalScrSeg = e.CurScrSeg = 0;
            e.ExpandLineFmt = false;
        }

        /*****************************************************************************
            NonPageRowHeight:
            The height of a line in non-page mode: header and footer lines are not
            shown, a page break shows as a row of its own.
        ******************************************************************************/
        internal int NonPageRowHeight(int line)
        {
            tc.StrLine t = e.text[line];

            if (IsHdrFtrLine(line))
                return 0;
            // A page break line (only the break character) shows as a row of its own height.
            if (t.len == 1 && t.txt[0] == tc.TXO_PAGE)
                return GetRowHeight(line);
            return ScrLineHeight(line, true);
        }

        /*****************************************************************************
            PaintOneRow:
            Paint one row (line) of a frame at y, h high with its spacing, between
            left and right: the indent area, the bullet, the line number, the text
            (DisplayText), the rest of the row, the paragraph border, the change bar
            and the hilight.
        ******************************************************************************/
        internal bool PaintOneRow(Graphics gr, int FrameNo, int line, int NumberRow, int y, int h, int left, int right)
        {
            tc.StrLine t = e.text[line];
            tc.StrPfmt pf = WrapPfmt(t.pfmt);
            tc.StrFrame f = e.frame[FrameNo];
            int height, BaseHeight, before, after, indent, rindent, first, AreaX, W, a, b, BegCol, EndCol, pad, ShadeRight;
            bool FirstRow, LastRow, shaded, painted = false;
            string ds;

            LayoutRow(line, FrameNo);
            AreaX = RowAreaX(FrameNo);
            W = TerWrapWidth(line, -1);
            GetParaIndents(t.pfmt, out indent, out rindent, out first);
            FirstRow = (line == 0 || WrapUnitEnds(line - 1));
            LastRow = WrapUnitEnds(line);

            // heights and spacing
            height = GetRowHeight(line);
            GetLineHeight(line, out BaseHeight, out tc.SkipInt);
            if (BaseHeight > height)
                BaseHeight = height;
            GetLineSpacing(line, height, out before, out after, true);
            // The row height h passed in wins: the text height becomes h less the spacing, never
            // below 0. Example: h 20, before 3, after 2 gives height 15.
            if (height + before + after != h)
            {
                height = Math.Max(h - before - after, 0);
                if (BaseHeight > height)
                    BaseHeight = height;
            }
            e.SpaceBef = before;
            e.SpaceAft = after;
            e.ParaSpcBef = FirstRow ? TwipsToScrY(pf.SpaceBefore) : 0;
            e.ParaSpcAft = LastRow ? TwipsToScrY(pf.SpaceAfter) : 0;
            e.ScrYOffset = 0;
            e.CurPfmt = t.pfmt;

            // paragraph border
            e.TextBorder = pf.flags & (PARA_BOX | tc.PARA_BOX_DOUBLE | tc.PARA_BOX_THICK | tc.PARA_BOX_BETWEEN);
            // The top border shows only on the paragraph's first row, the bottom and between
            // borders only on its last.
            if (!FirstRow)
                e.TextBorder &= ~tc.PARA_BOX_TOP;
            if (!LastRow)
                e.TextBorder &= ~(tc.PARA_BOX_BOT | tc.PARA_BOX_BETWEEN);
            // A hanging first line moves the box left on the first row only. Example: indent 40,
            // first -20 gives AreaX + 20; later rows AreaX + 40.
            e.BoxLeft = AreaX + Math.Min(indent, indent + (FirstRow ? first : 0));
            e.BoxRight = AreaX + W - rindent;
            e.ParaBoxColor = pf.BorderColor;
            e.ParaBoxSpace = pf.BorderSpace;

            // right to left
            e.ScrRtl = True(t.flags2 & (int)TXTF2.PARA_IS_RTL) || pf.flow == 1;
            if (e.ScrRtl)
            {
                e.pScrSeg = GetLineSeg2(line, RowWidths, out e.TotalScrSeg, t.len, RowStartX, t.txt, RowFmt);
                e.CurScrSeg = 0;
            }
            else
            {
                e.pScrSeg = null;
                e.TotalScrSeg = e.CurScrSeg = 0;
            }

            // the indent area, shaded from the border on (the shading spans the border box)
            e.ParaShading = 0;
            e.ParaBackColor = tc.CLR_WHITE;
            shaded = pf.shading != 0 || !IsSameColor(pf.BkColor, tc.CLR_WHITE);
            pad = (e.TextBorder != 0) ? TwipsToScrX(e.ParaBoxSpace) : 0;
            // The shading ends one pixel past a bordered box and its space, never past the frame's
            // right.
            ShadeRight = Math.Min(e.BoxRight + pad + ((e.TextBorder != 0) ? 1 : 0), right);
            // A shaded paragraph is shaded from its border box (less the border space) when that
            // lies left of the text; the part left of that is cleared unshaded first, since
            // ParaShading is still 0 here.
            a = shaded ? Math.Min(e.BoxLeft - pad, RowStartX) : RowStartX;
            if (a > left)
                e.draw.ClearEOL(gr, left, y, Math.Min(a, right), h, false);
            e.ParaShading = pf.shading;
            e.ParaBackColor = IsSameColor(pf.BkColor, tc.CLR_WHITE) ? tc.CLR_WHITE : pf.BkColor;
            if (shaded && RowStartX > Math.Max(a, left))
                e.draw.ClearEOL(gr, Math.Max(a, left), y, Math.Min(RowStartX, right), h, false);

            // a page break in non-page mode
            if (!e.TerArg.PageMode && t.len == 1 && t.txt[0] == tc.TXO_PAGE)
            {
                e.draw.ClearEOL(gr, RowStartX, y, right, h, false);
                e.draw.WriteBreakLine(gr, e.MsgString[145], AreaX, y + h / 2, Math.Max(W, 1), null);
                // This path returns before the widths are set, so only the row state is reset.
                ResetRowState();
                return true;
            }

            // bullet or list number, line number
            if (FirstRow && HasBullet(t.pfmt))
                e.draw.DrawBullet(gr, line, t.pfmt, AreaX + indent + first, y + e.SpaceBef, BaseHeight, true);
            // Line numbers show only in sections with flag 512 set.
            if (e.TerArg.PageMode && e.SectLine >= 0 && (e.TerSect[f.sect].flags & 512) != 0)
                e.draw.DrawSectLineNbr(gr, NumberRow, AreaX, y + e.SpaceBef, BaseHeight);

            // the text, in runs of shown characters, each character with its font
            // (ExpandLineFmt: DisplayText's per-character path, which draws tabs and marks)
            e.pLineCharWidth = RowWidths;
            e.TempCfmt = RowFmt;
            e.ExpandLineFmt = true;
            e.NextX = RowStartX;
            // A hidden character is skipped alone, a page number field is a run of one, and any
            // other run goes on through the following shown, non-field characters.
            for (a = 0; a < RowShowCount; a = b)
            {
                if (IsRowHiddenFont(RowFmt[a]))
                {
                    b = a + 1;
                    continue;
                }
                ds = DynFieldText(line, RowFmt[a], FrameNo, out tc.SkipInt);
                for (b = a + 1; ds == null && b < RowShowCount && !IsRowHiddenFont(RowFmt[b])
                    && DynFieldText(line, RowFmt[b], FrameNo, out tc.SkipInt) == null; b++)
                    ;
                // NextX comes from RowWidthTo so a frame's room before the run is skipped; for the
                // first run it is RowStartX.
                e.NextX = RowStartX + ((a > 0) ? RowWidthTo(a) : 0);   // DisplayText puts a frame's room at the row's start
                if (ds != null)
                    PaintDynField(gr, line, a, ds, y, height, BaseHeight);
                else
                    e.draw.DisplayText(gr, a, y, height, BaseHeight, CopyArray(t.txt, a, b - a), b - a, line, !RowHasShown(b), 'T');
                painted = true;
            }
            // A row with no shown character still goes through DisplayText once, with no
            // characters.
            if (!painted)
            {
                e.NextX = RowStartX;
                e.draw.DisplayText(gr, 0, y, height, BaseHeight, new char[0], 0, line, true, 'T');
            }

            // the rest of the row (DisplayText fills it in frames other than frame 0; shading ends at the box)
            a = RowStartX + RowWidthTo(RowShowCount);
            if (RowShowCount > 0 && True(e.TerFont[RowFmt[RowShowCount - 1]].style & tc.STYLE_ITALIC))
                a += LwrCharWidth(RowFmt[RowShowCount - 1], true, 'W');
            if (e.ScrFrameAngle == 0 && !e.ScrRtl)
            {
                b = right;
                // Past ShadeRight the row is cleared unshaded, then the shading comes back for the
                // part before it.
                if (shaded && ShadeRight < right)
                {
                    e.ParaShading = 0;
                    e.ParaBackColor = tc.CLR_WHITE;
                    e.draw.ClearEOL(gr, Math.Max(ShadeRight, a), y, right, h, false);
                    e.ParaShading = pf.shading;
                    e.ParaBackColor = IsSameColor(pf.BkColor, tc.CLR_WHITE) ? tc.CLR_WHITE : pf.BkColor;
                    b = ShadeRight;
                }
                if (FrameNo == 0 && a < b)
                    e.draw.ClearEOL(gr, Math.Max(a, left), y, b, h, false);
            }

            // the paragraph's space before and after is not shaded
            if (shaded && (e.ParaSpcBef > 0 || e.ParaSpcAft > 0))
            {
                e.ParaShading = 0;
                e.ParaBackColor = tc.CLR_WHITE;
                if (e.ParaSpcBef > 0)
                    e.draw.ClearEOL(gr, left, y, right, Math.Min(e.ParaSpcBef, h), false);
                // The space after is cleared only when shorter than the row, so a row made of that
                // space alone is left as it is.
                if (e.ParaSpcAft > 0 && e.ParaSpcAft < h)
                    e.draw.ClearEOL(gr, left, y + h - e.ParaSpcAft, right, e.ParaSpcAft, false);
                e.ParaShading = pf.shading;
                e.ParaBackColor = IsSameColor(pf.BkColor, tc.CLR_WHITE) ? tc.CLR_WHITE : pf.BkColor;
            }

            // paragraph border (its sides lie outside the text: the rectangle takes them in), change bar, hilight
            if (e.TextBorder != 0)
            {
                RECT rect;
                // The border's space plus twice one point plus two pixels, so the border lines on
                // both sides fall inside the rectangle.
                a = TwipsToScrX(e.ParaBoxSpace) + 2 * PointsToScrX(1) + 2;
                SetRect(out rect, Math.Min(left, e.BoxLeft - a), y, Math.Max(right, e.BoxRight + a + 1), y + h);
                e.draw.DrawParaBorder(gr, rect, true);
            }
            if (e.ShowTrackMarks && LineHasRevision(line))
                e.draw.DrawTrackingLine(gr, f.x, y, h);
            if (RowHilight(line, out BegCol, out EndCol))
            {
                // The selection is saved in two parts split at RowGapCol, so the frame's room
                // between them stays unhighlighted.
                if (RowGapCol > BegCol && RowGapCol < EndCol)       // not over a paragraph frame beside the row
                {
                    e.draw.SaveHlLine(gr, line, BegCol, RowGapCol, y, h);
                    BegCol = RowGapCol;
                }
                e.draw.SaveHlLine(gr, line, BegCol, EndCol, y, h);
            }

            // Drawing after this row must not read its widths.
            e.pLineCharWidth = null;
            ResetRowState();
            return true;
        }

        /*****************************************************************************
            DynFieldText:
            The text a page number field shows in a frame in place of the character
            the reader stored (the number of the frame's page, or the number of
            pages) and its width in the field's font; null for other characters.
        ******************************************************************************/
        internal string DynFieldText(int line, int font, int FrameNo, out int width)
        {
            string text;
            int i;

            width = 0;
            if (!True(e.text[line].flags & (1073741824 | 134217728)) || !IsDynField(e.TerFont[font].FieldId))
                return null;
            if (e.TerFont[font].FieldId == tc.TF_PAGE)
                text = e.PageInfo[e.TerArg.PageMode ? e.frame[FrameNo].page : e.text[line].page].DispNbr.ToString();
            else
                text = e.TotalPages.ToString();
            for (i = 0; i < text.Length; i++)
                width += LwrCharWidth(font, true, text[i]);
            return text;
        }

        /*****************************************************************************
            PaintDynField:
            Draw a page number field (the character at col of the row laid out last)
            as the text it shows, in its font, where the character goes.
        ******************************************************************************/
        internal bool PaintDynField(Graphics gr, int line, int col, string text, int y, int height, int BaseHeight)
        {
            // DisplayText reads widths and fonts from col on, so the field's characters take slots
            // col.. of these arrays; only the fonts before col are copied, their widths stay 0.
            ushort[] fmt = new ushort[col + text.Length], widths = new ushort[col + text.Length];
            int i;

            Array.Copy(RowFmt, fmt, col);
            for (i = 0; i < text.Length; i++)
            {
                fmt[col + i] = RowFmt[col];
                widths[col + i] = (ushort)LwrCharWidth(RowFmt[col], true, text[i]);
            }
            e.TempCfmt = fmt;
            e.pLineCharWidth = widths;
            e.draw.DisplayText(gr, col, y, height, BaseHeight, text.ToCharArray(), text.Length, line, !RowHasShown(col + 1), 'T');
            // The row's arrays go back so the following runs use the laid-out widths and fonts.
            e.TempCfmt = RowFmt;
            e.pLineCharWidth = RowWidths;
            return true;
        }

        /*****************************************************************************
            RowHilight:
            The columns of a line that the selection covers (BegCol..EndCol, end
            excluded); false when none.
        ******************************************************************************/
        internal bool RowHilight(int line, out int BegCol, out int EndCol)
        {
            int BegRow = e.HilightBegRow, bc = e.HilightBegCol, EndRow = e.HilightEndRow, ec = e.HilightEndCol;

            BegCol = EndCol = 0;
            if (e.HilightType == (int)HilightEnums.HILIGHT_NORMAL || BegRow < 0 || EndRow < 0)
                return false;
            // The selection may run backwards; its ends are swapped so BegRow, BegCol come first.
            if (BegRow > EndRow || (BegRow == EndRow && bc > ec))
            {
                SwapInts(ref BegRow, ref EndRow);
                SwapInts(ref bc, ref ec);
            }
            if (line < BegRow || line > EndRow)
                return false;

            if (e.HilightType == (int)HilightEnums.HILIGHT_LINE)
            {
                BegCol = 0;
                EndCol = e.text[line].len;
            }
            else
            {
                BegCol = (line == BegRow) ? bc : 0;
                EndCol = (line == EndRow) ? ec : e.text[line].len;
            }
            if (BegCol < 0)
                BegCol = 0;
            if (EndCol > e.text[line].len)
                EndCol = e.text[line].len;
            // An empty range counts as no selection.
            return BegCol < EndCol;
        }

        /*****************************************************************************
            LineHasRevision:
            True when a line holds tracked (inserted or deleted) text.
        ******************************************************************************/
        internal bool LineHasRevision(int line)
        {
            tc.StrLine t = e.text[line];
            int i, f;

            for (i = 0; i < t.len; i++)
            {
                f = RowCharFont(t, i);
                if (e.TerFont[f].InsRev > 0 || e.TerFont[f].DelRev > 0)
                    return true;
                // A line without per-character formats is decided by its first character.
                if (t.fmt == null)
                    break;
            }
            return false;
        }

        /*****************************************************************************
            DrawFrameBorders:
            The borders of a frame (table cell, paragraph frame) after its rows: the
            sides of frame.border with a width, each line inside the frame's box.
            DrawFrameBorder shares a line between two cells (the left or top side
            draws it, the right or bottom side what is left of twice its width).
        ******************************************************************************/
        internal bool DrawFrameBorders(Graphics gr, int FrameNo)
        {
            tc.StrFrame f = e.frame[FrameNo];
            int x1, y1, x2, y2, cell = f.CellId;

            // Bits 1, 2, 4 and 8 draw the top, bottom, left and right sides; the box's right and
            // bottom are inclusive.
            if (f.border == 0 || f.width <= 0 || f.height <= 0)
                return true;

            x1 = f.x;
            y1 = f.y;
            x2 = f.x + f.width - 1;
            y2 = f.y + f.height - 1;

            if (cell > 0 && e.HtmlMode)
                return e.draw.DrawHtmlCellBorder(gr, cell, x1, y1, x2 + 1, y2 + 1, f.BorderWidth, true);

            if (True(f.border & 1) && f.BorderWidth[0] > 0)
                e.draw.DrawFrameBorder(gr, x1, y1, x2, y1, f.BorderWidth[0], 1);
            if (True(f.border & 2) && f.BorderWidth[1] > 0)
                e.draw.DrawFrameBorder(gr, x1, y2, x2, y2, f.BorderWidth[1], 2);
            if (True(f.border & 4) && f.BorderWidth[2] > 0)
                e.draw.DrawFrameBorder(gr, x1, y1, x1, y2, f.BorderWidth[2], 4);
            if (True(f.border & 8) && f.BorderWidth[3] > 0)
                e.draw.DrawFrameBorder(gr, x2, y1, x2, y2, f.BorderWidth[3], 8);
            return true;
        }

        //---------------------------------------------------------------------------
        // Row layout
        //---------------------------------------------------------------------------

        /*****************************************************************************
            RowAreaX:
            The left edge of a frame's text area (document pixels).
        ******************************************************************************/
        internal int RowAreaX(int FrameNo)
        {
            // A frame number out of range falls back to frame 0.
            if (FrameNo < 0 || FrameNo >= e.TotalFrames)
                FrameNo = 0;
            return e.frame[FrameNo].x + e.frame[FrameNo].SpaceLeft;
        }

        /*****************************************************************************
            LayoutRow:
            Where the characters of a line go in a frame: the width of each (the
            widths WordWrap measured with LwrCharWidth; hidden text, marks and breaks
            none, a tab up to its stop), the x of the first one from the paragraph's
            indents (a bullet's paragraph: its first row after the bullet) and the
            alignment (centred, right, justified: the spaces of a full row widened;
            a right-to-left row is laid out mirrored, its right alignment at the left).
            Sets RowLine, RowFrame, RowStartX, RowWidths, RowFmt, RowShowCount.
        ******************************************************************************/
        internal bool LayoutRow(int line, int FrameNo)
        {
            tc.StrLine t = e.text[line];
            tc.StrPfmt pf = WrapPfmt(t.pfmt);
            int n = t.len, i, x, xs, w, left, right, first, avail, content, end, spaces, extra, shift = 0, align;
            bool FirstRow, LastRow;
            char c;

            // Slot n is written as well (the font and a zero width at the line's end), so both
            // arrays need n + 1 entries; 32 spare avoid regrowing for each longer line.
            if (RowWidths == null || RowWidths.Length < n + 1)
            {
                RowWidths = new ushort[n + 32];
                RowFmt = new ushort[n + 32];
            }
            for (i = 0; i < n; i++)
                RowFmt[i] = (ushort)RowCharFont(t, i);
            // An empty line takes its paragraph's font for its end slot.
            RowFmt[n] = (n > 0) ? RowFmt[n - 1] : (ushort)WrapFont(t.UniFmt);

            // the characters to show: not the paragraph/cell mark, a \line or a hard break
            end = n;
            if (end > 0)
            {
                // Only the line's last character can be a mark or break, and at most one is left
                // out.
                c = t.txt[end - 1];
                if (IsLineEndChar(c) || IsHardWrapChar(c))
                    end--;
            }
            RowShowCount = end;

            FirstRow = (line == 0 || WrapUnitEnds(line - 1));
            // A line ending in character 11 also counts as a last row, so it is not justified.
            LastRow = WrapUnitEnds(line) || (n > 0 && t.txt[n - 1] == (char)11);
            GetParaIndents(t.pfmt, out left, out right, out first);
            xs = FirstRow ? ParaFirstRowIndent(line, t.pfmt) : left;
            // A negative indent starts the row at the text area's left.
            if (xs < 0)
                xs = 0;

            x = xs;
            for (i = 0; i < n; i++)
            {
                // Characters past the shown end and hidden ones take no room; a page number field
                // takes the width of the text it shows.
                if (i >= end || IsRowHiddenFont(RowFmt[i]))
                    w = 0;
                else if (DynFieldText(line, RowFmt[i], FrameNo, out w) == null)
                    w = WrapCharWidth(t.txt, RowFmt, i, n, t.pfmt, x);
                if (w < 0)
                    w = 0;
                // The widths are ushort: wider characters are held at ushort.MaxValue.
                if (w > ushort.MaxValue)
                    w = ushort.MaxValue;
                RowWidths[i] = (ushort)w;
                x += w;
            }
            RowWidths[n] = 0;

            // alignment: the content without its trailing spaces
            content = 0;
            spaces = 0;
            for (i = end - 1; i >= 0 && t.txt[i] == ' '; i--)
                ;
            for (; i >= 0; i--)
            {
                content += RowWidths[i];
                if (t.txt[i] == ' ' && RowWidths[i] > 0)
                    spaces++;
            }
            for (i = 0; i < end && t.txt[i] == ' '; i++)
                ;
            // The room for alignment: the wrap width less the right indent and the row's start.
            avail = TerWrapWidth(line, -1) - right - xs;
            align = pf.flags & tc.PARA_ALIGN;
            // A right-to-left row swaps left and right alignment; centred and justified stay.
            if (True(t.flags2 & (int)TXTF2.PARA_IS_RTL) || pf.flow == 1)
                align = True(align & (tc.PARA_CENTER | tc.PARA_JUSTIFY)) ? align : (True(align & tc.PARA_RIGHT) ? 0 : tc.PARA_RIGHT);
            // A row beside a paragraph frame is never aligned.
            if (t.tabw != null && True(t.tabw.type & tc.PM_FRAMESPACE))
                align = 0;
            if (True(align & tc.PARA_CENTER))
                shift = (avail - content) / 2;
            else if (True(align & tc.PARA_RIGHT))
                shift = avail - content;
            else if (True(align & tc.PARA_JUSTIFY) && !LastRow && spaces > 0 && avail > content)
            {
                extra = avail - content;
                for (i = end - 1; i >= 0 && t.txt[i] == ' '; i--)
                    ;
                for (; i >= 0 && spaces > 0; i--)
                {
                    if (t.txt[i] != ' ' || RowWidths[i] == 0)
                        continue;
                    w = extra / spaces;
                    RowWidths[i] = (ushort)Math.Min(RowWidths[i] + w, ushort.MaxValue);
                    extra -= w;
                    spaces--;
                }
            }
            // An overfull row is not shifted left of its start.
            if (shift < 0)
                shift = 0;

            RowStartX = RowAreaX(FrameNo) + xs + shift;

            // a row beside a paragraph frame: its text goes on after the frame's room, where
            // WriteFrameSpace puts it (the room is kept from the line's x, the text area's left)
            RowGapCol = -1;
            if (t.tabw != null && True(t.tabw.type & tc.PM_FRAMESPACE) && t.tabw.FrameCharPos >= 0)
            {
                // t.x is set here as a side effect to the text area's left in units, so FrameX is
                // taken from it; RowGapEnd is the screen x of the room's right edge.
                t.x = ScrToUnitX(RowAreaX(FrameNo));
                RowGapCol = t.tabw.FrameCharPos;
                RowGapEnd = UnitToScrX(t.x + t.tabw.FrameX) + UnitToScrX(t.tabw.FrameWidth);
            }
            RowLine = line;
            RowFrame = FrameNo;
            RowValid = true;
            return true;
        }

        /*****************************************************************************
            RowWidthTo:
            The width of the characters of the row laid out last before a column
            (with the room of a paragraph frame before RowGapCol).
        ******************************************************************************/
        internal int RowWidthTo(int col)
        {
            int i, x = 0;

            // The loop runs to col inclusive so a frame's room at col itself moves x before the
            // character at col. Example: RowStartX 100, RowGapEnd 300, gap at col 5, 50 pixels
            // before it: x becomes 200 at col 5.
            for (i = 0; i <= col && RowWidths != null && i < RowWidths.Length; i++)
            {
                if (i == RowGapCol)
                    x = Math.Max(x, RowGapEnd - RowStartX);
                if (i < col)
                    x += RowWidths[i];
            }
            return x;
        }

        /*****************************************************************************
            RowHasShown:
            True when a shown character of the row laid out last follows a column.
        ******************************************************************************/
        internal bool RowHasShown(int col)
        {
            for (; col < RowShowCount; col++)
            {
                if (!IsRowHiddenFont(RowFmt[col]))
                    return true;
            }
            return false;
        }

        /*****************************************************************************
            IsRowHiddenFont:
            True for characters that take no room in a row: hidden text (HiddenText)
            and the text of footnotes and endnotes (shown in the footnote area; the
            footnote mark stays), except while a footnote is drawn (TerOpFlags2 & 8).
        ******************************************************************************/
        internal bool IsRowHiddenFont(int font)
        {
            tc.StrFont f;

            font = WrapFont(font);
            f = e.TerFont[font];
            if (True(f.style & FNOTEALL) && f.FieldId != tc.TF_FTNOTE_MRK && !True(f.style & tc.WF_PICT_OBJ))
                return !True(e.TerOpFlags2 & 8);
            return HiddenText(font);
        }

        /*****************************************************************************
            HasFootnoteText:
            True when a line holds footnote text (not only a footnote mark).
        ******************************************************************************/
        internal bool HasFootnoteText(int line)
        {
            tc.StrLine t = e.text[line];
            int i, f;

            for (i = 0; i < t.len; i++)
            {
                f = RowCharFont(t, i);
                if (True(e.TerFont[f].style & tc.efFootnote) && !True(e.TerFont[f].style & tc.efEndnote)
                    && e.TerFont[f].FieldId != tc.TF_FTNOTE_MRK)
                    return true;
            }
            return false;
        }

        //---------------------------------------------------------------------------
        // Bullets and list numbers
        //---------------------------------------------------------------------------

        /*****************************************************************************
            HasBullet:
            True when a paragraph shows a bullet or a number (DrawBullet).
        ******************************************************************************/
        internal bool HasBullet(int pfmt)
        {
            int blt = WrapPfmt(pfmt).BltId;

            // BltId 0 means no bullet; the id must also fall inside the table.
            return blt > 0 && blt < e.TotalBlts && blt < e.TerBlt.Length;
        }

        /*****************************************************************************
            ParaFirstRowIndent:
            Where the text of a paragraph's first row starts (pixels from the text
            area's left): the left indent plus the first-line indent; after a bullet
            or list number, at the next tab stop after it (the hanging indent when it
            fits before it). WordWrap breaks the first row from the same x.
        ******************************************************************************/
        internal int ParaFirstRowIndent(int line, int pfmt)
        {
            int left, right, first, xs, w, stop, i, font;
            string bs;

            GetParaIndents(pfmt, out left, out right, out first);
            xs = left + first;
            if (!HasBullet(pfmt) || !BulletText(line, pfmt, out bs, out font) || bs.Length == 0)
                return Math.Max(xs, 0);

            w = 0;
            for (i = 0; i < bs.Length; i++)
                w += LwrCharWidth(font, true, bs[i]);
            // The text after a bullet starts at the first tab stop past the bullet's width.
            NextTabStop(pfmt, Math.Max(xs, 0) + w, out stop, out tc.SkipInt);
            return Math.Max(stop, 0);
        }

        /*****************************************************************************
            BulletText:
            The bullet or number a paragraph's first line shows, and its font: a list
            paragraph's number (its tabw.ListText once SetListTexts made it, else
            its level's text with the levels' first numbers), else what DrawBullet
            shows. False when the paragraph shows none.
        ******************************************************************************/
        internal bool BulletText(int line, int pfmt, out string bs, out int font)
        {
            tc.StrLine t = e.text[line];
            tc.StrListLevel level;
            int blt = WrapPfmt(pfmt).BltId, ls;

            bs = "";
            font = 0;
            ls = e.TerBlt[blt].ls;
            if (ls > 0)
            {
                // The number SetListTexts made; otherwise the level's text with every level at its
                // first number.
                if (True(t.flags & LFLAG_LIST) && t.tabw != null && t.tabw.ListText != null)
                {
                    bs = t.tabw.ListText;
                    font = t.tabw.ListFontId;
                    return true;
                }
                if (!GetListLevelPtr(ls, Math.Max(e.TerBlt[blt].lvl, 0), out level))
                    return false;
                bs = ListNumberText(ls, Math.Min(Math.Max(e.TerBlt[blt].lvl, 0), 8), level, null);
                font = ListNumberFont(line, level.FontId);
                return true;
            }

            // DrawBullet with its last argument false measures only, handing the text and font
            // back through DlgText1 and DlgInt1, cleared first so no earlier value is read.
            if (e.draw == null)
                return false;
            e.DlgText1 = "";
            e.DlgInt1 = 0;
            e.draw.DrawBullet(e.TerGr, line, pfmt, 0, 0, 0, false);
            bs = e.DlgText1 ?? "";
            font = WrapFont(e.DlgInt1);
            return bs.Length > 0;
        }

        /*****************************************************************************
            SetListTexts:
            The list numbers of the document: the first line of each paragraph of a
            list (its bullet's ls) gets LFLAG_LIST and in its tabw the number text
            made from the list level's text (level placeholders replaced by the
            numbers of the levels, counted through the paragraphs of the list) and
            the number's font; other lines lose the flag.
        ******************************************************************************/
        internal bool SetListTexts()
        {
            Dictionary<int, int[]> counters = null;
            int line, blt, ls, lvl, key, k, font;
            int[] count;
            tc.StrListLevel level;
            tc.StrLine t;

            for (line = 0; line < e.TotalLines; line++)
            {
                t = e.text[line];
                blt = WrapPfmt(t.pfmt).BltId;
                ls = HasBullet(t.pfmt) ? e.TerBlt[blt].ls : 0;
                // Lines that are not a list paragraph's first line, and header and footer lines,
                // lose the flag.
                if (ls <= 0 || !(line == 0 || WrapUnitEnds(line - 1)) || IsHdrFtrLine(line)
                    || !GetListLevelPtr(ls, Math.Max(e.TerBlt[blt].lvl, 0), out level))
                {
                    t.flags &= ~LFLAG_LIST;
                    continue;
                }

                if (counters == null)
                    counters = new Dictionary<int, int[]>();
                // Lists with a list index share one counter set across their overrides; the others
                // are keyed by 100000 + ls so each gets its own.
                key = (ls < e.ListOr.Length && e.ListOr[ls] != null && e.ListOr[ls].ListIdx > 0) ? e.ListOr[ls].ListIdx : 100000 + ls;
                if (!counters.TryGetValue(key, out count))
                {
                    count = new int[9];
                    for (k = 0; k < 9; k++)
                        count[k] = int.MinValue;
                    counters[key] = count;
                }
                lvl = Math.Min(Math.Max(e.TerBlt[blt].lvl, 0), 8);
                // int.MinValue marks a level not yet counted; starting at start-1 lets the
                // increment give the level's first number.
                if (count[lvl] == int.MinValue)
                    count[lvl] = ListLevelStart(ls, lvl) - 1;
                count[lvl]++;
                // A number at one level resets all deeper levels, so a sublist restarts after each
                // higher item. Example: levels 0,1,1,0,1 count 1, 1, 2, 2, 1.
                for (k = lvl + 1; k < 9; k++)
                    count[k] = int.MinValue;

                font = ListNumberFont(line, level.FontId);
                if (t.tabw == null)
                    t.tabw = new tc.StrTabw();
                t.tabw.ListText = ListNumberText(ls, lvl, level, count);
                t.tabw.ListFontId = font;
                t.flags |= LFLAG_LIST;
            }
            return true;
        }

        /*****************************************************************************
            ListLevelStart:
            The first number of a list level.
        ******************************************************************************/
        internal int ListLevelStart(int ls, int lvl)
        {
            tc.StrListLevel level;

            if (GetListLevelPtr(ls, lvl, out level) && level.start > 0)
                return level.start;
            return 1;
        }

        /*****************************************************************************
            ListNumberFont:
            The font of a paragraph's list number: its level's font when that is a
            text font in use, else that of the paragraph's first shown character.
        ******************************************************************************/
        internal int ListNumberFont(int line, int font)
        {
            tc.StrLine t = e.text[line];
            int i, f;

            if (font > 0 && font < e.TotalFonts && e.TerFont[font].InUse && !True(e.TerFont[font].style & tc.WF_PICT_OBJ))
                return font;
            for (i = 0; i < t.len; i++)
            {
                f = RowCharFont(t, i);
                if (!True(e.TerFont[f].style & tc.WF_PICT_OBJ) && !IsRowHiddenFont(f))
                    return f;
            }
            return WrapFont(t.UniFmt);
        }

        /*****************************************************************************
            ListNumberText:
            The text of a list number: the level's text with each level placeholder
            (a character below 9) replaced by that level's number in its format
            (count: the levels' numbers; null or unset: their first numbers).
        ******************************************************************************/
        internal string ListNumberText(int ls, int lvl, tc.StrListLevel level, int[] count)
        {
            StringBuilder sb = new StringBuilder();
            tc.StrListLevel PlLevel;
            int i, len, k, n;
            char c;

            if (level.NumType == 255 || level.text == null || level.text.Length < 2)
                return "";
            // text[0] holds the text's length; an out-of-range one falls back to the whole rest of
            // the array.
            len = level.text[0];
            if (len <= 0 || len >= level.text.Length)
                len = level.text.Length - 1;
            for (i = 1; i <= len; i++)
            {
                c = level.text[i];
                // Past the stored length a zero character ends the text.
                if (c == '\0' && i > level.text[0])
                    break;
                if (c < (char)9)
                {
                    k = c;
                    // Levels deeper than this one, or not yet counted, show their first number.
                    n = (count != null && k <= lvl && count[k] != int.MinValue) ? count[k] : ListLevelStart(ls, k);
                    // Each placeholder is formatted in its own level's format, this level's when
                    // that one is not found.
                    if (!GetListLevelPtr(ls, k, out PlLevel))
                        PlLevel = level;
                    sb.Append(FormatListNumber(n, PlLevel.NumType));
                }
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /*****************************************************************************
            FormatListNumber:
            A number in a list level's format (\levelnfc): 0 arabic, 1/2 upper/lower
            roman, 3/4 upper/lower letter, 22 arabic with a leading zero, 23 bullet
            and 255 none (no number).
        ******************************************************************************/
        internal string FormatListNumber(int n, int NumType)
        {
            switch (NumType)
            {
                case 1: return romanize(n, false);
                case 2: return romanize(n, true);
                case 3: return AlphaFormat(n, false);
                case 4: return AlphaFormat(n, true);
                // Example: 7 gives "07", 12 gives "12".
                case 22: return (n < 10) ? "0" + n : n.ToString();
                case 23:
                case 255: return "";
                default: return n.ToString();
            }
        }

        //---------------------------------------------------------------------------
        // Row arrays
        //---------------------------------------------------------------------------

        /*****************************************************************************
            ExpandRowArrays:
            Grow the row arrays (RowX, RowY, RowHeight) to hold at least NewMax rows
            (e.MaxLinesPerWin: their size).
        ******************************************************************************/
        internal bool ExpandRowArrays(int NewMax)
        {
            int size;

            // Growing happens when NewMax reaches MaxLinesPerWin or any array is shorter than it;
            // 100 spare slots follow.
            if (NewMax < e.MaxLinesPerWin && e.RowX.Length >= e.MaxLinesPerWin && e.RowY.Length >= e.MaxLinesPerWin
                && e.RowHeight.Length >= e.MaxLinesPerWin)
                return true;

            size = Math.Max(NewMax, e.MaxLinesPerWin) + 100;
            e.RowX = ReAlloc(e.RowX, size);
            e.RowY = ReAlloc(e.RowY, size);
            e.RowHeight = ReAlloc(e.RowHeight, size);
            e.MaxLinesPerWin = size;
            return true;
        }
    }
}
