using System;
using System.Collections.Generic;

namespace CalvoTia.TE
{
    /// Word wrap: the line pieces of each paragraph joined and broken into lines at the text width
    /// of its section column, table cell or paragraph frame, with each line's height.
    internal partial class COp
    {
        // the paragraph frame that the body lines being broken run around (WrapFid, 0: none): the
        // room it takes (DistFromText around it) from the text area's left and from the top of the
        // next body line (pixels); the frame whose lines were broken last and their height, which
        // the next body line anchors
        int WrapFid, WrapGapLeft, WrapGapRight, WrapGapTop, WrapGapBot, WrapNextFid, WrapNextHt;

        /*****************************************************************************
            WordWrap:
            Join the line pieces of the paragraphs from FirstLine over at least count
            lines and break them into lines at their text width; sets each line's
            height, keeps the caret, the selection and the first line in the window on
            their characters, and lays out the pages again when anything changed.
        ******************************************************************************/
        internal bool WordWrap(int FirstLine, int count)
        {
            int line, last, EndLine, u, growth, delta;
            bool changed = false, moved = false;
            bool RowKept;
            List<int> UnitFirst = new List<int>();
            List<int> UnitCount = new List<int>();
            List<int[]> UnitEnds = new List<int[]>();
            List<int[]> UnitGaps = new List<int[]>();
            int[] PosLine, PosCol, gaps;

            dm("WordWrap");

            // An empty text has nothing to wrap, and this is not an error.
            if (e.TotalLines <= 0)
                return true;
            if (FirstLine < 0)
                FirstLine = 0;
            if (FirstLine >= e.TotalLines)
                FirstLine = e.TotalLines - 1;
            if (count < 1)
                count = 1;

            // break every paragraph of the range first, in the old line numbers
            EndLine = (count > e.TotalLines - FirstLine) ? e.TotalLines : FirstLine + count;
            // Breaking must start where the paragraph's text starts, so the range is widened back
            // to its unit's first line.
            line = WrapParaFirstLine(FirstLine);
            // The frame state must come from the lines above before the first unit is broken,
            // because BreakWrapUnit reads and updates it unit after unit, top down.
            StartWrapFrame(line);
            growth = 0;
            // A unit that starts before EndLine is broken whole, so the last unit may run past
            // EndLine.
            while (line < EndLine)
            {
                last = WrapParaLastLine(line);
                UnitFirst.Add(line);
                UnitCount.Add(last - line + 1);
                int[] ends = BreakWrapUnit(line, last - line + 1, out gaps);
                UnitEnds.Add(ends);
                UnitGaps.Add(gaps);
                // Only added lines are counted, and units that shrink are not set off against
                // them. Units going 2→4 and 5→3 give a growth of 2.
                if (ends.Length > last - line + 1)
                    growth += ends.Length - (last - line + 1);
                line = last + 1;
            }

            // The check comes before any line changes, so on failure the text is left as it was.
            if (growth > 0 && !CheckLineLimit(e.TotalLines + growth))
                return PrintError(86, e.MsgString[88]);

            // the positions that stay on their characters: caret, selection ends, first line in the window
            RowKept = (e.CurRow == e.CurLine - e.BeginLine);
            PosLine = new int[] { e.CurLine, e.HilightBegRow, e.HilightEndRow, e.BeginLine };
            // BeginLine is tracked at column 0, so it lands on the new line holding that line's
            // first character.
            PosCol = new int[] { e.CurCol, e.HilightBegCol, e.HilightEndCol, 0 };

            // then rebuild them from the last one up, so that the lines above keep their numbers
            for (u = UnitFirst.Count - 1; u >= 0; u--)
            {
                // Working bottom up keeps each UnitFirst valid. Positions below several units move
                // by each unit's delta in turn.
                delta = ApplyWrapUnit(UnitFirst[u], UnitCount[u], UnitEnds[u], UnitGaps[u], PosLine, PosCol, ref changed);
                if (delta != 0)
                    moved = true;
            }

            e.CurLine = PosLine[0];
            e.CurCol = PosCol[0];
            e.HilightBegRow = PosLine[1];
            e.HilightBegCol = PosCol[1];
            e.HilightEndRow = PosLine[2];
            e.HilightEndCol = PosCol[2];
            e.BeginLine = PosLine[3];
            if (e.CurLine >= e.TotalLines)
                e.CurLine = e.TotalLines - 1;
            if (e.CurLine < 0)
                e.CurLine = 0;
            if (RowKept)
                e.CurRow = e.CurLine - e.BeginLine;
            e.WrapPending = false;

            // Section line ranges shift only when the number of lines changed.
            if (moved)
                RecreateSections();

            // the pages again when the lines changed (or the pages do not cover the lines)
            if (!e.repaginating && (changed || e.TotalPages < 1 || e.PageInfo[e.TotalPages - 1].LastLine != e.TotalLines - 1))
                PaginateLines();

            return true;
        }

