using System;
using System.Drawing;

namespace CalvoTia.TE
{
    /// Layout of the view: rows, line heights, spacing and their painter.
    internal partial class COp
    {
        /*****************************************************************************
            ScrLineHeight:
            The height in pixels a line takes in its frame: its height as WordWrap
            set it plus its spacing before and after (GetRowHeight + GetLineSpacing).
            Layout units are screen pixels, so 'screen' true and false give the same
            height. A line
            that takes no room in the page flow (page, section and column breaks,
            row ends, header/footer delimiters: IsHardWrapLine) has none.
        ******************************************************************************/
        internal int ScrLineHeight(int line, bool screen)
        {
            int height, before, after;

            // An out-of-range line gives 0 like a hard-break line, so callers can sum heights over
            // a range without checking its ends.
            if (line < 0 || line >= e.TotalLines || IsHardWrapLine(line))
                return 0;

            height = GetRowHeight(line);
            // The spacing is worked out from the row height because a percent line spacing is a
            // multiple of that height.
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

            // This is the height stored by the last wrap, not a new measure; GetLineHeight
            // measures the fonts again and can differ until the line is wrapped again.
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

            ExtLead = 0;
            BaseHeight = 0;
            if (line < 0 || line >= e.TotalLines)
                return 0;

            t = e.text[line];
            // A line without per-character formats uses UniFmt for all its text.
            if (t.fmt != null)
                return GetWrapTextHeight(t.fmt, 0, t.len, t.UniFmt, out BaseHeight);

            // one font for the whole line: its first character measures it
            return GetWrapTextHeight(new ushort[] { t.UniFmt }, 0, Math.Min(t.len, 1), t.UniFmt, out BaseHeight);
        }

        /*****************************************************************************
            GetLineSpacing:
            The space above a line (before: the paragraph's space before on its first
            line, and the extra of its line spacing) and below it (after: the
            paragraph's space after on its last line), in pixels, for a line of the
            given height. Line spacing as the reader keeps it: LineSpacing > 0 is a
            multiple of single spacing in percent (\slmult: 150 = one and a half);
            else SpaceBetween is \sl in twips (> 0 at least, < 0 exactly, 0 single).
            Hard-break and delimiter lines have none. A line that WordWrap moved
            below a paragraph frame has that room (its y) above it too.
        ******************************************************************************/
        internal bool GetLineSpacing(int line, int height, out int before, out int after, bool screen)
        {
            before = after = 0;
            if (line < 0 || line >= e.TotalLines || IsHardWrapLine(line))
                return true;

            ParaLineSpacing(e.text[line].pfmt, height, line == 0 || WrapUnitEnds(line - 1), WrapUnitEnds(line), out before, out after);
            // The line's y is added after the paragraph spacing, so a line moved below a paragraph
            // frame keeps that gap on top of its own spacing.
            before += UnitToScrY(e.text[line].y);
            return true;
        }

        /*****************************************************************************
            ParaLineSpacing:
            The spacing of GetLineSpacing for a line of a paragraph format: first, last:
            the line is the first, the last one of its paragraph.
        ******************************************************************************/
        internal bool ParaLineSpacing(int pfmt, int height, bool first, bool last, out int before, out int after)
        {
            tc.StrPfmt pf = WrapPfmt(pfmt);
            int extra = 0, target;

            before = after = 0;

            // Percent spacing can also shrink a line. Height 20 at 150 gives target 30 and extra
            // 10; at 80 it gives target 16 and extra -4, so before is negative and the rows
            // overlap.
            if (pf.LineSpacing > 0)
            {
                target = MulDiv(height, pf.LineSpacing, 100);
                extra = target - height;
            }
            else if (pf.SpaceBetween > 0)
            {
                target = TwipsToScrY(pf.SpaceBetween);
                // At-least spacing only adds room, so a line taller than the target keeps its own
                // height.
                if (target > height)
                    extra = target - height;
            }
            else if (pf.SpaceBetween < 0)
                extra = TwipsToScrY(-pf.SpaceBetween) - height;
            // All line-spacing extra goes above the line; after only ever holds the paragraph's
            // space after.
            before = extra;

            if (first)
                before += TwipsToScrY(pf.SpaceBefore);
            if (last)
                after = TwipsToScrY(pf.SpaceAfter);

            return true;
        }

