using System;

namespace CalvoTia.TE
{
    /// The text store: line storage, per-character formats and tags, positions, line information.
    internal partial class COp
    {
        //---------------------------------------------------------------------------
        // Line storage
        //---------------------------------------------------------------------------

        /*****************************************************************************
            LineAlloc:
            Resize a line's characters (and its per-character formats and tags when it has them) to NewLen,
            keeping the first OldLen; new format entries take the font of the last kept character. Sets len.
        ******************************************************************************/
        internal bool LineAlloc(int line, int OldLen, int NewLen)
        {
            tc.StrLine ln;
            int keep, i;

            // Checked against the storage size, not e.TotalLines, so slots past the last line that
            // are already allocated can be sized too.
            if (line < 0 || line >= e.text.Length)
                return false;

            ln = e.text[line];
            if (NewLen < 0)
                NewLen = 0;
            // keep is limited by the old length, the new length and the real buffer size, so
            // Array.Copy never reads past ln.txt even when OldLen is too large.
            keep = Math.Max(0, Math.Min(Math.Min(OldLen, NewLen), ln.txt.Length));

            char[] txt = new char[NewLen];
            Array.Copy(ln.txt, txt, keep);
            ln.txt = txt;

            if (ln.fmt != null)
            {
                ushort[] fmt = new ushort[NewLen];
                // The format array may be shorter than the text, so only the entries it actually
                // has are kept.
                int KeepFmt = Math.Min(keep, ln.fmt.Length);
                Array.Copy(ln.fmt, fmt, KeepFmt);
                // New format entries continue the last kept font; with none kept they take UniFmt.
                // Example: fmt {3,3,7}, keep 2, NewLen 5 gives {3,3,3,3,3}.
                ushort last = (KeepFmt > 0) ? fmt[KeepFmt - 1] : ln.UniFmt;
                for (i = KeepFmt; i < NewLen; i++)
                    fmt[i] = last;
                ln.fmt = fmt;
            }

            if (ln.ctid != null)
            {
                // Entries past keep stay 0 in the new array, which means no tag.
                ushort[] ctid = new ushort[NewLen];
                Array.Copy(ln.ctid, ctid, Math.Min(keep, ln.ctid.Length));
                ln.ctid = ctid;
            }

            ln.len = NewLen;
            return true;
        }

        /*****************************************************************************
            InitLine:
            Make a line slot an empty line (no characters, font 0, paragraph 0, no cell, frame or flags).
        ******************************************************************************/
        internal bool InitLine(int line)
        {
            // Makes sure the slot exists. This does not change e.TotalLines.
            if (line < 0 || !CheckLineLimit(line + 1))
                return false;

            e.text[line] = new tc.StrLine();
            return true;
        }

        /*****************************************************************************
            CheckLineLimit:
            Make room for a number of lines in the text store (e.text grows, new slots are empty lines);
            false when it cannot be had.
        ******************************************************************************/
        internal bool CheckLineLimit(int count)
        {
            int OldMax = e.text.Length, NewMax, i;

            if (count < 0)
                return false;
            if (count <= OldMax)
                return true;

            // Grows by half plus 100 so repeated inserts do not reallocate every time. Example:
            // OldMax 200 and count 201 give 400; count 1000 gives 1000.
            NewMax = Math.Max(count, OldMax + OldMax / 2 + 100);
            try
            {
                tc.StrLine[] lines = ReAlloc(e.text, NewMax);
                for (i = OldMax; i < NewMax; i++)
                    lines[i] = new tc.StrLine();
                // e.text is replaced only after every new slot is filled, so on
                // OutOfMemoryException the store keeps its old array and stays consistent.
                e.text = lines;
            }
            catch (OutOfMemoryException)
            {
                return false;
            }

            return true;
        }