        /*****************************************************************************
            WrapParaFirstLine:
            The first line of the wrap unit (paragraph piece run) that holds a line.
        ******************************************************************************/
        internal int WrapParaFirstLine(int line)
        {
            while (line > 0 && !WrapUnitEnds(line - 1))
                line--;
            return line;
        }

        /*****************************************************************************
            WrapParaLastLine:
            The last line of the wrap unit that holds a line.
        ******************************************************************************/
        internal int WrapParaLastLine(int line)
        {
            // The walk stops at TotalLines - 1 at the latest, because WrapUnitEnds is true there.
            while (line < e.TotalLines - 1 && !WrapUnitEnds(line))
                line++;
            return line;
        }

        /*****************************************************************************
            WrapUnitEnds:
            True when a line ends its wrap unit: it ends a paragraph or a cell, it or
            the next line is a hard-break line, or the next line lies in another cell,
            frame, or header/footer kind.
        ******************************************************************************/
        internal bool WrapUnitEnds(int line)
        {
            tc.StrLine t, n;
            char c;

            // The document's last line always ends its unit. This also keeps line + 1 in range
            // below.
            if (line >= e.TotalLines - 1)
                return true;
            // A hard-break line is a unit by itself: it ends the unit above it and its own.
            if (IsHardWrapLine(line) || IsHardWrapLine(line + 1))
                return true;

            t = e.text[line];
            n = e.text[line + 1];
            if (t.len > 0)
            {
                c = t.txt[t.len - 1];
                if (c == e.ParaChar || c == e.CellChar)
                    return true;
            }
            // Lines of different cells or frames never join, even without a paragraph mark between
            // them.
            if (t.cid != n.cid || t.fid != n.fid)
                return true;
            if ((WrapPfmt(t.pfmt).flags & PAGE_HDR_FTR) != (WrapPfmt(n.pfmt).flags & PAGE_HDR_FTR))
                return true;

            return false;
        }

        /*****************************************************************************
            IsHardWrapLine:
            True for a line that stays a line of its own: a page, section or column
            break, a table row end, or a header/footer delimiter.
        ******************************************************************************/
        internal bool IsHardWrapLine(int line)
        {
            tc.StrLine t = e.text[line];

            // Only a line holding nothing but the break character is a hard line.
            return t.len == 1 && IsHardWrapChar(t.txt[0]);
        }

        /*****************************************************************************
            IsHardWrapChar:
            True for the characters that sit alone on their line: page, section and
            column breaks, the row end, and the header/footer delimiters.
        ******************************************************************************/
        internal bool IsHardWrapChar(char c)
        {
            return IsBreakChar(c) || c == tc.TXO_ENDROW || IsHdrFtrChar(c);
        }

        /*****************************************************************************
            IsLineEndChar:
            True for the characters that end a line after them and take no room: the
            paragraph and cell marks and the line break (\line).
        ******************************************************************************/
        internal bool IsLineEndChar(char c)
        {
            return c == e.ParaChar || c == e.CellChar || c == (char)11;
        }

        /*****************************************************************************
            BreakWrapUnit:
            Where the text of a wrap unit breaks into lines: the end (exclusive) of each
            new line, counted in characters from the unit's start; gaps: the room each
            line makes for a paragraph frame (WrapBesideFrame). A frame's lines are
            measured for the body lines that follow them.
        ******************************************************************************/
        internal int[] BreakWrapUnit(int line, int count, out int[] gaps)
        {
            int i, n = 0, start, xs, avail, width, pfmt, end;
            int left, right, first, fid = e.text[line].fid;
            bool FirstRow = true, body = IsWrapBodyLine(line);
            char[] text;
            ushort[] fmt;
            List<int> ends = new List<int>();
            List<int> room = new List<int>();

            for (i = 0; i < count; i++)
                n += e.text[line + i].len;

            GetWrapUnitText(line, count, n, out text, out fmt, out _);

            // The unit's last line gives the format for the whole unit, as ApplyWrapUnit gives
            // that pfmt to every rebuilt line.
            pfmt = e.text[line + count - 1].pfmt;
            width = TerWrapWidth(line, -1);
            GetParaIndents(pfmt, out left, out right, out first);
            // A frame's first line restarts the height count. Its further lines (same fid) only
            // add to it. The first body line after frame lines anchors the frame, and any other
            // non-body, non-frame line drops it.
            if (fid > 0 && fid != WrapNextFid)
            {
                WrapNextFid = fid;
                WrapNextHt = 0;
            }
            else if (body && WrapNextFid > 0)
                AnchorWrapFrame(line);
            else if (!body && fid <= 0)
                WrapFid = WrapNextFid = 0;

            start = 0;
            while (start < n)
            {
                // Later rows use the left indent, never less than 0.
                xs = FirstRow ? ParaFirstRowIndent(line, pfmt) : Math.Max(left, 0);
                avail = width - right - xs;

                // BreakWrapLine always returns past start, so every line takes at least one
                // character and the loop ends.
                end = BreakWrapLine(text, fmt, start, n, pfmt, xs, avail);
                // Lines of a frame only add to the frame's height. They are never broken around a
                // frame.
                if (fid > 0)
                    WrapNextHt += WrapRowHeight(text, fmt, start, end, n, pfmt);
                else if (body && WrapFid > 0)
                    end = WrapBesideFrame(text, fmt, start, end, n, pfmt, xs, width - right, room);
                ends.Add(end);
                // Each line has four gap entries. -1, 0, 0, 0 means no room beside a frame.
                if (room.Count < 4 * ends.Count)
                    room.AddRange(new int[] { -1, 0, 0, 0 });

                // Only paragraph and cell marks start a new first row. A forced line break (11)
                // does not.
                FirstRow = (text[end - 1] == e.ParaChar || text[end - 1] == e.CellChar);
                start = end;
            }
            // An empty unit still gets one line of length 0, so ApplyWrapUnit keeps one line for
            // it.
            if (n == 0)
            {
                ends.Add(0);
                room.AddRange(new int[] { -1, 0, 0, 0 });
            }

            gaps = room.ToArray();
            return ends.ToArray();
        }