        /*****************************************************************************
            GetTextHeight:
            The height of a run of text in its fonts (pixels: layout units are
            pixels, screen or not), with its ascent (BaseHeight) and its width.
        ******************************************************************************/
        internal int GetTextHeight(char[] text, ushort[] cfmt, int count, bool screen, out int BaseHeight, out int width)
        {
            int i, height;

            if (text == null || cfmt == null)
                count = 0;
            // The count is clamped to the shorter of the two arrays. A null array gives count 0,
            // so the width is 0 and the height is measured over no characters.
            count = Math.Min(count, Math.Min((text != null) ? text.Length : 0, (cfmt != null) ? cfmt.Length : 0));
            height = GetWrapTextHeight(cfmt, 0, count, (count > 0) ? cfmt[0] : 0, out BaseHeight);

            width = 0;
            for (i = 0; i < count; i++)
                width += LwrCharWidth(WrapFont(cfmt[i]), screen, text[i]);
            return height;
        }

        /*****************************************************************************
            UnitsToLine:
            The line at a point of the document (document pixels): in page mode the
            row of the text frame under the point (else of the first body frame of
            the page there that reaches below it, else the page's first line); in
            non-page mode the row from e.BeginLine at that height.
        ******************************************************************************/
        internal int UnitsToLine(int x, int y)
        {
            int i, line, yy, h, page;
            tc.StrFrame f;

            if (e.TotalLines <= 0)
                return 0;

            if (!e.TerArg.PageMode)
            {
                yy = e.frame[0].y;
                // The search starts at BeginLine (clamped into range), so a y above the first
                // shown row gives BeginLine. It stops before the last line, so a y below all rows
                // gives the last line.
                for (line = Math.Max(Math.Min(e.BeginLine, e.TotalLines - 1), 0); line < e.TotalLines - 1; line++)
                {
                    h = NonPageRowHeight(line);
                    // A zero-height row is only chosen when the y lies above it, so a point
                    // between rows goes to the next row that has height.
                    if (yy + h > y)
                        return line;
                    yy += h;
                }
                return e.TotalLines - 1;
            }

            // Frames are tried in table order and the first hit wins where frames overlap.
            for (i = 0; i < e.TotalFrames; i++)
            {
                f = e.frame[i];
                if (IsTextFrame(i) && x >= f.x && x < f.x + f.width && y >= f.y && y < f.y + f.height)
                    return FrameLineAt(i, y);
            }

            // the page there: the first text frame of it that reaches below the point, else its first line
            for (page = 0, yy = 0; page < e.TotalPages - 1; page++)
            {
                yy += GetScrPageHt(page);
                if (yy > y)
                    break;
            }
            for (i = 0; i < e.TotalFrames; i++)
            {
                f = e.frame[i];
                // Only body frames count here (level below LEVEL_PARA_FRAME). Paragraph frames are
                // only reached by the hit test above.
                if (IsTextFrame(i) && f.page == page && f.level < LEVEL_PARA_FRAME && f.y + f.height > y)
                    return FrameLineAt(i, y);
            }
            return e.PageInfo[page].FirstLine;
        }

        /*****************************************************************************
            IsTextFrame:
            True for a frame whose rows show lines (not empty, not a picture, drawing
            object or footnote area).
        ******************************************************************************/
        internal bool IsTextFrame(int frame)
        {
            tc.StrFrame f = e.frame[frame];

            // A frame with PageFirstLine < 0 holds no lines, so it is never a text frame, even
            // when its level is valid.
            return f != null && !f.empty && f.level >= 0 && f.PageFirstLine >= 0
                && !True(f.flags & (FRAME_DRAW_OBJECT | FRAME_PICT | FRAME_FOOTNOTES | FRAME_WATERMARK));
        }

