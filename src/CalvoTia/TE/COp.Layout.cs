using System;
using System.Drawing;

namespace CalvoTia.TE
{
    /// Layout of the view: rows, line heights, spacing and their painter.
    internal partial class COp
    {
        /*****************************************************************************
            PaintRows:
            Paint the rows of the current frame and note their positions and heights.
        ******************************************************************************/
        internal bool PaintRows(Graphics gr, int FirstRow, int LastRow)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            ExpandRowArrays:
            Grow the row arrays (RowX, RowY, RowHeight).
        ******************************************************************************/
        internal bool ExpandRowArrays(int NewMax)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            ScrLineHeight:
            The height in pixels a line takes in its frame: its height as WordWrap
            set it plus its spacing before and after (GetRowHeight + GetLineSpacing).
            Layout units are screen pixels, so both forms of the callers (true in the
            layout sums, false in the one-line check) give the same height.
        ******************************************************************************/
        internal int ScrLineHeight(int line, bool screen)
        {
            int height, before, after;

            if (line < 0 || line >= e.TotalLines)
                return 0;

            height = GetRowHeight(line);
            GetLineSpacing(line, height, out before, out after, screen);

            return height + before + after;
        }

        /*****************************************************************************
            GetRowHeight:
            The height of a line as WordWrap last set it (pixels, without spacing).
        ******************************************************************************/
        internal int GetRowHeight(int line)
        {
            if (line < 0 || line >= e.TotalLines)
                return 0;

            return e.text[line].height;
        }

        /*****************************************************************************
            GetLineHeight:
            The height of a line computed now from its fonts and pictures (pixels,
            without spacing), with its ascent; there is no external leading (0).
        ******************************************************************************/
        internal int GetLineHeight(int line, out int BaseHeight, out int ExtLead)
        {
            tc.StrLine t;
            ushort[] fmt;
            int i;

            ExtLead = 0;
            BaseHeight = 0;
            if (line < 0 || line >= e.TotalLines)
                return 0;

            t = e.text[line];
            fmt = t.fmt;
            if (fmt == null)
            {
                fmt = new ushort[t.len];
                for (i = 0; i < t.len; i++)
                    fmt[i] = t.UniFmt;
            }

            return GetWrapTextHeight(t.txt, fmt, 0, t.len, t.UniFmt, out BaseHeight);
        }

        /*****************************************************************************
            GetLineSpacing:
            The space above a line (before: the paragraph's space before on its first
            line, and the extra of its line spacing) and below it (after: the
            paragraph's space after on its last line), in pixels, for a line of the
            given height. Line spacing as the reader keeps it: LineSpacing > 0 is a
            multiple of single spacing in percent (\slmult: 150 = one and a half);
            else SpaceBetween is \sl in twips (> 0 at least, < 0 exactly, 0 single).
            Hard-break and delimiter lines have none.
        ******************************************************************************/
        internal bool GetLineSpacing(int line, int height, out int before, out int after, bool screen)
        {
            tc.StrPfmt pf;
            int extra = 0, target;

            before = after = 0;
            if (line < 0 || line >= e.TotalLines || IsHardWrapLine(line))
                return true;

            pf = WrapPfmt(e.text[line].pfmt);

            if (pf.LineSpacing > 0)
            {
                target = MulDiv(height, pf.LineSpacing, 100);
                extra = target - height;
            }
            else if (pf.SpaceBetween > 0)
            {
                target = TwipsToScrY(pf.SpaceBetween);
                if (target > height)
                    extra = target - height;
            }
            else if (pf.SpaceBetween < 0)
                extra = TwipsToScrY(-pf.SpaceBetween) - height;
            before = extra;

            if (line == 0 || WrapUnitEnds(line - 1))
                before += TwipsToScrY(pf.SpaceBefore);
            if (WrapUnitEnds(line))
                after = TwipsToScrY(pf.SpaceAfter);

            return true;
        }

        /*****************************************************************************
            GetTextHeight:
            The height of a run of text in its fonts, with its base height and width.
        ******************************************************************************/
        internal int GetTextHeight(char[] text, ushort[] cfmt, int count, bool screen, out int BaseHeight, out int width)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            UnitsToLine:
            The line at a point of the document.
        ******************************************************************************/
        internal int UnitsToLine(int x, int y)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            ColToUnits:
            The x of a column's left edge (mode 0) or right edge (mode 2).
        ******************************************************************************/
        internal int ColToUnits(int col, int line, int mode)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            LineToUnits:
            The y of a line in the window (-1: below the last row).
        ******************************************************************************/
        internal int LineToUnits(int line)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            TerWrapWidth:
            The width in pixels of the text area a line wraps in, indents not taken
            off: its table cell (less the cell margins), its paragraph frame (less its
            margins), the window in fitted view, else its section's text (a column's,
            the whole page's for headers and footers). With frame >= 0: that frame's
            text width.
        ******************************************************************************/
        internal int TerWrapWidth(int line, int frame)
        {
            tc.StrLine t;
            tc.StrCell cell;
            tc.StrParaFrame pf;
            int width, sect;

            if (frame >= 0 && frame < e.TotalFrames && e.frame[frame] != null)
                return e.frame[frame].width - e.frame[frame].SpaceLeft - e.frame[frame].SpaceRight;

            if (line < 0)
                line = 0;
            if (line >= e.TotalLines)
                line = e.TotalLines - 1;
            t = e.text[line];

            if (t.cid > 0 && t.cid < e.cell.Length && (cell = e.cell[t.cid]) != null && cell.width > 0)
            {
                width = TwipsToScrX(cell.width - 2 * cell.margin);
                if (width > 0)
                    return width;
            }

            if (t.fid > 0 && t.fid < e.ParaFrame.Length && (pf = e.ParaFrame[t.fid]) != null && pf.InUse && pf.width > 0)
            {
                width = TwipsToScrX(pf.width - 2 * pf.margin);
                if (width > 0)
                    return width;
            }

            if (e.TerArg.FittedView && e.TerWinWidth > 0)
                return e.TerWinWidth;

            sect = GetSection(line);
            if ((WrapPfmt(t.pfmt).flags & PAGE_HDR_FTR) != 0 || IsHdrFtrDelimLine(line))
                return SectPageTextWidth(sect);

            return e.TerSect[sect].TextWidth;
        }

        /*****************************************************************************
            AdjustHiddenPos:
            Move the caret off hidden text.
        ******************************************************************************/
        internal bool AdjustHiddenPos()
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            AdjustHtmlRulerWidth:
            Fit the ruler to the window in HTML mode.
        ******************************************************************************/
        internal bool AdjustHtmlRulerWidth()
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            AdjustHtmlPictWidth:
            Fit the pictures to the window in HTML mode.
        ******************************************************************************/
        internal bool AdjustHtmlPictWidth()
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            IsDynField:
            True for a field whose result is computed when painted.
        ******************************************************************************/
        internal bool IsDynField(int FieldId)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            ExtractFootnote:
            Wrap the footnote text of a line (and draw it); its height.
        ******************************************************************************/
        internal int ExtractFootnote(Graphics gr, int x, int y, int line, int sect, bool screen, bool draw)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            PaintTer:
            Paint the editor (the painter's PaintTer).
        ******************************************************************************/
        internal bool PaintTer()
        {
            return e.draw.PaintTer();
        }
    }
}