        /*****************************************************************************
            IsWrapBodyLine:
            True for a line of the body text of page mode that can run around a
            paragraph frame: not in a table, a frame, a header or footer, not a
            break line.
        ******************************************************************************/
        internal bool IsWrapBodyLine(int line)
        {
            tc.StrLine t = e.text[line];

            // Outside page mode no line runs around a frame.
            return e.TerArg.PageMode && t.fid == 0 && t.cid == 0 && !IsHardWrapLine(line)
                && (WrapPfmt(t.pfmt).flags & PAGE_HDR_FTR) == 0;
        }

        /*****************************************************************************
            StartWrapFrame:
            The paragraph frame that the body lines from a line on run around, from
            the lines above it: the frame whose lines come before the body lines
            right above it, less the height of those body lines.
        ******************************************************************************/
        internal bool StartWrapFrame(int line)
        {
            // The search goes up at most one text height of the section. A frame farther up cannot
            // reach the line.
            int l, y = 0, fid, max = e.TerSect[GetSection(line)].TextHeight;

            WrapFid = WrapNextFid = 0;
            for (l = line - 1; l >= 0 && y <= max; l--)
            {
                fid = e.text[l].fid;
                if (fid > 0)
                {
                    WrapNextFid = fid;
                    // WrapNextHt totals all the frame's consecutive lines above, counted bottom
                    // up.
                    for (WrapNextHt = 0; l >= 0 && e.text[l].fid == fid; l--)
                        WrapNextHt += ScrLineHeight(l, true);
                    if (fid == e.text[line].fid)
                        return true;            // the frame's lines go on at the line
                    // Anchoring measures the room from the first body line after the frame.
                    // Subtracting y moves it to this line's top: a bottom gap of 300 with 120
                    // pixels of body lines between leaves 180.
                    AnchorWrapFrame(line);
                    WrapGapTop -= y;
                    WrapGapBot -= y;
                    // A frame that ended above the line is not run around.
                    if (WrapGapBot <= 0)
                        WrapFid = 0;
                    return true;
                }
                // A line that is not body text (table, header or footer, break) stops the search,
                // so a frame never wraps across it.
                if (!IsWrapBodyLine(l))
                    break;
                y += ScrLineHeight(l, true);
            }
            return true;
        }

        /*****************************************************************************
            AnchorWrapFrame:
            The frame whose lines were broken last (WrapNextFid, WrapNextHt high) is
            anchored at the body line that follows them: the body lines from there
            run around it when it is a positioned frame of that paragraph (not a
            watermark, not a shape in front of or behind the text), as ParaFrames
            places it: its room from the text area's left, from the anchor line's top.
        ******************************************************************************/
        internal bool AnchorWrapFrame(int line)
        {
            int fid = WrapNextFid, TextW, x, w, h, dx, dy;
            tc.StrParaFrame pf;

            // Clearing first means every early return leaves no frame being run around, and the
            // measured frame counts as used.
            WrapFid = WrapNextFid = 0;
            if (fid <= 0 || fid >= e.TotalParaFrames || fid == e.WmParaFID)
                return false;
            pf = e.ParaFrame[fid];
            // A picture frame is run around only with PM_WRAPLEFT.
            if (pf == null || !pf.InUse || True(pf.flags & ((1 << 5) | (1 << 6) | (1 << 22)))
                || (True(pf.flags & tc.PM_PICTFRAM) && !True(pf.flags & tc.PM_WRAPLEFT)))
                return false;

            // In fitted view the window width is used, at least 20 pixels.
            TextW = e.TerArg.FittedView ? Math.Max(e.TerWinWidth, 20) : SectPageTextWidth(GetSection(line));
            w = TwipsToScrX(pf.width);
            // A frame without a width spans the text width and leaves no side room.
            if (w <= 0)
                w = TextW;
            x = ParaFrameX(pf, TextW, w);
            // The height is the larger of the frame's set height and its text plus top and bottom
            // margin. Set 100 with text 80 and margin 15 gives 110.
            h = Math.Max(TwipsToScrY(pf.height), WrapNextHt + 2 * TwipsToScrY(pf.margin));
            dx = TwipsToScrX(pf.DistFromText);
            dy = TwipsToScrY(pf.DistFromText);

            WrapFid = fid;
            // The room reaches DistFromText beyond the frame on each side. Top and bottom are
            // counted from the anchor line's top.
            WrapGapLeft = x - dx;
            WrapGapRight = x + w + dx;
            WrapGapTop = TwipsToScrY(pf.ParaY) - dy;
            WrapGapBot = TwipsToScrY(pf.ParaY) + h + dy;
            return true;
        }