        /*****************************************************************************
            FrameLineAt:
            The line of a frame whose row holds a height (its last line below them).
        ******************************************************************************/
        internal int FrameLineAt(int frame, int y)
        {
            tc.StrFrame f = e.frame[frame];
            // The rows start at the frame's y plus its SpaceTop, the same origin LineToUnits uses,
            // so the two agree on where each line is.
            int line, yy = f.y + f.SpaceTop, h, found = f.PageFirstLine;

            for (line = f.PageFirstLine; line <= f.PageLastLine && line < e.TotalLines; line++)
            {
                // Lines of another table level belong to other frames (cells), so they take no
                // room in this frame's rows.
                if (TableLevel(line) != f.level)
                    continue;
                found = line;
                h = ScrLineHeight(line, true);
                // Zero-height lines are never returned for a point. found keeps the frame's last
                // line of its level for a y below all rows.
                if (yy + h > y && h > 0)
                    return line;
                yy += h;
            }
            return found;
        }

        /*****************************************************************************
            ColToUnits:
            The x (document pixels) of a column's left edge (mode 0) or of its right
            edge (mode 2) where the row painter puts it (LayoutRow: in the current
            frame when it holds the line, else in the line's frame).
        ******************************************************************************/
        internal int ColToUnits(int col, int line, int mode)
        {
            int frame, x, n;

            if (line < 0 || line >= e.TotalLines)
                return 0;

            frame = e.CurFrame;
            // The current frame is only kept when it holds the line at the line's own table level;
            // otherwise the line's frame is looked up.
            if (e.TerArg.PageMode && (frame < 0 || frame >= e.TotalFrames || line < e.frame[frame].PageFirstLine
                || line > e.frame[frame].PageLastLine || TableLevel(line) != e.frame[frame].level))
                frame = GetFrame(line);
            if (frame < 0)
                frame = 0;
            // The row layout is cached by line and frame and is only laid out again when either
            // one changes.
            if (!(RowValid && RowLine == line && RowFrame == frame))
                LayoutRow(line, frame);

            n = e.text[line].len;
            // The column is clamped to 0..len. col == len is the end of the line, just after its
            // last character.
            if (col < 0)
                col = 0;
            if (col > n)
                col = n;
            x = RowStartX + RowWidthTo(col);
            // At the end of the line there is no character to span, so its right edge equals its
            // left edge.
            if (mode == 2 && col < n)
                x += RowWidths[col];
            return x;
        }

