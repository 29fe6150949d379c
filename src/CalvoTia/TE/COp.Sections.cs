using System;

namespace CalvoTia.TE
{
    /// Sections, pages, headers and footers, and pagination.
    internal partial class COp
    {
        //---------------------------------------------------------------------------
        // Sections
        //---------------------------------------------------------------------------

        /*****************************************************************************
            GetSection:
            The section that holds a line (its range as RecreateSections set it; the
            nearest section above for a line past every range).
        ******************************************************************************/
        internal int GetSection(int line)
        {
            int s, best = 0, BestFirst = -1;
            tc.StrSect sect;

            if (e.TotalSects <= 1)
                return 0;
            if (line < 0)
                line = 0;

            for (s = 0; s < e.TotalSects; s++)
            {
                sect = e.TerSect[s];
                // Unused slots and empty ranges are skipped. This includes slot 0 once
                // RecreateSections has emptied it.
                if (sect == null || !sect.InUse || sect.LastLine < sect.FirstLine)
                    continue;
                if (sect.FirstLine <= line && line <= sect.LastLine)
                    return s;
                // Among sections that start at or before the line, the latest-starting one is
                // kept. This covers lines past every range. When none starts at or before it, the
                // result is 0.
                if (sect.FirstLine <= line && sect.FirstLine > BestFirst)
                {
                    best = s;
                    BestFirst = sect.FirstLine;
                }
            }

            return best;
        }

        /*****************************************************************************
            ExpandSectArray:
            Grow the section table to NewMax slots (-1: by half again, at least 10);
            the new slots are unused sections.
        ******************************************************************************/
        internal bool ExpandSectArray(int NewMax)
        {
            int i, OldMax = e.TerSect.Length;

            if (NewMax < 0)
                NewMax = OldMax + Math.Max(10, OldMax / 2);
            // The table never shrinks. A smaller NewMax leaves it as it is.
            if (NewMax <= OldMax)
                return true;

            e.TerSect = ReAlloc(e.TerSect, NewMax);
            for (i = OldMax; i < NewMax; i++)
            {
                e.TerSect[i] = new tc.StrSect();
                e.TerSect[i].InUse = false;
            }
            e.MaxSects = NewMax;

            return true;
        }