        /*****************************************************************************
            WrapBesideFrame:
            A body line from start (end: where it breaks at the whole width) beside
            the frame being run around: its text left of the frame's room and on
            from the right of it (a side less than an inch wide takes none, a word
            cut at the left goes right), or the whole line below the frame when no
            side takes any or the frame wants text only above and below it (PM_WRAPLEFT).
            Adds the line's room (the column its right part starts at, -1: none; the
            room's x and width; the push below the frame) and takes the line's height
            off the frame's top and bottom. Returns the line's end.
        ******************************************************************************/
        internal int WrapBesideFrame(char[] text, ushort[] fmt, int start, int end, int n, int pfmt, int xs, int RightX, List<int> room)
        {
            // min is one inch (1440 twips) in pixels. The room never starts left of the line's
            // start.
            int h, l, r, col = -1, push = 0, GapX = Math.Max(WrapGapLeft, xs), min = TwipsToScrX(1440);
            bool LeftRoom = WrapGapLeft - xs >= min, RightRoom = RightX - WrapGapRight >= min;
            char c;

            h = WrapRowHeight(text, fmt, start, end, n, pfmt);
            // The line meets the frame only when the frame starts above the line's bottom, ends
            // below its top, and overlaps it across.
            if (WrapGapTop < h && WrapGapBot > 0 && WrapGapRight > xs && WrapGapLeft < RightX)
            {
                l = start;
                if (LeftRoom)
                {
                    l = BreakWrapLine(text, fmt, start, n, pfmt, xs, WrapGapLeft - xs);
                    c = text[l - 1];
                    // A left part cut inside a word is dropped, so the whole word goes to the
                    // right of the frame.
                    if (l < n && c != ' ' && c != '\t' && c != '-' && !IsLineEndChar(c) && !IsHardWrapChar(text[l]))
                        l = start;
                }
                r = l;
                c = (l > start) ? text[l - 1] : ' ';
                // The right part is broken only when the left part did not already end the line.
                if (RightRoom && l < n && !IsLineEndChar(c) && !IsHardWrapChar(text[l]))
                    r = BreakWrapLine(text, fmt, l, n, pfmt, WrapGapRight, RightX - WrapGapRight);
                // When no text could be placed, or with PM_WRAPLEFT, the line stays whole and is
                // pushed below the frame by WrapGapBot.
                if (True(e.ParaFrame[WrapFid].flags & tc.PM_WRAPLEFT) || r == start)
                    push = WrapGapBot;
                else
                {
                    end = r;
                    // col counts from the line's start: the first character after the frame's
                    // room.
                    col = l - start;
                    h = WrapRowHeight(text, fmt, start, end, n, pfmt);
                }
            }

            room.AddRange(new int[] { col, GapX, WrapGapRight - GapX, push });
            // The gaps are kept relative to the next line's top. Top 40 and bottom 200 with a
            // 20-pixel line leave 20 and 180.
            WrapGapTop -= h + push;
            WrapGapBot -= h + push;
            // From here on the lines run at full width.
            if (WrapGapBot <= 0)
                WrapFid = 0;
            return end;
        }

        /*****************************************************************************
            WrapRowHeight:
            The height of a new line (start..end of a wrap unit's n characters) with
            its spacing, as ScrLineHeight gives it once the line is made.
        ******************************************************************************/
        internal int WrapRowHeight(char[] text, ushort[] fmt, int start, int end, int n, int pfmt)
        {
            int height, before, after;

            // A hard-break character alone adds no height here.
            if (end - start == 1 && IsHardWrapChar(text[start]))
                return 0;
            height = GetWrapTextHeight(fmt, start, end - start, fmt[start], out tc.SkipInt);
            // start == 0 and end >= n tell the spacing whether this is the unit's first or last
            // line.
            ParaLineSpacing(pfmt, height, start == 0, end >= n, out before, out after);
            return height + before + after;
        }