        /*****************************************************************************
            LineToUnits:
            The y (document pixels) of a line's row top as the row painter places it;
            -1: the bottom of the text area (where the status line starts).
        ******************************************************************************/
        internal int LineToUnits(int line)
        {
            int frame, i, y;
            tc.StrFrame f;

            // A line out of range, -1 included, maps to the bottom of the text area.
            if (line < 0 || line >= e.TotalLines)
                return e.TerWinOrgY + e.TerWinHeight;

            if (!e.TerArg.PageMode)
            {
                y = e.frame[0].y;
                // Only one of these loops runs. Lines above BeginLine get a y above frame[0].y by
                // taking off the rows between them and BeginLine.
                for (i = e.BeginLine; i < line; i++)
                    y += NonPageRowHeight(i);
                for (i = line; i < e.BeginLine; i++)
                    y -= NonPageRowHeight(i);
                return y;
            }

            frame = GetFrame(line);
            if (frame < 0)
                return e.TerWinOrgY + e.TerWinHeight;
            f = e.frame[frame];
            y = f.y + f.SpaceTop;
            // This uses the same sum as FrameLineAt: only rows of the frame's own table level add
            // height.
            for (i = f.PageFirstLine; i < line; i++)
            {
                if (TableLevel(i) == f.level)
                    y += ScrLineHeight(i, true);
            }
            return y;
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

            // A given frame takes priority over the line: its width less its left and right space.
            if (frame >= 0 && frame < e.TotalFrames && e.frame[frame] != null)
                return e.frame[frame].width - e.frame[frame].SpaceLeft - e.frame[frame].SpaceRight;

            if (line < 0)
                line = 0;
            if (line >= e.TotalLines)
                line = e.TotalLines - 1;
            t = e.text[line];

            if (t.cid > 0 && t.cid < e.cell.Length && (cell = e.cell[t.cid]) != null && cell.width > 0)
            {
                // The cell margin is taken off both sides. A cell of 2880 twips with margin 108
                // wraps in 2664 twips. A width of 0 or less falls through to the paragraph frame.
                width = TwipsToScrX(cell.width - 2 * cell.margin);
                if (width > 0)
                    return width;
            }

            // Cells are checked before paragraph frames, so a line in a cell wraps at the cell
            // width.
            if (t.fid > 0 && t.fid < e.ParaFrame.Length && (pf = e.ParaFrame[t.fid]) != null && pf.InUse && pf.width > 0)
            {
                width = TwipsToScrX(pf.width - 2 * pf.margin);
                if (width > 0)
                    return width;
            }

            if (e.TerArg.FittedView && e.TerWinWidth > 0)
                return e.TerWinWidth;

            sect = GetSection(line);
            // Header and footer lines span the page's text width, not one column's.
            if ((WrapPfmt(t.pfmt).flags & PAGE_HDR_FTR) != 0 || IsHdrFtrDelimLine(line))
                return SectPageTextWidth(sect);

            return e.TerSect[sect].TextWidth;
        }

        /*****************************************************************************
            AdjustHiddenPos:
            Move the caret off text that is not shown (IsRowHiddenFont): to the next
            shown character of its line, else to the one before it.
        ******************************************************************************/
        internal bool AdjustHiddenPos()
        {
            tc.StrLine t;
            int col;

            if (e.CurLine < 0 || e.CurLine >= e.TotalLines)
                return false;
            t = e.text[e.CurLine];
            // The caret at or past the end of the line, or on shown text, stays where it is.
            if (e.CurCol < 0 || e.CurCol >= t.len || !IsRowHiddenFont(RowCharFont(t, e.CurCol)))
                return true;

            // The search goes forward first. Only when hidden text runs to the end of the line
            // does it go back, and it stops at col 0 even if that character is hidden.
            for (col = e.CurCol; col < t.len && IsRowHiddenFont(RowCharFont(t, col)); col++)
                ;
            if (col >= t.len)
            {
                for (col = e.CurCol; col > 0 && IsRowHiddenFont(RowCharFont(t, col)); col--)
                    ;
            }
            e.CurCol = col;
            return true;
        }

        /*****************************************************************************
            RowCharFont:
            The font id of a character of a line.
        ******************************************************************************/
        internal int RowCharFont(tc.StrLine t, int col)
        {
            // A column beyond the format array uses the line's UniFmt.
            return WrapFont((t.fmt != null && col < t.fmt.Length) ? t.fmt[col] : t.UniFmt);
        }