        /*****************************************************************************
            RecreateSections:
            Rebuild the sections from the text: the lines of each section (each
            section-break line (SECT_CHAR) ends the section whose slot its tabw.section holds;
            the lines after the last break belong to the remaining section), the
            header and footer blocks of each section (hdr/ftr/fhdr/fftr: the opening
            and closing delimiter lines), and free the slots no line uses.
        ******************************************************************************/
        internal bool RecreateSections()
        {
            int line, i, s, total, tail, TailLast, start, FreeSlot;
            int BreakCount = 0;
            int[] BreakLine, BreakSlot;
            bool[] claimed;
            tc.StrTabw tabw;

            dm("RecreateSections");

            total = e.TotalSects;
            if (total < 1)
                total = e.TotalSects = 1;
            if (e.TerSect[0] == null)
                e.TerSect[0] = new tc.StrSect();
            claimed = new bool[total];

            // the section-break lines and the slots they name
            for (line = 0; line < e.TotalLines; line++)
                if (IsSectBreakLine(line))
                    BreakCount++;
            BreakLine = new int[BreakCount];
            BreakSlot = new int[BreakCount];
            i = 0;
            for (line = 0; line < e.TotalLines; line++)
            {
                if (!IsSectBreakLine(line))
                    continue;
                BreakLine[i] = line;
                BreakSlot[i] = -1;
                tabw = e.text[line].tabw;
                // A break keeps the slot its tabw names only when that slot is in range, in use
                // and not taken by an earlier break. A second break naming the same slot falls
                // back to -1 and gets a free slot later. Named slots are settled before the tail
                // and the unnamed breaks, so they win.
                if (tabw != null && (tabw.type & tc.PM_USESECT) != 0 && tabw.section >= 0 && tabw.section < total
                    && e.TerSect[tabw.section] != null && e.TerSect[tabw.section].InUse && !claimed[tabw.section])
                {
                    BreakSlot[i] = tabw.section;
                    claimed[tabw.section] = true;
                }
                i++;
            }

            // the last section: the free slot that was last before (else the first free one)
            tail = -1;
            TailLast = int.MinValue;
            for (s = 0; s < total; s++)
            {
                if (e.TerSect[s] == null || !e.TerSect[s].InUse || claimed[s])
                    continue;
                if (tail < 0 || e.TerSect[s].LastLine > TailLast)
                {
                    tail = s;
                    TailLast = e.TerSect[s].LastLine;
                }
            }
            if (tail < 0)
            {
                // With no unclaimed slot left, the tail is a copy of the last break's section, or
                // of slot 0 when there are no breaks.
                tail = NewSectSlot((BreakCount > 0) ? BreakSlot[BreakCount - 1] : 0, ref claimed);
                if (tail < 0)
                    return false;
            }
            claimed[tail] = true;

            // breaks that name no slot take the free slots in order (else a copy of the last section)
            for (i = 0; i < BreakCount; i++)
            {
                if (BreakSlot[i] >= 0)
                    continue;
                for (FreeSlot = 0; FreeSlot < total; FreeSlot++)
                    if (!claimed[FreeSlot] && e.TerSect[FreeSlot] != null && e.TerSect[FreeSlot].InUse)
                        break;
                if (FreeSlot == total)
                {
                    FreeSlot = NewSectSlot(tail, ref claimed);
                    if (FreeSlot < 0)
                        return false;
                    // NewSectSlot may have grown TotalSects and reallocated claimed, so the
                    // free-slot search must cover the new length.
                    total = claimed.Length;
                }
                claimed[FreeSlot] = true;
                BreakSlot[i] = FreeSlot;

                // the break line remembers its section from now on
                if (e.text[BreakLine[i]].tabw == null)
                    e.text[BreakLine[i]].tabw = new tc.StrTabw();
                e.text[BreakLine[i]].tabw.type |= tc.PM_USESECT;
                e.text[BreakLine[i]].tabw.section = FreeSlot;
            }

            // the line ranges
            start = 0;
            for (i = 0; i < BreakCount; i++)
            {
                e.TerSect[BreakSlot[i]].FirstLine = start;
                e.TerSect[BreakSlot[i]].LastLine = BreakLine[i];
                start = BreakLine[i] + 1;
            }
            e.TerSect[tail].FirstLine = start;
            e.TerSect[tail].LastLine = e.TotalLines - 1;

            // slots no line uses are free again (slot 0 stays, without lines)
            total = e.TotalSects;
            for (s = 0; s < total; s++)
            {
                if (s < claimed.Length && claimed[s] || e.TerSect[s] == null)
                    continue;
                // Slot 0 is never freed. It only gets the empty range 0..-1, which GetSection
                // skips.
                if (s == 0)
                {
                    e.TerSect[0].FirstLine = 0;
                    e.TerSect[0].LastLine = -1;
                }
                else
                    e.TerSect[s].InUse = false;
            }

            // one section only: it lives in slot 0
            if (BreakCount == 0 && tail != 0)
            {
                e.TerSect[0] = e.TerSect[tail];
                e.TerSect[0].InUse = true;
                e.TerSect[tail] = new tc.StrSect();
                e.TerSect[tail].InUse = false;
                tail = 0;
            }

            // Trailing unused slots are trimmed, but TotalSects never drops below 1.
            while (e.TotalSects > 1 && (e.TerSect[e.TotalSects - 1] == null || !e.TerSect[e.TotalSects - 1].InUse))
                e.TotalSects--;

            // the header and footer blocks of each section
            for (s = 0; s < e.TotalSects; s++)
            {
                if (e.TerSect[s] == null || !e.TerSect[s].InUse)
                    continue;
                // The blocks are reset first because SetSectHdrFtr fills a block only while its
                // FirstLine is still below 0.
                e.TerSect[s].hdr.FirstLine = e.TerSect[s].hdr.LastLine = -1;
                e.TerSect[s].ftr.FirstLine = e.TerSect[s].ftr.LastLine = -1;
                e.TerSect[s].fhdr.FirstLine = e.TerSect[s].fhdr.LastLine = -1;
                e.TerSect[s].fftr.FirstLine = e.TerSect[s].fftr.LastLine = -1;
                SetSectHdrFtr(s);
            }

            return true;
        }

        /*****************************************************************************
            NewSectSlot:
            A slot for a new section made as a copy of another one (an unused slot, or
            a new one at the end of a grown table); -1 when none can be had.
        ******************************************************************************/
        internal int NewSectSlot(int CopyOf, ref bool[] claimed)
        {
            int s;

            // The search starts at 1, so slot 0 is never handed out as a new section.
            for (s = 1; s < e.TotalSects; s++)
                if (e.TerSect[s] == null || !e.TerSect[s].InUse)
                    break;
            if (s == e.TotalSects)
            {
                if (e.TotalSects >= e.TerSect.Length)
                    ExpandSectArray(-1);
                if (e.TotalSects >= e.TerSect.Length)
                    return -1;
                // TotalSects grows only after the table has room for the new slot.
                e.TotalSects++;
            }

            e.TerSect[s] = e.TerSect[CopyOf].Copy();
            e.TerSect[s].InUse = true;
            // claimed is passed by ref because it must grow to TotalSects when the new slot lies
            // past its end.
            if (s >= claimed.Length)
                claimed = ReAlloc(claimed, e.TotalSects);

            return s;
        }