        /*****************************************************************************
            BreakWrapLine:
            The end (exclusive) of the line that starts at a character of a wrap unit's
            text: after the last space, tab or hyphen that fits, inside a word longer
            than the line, after a forced line break (11) or a paragraph or cell end;
            a hard-break character makes a line of its own.
        ******************************************************************************/
        internal int BreakWrapLine(char[] text, ushort[] fmt, int start, int n, int pfmt, int xs, int avail)
        {
            int i, w, x = 0, LastBreak = -1;
            char c;

            // A hard-break character at the start makes a one-character line. Met later, it ends
            // the line before it, so it always stands alone.
            if (IsHardWrapChar(text[start]))
                return start + 1;

            for (i = start; i < n; i++)
            {
                c = text[i];
                if (IsHardWrapChar(c))
                    return i;
                // Lines are capped at MAX_WRAP_CHARS characters, going back to the last break when
                // there is one.
                if (i - start >= MAX_WRAP_CHARS)
                    return (LastBreak >= start) ? LastBreak + 1 : i;
                if (IsLineEndChar(c))
                    return i + 1;

                w = WrapCharWidth(text, fmt, i, n, pfmt, xs + x);
                // A space never overflows, so it stays at the line's end. The first character
                // always fits (i > start), however wide it is.
                if (x + w > avail && i > start && c != ' ')
                    return (LastBreak >= start) ? LastBreak + 1 : i;
                x += w;

                // A hyphen breaks only after a non-space, and the break falls after it:
                // "well-known" can break after "well-".
                if (c == ' ' || c == '\t' || (c == '-' && i > start && text[i - 1] != ' '))
                    LastBreak = i;
            }

            // The rest of the unit fits on this line.
            return n;
        }

        /*****************************************************************************
            WrapCharWidth:
            The width in pixels of a character of a line's text at x pixels from the
            text area's left edge: paragraph, cell and line ends take none, a tab
            reaches its tab stop, any other character is measured with its font.
        ******************************************************************************/
        internal int WrapCharWidth(char[] text, ushort[] fmt, int i, int n, int pfmt, int x)
        {
            char c = text[i];

            if (IsLineEndChar(c))
                return 0;
            if (c == '\t')
                return WrapTabWidth(text, fmt, i, n, pfmt, x);
            if (IsRowHiddenFont(fmt[i]))
                return 0;

            return LwrCharWidth(WrapFont(fmt[i]), true, c);
        }

        /*****************************************************************************
            WrapTabWidth:
            The width of a tab at x pixels: up to the next tab stop of the paragraph
            (the left indent counts as a stop on a hanging first line; default stops
            every DefTabWidth twips); for a right or centre stop, less the text that
            follows up to the next tab or line end (all of it, or half of it).
        ******************************************************************************/
        internal int WrapTabWidth(char[] text, ushort[] fmt, int i, int n, int pfmt, int x)
        {
            int stop, type, w, seg, j;
            char c;

            NextTabStop(pfmt, x, out stop, out type);
            w = stop - x;

            // A right stop's text ends at the stop and a centre stop's text centres on it. At x
            // 100, a right stop at 300 followed by 80 pixels of text gives a tab 120 wide.
            if (type == (int)TabType.Right || type == (int)TabType.Center)
            {
                seg = 0;
                for (j = i + 1; j < n; j++)
                {
                    c = text[j];
                    if (c == '\t' || IsLineEndChar(c) || IsHardWrapChar(c))
                        break;
                    seg += LwrCharWidth(WrapFont(fmt[j]), true, c);
                    // Measuring stops once the text fills the gap. The width then clamps to 0.
                    if (seg >= w)
                        break;
                }
                if (type == (int)TabType.Right)
                    w -= seg;
                else
                    w -= seg / 2;
            }

            if (w < 0)
                w = 0;
            return w;
        }

        /*****************************************************************************
            NextTabStop:
            The first tab stop of a paragraph beyond x pixels (from the text area's
            left edge) and its type (TabType; bar tabs are not stops).
        ******************************************************************************/
        internal bool NextTabStop(int pfmt, int x, out int stop, out int type)
        {
            int i, pos, DefWidth, left, right, first;
            tc.StrPfmt pf = WrapPfmt(pfmt);
            tc.StrTab tab = null;

            stop = int.MaxValue;
            type = (int)TabType.Left;

            if (pf.TabId > 0 && pf.TabId < e.TerTab.Length)
                tab = e.TerTab[pf.TabId];
            if (tab != null && tab.pos != null)
            {
                for (i = 0; i < tab.count && i < tab.pos.Length; i++)
                {
                    // Decimal stops are passed over.
                    if (tab.type != null && i < tab.type.Length && tab.type[i] == (int)TabType.Decimal)
                        continue;
                    pos = TwipsToScrX(tab.pos[i]);
                    // The nearest stop strictly right of x wins, whatever the table order.
                    if (pos > x && pos < stop)
                    {
                        stop = pos;
                        type = (tab.type != null && i < tab.type.Length) ? tab.type[i] : (int)TabType.Left;
                    }
                }
            }

            GetParaIndents(pfmt, out left, out right, out first);
            // On a hanging first line (negative first indent) the left indent acts as a stop.
            if (first < 0 && left > x && left < stop)
            {
                stop = left;
                type = (int)TabType.Left;
            }

            if (stop == int.MaxValue)
            {
                // 720 twips when DefTabWidth is not set.
                DefWidth = TwipsToScrX(e.DefTabWidth > 0 ? e.DefTabWidth : 720);
                if (DefWidth < 1)
                    DefWidth = 1;
                // The stop must lie beyond x: with DefWidth 48, both x 100 and x 96 go to 144.
                stop = (x / DefWidth + 1) * DefWidth;
                type = (int)TabType.Left;
            }

            return true;
        }