        /*****************************************************************************
            MoveLineArrays:
            Insert count empty lines before a line ('B'; line may be e.TotalLines to append) or delete count
            lines from it ('D'); e.TotalLines follows. The cursor and other line numbers are not changed.
        ******************************************************************************/
        internal bool MoveLineArrays(int line, int count, char direction)
        {
            int i;

            // A count of zero or less does nothing and counts as success.
            if (count <= 0)
                return true;

            if (direction == 'B')
            {
                if (line < 0 || line > e.TotalLines || !CheckLineLimit(e.TotalLines + count))
                    return false;

                Array.Copy(e.text, line, e.text, line + count, e.TotalLines - line);
                // The slots line..line+count still point at the same line objects that were just
                // shifted up, so each gets a fresh empty line; otherwise two slots would share one
                // line and edits to one would show in the other.
                for (i = line; i < line + count; i++)
                    e.text[i] = new tc.StrLine();
                e.TotalLines += count;
                return true;
            }

            if (direction == 'D')
            {
                if (line < 0 || line >= e.TotalLines)
                    return false;
                // A delete running past the end is cut to the lines that exist.
                if (line + count > e.TotalLines)
                    count = e.TotalLines - line;

                Array.Copy(e.text, line + count, e.text, line, e.TotalLines - line - count);
                // After the shift the last count slots still point at line objects that now also
                // sit lower down, so they are replaced with fresh empty lines rather than left
                // shared.
                for (i = e.TotalLines - count; i < e.TotalLines; i++)
                    e.text[i] = new tc.StrLine();
                e.TotalLines -= count;
                return true;
            }

            return false;
        }

        /*****************************************************************************
            MoveLineData:
            Delete count characters of a line at a column. 'D': with their formats and tags (the line gets
            shorter). tc.TXA_TEXTONLY: the characters only: the following characters move left, the
            formats and the length stay, the freed positions at the end become spaces.
        ******************************************************************************/
        internal bool MoveLineData(int line, int col, int count, char mode)
        {
            tc.StrLine ln;
            int tail, i;

            if (line < 0 || line >= e.TotalLines)
                return false;

            ln = e.text[line];
            if (col < 0 || count <= 0 || col >= ln.len)
                return false;
            if (col + count > ln.len)
                count = ln.len - col;
            tail = ln.len - col - count;

            if (mode == tc.TXA_TEXTONLY)
            {
                // Only the characters move. fmt and ctid stay put, so the formats now apply to
                // other characters and the length does not change.
                Array.Copy(ln.txt, col + count, ln.txt, col, tail);
                // The last count positions are now copies of earlier characters, so they become
                // spaces.
                for (i = ln.len - count; i < ln.len; i++)
                    ln.txt[i] = ' ';
                return true;
            }

            if (mode != 'D')
                return false;

            Array.Copy(ln.txt, col + count, ln.txt, col, tail);
            if (ln.fmt != null)
                Array.Copy(ln.fmt, col + count, ln.fmt, col, tail);
            if (ln.ctid != null)
                Array.Copy(ln.ctid, col + count, ln.ctid, col, tail);

            // OldLen and NewLen are both the shortened length, so the moved tail is kept and the
            // arrays are cut to len - count. ln.len still holds the old length while this is
            // worked out.
            return LineAlloc(line, ln.len - count, ln.len - count);
        }

        /*****************************************************************************
            AllocTabw:
            Give a line its auxiliary information record (text[line].tabw) unless it has one.
        ******************************************************************************/
        internal bool AllocTabw(int line)
        {
            if (line < 0 || line >= e.text.Length)
                return false;

            if (e.text[line].tabw == null)
                e.text[line].tabw = new tc.StrTabw();
            return true;
        }

        /*****************************************************************************
            FreeTabw:
            Drop a line's auxiliary information record.
        ******************************************************************************/
        internal bool FreeTabw(int line)
        {
            if (line < 0 || line >= e.text.Length)
                return false;

            e.text[line].tabw = null;
            return true;
        }

        //---------------------------------------------------------------------------
        // Per-character formats and tags
        //---------------------------------------------------------------------------

        /*****************************************************************************
            OpenCfmt:
            The per-character font ids of a line (at least len entries), expanded from UniFmt when the line
            has one font; the array is the line's own, so writes stay. CloseCfmt compacts it again.
        ******************************************************************************/
        internal ushort[] OpenCfmt(int line)
        {
            tc.StrLine ln = e.text[line];

            // Also rebuilds the array when it is shorter than len. Missing entries take the last
            // existing font, or UniFmt when there is none.
            if (ln.fmt == null || ln.fmt.Length < ln.len)
            {
                ushort[] fmt = new ushort[ln.len];
                int n = 0, i;
                if (ln.fmt != null)
                {
                    n = ln.fmt.Length;
                    Array.Copy(ln.fmt, fmt, n);
                }
                ushort fill = (n > 0) ? fmt[n - 1] : ln.UniFmt;
                for (i = n; i < ln.len; i++)
                    fmt[i] = fill;
                ln.fmt = fmt;
            }

            return ln.fmt;
        }