        /*****************************************************************************
            AdjustHtmlRulerWidth:
            HTML mode: the page of each section as wide as the window (its text
            width the window's, which the ruler shows), the ruler drawn again.
        ******************************************************************************/
        internal bool AdjustHtmlRulerWidth()
        {
            int s;
            tc.StrSect sect;

            if (!e.HtmlMode || e.TerWinWidth <= 0 || e.ScrResX <= 0)
                return true;

            for (s = 0; s < e.TotalSects; s++)
            {
                sect = e.TerSect[s];
                if (sect == null || !sect.InUse)
                    continue;
                // The page width is the window width divided by ScrResX plus both margins, so the
                // text between the margins is as wide as the window. For example, 960 pixels at
                // ScrResX 96 gives 10 plus the margins.
                sect.PgWidth = (float)e.TerWinWidth / e.ScrResX + sect.LeftMargin + sect.RightMargin;
                // In landscape the paper height holds the page width.
                if (sect.IsPortrait)
                    sect.PprWidth = sect.PgWidth;
                else
                    sect.PprHeight = sect.PgWidth;
                // A single column lets the text span the whole window width.
                sect.columns = 1;
            }
            // Page sizes are worked out again only after every section has its new width.
            SetSectPageSize();
            e.RepaintRuler = true;
            e.RulerPending = true;
            return true;
        }

        /*****************************************************************************
            AdjustHtmlPictWidth:
            HTML mode: a picture of the text wider than the window is shown at the
            window's width (its height in proportion), the others at their size.
        ******************************************************************************/
        internal bool AdjustHtmlPictWidth()
        {
            int i, width, height, max;
            tc.StrFont f;

            if (!e.HtmlMode || e.TerWinWidth <= 0)
                return true;

            // The limit is 2 pixels less than the window and never below 1.
            max = Math.Max(e.TerWinWidth - 2, 1);
            for (i = 1; i < e.TotalFonts; i++)
            {
                f = e.TerFont[i];
                if (!f.InUse || !True(f.style & tc.WF_PICT_OBJ) || f.FrameType != 0 || f.PictWidth <= 0 || f.PictHeight <= 0)
                    continue;
                width = TwipsToScrX(f.PictWidth);
                height = TwipsToScrY(f.PictHeight);
                if (width > max)
                {
                    // The height keeps the picture's proportion: 1200 by 600 pixels with max 798
                    // becomes 798 by 399.
                    height = MulDiv(height, max, width);
                    width = max;
                }
                // The size is only set again when it differs from the one held in the font, so
                // unchanged pictures are not resized.
                if (f.CharWidth[24] != width || f.height != height)
                    SetPictSize(i, height, width, true);
            }
            return true;
        }

        /*****************************************************************************
            IsDynField:
            True for a field whose result depends on where it is painted: the page
            number and the page count (the painter shows them in field shading).
        ******************************************************************************/
        internal bool IsDynField(int FieldId)
        {
            return FieldId == tc.TF_PAGE || FieldId == tc.TF_PAGE_XY;
        }