        /*****************************************************************************
            GetParaIndents:
            The left, right and first-line indents of a paragraph in pixels (the first
            indent is relative to the left one).
        ******************************************************************************/
        internal bool GetParaIndents(int pfmt, out int left, out int right, out int first)
        {
            tc.StrPfmt pf = WrapPfmt(pfmt);

            left = pf.LeftIndent;
            right = pf.RightIndent;
            first = pf.FirstIndent;

            // a format made with its twips only
            if (left == 0 && pf.LeftIndentTwips != 0)
                left = TwipsToScrX(pf.LeftIndentTwips);
            if (right == 0 && pf.RightIndentTwips != 0)
                right = TwipsToScrX(pf.RightIndentTwips);
            if (first == 0 && pf.FirstIndentTwips != 0)
                first = TwipsToScrX(pf.FirstIndentTwips);

            return true;
        }

        /*****************************************************************************
            WrapPfmt:
            The paragraph format of an id (the default one for an id out of range).
        ******************************************************************************/
        internal tc.StrPfmt WrapPfmt(int pfmt)
        {
            // Any id out of range or without a format falls back to format 0.
            if (pfmt < 0 || pfmt >= e.PfmtId.Length || e.PfmtId[pfmt] == null)
                pfmt = 0;
            return e.PfmtId[pfmt];
        }

        /*****************************************************************************
            WrapFont:
            A font id of the text checked against the font table (0 when out of range).
        ******************************************************************************/
        internal int WrapFont(int font)
        {
            if (font < 0 || font >= e.TerFont.Length || e.TerFont[font] == null)
                return 0;
            return font;
        }

        /*****************************************************************************
            GetWrapUnitText:
            The characters of a run of lines with their font ids and tag ids (tags
            null when none of the lines has any).
        ******************************************************************************/
        internal bool GetWrapUnitText(int line, int count, int n, out char[] text, out ushort[] fmt, out ushort[] ctid)
        {
            int i, j, p = 0;
            tc.StrLine t;

            text = new char[n];
            fmt = new ushort[n];
            ctid = null;

            for (i = 0; i < count; i++)
            {
                t = e.text[line + i];
                for (j = 0; j < t.len; j++)
                {
                    text[p + j] = t.txt[j];
                    // A line without a per-character array gives its UniFmt to each of its
                    // characters.
                    fmt[p + j] = (t.fmt != null) ? t.fmt[j] : t.UniFmt;
                }
                if (t.ctid != null)
                {
                    // The tag array exists only when some line has tags. Characters of lines
                    // without tags stay 0.
                    if (ctid == null)
                        ctid = new ushort[n];
                    for (j = 0; j < t.len && j < t.ctid.Length; j++)
                        ctid[p + j] = t.ctid[j];
                }
                p += t.len;
            }

            return true;
        }