        /*****************************************************************************
            CloseCfmt:
            Store the per-character font ids of a line back: when all characters have the same font,
            the line keeps it in UniFmt and drops the array.
        ******************************************************************************/
        internal bool CloseCfmt(int line)
        {
            tc.StrLine ln = e.text[line];
            ushort[] fmt = ln.fmt;
            int i;

            if (fmt == null)
                return true;

            // An empty line drops the array and keeps its UniFmt unchanged.
            if (ln.len > 0)
            {
                for (i = 1; i < ln.len; i++)
                {
                    // If any character differs from the first, the array stays as it is.
                    if (fmt[i] != fmt[0])
                        return true;
                }
                ln.UniFmt = fmt[0];
            }

            ln.fmt = null;
            return true;
        }

        /*****************************************************************************
            OpenCtid:
            The per-character tag ids of a line (at least len entries, 0 = no tag), made when the line has none.
        ******************************************************************************/
        internal ushort[] OpenCtid(int line)
        {
            tc.StrLine ln = e.text[line];

            if (ln.ctid == null || ln.ctid.Length < ln.len)
                ln.ctid = ReAlloc(ln.ctid, ln.len);

            return ln.ctid;
        }

        /*****************************************************************************
            CloseCtid:
            Store the per-character tag ids of a line back (dropped when none is set).
        ******************************************************************************/
        internal bool CloseCtid(int line)
        {
            tc.StrLine ln = e.text[line];
            int i;

            if (ln.ctid == null)
                return true;

            // Only the first len entries count. Tags past the end of the line do not keep the
            // array.
            for (i = 0; i < ln.len && i < ln.ctid.Length; i++)
            {
                if (ln.ctid[i] != 0)
                    return true;
            }

            ln.ctid = null;
            return true;
        }

        /*****************************************************************************
            GetCurCfmt:
            The font id of the character at a line and column (a column at or past the end gives the
            last character's; an empty line its UniFmt; 0 outside the document).
        ******************************************************************************/
        internal int GetCurCfmt(int line, int col)
        {
            tc.StrLine ln;

            if (line < 0 || line >= e.TotalLines)
                return 0;

            ln = e.text[line];
            if (ln.fmt == null || ln.len == 0)
                return ln.UniFmt;
            // A column past the end reads the last character's font, so typing at the end of a
            // line continues that font.
            if (col >= ln.len)
                col = ln.len - 1;
            if (col < 0)
                col = 0;
            // A format array shorter than the column falls back to UniFmt.
            return (col < ln.fmt.Length) ? ln.fmt[col] : ln.UniFmt;
        }

        /*****************************************************************************
            GetCurChar:
            The character at a line and column; '\0' outside the line.
        ******************************************************************************/
        internal char GetCurChar(int line, int col)
        {
            if (line < 0 || line >= e.TotalLines || col < 0 || col >= e.text[line].len)
                return '\0';

            return e.text[line].txt[col];
        }

        //---------------------------------------------------------------------------
        // Positions
        //---------------------------------------------------------------------------

        /*****************************************************************************
            RowColToAbs:
            The absolute character position of a line and column (the line is kept in the document,
            the column in 0..len).
        ******************************************************************************/
        internal int RowColToAbs(int line, int col)
        {
            int pos = 0, i;

            // A line past the end is pulled back to the last line. With no lines, line becomes -1
            // and the position is 0.
            if (line >= e.TotalLines)
                line = e.TotalLines - 1;
            if (line < 0)
                return 0;

            for (i = 0; i < line; i++)
                pos += e.text[i].len;

            if (col > e.text[line].len)
                col = e.text[line].len;
            if (col < 0)
                col = 0;
            return pos + col;
        }

        /*****************************************************************************
            AbsToRowCol:
            The line and column of an absolute character position (a position at a line's end is the
            start of the next line, except on the last line). False when the position is outside the
            document: then the nearest end (line 0 column 0, or the end of the last line).
        ******************************************************************************/
        internal bool AbsToRowCol(int pos, out int line, out int col)
        {
            int i;

            line = col = 0;
            if (pos < 0 || e.TotalLines <= 0)
                return false;

            for (i = 0; i < e.TotalLines; i++)
            {
                if (pos < e.text[i].len)
                {
                    line = i;
                    col = pos;
                    return true;
                }
                pos -= e.text[i].len;
            }

            line = e.TotalLines - 1;
            col = e.text[line].len;
            // Only pos 0 means the position was exactly the document end, which is valid. Anything
            // left over lies past the end.
            return pos == 0;
        }