        /*****************************************************************************
            SetSectHdrFtr:
            Find the header and footer blocks in the lines of a section: each block runs
            from an opening delimiter line to the next line with the same delimiter; the
            first block of each kind counts.
        ******************************************************************************/
        internal bool SetSectHdrFtr(int s)
        {
            int line, open = -1, last;
            char c, OpenChar = '\0';
            tc.StrSect sect = e.TerSect[s];

            // The section range is clamped to the text, because ranges may lag behind edits.
            last = Math.Min(sect.LastLine, e.TotalLines - 1);
            for (line = Math.Max(sect.FirstLine, 0); line <= last; line++)
            {
                if (!IsHdrFtrDelimLine(line))
                    continue;
                c = e.text[line].txt[0];
                // A different delimiter while a block is open restarts the block at this line and
                // drops the earlier opening.
                if (open >= 0 && c == OpenChar)
                {
                    // Later blocks of a kind already found are consumed without being recorded.
                    if (c == tc.HDR_CHAR && sect.hdr.FirstLine < 0)
                    {
                        sect.hdr.FirstLine = open;
                        sect.hdr.LastLine = line;
                    }
                    else if (c == tc.FTR_CHAR && sect.ftr.FirstLine < 0)
                    {
                        sect.ftr.FirstLine = open;
                        sect.ftr.LastLine = line;
                    }
                    else if (c == tc.FHDR_CHAR && sect.fhdr.FirstLine < 0)
                    {
                        sect.fhdr.FirstLine = open;
                        sect.fhdr.LastLine = line;
                    }
                    else if (c == tc.FFTR_CHAR && sect.fftr.FirstLine < 0)
                    {
                        sect.fftr.FirstLine = open;
                        sect.fftr.LastLine = line;
                    }
                    open = -1;
                }
                else
                {
                    open = line;
                    OpenChar = c;
                }
            }

            return true;
        }

        /*****************************************************************************
            IsSectBreakLine:
            True for a section-break line (SECT_CHAR alone).
        ******************************************************************************/
        internal bool IsSectBreakLine(int line)
        {
            tc.StrLine t = e.text[line];

            return t.len == 1 && t.txt[0] == tc.SECT_CHAR;
        }

        /*****************************************************************************
            IsHdrFtrDelimLine:
            True for a header/footer block delimiter line (its one char is a delimiter).
        ******************************************************************************/
        internal bool IsHdrFtrDelimLine(int line)
        {
            tc.StrLine t = e.text[line];

            return t.len == 1 && IsHdrFtrChar(t.txt[0]);
        }

        /*****************************************************************************
            SetSectPageSize:
            Lay out the page of each section: PgWidth/PgHeight from the paper and the
            orientation (landscape: the long side across), the text height between the
            top and bottom margins and the width of a text column (pixels).
        ******************************************************************************/
        internal bool SetSectPageSize()
        {
            int s, cols, gap, width;
            tc.StrSect sect;

            dm("SetSectPageSize");

            for (s = 0; s < e.TotalSects; s++)
            {
                sect = e.TerSect[s];
                if (sect == null || !sect.InUse)
                    continue;

                if (sect.PprWidth <= 0 || sect.PprHeight <= 0)
                {
                    // An unset paper size falls back to 8.5 by 11.
                    sect.PprWidth = 8.5f;
                    sect.PprHeight = 11f;
                }
                if (sect.IsPortrait)
                {
                    sect.PgWidth = sect.PprWidth;
                    sect.PgHeight = sect.PprHeight;
                }
                else
                {
                    // Landscape puts the long side across whatever order the paper sizes are
                    // stored in.
                    sect.PgWidth = Math.Max(sect.PprWidth, sect.PprHeight);
                    sect.PgHeight = Math.Min(sect.PprWidth, sect.PprHeight);
                }

                cols = Math.Max(1, sect.columns);
                gap = (int)(e.ScrResX * sect.ColumnSpace);
                width = SectPageTextWidth(s);
                // The gaps between columns come off first. For example, 600 pixels, 2 columns and
                // a 24-pixel gap give (600 - 24) / 2 = 288 per column.
                width = (width - (cols - 1) * gap) / cols;
                // Width and height never go below 20 pixels, so margins wider than the paper still
                // give a usable column.
                sect.TextWidth = Math.Max(width, 20);
                sect.TextHeight = Math.Max((int)(e.ScrResY * (sect.PgHeight - sect.TopMargin - sect.BotMargin)), 20);
            }

            return true;
        }

        /*****************************************************************************
            SectPageTextWidth:
            The width in pixels of a section's text between its left and right margins
            (all columns), as the ruler measures it.
        ******************************************************************************/
        internal int SectPageTextWidth(int s)
        {
            tc.StrSect sect = e.TerSect[s];

            return Math.Max((int)(e.ScrResX * (sect.PgWidth - sect.LeftMargin - sect.RightMargin)), 20);
        }

        //---------------------------------------------------------------------------
        // Pages
        //---------------------------------------------------------------------------