        /*****************************************************************************
            ApplyWrapUnit:
            Rebuild the lines of a wrap unit from its new line ends (only the heights
            when the lines stay as they are), move the kept positions with their
            characters; the change in the number of lines. gaps: the room of each line
            for a paragraph frame (SetLineFrameSpace).
        ******************************************************************************/
        internal int ApplyWrapUnit(int line, int count, int[] ends, int[] gaps, int[] PosLine, int[] PosCol, ref bool changed)
        {
            int i, j, k, n = 0, m = ends.Length, delta, start, len, off, height, BaseHeight;
            int OldLine, OldCol;
            bool same;
            char[] text;
            ushort[] fmt, ctid;
            int[] OldEnd = new int[count];
            int[] OldFlags = new int[count];
            int[] OldFlags2 = new int[count];
            int[] OldX = new int[count];
            tc.StrTabw[] OldTabw = new tc.StrTabw[count];
            tc.StrLine t, LastLine;
            int pfmt, cid, fid;
            ushort UniFmt;

            for (i = 0; i < count; i++)
            {
                t = e.text[line + i];
                n += t.len;
                // Ends are cumulative: old lengths 10, 7 and 5 give 10, 17 and 22.
                OldEnd[i] = n;
                OldFlags[i] = t.flags;
                OldFlags2[i] = t.flags2;
                OldX[i] = t.x;
                OldTabw[i] = t.tabw;
            }

            // lines that stay as they are: only their heights
            same = (m == count);
            // When every end matches, the text stays; only the frame room and the heights are
            // refreshed.
            for (i = 0; same && i < m; i++)
                if (ends[i] != OldEnd[i])
                    same = false;
            if (same)
            {
                for (i = 0; i < count; i++)
                {
                    if (SetLineFrameSpace(e.text[line + i], gaps, i))
                        changed = true;
                    height = GetLineHeight(line + i, out BaseHeight, out _);
                    if (e.text[line + i].height != height)
                    {
                        e.text[line + i].height = height;
                        changed = true;
                    }
                }
                e.text[line].flags |= 4;            // the paragraph's first line (DrawBullet counts them)
                return 0;
            }

            changed = true;
            // The last line gives pfmt, cid, fid and UniFmt to every new line.
            LastLine = e.text[line + count - 1];
            pfmt = LastLine.pfmt;
            cid = LastLine.cid;
            fid = LastLine.fid;
            UniFmt = LastLine.UniFmt;
            // The text is gathered before MoveLineArrays shifts the slots.
            GetWrapUnitText(line, count, n, out text, out fmt, out ctid);

            // as many line slots as new lines (inserted before the unit's last line, which is always there)
            delta = m - count;
            // m - count slots are inserted before the last line, or removed from line + m. For 3
            // old lines becoming 5, 2 go in before line + 2. Every slot's content is then rebuilt
            // below.
            if (delta > 0)
                MoveLineArrays(line + count - 1, delta, 'B');
            else if (delta < 0)
                MoveLineArrays(line + m, -delta, 'D');

            start = 0;
            for (j = 0; j < m; j++)
            {
                len = ends[j] - start;
                // Inserted slots may be empty.
                if (e.text[line + j] == null)
                    e.text[line + j] = new tc.StrLine();
                t = e.text[line + j];

                // the old line that held the new line's first character, and its last one
                k = WrapOldLine(OldEnd, start);
                // x and the remaining flags come from the old line holding the first character.
                // The first-line bit goes only to the first new line.
                t.x = OldX[k];
                t.flags = (OldFlags[k] & ~(2 | 4 | tc.TX_ENDPAR | WRAP_CONTENT_FLAGS)) | (j == 0 ? 4 : 0);
                t.flags2 = OldFlags2[k] & ~WRAP_CONTENT_FLAGS2;
                t.tabw = null;
                if (len > 0)
                {
                    // End flags and tabw carry over only when the new line ends exactly where an
                    // old line ended.
                    k = WrapOldLine(OldEnd, ends[j] - 1);
                    if (ends[j] == OldEnd[k])
                    {
                        t.flags |= OldFlags[k] & (2 | tc.TX_ENDPAR);
                        t.tabw = OldTabw[k];
                    }
                }

                t.txt = new char[len];
                Array.Copy(text, start, t.txt, 0, len);
                t.len = len;
                SetWrapLineFmt(t, fmt, start, len, UniFmt);
                if (ctid != null)
                {
                    t.ctid = new ushort[len];
                    Array.Copy(ctid, start, t.ctid, 0, len);
                }
                else
                    t.ctid = null;

                t.pfmt = pfmt;
                t.cid = cid;
                t.fid = fid;
                SetLineFrameSpace(t, gaps, j);
                SetWrapContentFlags(t);
                // Set last, once the line's text, fonts and room are in place.
                t.height = GetLineHeight(line + j, out BaseHeight, out _);

                start = ends[j];
            }

            // the list text shown before the paragraph stays on its first line
            if (OldTabw[0] != null && !string.IsNullOrEmpty(OldTabw[0].ListText) && e.text[line].tabw != OldTabw[0])
            {
                // The first line needs a tabw of its own to keep the list text.
                if (e.text[line].tabw == null)
                    e.text[line].tabw = new tc.StrTabw();
                e.text[line].tabw.ListText = OldTabw[0].ListText;
                e.text[line].tabw.ListFontId = OldTabw[0].ListFontId;
            }

            // the kept positions follow their characters
            for (i = 0; i < PosLine.Length; i++)
            {
                OldLine = PosLine[i];
                OldCol = PosCol[i];
                // Positions below the unit shift by delta.
                if (OldLine >= line + count)
                    PosLine[i] = OldLine + delta;
                else if (OldLine >= line)
                {
                    k = OldLine - line;
                    if (OldCol < 0)
                        OldCol = 0;
                    off = ((k > 0) ? OldEnd[k - 1] : 0) + Math.Min(OldCol, OldEnd[k] - ((k > 0) ? OldEnd[k - 1] : 0));
                    // An offset past every end goes on the last new line.
                    for (j = 0; j < m - 1 && off >= ends[j]; j++)
                        ;
                    PosLine[i] = line + j;
                    PosCol[i] = off - ((j > 0) ? ends[j - 1] : 0);
                }
            }

            return delta;
        }

        /*****************************************************************************
            SetLineFrameSpace:
            Give line j of a wrap unit its room for a paragraph frame (gaps: per line
            the column where its text goes on after the frame, -1: none, the room's x
            and width from the text area's left, the push below the frame): the frame
            space of its tabw (WriteFrameSpace paints it), the push as its y. True
            when that changed.
        ******************************************************************************/
        internal bool SetLineFrameSpace(tc.StrLine t, int[] gaps, int j)
        {
            // Four entries per line, held in pixels and stored in units.
            int col = gaps[4 * j], x = ScrToUnitX(gaps[4 * j + 1]), w = ScrToUnitX(gaps[4 * j + 2]);
            bool had = t.tabw != null && True(t.tabw.type & tc.PM_FRAMESPACE), changed = (t.y != ScrToUnitY(gaps[4 * j + 3]));

            t.y = ScrToUnitY(gaps[4 * j + 3]);
            if (col < 0)
            {
                if (had)
                {
                    t.tabw.type &= ~tc.PM_FRAMESPACE;
                    t.tabw.FrameCharPos = -1;
                }
                // A dropped room or a changed push counts as a change.
                return changed || had;
            }

            if (t.tabw == null)
                t.tabw = new tc.StrTabw();
            changed = changed || !had || t.tabw.FrameCharPos != col || t.tabw.FrameX != x || t.tabw.FrameWidth != w;
            t.tabw.type |= tc.PM_FRAMESPACE;
            t.tabw.FrameCharPos = col;
            t.tabw.FrameX = x;
            t.tabw.FrameWidth = w;
            return changed;
        }