        /*****************************************************************************
            ExtractFootnote:
            The footnotes of a line (its footnote text: footnote characters that are
            not the footnote mark, each footnote ending as a paragraph) put in e.wrap,
            e.WrapCfmt and e.WrapCharWidth and wrapped at the footnote area's width
            (the current frame when it is a footnote area, else the section's text)
            by DrawOneFootnote, which draws them at x, y when asked. Returns their
            height (pixels).
        ******************************************************************************/
        internal int ExtractFootnote(Graphics gr, int x, int y, int line, int sect, bool screen, bool draw)
        {
            tc.StrLine t;
            tc.StrFrame fr;
            int i, n = 0, f, LastFont = 0, width, height, col = 0, ln;
            bool InNote = false;
            char c;

            if (line < 0 || line >= e.TotalLines || e.draw == null)
                return 0;
            t = e.text[line];

            // a footnote that goes on from the line before was taken with that line
            if (line > 0 && t.len > 0 && IsFootnoteTextChar(e.text[line - 1], e.text[line - 1].len - 1)
                && !LineInfo(line - 1, LI_PARA | LI_CELL))
            {
                while (col < t.len && IsFootnoteTextChar(t, col))
                    col++;
            }

            for (ln = line; ln < e.TotalLines; ln++)
            {
                t = e.text[ln];
                // The arrays are made to hold every character of the line plus one paragraph mark
                // before each, and the closing mark.
                if (e.wrap.Length < n + 2 * t.len + 2)
                {
                    e.wrap = ReAlloc(e.wrap, n + 2 * t.len + 2);
                    e.WrapCfmt = ReAlloc(e.WrapCfmt, n + 2 * t.len + 2);
                    e.WrapCharWidth = ReAlloc(e.WrapCharWidth, n + 2 * t.len + 2);
                }
                for (i = (ln == line) ? col : 0; i < t.len; i++)
                {
                    c = t.txt[i];
                    f = RowCharFont(t, i);
                    // On the first line, text between footnotes is skipped so all its footnotes
                    // are taken. On a later line, the first non-footnote character ends the run.
                    if (!IsFootnoteTextChar(t, i))
                    {
                        InNote = false;
                        if (ln > line)
                            break;
                        continue;
                    }
                    // A paragraph mark goes between two footnotes, so each one ends as a
                    // paragraph.
                    if (!InNote && n > 0)
                        AddFootnoteChar(ref n, e.ParaChar, LastFont, screen);
                    AddFootnoteChar(ref n, c, f, screen);
                    LastFont = f;
                    InNote = true;
                }

                // a footnote that goes on in the next line (the same paragraph)
                if (!(InNote && t.len > 0 && IsFootnoteTextChar(t, t.len - 1) && !LineInfo(ln, LI_PARA | LI_CELL)))
                    break;
            }

            if (n == 0)
                return 0;
            // The last footnote is closed with a paragraph mark in its own font.
            AddFootnoteChar(ref n, e.ParaChar, LastFont, screen);

            if (e.CurFrame >= 0 && e.CurFrame < e.TotalFrames && True(e.frame[e.CurFrame].flags & FRAME_FOOTNOTES))
            {
                fr = e.frame[e.CurFrame];
                width = fr.width - fr.SpaceLeft - fr.SpaceRight;
            }
            else
                width = SectPageTextWidth((sect >= 0 && sect < e.TotalSects) ? sect : 0);
            if (width < 1)
                width = 1;

            ResetRowState();
            // On screen the width is passed converted by ScrToUnitX; for print it is passed as is.
            height = e.draw.DrawOneFootnote(gr, x, y, line, n, screen ? ScrToUnitX(width) : width, screen, draw);
            ResetRowState();
            return height;
        }

        /*****************************************************************************
            IsFootnoteTextChar:
            True for a character of footnote text (a footnote character that is not
            the footnote mark, a paragraph or cell mark or an endnote).
        ******************************************************************************/
        internal bool IsFootnoteTextChar(tc.StrLine t, int col)
        {
            int f;
            char c;

            if (col < 0 || col >= t.len)
                return false;
            c = t.txt[col];
            f = RowCharFont(t, col);
            // The mark field, endnotes, and paragraph and cell marks use footnote fonts too but
            // are not footnote text.
            return True(e.TerFont[f].style & tc.efFootnote) && !True(e.TerFont[f].style & tc.efEndnote)
                && e.TerFont[f].FieldId != tc.TF_FTNOTE_MRK && c != e.ParaChar && c != e.CellChar;
        }

        /*****************************************************************************
            AddFootnoteChar:
            Append a character of footnote text to e.wrap with its font and width.
        ******************************************************************************/
        internal bool AddFootnoteChar(ref int n, char c, int font, bool screen)
        {
            int w;

            // Paragraph and cell marks take no width. A tab is kept as a space four spaces wide.
            if (c == e.ParaChar || c == e.CellChar)
                w = 0;
            else if (c == '\t')
                w = 4 * LwrCharWidth(font, screen, ' ');
            else
                w = LwrCharWidth(font, screen, c);
            e.wrap[n] = (c == '\t') ? ' ' : c;
            e.WrapCfmt[n] = (ushort)font;
            // The width is clamped into the ushort range before it is stored.
            e.WrapCharWidth[n] = (ushort)Math.Max(0, Math.Min(w, ushort.MaxValue));
            n++;
            return true;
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