        /*****************************************************************************
            Repaginate:
            Lay out the document: the sections and their page sizes, the line breaks
            (wrap: the whole document, or from the paragraph of e.RepageBeginLine when
            partial; only the line heights when the control does not wrap), then the
            pages. pages is the number of pages the caller needs now (0 = all); the
            whole document is always laid out. Repaints when asked.
        ******************************************************************************/
        internal bool Repaginate(bool repaint, bool partial, int pages, bool wrap)
        {
            int line, first, BaseHeight;

            dm("Repaginate");

            // The guard prevents re-entry during a layout. An empty document needs none.
            if (e.repaginating || e.TotalLines <= 0)
                return true;

            e.repaginating = true;
            try
            {
                RecreateSections();
                SetSectPageSize();

                first = 0;
                // A partial layout starts at the first line of the paragraph holding
                // RepageBeginLine. A start of 0 or out of range lays out the whole document.
                if (partial && e.RepageBeginLine > 0 && e.RepageBeginLine < e.TotalLines)
                    first = WrapParaFirstLine(e.RepageBeginLine);

                if (wrap && e.TerArg.WordWrap)
                    WordWrap(first, e.TotalLines - first);
                else
                {
                    for (line = first; line < e.TotalLines; line++)
                        e.text[line].height = GetLineHeight(line, out BaseHeight, out _);
                }

                PaginateLines();
            }
            finally
            {
                // The flag is cleared even when layout throws, so later calls are not blocked.
                e.repaginating = false;
            }

            if (repaint)
                PaintTer();

            return true;
        }

        /*****************************************************************************
            RequestPagination:
            Lay the document out again now that something it depends on changed (the
            window width in fitted view, the cells in HTML mode, a newly read document):
            wrap it again when asked (and the control wraps), then paginate. Does not
            paint.
        ******************************************************************************/
        internal bool RequestPagination(bool wrap)
        {
            dm("RequestPagination");

            if (e.repaginating)
                return true;

            return Repaginate(false, false, 0, wrap);
        }

        /*****************************************************************************
            PaginateLines:
            Fill e.PageInfo[0..TotalPages) (first and last line, displayed number) and
            each line's page from the line heights (ScrLineHeight) and the text height
            of each section's page (flowing through its columns). Header and footer
            lines, delimiter lines, paragraph-frame lines and break lines take no room;
            a table row stays on one page with the height of its tallest cell; a page
            break, and a section break into a section that starts a new page, start a
            page (an odd/even start counts the blank page it skips); a column break
            starts a column; a continuous section's columns start below the lowest
            text of the columns before (BandTop). Sets e.CurPage.
        ******************************************************************************/
        internal bool PaginateLines()
        {
            int line, NextLine, page = 0, y = 0, h, s, cols, ColHt, RestartNbr = -1, last, InBlock = 0, BandTop = 0, BandBot = 0;
            bool NewPage = false;
            tc.StrLine t;
            tc.StrSect sect;
            char c;

            dm("PaginateLines");

            if (e.TotalLines <= 0)
                return true;
            // The page table starts with 100 slots. NewPageAt grows it.
            if (e.PageInfo == null || e.PageInfo.Length < 1)
                e.PageInfo = new tc.StrPageInfo[100];

            s = GetSection(0);
            sect = e.TerSect[s];
            ColHt = Math.Max(sect.TextHeight, 1);
            cols = Math.Max(sect.columns, 1);
            e.PageInfo[0].FirstLine = 0;
            e.PageInfo[0].DispNbr = sect.RestartPageNo ? sect.FirstPageNo : 1;

            for (line = 0; line < e.TotalLines; line = NextLine)
            {
                NextLine = line + 1;
                t = e.text[line];

                // The new page is opened on the line after the break, so the page-break line
                // itself stays on the page before.
                if (NewPage)
                {
                    NewPageAt(ref page, line, RestartNbr);
                    RestartNbr = -1;
                    y = BandTop = BandBot = 0;
                    NewPage = false;
                }
                t.page = page;

                // header and footer blocks: no room in the body
                if (IsHdrFtrDelimLine(line))
                {
                    c = t.txt[0];
                    // The same delimiter closes the block. A different delimiter opens its block
                    // in place of the open one.
                    InBlock = (InBlock == c) ? 0 : c;
                    continue;
                }
                // These lines still get the current page (set above) but add no height.
                if (InBlock != 0 || (WrapPfmt(t.pfmt).flags & PAGE_HDR_FTR) != 0 || t.fid > 0)
                    continue;

                c = (t.len == 1) ? t.txt[0] : '\0';
                if (c == tc.TXO_PAGE)
                {
                    NewPage = true;
                    continue;
                }
                if (c == tc.SECT_CHAR)
                {
                    // A section break on the last line changes nothing.
                    if (line + 1 < e.TotalLines)
                    {
                        s = GetSection(line + 1);
                        sect = e.TerSect[s];
                        ColHt = Math.Max(sect.TextHeight, 1);
                        cols = Math.Max(sect.columns, 1);
                        if (sect.RestartPageNo)
                            RestartNbr = sect.FirstPageNo;
                        if (sect.BreakType == tc.SECT_BRK_COL && y > 0)
                        {
                            // y runs through all columns of a page: column k covers k*ColHt up to
                            // (k+1)*ColHt. With ColHt 500 and y 730 (column 1), y becomes 1000 +
                            // BandTop, the text top of column 2.
                            y = (y / ColHt + 1) * ColHt + BandTop;
                            if (y >= ColHt * cols)
                                NewPage = true;
                        }
                        else if (sect.BreakType == tc.SECT_BRK_NONE)
                        {
                            // A continuous section starts its columns below the lowest text of the
                            // columns above. When that is already at or below the column height,
                            // it starts a new page instead.
                            y = BandTop = BandBot;
                            NewPage = (y >= ColHt);
                        }
                        else if (sect.BreakType != tc.SECT_BRK_NONE && sect.BreakType != tc.SECT_BRK_COL)
                        {
                            NewPage = true;
                            if (sect.BreakType == tc.SECT_BRK_EVEN || sect.BreakType == tc.SECT_BRK_ODD)
                            {
                                // Odd/even start: if the next number does not have the required
                                // parity, one number is skipped for the blank page. For example,
                                // with next number 4 and an odd start required, the number becomes
                                // 5.
                                int nbr = (RestartNbr >= 0) ? RestartNbr : e.PageInfo[page].DispNbr + 1;
                                if ((nbr % 2 == 0) != (sect.BreakType == tc.SECT_BRK_EVEN))
                                    RestartNbr = nbr + 1;
                            }
                        }
                    }
                    continue;
                }
                if (c == tc.COL_CHAR)
                {
                    y = (y / ColHt + 1) * ColHt + BandTop;
                    if (y >= ColHt * cols)
                        NewPage = true;
                    continue;
                }
                if (c == tc.TXO_ENDROW)
                    continue;

                // a table row: all its lines on one page
                if (t.cid > 0 && CellLevel(t.cid) >= 0)
                {
                    // A row is measured at level 0, so nested rows count inside their cell's
                    // height and the whole top-level row is placed as one item.
                    last = TableRowEnd(line, e.TotalLines - 1, 0);
                    h = TableRowHeight(line, last, 0);
                    PlaceOnPage(ref y, ref page, line, h, ColHt, cols, ref BandTop, ref BandBot);
                    for (; line <= last; line++)
                    {
                        e.text[line].page = page;
                        SetRowPage(e.text[line].cid, page);
                    }
                    // Processing resumes after the row's last line. NextLine is what advances the
                    // outer loop.
                    NextLine = last + 1;
                    continue;
                }

                h = ScrLineHeight(line, true);
                PlaceOnPage(ref y, ref page, line, h, ColHt, cols, ref BandTop, ref BandBot);
                t.page = page;
            }

            // The last page always ends at the last line. NewPageAt only closes pages it leaves.
            e.PageInfo[page].LastLine = e.TotalLines - 1;
            e.TotalPages = page + 1;
            e.CurPage = GetCurPage(e.CurLine);

            return true;
        }