        /*****************************************************************************
            WrapOldLine:
            The index of the old line of a wrap unit that held a character.
        ******************************************************************************/
        internal int WrapOldLine(int[] OldEnd, int pos)
        {
            int k;

            // The last old line takes positions past its end. With OldEnd 10, 17 and 22, position
            // 10 gives 1.
            for (k = 0; k < OldEnd.Length - 1 && pos >= OldEnd[k]; k++)
                ;
            return k;
        }

        /*****************************************************************************
            SetWrapLineFmt:
            Give a rebuilt line its font ids: one UniFmt when they are all the same,
            else a per-character fmt array.
        ******************************************************************************/
        internal bool SetWrapLineFmt(tc.StrLine t, ushort[] fmt, int start, int len, ushort UniFmt)
        {
            int i;
            bool uniform = true;

            for (i = 1; i < len; i++)
            {
                if (fmt[start + i] != fmt[start])
                {
                    uniform = false;
                    break;
                }
            }

            if (uniform)
            {
                t.fmt = null;
                // An empty line keeps the unit's UniFmt.
                t.UniFmt = (len > 0) ? fmt[start] : UniFmt;
            }
            else
            {
                t.fmt = new ushort[len];
                Array.Copy(fmt, start, t.fmt, 0, len);
                t.UniFmt = fmt[start];
            }

            return true;
        }

        /*****************************************************************************
            SetWrapContentFlags:
            Set the line flags that tell what the line holds from its characters' fonts
            (footnote, page number fields, footnote mark, miscellaneous RTF field), as
            the reader sets them on the pieces.
        ******************************************************************************/
        internal bool SetWrapContentFlags(tc.StrLine t)
        {
            int i, f;
            tc.StrFont font;

            for (i = 0; i < t.len; i++)
            {
                // Flags are only set here. ApplyWrapUnit clears the content flags first, so flags
                // from old text do not stay.
                f = RowCharFont(t, i);
                font = e.TerFont[f];
                if (font.FieldId == tc.TF_NOTE)
                    t.flags |= tc.TX_NOTE;
                else if (font.FieldId == tc.TF_PAGE_XY)
                    t.flags |= 134217728;
                else if (font.FieldId == tc.TF_PAGE)
                    t.flags |= 1073741824;
                else if (font.FieldId == tc.TF_FTNOTE_MRK)
                    t.flags2 |= tc.TW_FOOTNOTEMARK;

                if ((font.style & tc.WF_RTF_MISC) != 0)
                    t.flags2 |= tc.TW_RTFMISCFIELD;
                else if ((font.style & tc.efFootnote) != 0)
                    t.flags |= tc.TX_NOTE;
            }

            return true;
        }

        /*****************************************************************************
            GetWrapTextHeight:
            The height and ascent (BaseHeight) in pixels of characters in their fonts:
            the tallest ascent plus the deepest descent (raised and lowered text
            included); a picture stands on the base line with its display height.
        ******************************************************************************/
        internal int GetWrapTextHeight(ushort[] fmt, int start, int count, int EmptyFont, out int BaseHeight)
        {
            int i, f, asc = 0, desc = 0, a, d, off, h;
            tc.StrFont font;

            // Empty text takes the height of EmptyFont.
            if (count <= 0)
            {
                font = e.TerFont[WrapFont(EmptyFont)];
                BaseHeight = font.BaseHeight;
                return font.height;
            }

            for (i = start; i < start + count; i++)
            {
                f = WrapFont(fmt[i]);
                font = e.TerFont[f];
                if ((font.style & tc.WF_PICT_OBJ) != 0)
                {
                    h = font.height;
                    // A picture outside a frame with no height uses its PictHeight.
                    if (h <= 0 && font.FrameType == 0)
                        h = TwipsToScrY(font.PictHeight);
                    if (h > asc)
                        asc = h;
                    continue;
                }

                off = TwipsToScrY(font.offset);
                // Raised text adds to the ascent and lowered text to the descent: BaseHeight 12,
                // height 16 and offset +3 give 15 and 4.
                a = font.BaseHeight + ((off > 0) ? off : 0);
                d = font.height - font.BaseHeight + ((off < 0) ? -off : 0);
                if (a > asc)
                    asc = a;
                if (d > desc)
                    desc = d;
            }

            BaseHeight = asc;
            return asc + desc;
        }
    }
}