        /*****************************************************************************
            NextTextPos:
            Advance a position by one character (over empty lines to the next character; from the last
            character to the end of the document). False when it is already at the end.
        ******************************************************************************/
        internal bool NextTextPos(ref int line, ref int col)
        {
            int l;

            if (line < 0 || line >= e.TotalLines)
                return false;

            if (col + 1 < e.text[line].len)
            {
                col++;
                return true;
            }

            // Empty lines hold no character to stop on, so they are skipped.
            for (l = line + 1; l < e.TotalLines; l++)
            {
                if (e.text[l].len > 0)
                {
                    line = l;
                    col = 0;
                    return true;
                }
            }

            // From the last character the position moves once to column len, the end of the
            // document. A second call at len returns false.
            if (col >= e.text[line].len)
                return false;
            col = e.text[line].len;
            return true;
        }

        //---------------------------------------------------------------------------
        // Line information
        //---------------------------------------------------------------------------

        /*****************************************************************************
            LineInfo:
            True when the line has any of the LI_* bits in mask (COp.Constants.cs): LI_PARA (1) paragraph end,
            LI_LINEBREAK (2) \line, LI_PAGE (4) page break, LI_SECT (8) section break, LI_CELL (16) cell end,
            LI_ROW (32) row end, LI_PGBREAK (0x40) any hard break (IsBreakChar), LI_HDRFTR (0x80) header/footer
            delimiter line, LI_COLBREAK (0x100) column break, LI_PICT (0x400) holds a picture or object.
        ******************************************************************************/
        internal bool LineInfo(int line, int mask)
        {
            tc.StrLine ln;
            int info = 0, i;
            char c;

            if (line < 0 || line >= e.TotalLines)
                return false;

            ln = e.text[line];
            if (ln.len > 0)
            {
                // Only the last character sets the line-end type. The else-if chain sets at most
                // one of these bits.
                c = ln.txt[ln.len - 1];
                if (c == e.ParaChar)
                    info |= LI_PARA;
                else if (c == e.CellChar)
                    info |= LI_CELL;
                else if (c == (char)11)
                    info |= LI_LINEBREAK;
                else if (c == tc.TXO_PAGE)
                    info |= LI_PAGE;
                else if (c == tc.SECT_CHAR)
                    info |= LI_SECT;
                else if (c == tc.COL_CHAR)
                    info |= LI_COLBREAK;
                else if (c == tc.TXO_ENDROW)
                    info |= LI_ROW;

                // Tested on its own, so a page, section or column end also gets LI_PGBREAK along
                // with its own bit.
                if (IsBreakChar(c))
                    info |= LI_PGBREAK;
                // A header or footer delimiter counts only when it is the line's only character.
                if (ln.len == 1 && IsHdrFtrChar(c))
                    info |= LI_HDRFTR;
            }

            // The per-character scan runs only when LI_PICT is asked for.
            if ((mask & LI_PICT) != 0)
            {
                for (i = 0; i < ln.len; i++)
                {
                    int font = GetCurCfmt(line, i);
                    // Font ids at or past e.TotalFonts are not counted as pictures.
                    if (font < e.TotalFonts && True(e.TerFont[font].style & tc.WF_PICT_OBJ))
                    {
                        info |= LI_PICT;
                        break;
                    }
                }
            }

            return (info & mask) != 0;
        }

        /*****************************************************************************
            IsHiddenLine:
            True when a line holds hidden text only (STYLE_HIDDEN), not counting a paragraph or cell mark at its end.
        ******************************************************************************/
        internal bool IsHiddenLine(int line)
        {
            tc.StrLine ln;
            int n, i;

            if (line < 0 || line >= e.TotalLines)
                return false;

            ln = e.text[line];
            n = ln.len;
            // A trailing paragraph or cell mark is left out of the check. A line with only that
            // mark, or with nothing, is not hidden.
            if (n > 0 && (ln.txt[n - 1] == e.ParaChar || ln.txt[n - 1] == e.CellChar))
                n--;
            if (n == 0)
                return false;

            for (i = 0; i < n; i++)
            {
                int font = GetCurCfmt(line, i);
                // An out-of-range font id counts as visible.
                if (font >= e.TotalFonts || False(e.TerFont[font].style & tc.STYLE_HIDDEN))
                    return false;
            }
            return true;
        }