        /*****************************************************************************
            PlaceOnPage:
            Give room for h pixels at y in the columns of the page (each starting at
            BandTop; BandBot: the lowest text of them); moves to the next column, or
            starts a new page at the line, when it does not fit where it is (an item
            taller than an empty column stays).
        ******************************************************************************/
        internal bool PlaceOnPage(ref int y, ref int page, int line, int h, int ColHt, int cols, ref int BandTop, ref int BandBot)
        {
            // y may already be past the last column, for example after a column break into the
            // last column. In that case the item goes to a new page before it is fitted.
            if (y >= ColHt * cols)
            {
                NewPageAt(ref page, line, -1);
                y = BandTop = BandBot = 0;
            }

            FitInColumn(ref y, h, ColHt, BandTop);
            if (y >= ColHt * cols)
            {
                NewPageAt(ref page, line, -1);
                y = BandTop = BandBot = 0;
            }

            // BandBot is measured from the top of y's column. With ColHt 500, y 620 and h 40,
            // BandBot becomes at least 160.
            BandBot = Math.Max(BandBot, y + h - (y / ColHt) * ColHt);
            y += h;
            return true;
        }

        /*****************************************************************************
            FitInColumn:
            Where h pixels go from y in the page's columns (each ColHt high, their
            text starting BandTop below the column's top): at the column's text top at
            least, in the next column when they do not fit below y (an item taller
            than an empty column stays).
        ******************************************************************************/
        internal bool FitInColumn(ref int y, int h, int ColHt, int BandTop)
        {
            int top = (y / ColHt) * ColHt;

            // An item never starts above the column's text top (BandTop).
            y = Math.Max(y, top + BandTop);
            // The item moves to the next column only when something already lies above it in this
            // column. An item taller than an empty column stays, so it cannot push forever. With
            // ColHt 500, BandTop 0, y 480 and h 40, y becomes 500.
            if (y > top + BandTop && y + h > top + ColHt)
                y = top + ColHt + BandTop;
            return true;
        }

        /*****************************************************************************
            NewPageAt:
            Close the current page before a line and open the next one at it, with the
            next displayed number (or the restart number when >= 0).
        ******************************************************************************/
        internal bool NewPageAt(ref int page, int line, int RestartNbr)
        {
            // When the line is at or before the open page's first line, no empty page is made. A
            // restart number then goes to the page that is already open.
            if (line <= e.PageInfo[page].FirstLine)
            {
                if (RestartNbr >= 0)
                    e.PageInfo[page].DispNbr = RestartNbr;
                return true;
            }

            e.PageInfo[page].LastLine = line - 1;
            page++;
            if (page >= e.PageInfo.Length)
                e.PageInfo = ReAlloc(e.PageInfo, page * 2 + 10);

            e.PageInfo[page].FirstLine = line;
            // LastLine is provisional until the next NewPageAt, or the end of PaginateLines,
            // closes the page.
            e.PageInfo[page].LastLine = line;
            e.PageInfo[page].DispNbr = (RestartNbr >= 0) ? RestartNbr : e.PageInfo[page - 1].DispNbr + 1;

            return true;
        }

        /*****************************************************************************
            CellLevel:
            The table nesting level of a cell (0 = a top-level table), -1 for no cell.
        ******************************************************************************/
        internal int CellLevel(int cid)
        {
            if (cid <= 0 || cid >= e.cell.Length || e.cell[cid] == null)
                return -1;
            return Math.Max(e.cell[cid].level, 0);
        }

        /*****************************************************************************
            CellAtLevel:
            The cell at a nesting level that holds a cell (itself or a parent cell).
        ******************************************************************************/
        internal int CellAtLevel(int cid, int level)
        {
            int guard;

            // At most 50 parent steps, so a cyclic ParentCell chain cannot loop forever.
            for (guard = 0; guard < 50 && cid > 0 && CellLevel(cid) > level; guard++)
                cid = e.cell[cid].ParentCell;

            return cid;
        }

        /*****************************************************************************
            TableRowEnd:
            The last line of the table row at a nesting level that starts at a line:
            its row-end line (TXO_ENDROW) of that level, or the line before the first line
            that is in no table.
        ******************************************************************************/
        internal int TableRowEnd(int line, int last, int level)
        {
            int i;
            tc.StrLine t;

            for (i = line; i <= last; i++)
            {
                t = e.text[i];
                // A line outside any table, or at a shallower level, ends the row on the line
                // before it. The result is never less than line.
                if (t.cid <= 0 || CellLevel(t.cid) < level)
                    return Math.Max(i - 1, line);
                if (IsRowEndLine(i) && CellLevel(t.cid) == level)
                    return i;
            }

            return last;
        }

        /*****************************************************************************
            TableRowHeight:
            The height of a table row (lines first..last at a nesting level): the
            tallest of its cells, a cell being the sum of its lines and nested rows;
            at least, or exactly, the row's height from the RTF (MinHeight).
        ******************************************************************************/
        internal int TableRowHeight(int first, int last, int level)
        {
            int i, j, cell, RunCell = -1, run = 0, best = 0;
            tc.StrLine t;

            for (i = first; i <= last; i++)
            {
                t = e.text[i];
                if (IsRowEndLine(i))
                    continue;

                // Lines are summed while they belong to the same cell at this level. The run
                // restarts each time the cell changes.
                cell = CellAtLevel(t.cid, level);
                if (cell != RunCell)
                {
                    RunCell = cell;
                    run = 0;
                }

                // A nested row adds its own height as one block, and i jumps to the nested row's
                // end.
                if (CellLevel(t.cid) > level)
                {
                    j = TableRowEnd(i, last, level + 1);
                    run += TableRowHeight(i, j, level + 1);
                    i = j;
                }
                else
                    run += ScrLineHeight(i, true);

                if (run > best)
                    best = run;
            }

            // the row's height as the RTF gives it (\trrh): at least (> 0) or exactly (< 0)
            cell = CellAtLevel(e.text[first].cid, level);
            // Row 0 and out-of-range rows carry no height from the RTF.
            if (cell > 0 && e.cell[cell].row > 0 && e.cell[cell].row < e.TotalTableRows)
            {
                j = e.TableRow[e.cell[cell].row].MinHeight;
                // MinHeight is in twips: positive means at least, negative means exactly, 0 means
                // none.
                if (j > 0)
                    best = Math.Max(best, TwipsToScrY(j));
                else if (j < 0)
                    best = TwipsToScrY(-j);
            }

            return best;
        }

        /*****************************************************************************
            SetRowPage:
            Note the page of the row of a cell (TableAux FirstPage/LastPage: a row stays
            on one page).
        ******************************************************************************/
        internal bool SetRowPage(int cid, int page)
        {
            int row;

            if (CellLevel(cid) < 0)
                return false;
            row = e.cell[cid].row;
            if (row <= 0 || row >= e.TableAux.Length)
                return false;

            e.TableAux[row].FirstPage = e.TableAux[row].LastPage = page;

            return true;
        }

        /*****************************************************************************
            GetCurPage:
            The page that holds a line.
        ******************************************************************************/
        internal int GetCurPage(int line)
        {
            int lo = 0, hi = e.TotalPages - 1, mid;

            if (hi <= 0)
                return 0;
            if (line < 0)
                return 0;
            if (line < e.TotalLines)
            {
                // This is a fast path: the page PaginateLines stored on the line is used when its
                // range still holds the line.
                mid = e.text[line].page;
                if (mid >= 0 && mid <= hi && e.PageInfo[mid].FirstLine <= line && line <= e.PageInfo[mid].LastLine)
                    return mid;
            }

            while (lo < hi)
            {
                mid = (lo + hi + 1) / 2;
                if (e.PageInfo[mid].FirstLine <= line)
                    lo = mid;
                else
                    hi = mid - 1;
            }

            return lo;
        }