        /*****************************************************************************
            IsBreakChar:
            True for a hard-break character that ends a line and is not text: page (12), section (20),
            column (14): the characters of e.BreakChars.
        ******************************************************************************/
        internal bool IsBreakChar(char c)
        {
            return lstrchr(e.BreakChars, c);
        }

        /*****************************************************************************
            TerSplitLine:
            Split the current line at the current column (no paragraph mark is added): the characters from
            CurCol on, with their formats, tags, line attributes and line-end information, go to a new line
            after it; the cursor moves to the start of that line.
        ******************************************************************************/
        internal bool TerSplitLine(int type, bool TabAlign, bool repaint)
        {
            int line = e.CurLine, col = e.CurCol, n;
            tc.StrLine ln, NewLn;

            dm("TerSplitLine");

            if (line < 0 || line >= e.TotalLines)
                return false;

            ln = e.text[line];
            if (col < 0)
                col = 0;
            if (col > ln.len)
                col = ln.len;

            // The new line is inserted before line + 1, so it comes right after the current line.
            // col has already been clamped to 0..len, so n is never negative.
            if (!MoveLineArrays(line + 1, 1, 'B'))
                return false;

            // Read from e.text only after the insert, because CheckLineLimit may have put a larger
            // array in e.text; NewLn is the empty line made for slot line + 1.
            NewLn = e.text[line + 1];
            n = ln.len - col;
            NewLn.txt = CopyArray(ln.txt, col, n);
            NewLn.len = n;
            NewLn.UniFmt = ln.UniFmt;
            if (ln.fmt != null)
                NewLn.fmt = CopyArray(ln.fmt, col, n);
            if (ln.ctid != null)
                NewLn.ctid = CopyArray(ln.ctid, col, n);
            NewLn.pfmt = ln.pfmt;
            NewLn.cid = ln.cid;
            NewLn.fid = ln.fid;
            // The record itself is passed on, not a copy.
            NewLn.tabw = ln.tabw;
            NewLn.flags = ln.flags;
            NewLn.flags2 = ln.flags2;
            NewLn.height = ln.height;
            NewLn.page = ln.page;

            // tabw was handed to the new line as the same record, so the original gives it up;
            // otherwise both lines would share and change one record.
            ln.tabw = null;
            // The line-end information now belongs to the new line, which holds the old end of the
            // line, so these bits are cleared on the first part.
            ln.flags &= ~(2 | tc.TX_ENDPAR);
            // Cuts the first part down to col characters. Its formats and tags are cut with it, so
            // both halves can then be compacted on their own.
            LineAlloc(line, col, col);
            CloseCfmt(line);
            CloseCfmt(line + 1);
            CloseCtid(line);
            CloseCtid(line + 1);

            e.CurLine = line + 1;
            e.CurCol = 0;

            if (repaint && e.PaintEnabled)
                PaintTer();

            return true;
        }

        /*****************************************************************************
            ChangeLineTextStyle:
            Make the characters of a line belong to a paragraph style (their fonts get ParaStyId = StyId;
            everything else is kept).
        ******************************************************************************/
        internal bool ChangeLineTextStyle(int line, int StyId)
        {
            ushort[] fmt;
            int i, font, PrevFont = -1, NewFont = 0;
            tc.StrFont f;

            if (line < 0 || line >= e.TotalLines)
                return false;

            // OpenCfmt gives a full per-character array even for a one-font line. CloseCfmt below
            // compacts it again.
            fmt = OpenCfmt(line);
            for (i = 0; i < e.text[line].len; i++)
            {
                font = fmt[i];
                // Consecutive characters with the same font are mapped once. GetNewFont runs once
                // per run, not once per character.
                if (font != PrevFont)
                {
                    PrevFont = font;
                    f = e.TerFont[font];
                    // Fonts already in the style keep their id, and picture or object fonts are
                    // never restyled.
                    if (f.ParaStyId == StyId || True(f.style & tc.WF_PICT_OBJ))
                        NewFont = font;
                    else
                        NewFont = GetNewFont(e.TerGr, font, f.TypeFace, f.TwipsSize, f.style, f.TextColor, f.TextBkColor,
                            f.UlineColor, f.FieldId, f.AuxId, 0, f.CharStyId, StyId, f.expand, f.TempStyle, f.lang,
                            f.FieldCode, f.offset, 0, 0, f.TextAngle);
                }
                fmt[i] = (ushort)NewFont;
            }
            CloseCfmt(line);

            return true;
        }