        /*****************************************************************************
            GetScrPageHt:
            The screen height a page takes in page mode: with page boxes (BorderShowing)
            its paper height and one gap of LeftBorderWidth, else its text height
            (pixels; the page's section is that of its first line).
        ******************************************************************************/
        internal int GetScrPageHt(int page)
        {
            int s;

            if (page < 0 || page >= e.TotalPages)
                return 0;

            s = GetSection(e.PageInfo[page].FirstLine);
            // In page mode with page boxes, each page adds one border gap below its paper.
            if (e.BorderShowing)
                return (int)(e.ScrResY * e.TerSect[s].PgHeight) + UnitToScrY(e.LeftBorderWidth);

            return e.TerSect[s].TextHeight;
        }

        /*****************************************************************************
            SumPageScrHeight:
            The screen height of a run of pages (GetScrPageHt of each).
        ******************************************************************************/
        internal int SumPageScrHeight(int FirstPage, int count)
        {
            int page, sum = 0;

            for (page = FirstPage; page < FirstPage + count && page < e.TotalPages; page++)
                sum += GetScrPageHt(page);

            return sum;
        }

        /*****************************************************************************
            PageTextWidth:
            The width in pixels of the document: the widest page with its page-box
            borders (BorderShowing), else the widest section's text.
        ******************************************************************************/
        internal int PageTextWidth()
        {
            int s, width, widest = 0;

            for (s = 0; s < e.TotalSects; s++)
            {
                if (e.TerSect[s] == null || !e.TerSect[s].InUse)
                    continue;
                if (e.BorderShowing)
                    width = (int)(e.ScrResX * e.TerSect[s].PgWidth) + 2 * UnitToScrX(e.LeftBorderWidth);
                else
                    width = SectPageTextWidth(s);
                if (width > widest)
                    widest = width;
            }

            return widest;
        }

        //---------------------------------------------------------------------------
        // Headers and footers
        //---------------------------------------------------------------------------

        /*****************************************************************************
            ReposPageHdrFtr:
            Put the header and footer blocks of each section at the start of the
            section (in the order they come), where the pages look for them; then the
            section ranges and the pages again. Repaints when asked.
        ******************************************************************************/
        internal bool ReposPageHdrFtr(bool repaint)
        {
            int s, pos, line, close, last;
            bool moved = false;
            char c;

            dm("ReposPageHdrFtr");

            // The section ranges must be current before the blocks are looked up in them.
            RecreateSections();

            for (s = 0; s < e.TotalSects; s++)
            {
                if (e.TerSect[s] == null || !e.TerSect[s].InUse || e.TerSect[s].LastLine < e.TerSect[s].FirstLine)
                    continue;

                pos = e.TerSect[s].FirstLine;
                last = e.TerSect[s].LastLine;
                for (line = pos; line <= last; line++)
                {
                    if (!IsHdrFtrDelimLine(line))
                        continue;

                    c = e.text[line].txt[0];
                    for (close = line + 1; close <= last; close++)
                        if (IsHdrFtrDelimLine(close) && e.text[close].txt[0] == c)
                            break;
                    // A delimiter with no closing partner ends the scan of this section. Blocks
                    // after it stay where they are.
                    if (close > last)
                        break;

                    // A block that already sits at pos is not moved.
                    if (line > pos)
                    {
                        MoveHdrFtrBlock(pos, line, close);
                        moved = true;
                    }
                    // pos moves past the block now placed there. The scan continues at pos, the
                    // first line after the block.
                    pos += close - line + 1;
                    line = pos - 1;
                }
            }

            if (moved)
            {
                // Moving lines changed the section ranges and the block positions. Inside
                // Repaginate, pagination follows anyway, so it is not done here.
                RecreateSections();
                if (!e.repaginating)
                    PaginateLines();
            }
            e.PosPageHdrFtr = false;

            if (repaint)
                PaintTer();

            return true;
        }

        /*****************************************************************************
            MoveHdrFtrBlock:
            Move the lines first..last up to line pos (the lines pos..first-1 follow
            them), keeping the caret, the selection and the first line in the window
            on their lines.
        ******************************************************************************/
        internal bool MoveHdrFtrBlock(int pos, int first, int last)
        {
            int i, count = last - first + 1;
            tc.StrLine[] block = new tc.StrLine[last - pos + 1];

            for (i = 0; i < count; i++)
                block[i] = e.text[first + i];
            for (i = pos; i < first; i++)
                block[count + i - pos] = e.text[i];
            for (i = 0; i < block.Length; i++)
                e.text[pos + i] = block[i];

            e.CurLine = MovedLine(e.CurLine, pos, first, last);
            e.BeginLine = MovedLine(e.BeginLine, pos, first, last);
            e.HilightBegRow = MovedLine(e.HilightBegRow, pos, first, last);
            e.HilightEndRow = MovedLine(e.HilightEndRow, pos, first, last);

            return true;
        }

        /*****************************************************************************
            MovedLine:
            Where a line went when the lines first..last moved up to pos.
        ******************************************************************************/
        internal int MovedLine(int line, int pos, int first, int last)
        {
            if (line >= pos && line < first)
                return line + last - first + 1;
            if (line >= first && line <= last)
                return line - first + pos;
            return line;
        }

        /*****************************************************************************
            ToggleViewHdrFtr:
            Show or hide the page headers and footers (e.ViewPageHdrFtr); when they go,
            a caret in one moves to the first body line after it. Lays out the pages
            again and repaints.
        ******************************************************************************/
        internal bool ToggleViewHdrFtr()
        {
            int line;

            dm("ToggleViewHdrFtr");

            e.ViewPageHdrFtr = !e.ViewPageHdrFtr;

            if (!e.ViewPageHdrFtr && e.CurLine < e.TotalLines && IsHdrFtrLine(e.CurLine))
            {
                // The scan stops at the last line, even when that line is itself part of a block.
                for (line = e.CurLine; line < e.TotalLines - 1 && IsHdrFtrLine(line); line++)
                    ;
                e.CurLine = line;
                e.CurCol = 0;
                // The selection is dropped because the caret was moved.
                e.HilightType = (int)HilightEnums.HILIGHT_NORMAL;
            }

            if (!e.repaginating)
                PaginateLines();

            PaintTer();
            return true;
        }

        /*****************************************************************************
            IsHdrFtrLine:
            True for a line of a header or footer block (its delimiters included).
        ******************************************************************************/
        internal bool IsHdrFtrLine(int line)
        {
            return IsHdrFtrDelimLine(line) || (WrapPfmt(e.text[line].pfmt).flags & PAGE_HDR_FTR) != 0
                || (e.text[line].flags & LFLAG_HDRS_FTRS) != 0;
        }

        /*****************************************************************************
            UpdateToolBar:
            Bring the toolbar in line with the current formatting. The control makes no
            toolbar of its own (e.TerTlb stays null), so there is nothing to update;
            a toolbar control a host sets is redrawn, its style list request consumed.
        ******************************************************************************/
        internal bool UpdateToolBar(bool repaint)
        {
            if (e.TerTlb == null)
                return true;

            // The style list request is consumed even though the host's control fills nothing
            // here.
            e.ToolBarFillStyles = false;
            e.TerTlb.Invalidate();
            if (repaint)
                e.TerTlb.Update();

            return true;
        }

        /*****************************************************************************
            DocFitsInWindow:
            True when the whole document fits in the window's height (the rows of
            non-page mode; the pages in page mode).
        ******************************************************************************/
        internal bool DocFitsInWindow()
        {
            int line, h = 0;

            if (e.TerArg.PageMode)
                return SumPageScrHeight(0, e.TotalPages) <= e.TerWinHeight;

            for (line = 0; line < e.TotalLines; line++)
            {
                h += NonPageRowHeight(line);
                // The count stops as soon as the height passes the window.
                if (h > e.TerWinHeight)
                    return false;
            }
            return true;
        }

        /*****************************************************************************
            PageHdrSect:
            The section whose header a page shows, with the header's line range
            (its delimiter lines included); less than 0 (and -1, -1) when the page
            shows no header.
        ******************************************************************************/
        internal int PageHdrSect(int page, out tc.StrHdrFtr HdrFtr)
        {
            return PageHdrFtrSect(page, false, out HdrFtr);
        }

        /*****************************************************************************
            PageHdrFtrSect:
            The section whose header (footer: its footer) a page shows, and that
            block's line range: the section of the page's first line; on the
            section's first page the first-page block when the section has a title
            page (\titlepg). Less than 0 (and -1, -1) when there is none.
        ******************************************************************************/
        internal int PageHdrFtrSect(int page, bool footer, out tc.StrHdrFtr HdrFtr)
        {
            int s, line, FirstPage;
            tc.StrSect sect;

            // HdrFtr is set before any return, so callers always get -1, -1 on failure.
            HdrFtr.FirstLine = HdrFtr.LastLine = -1;
            if (page < 0 || page >= e.TotalPages || e.TotalLines <= 0)
                return -1;

            s = GetSection(e.PageInfo[page].FirstLine);
            sect = e.TerSect[s];
            if (sect == null || !sect.InUse)
                return -1;

            // the section's first page: that of its first body line
            FirstPage = -1;
            // When a section holds only header and footer lines, FirstPage stays -1 and the
            // title-page blocks never apply.
            for (line = Math.Max(sect.FirstLine, 0); line <= sect.LastLine && line < e.TotalLines; line++)
            {
                if (!IsHdrFtrLine(line))
                {
                    FirstPage = e.text[line].page;
                    break;
                }
            }

            if (sect.TitlePage && page == FirstPage)
                HdrFtr = footer ? sect.fftr : sect.fhdr;
            else
                HdrFtr = footer ? sect.ftr : sect.hdr;

            // An unset or out-of-range block counts as no header or footer.
            if (HdrFtr.FirstLine < 0 || HdrFtr.LastLine < HdrFtr.FirstLine || HdrFtr.LastLine >= e.TotalLines)
            {
                HdrFtr.FirstLine = HdrFtr.LastLine = -1;
                return -1;
            }
            return s;
        }
    }
}