        /*****************************************************************************
            SaveUndo:
            Record a range as an undo step ('I' = inserted text): a tc.StrUndo in e.undo[0..e.TotalUndos)
            with the range as line/column and as absolute positions. Nothing is recorded while undoing.
        ******************************************************************************/
        internal bool SaveUndo(int BegLine, int BegCol, int EndLine, int EndCol, char type)
        {
            tc.StrUndo undo;

            dm("SaveUndo");

            // Nothing is recorded while undoing, so replaying a step does not push new steps.
            if (e.InUndo)
                return true;

            undo = new tc.StrUndo();
            undo.type = type;
            undo.BegLine = BegLine;
            undo.BegCol = BegCol;
            undo.EndLine = EndLine;
            undo.EndCol = EndCol;
            // Absolute positions are taken from the text as it is now. RowColToAbs clamps lines
            // and columns that are out of range.
            undo.BegPos = RowColToAbs(BegLine, BegCol);
            undo.EndPos = RowColToAbs(EndLine, EndCol);

            if (e.TotalUndos >= e.undo.Length)
                e.undo = ReAlloc(e.undo, e.undo.Length * 2 + 10);
            e.undo[e.TotalUndos++] = undo;

            return true;
        }

        /*****************************************************************************
            IsLineVisible:
            True when a line was painted in the window: a row of a frame in view
            (page mode), a row from the first line in the window (non-page mode).
        ******************************************************************************/
        internal bool IsLineVisible(int line)
        {
            int i, level;
            tc.StrFrame f;

            if (line < 0 || line >= e.TotalLines)
                return false;
            // Without page mode, the window shows one run of lines, from e.BeginLine through the
            // last line painted in frame 0.
            if (!e.TerArg.PageMode)
                return line >= e.BeginLine && line <= e.frame[0].ScrLastLine;

            // In page mode a frame counts only at the line's table level, so a nested table row is
            // not taken as visible through its outer frame.
            level = TableLevel(line);
            for (i = 0; i < e.TotalFrames; i++)
            {
                f = e.frame[i];
                if (True(f.flags & 4) && !f.empty && f.level == level && line >= f.ScrFirstLine && line <= f.ScrLastLine)
                    return true;
            }
            return false;
        }

        /*****************************************************************************
            LineEndsInBreak:
            True when a line ends in a break character.
        ******************************************************************************/
        internal bool LineEndsInBreak(int line)
        {
            // a paragraph or cell end, a forced line break, a row end, a page, section or column break
            return LineInfo(line, LI_PARA | LI_CELL | LI_LINEBREAK | LI_ROW | LI_PGBREAK);
        }

        /*****************************************************************************
            WordBeingEdited:
            True while the caret touches a word being typed (a letter or digit just
            before it).
        ******************************************************************************/
        internal bool WordBeingEdited()
        {
            tc.StrLine t;

            if (e.CurLine < 0 || e.CurLine >= e.TotalLines)
                return false;
            t = e.text[e.CurLine];
            // With CurCol equal to len, the last character of the line is the one checked.
            return e.CurCol > 0 && e.CurCol <= t.len && char.IsLetterOrDigit(t.txt[e.CurCol - 1]);
        }

        /*****************************************************************************
            LineTextAngle:
            The text angle (degrees) of a line: that of its table cell or its paragraph frame, else 0.
        ******************************************************************************/
        internal int LineTextAngle(int line)
        {
            if (line < 0 || line >= e.TotalLines)
                return 0;

            int cid = e.text[line].cid;
            int fid = e.text[line].fid;
            // A cell's angle wins over a paragraph frame. Id 0, ids out of range and empty entries
            // fall through to the next choice.
            if (cid > 0 && cid < e.cell.Length && e.cell[cid] != null)
                return e.cell[cid].TextAngle;
            if (fid > 0 && fid < e.ParaFrame.Length && e.ParaFrame[fid] != null)
                return e.ParaFrame[fid].TextAngle;
            return 0;
        }
    }
}
