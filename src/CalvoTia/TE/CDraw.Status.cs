//////////////////////////////////////////////////////////////////////
//
//  CDraw.Status.cs
//
//  Subsystem for TerEdit display methods
//
//////////////////////////////////////////////////////////////////////

using System;
using System.Drawing;

namespace CalvoTia.TE
{
    internal partial class CDraw : COp
    {
        //////////////////////////////////////////////////////////////////////
        //
        //                      Draw status line methods
        //
        //    DisplayStatus() - Draw all status line info
        //
        //    DisplayStatusInfo() - Draw dynamic status line info
        //
        //    GetStatusLineNo() - Get correct status line number
        //
        //////////////////////////////////////////////////////////////////////

        internal bool DisplayStatus()
        {
            string s;
            int r, x, y, y2, xbase, right, width, exWidth, rWidth, cWidth, xright, yOrg, xOrg, xMin, xMax;
            Color oldtextcol, oldbackcol;
            Pen darkpen, lightpen;
            RECT rect = new RECT();
            // The caller's InPrinting value is kept here because the flag is forced false below
            // and restored at the end. This saved copy, not e.InPrinting, chooses the page-number
            // layout.
            bool InPrinting = e.InPrinting;
           
            // In print preview nothing is drawn and the call still reports success.
            if (e.InPrintPreview) return true;

            // With the built-in status line hidden, the parent window gets TER_UPDATE_STATUSBAR
            // instead, and the send result becomes the return value.
            if (!e.TerArg.ShowStatus)
                return (True(e.SendMessageToParent(TER_UPDATE_STATUSBAR, (int)e.hTerWnd, 0, false)));

            e.InPrinting = false;       // DisplayStatus() in printing issues can cause confusion if not set false
            TerResetClipRgn();

            // Fonts that were released are rebuilt first, because everything below draws with the
            // status font.
            if (e.FontsReleased)
                RecreateFonts(e.TerGr);

            // Both pens are StatusLineWidth thick and are disposed at the end. Dark and light are
            // passed as the two edge colours of each shadow box.
            darkpen = new Pen(ToColor(0x7F7F7F), e.StatusLineWidth);
            lightpen = new Pen(ToColor(0xEFEFEF), e.StatusLineWidth);
            e.TerCurFont = e.StatusFont;

            oldtextcol = SetTextColor(e.TerGr, e.StatusColor);
            oldbackcol = SetBkColor(e.TerGr, e.StatusBkColor);

            // Clear status line
            yOrg = y = LineToUnits(-1);
            // xOrg moves the left edge of TerRect into window-origin coordinates. For example,
            // TerWinOrgX 0, TerWinRect.left 20 and TerRect.left 0 give xOrg -20. xMax then adds
            // the full TerRect width.
            xOrg = e.TerWinOrgX - (e.TerWinRect.left - e.TerRect.left);
            xMax = xOrg + e.TerRect.right - e.TerRect.left;
            rect.left = xOrg;
            rect.right = xMax;
            rect.top = yOrg;
            // The band is the font height plus six line widths, three above the text and three
            // below. A 16-unit font with width 1 gives a 22-unit band. ExtTextOut with ETO_OPAQUE
            // and no characters just fills the band with the status background colour.
            rect.bottom = rect.top + e.StatusFontHeight + 6 * e.StatusLineWidth;
            ExtTextOut(e.TerGr, 0, 0, ETO_OPAQUE, rect, null, 0, null);
            // A light line runs along the last row of the cleared band.
            DrawShadowLine(e.TerGr, xOrg, yOrg + e.StatusFontHeight + 6 * e.StatusLineWidth - 1,
                xMax, yOrg + e.StatusFontHeight + 6 * e.StatusLineWidth - 1, lightpen, null);
                
            // Text starts three line widths below the band top, the same y that DisplayStatusInfo
            // computes when it repaints values.
            y += 3 * e.StatusLineWidth;						// Top status line y-coord
            if (e.InsertMode)
                s = e.MsgString[206];
            else
                s = e.MsgString[207];

            x = e.TerWinOrgX + 2;
            OurSetFont(e.TerGr, e.hStatusFont);
            // Only the first three characters of the mode message are written.
            TextOut(e.TerGr, x + e.StatusLineWidth, y, s, 3);	// Write mode status

            // The mode box is sized to the wider of the two mode strings, so toggling insert mode
            // never changes the box width or the positions after it.
            width = TerTextExtentX(e.TerGr, e.MsgString[206], e.MsgString[206].Length);
            r = TerTextExtentX(e.TerGr, e.MsgString[207], e.MsgString[207].Length);
            if (r > width) width = r;

            // The boxes start two widths below the band top, one width above the text, and end one
            // width below the font height.
            y = yOrg + 2 * e.StatusLineWidth;						// Top status line y-coord

            y2 = y + e.StatusFontHeight + e.StatusLineWidth;	// Bot 
            xbase = x;											// Left
            right = x + width + 2 * e.StatusLineWidth;			// Right
            DrawShadowBox(e.TerGr, xbase, y, right, y2, darkpen, lightpen);

            // s is a sample of the widest layout for the current mode: labels with placeholder
            // digits. It is only measured (rWidth) to centre the group, never drawn.
            if (InPrinting)
                s = e.MsgString[218] + "0000";
            else if (e.TerArg.FittedView)
                s = e.MsgString[209] + "00000 " + e.MsgString[211] + "0000";
            else
                s = e.MsgString[210] + "0000 " + e.MsgString[209] + "00000 " + e.MsgString[211] + "0000";
            rWidth = TerTextExtentX(e.TerGr, s, s.Length);

            // Column status info
            cWidth = Math.Max(
                (e.TerWinRect.right - e.TerWinRect.left - rWidth) / 2, right + 10);
            cWidth += e.TerWinOrgX;

            // The second shadow box begins 4 units left of its first label.
            xbase = cWidth - 4;

            if (InPrinting)
            {
                s = e.MsgString[218];
                TextOut(e.TerGr, cWidth, y, s, s.Length);	// Write page
                cWidth += TerTextExtentX(e.TerGr, s, s.Length);	// Update width of status line

                // Each value position is stored relative to TerWinOrgX. DisplayStatusInfo adds the
                // current origin back, so it can repaint just the digits at the same place.
                e.StatusRowPos = cWidth - e.TerWinOrgX;	// Set status line position

                e.TempString = (e.PrtCurPage + 1).ToString();	// Page number
                // A negative print page becomes a blank field; the loop below pads it to four
                // spaces.
                if (e.PrtCurPage < 0) e.TempString = "";
                for (r = e.TempString.Length; r < 4; r++) e.TempString += ' ';
                TextOut(e.TerGr, cWidth, y, e.TempString, e.TempString.Length);	// Write page number
                // The cursor advances by the width of "0000 ", not the actual number, so labels
                // after it do not shift as the value grows.
                cWidth += TerTextExtentX(e.TerGr, "0000 ", 5);
            }
            else
            {
                if (!e.TerArg.FittedView)
                {
                    // In word-wrap print view the first field is the page; otherwise it is the
                    // row. In fitted view the whole field is left out.
                    if (e.TerArg.WordWrap && e.TerArg.PrintView)		// In a page setting
                        s = e.MsgString[208];
                    else
                        s = e.MsgString[210];

                    TextOut(e.TerGr, cWidth, y, s, s.Length);   // Write page
                    cWidth += TerTextExtentX(e.TerGr, s, s.Length);    // Update width of status line

                    e.StatusRowPos = cWidth - e.TerWinOrgX;	// Set status line position

                    if (e.TerArg.WordWrap && e.TerArg.PrintView)		// In a page setting
                    {
                        // Bit 128 of TerFlags2 selects the page's DispNbr instead of the 1-based
                        // page index.
                        if (True(e.TerFlags2 & 128))		// Use display numbers
                            e.TempString = e.PageInfo[e.CurPage].DispNbr.ToString();
                        else
                            e.TempString = (e.CurPage + 1).ToString();
                    }
                    else
                        e.TempString = (e.CurRow + 1).ToString();		// Row

                    for (r = e.TempString.Length; r < 4; r++) e.TempString += ' ';
                    TextOut(e.TerGr, cWidth, y, e.TempString, e.TempString.Length);	// Write page/line number
                    cWidth += TerTextExtentX(e.TerGr, "0000 ", 5);
                }

                // Line
                s = e.MsgString[209];
                TextOut(e.TerGr, cWidth, y, s, s.Length);		// Write line
                cWidth += TerTextExtentX(e.TerGr, s, s.Length);

                e.StatusLinePos = cWidth - e.TerWinOrgX;		// Set status line position

                e.TempString = GetStatusLineNo().ToString();		// Line number
                // The line field is padded to five characters, one wider than the page, row and
                // column fields. The width reserved with "00000 " matches this.
                for (r = e.TempString.Length; r < 5; r++) e.TempString += ' ';
                TextOut(e.TerGr, cWidth, y, e.TempString, e.TempString.Length);	// Write line number
                cWidth += TerTextExtentX(e.TerGr, "00000 ", 6);

                // Column
                s = e.MsgString[211];

                TextOut(e.TerGr, cWidth, y, s, s.Length);		// Write column	text
                cWidth += TerTextExtentX(e.TerGr, s, s.Length);

                e.StatusColPos = cWidth - e.TerWinOrgX;			// Set status line position
			    
                e.TempString = (e.CurCol + 1).ToString();  			// Column number
                for (r = e.TempString.Length; r < 4; r++) e.TempString += ' ';
                TextOut(e.TerGr, cWidth, y, e.TempString, e.TempString.Length);	// Write column number
            }

            // The second box's right edge lies one "00000" width plus one unit past the last
            // label, enough to enclose the column value.
            right = cWidth + TerTextExtentX(e.TerGr, "00000", 5) + 1;
            DrawShadowBox(e.TerGr, xbase, y, right, y2, darkpen, lightpen);

            SetTextColor(e.TerGr, oldtextcol);
            SetBkColor(e.TerGr, oldbackcol);

            TerResetClipRgn();

            // The caller's printing flag is restored only after all drawing is done.
            e.InPrinting = InPrinting;
            darkpen.Dispose();
            lightpen.Dispose();
            return (true);
        }

        // Update the changing data of the status line
        internal bool DisplayStatusInfo()
        {
            // Repaints only the numeric values at StatusRowPos, StatusLinePos and StatusColPos,
            // leaving labels and boxes alone. The values line up only if DisplayStatus last ran
            // with the same InPrinting and FittedView choices.
            int r, y, y2, OldBkMode;
            int[] widths = new int[5];
            Region oldregion;
            Color oldTextColor, oldBackColor;
            SIZE size;
            RECT rect = new RECT();
            bool InPrinting = e.InPrinting;
           
            if (!e.TerArg.ShowStatus)
                return (True(e.SendMessageToParent(TER_UPDATE_STATUSBAR, (int)e.hTerWnd, 0, false)));

            e.InPrinting = false;       // Don't print page number, etc

            // The clip spans the window's width minus one unit, from its top down to the bottom of
            // TerRect, so the status band lies inside it.
            oldregion = new Region(new Rectangle(e.TerWinRect.left, e.TerWinRect.top,
                e.TerWinRect.right - 1 - e.TerWinRect.left,
                e.TerRect.bottom - e.TerWinRect.top));
            e.TerGr.Clip = oldregion;
            // The region can be disposed right away because the Graphics keeps its own copy.
            oldregion.Dispose();        // the Graphics keeps a copy

            e.TerCurFont = e.StatusFont;

            oldTextColor = SetTextColor(e.TerGr, e.StatusColor);
            oldBackColor = SetBkColor(e.TerGr, e.StatusBkColor);

            // Opaque background mode, with the opaque rectangles below, makes new digits fully
            // cover the old ones.
            OldBkMode = SetBkMode(e.TerGr, OPAQUE);

            // All ten digits are measured together and each character gets the average width,
            // using integer division. A total of 75 gives 7 per cell. These widths are passed as
            // per-character spacing, so every digit takes the same cell.
            e.TempString = "0123456789";
            GetTextExtentPoint(e.TerGr, e.TerCurFont, e.TempString, e.TempString.Length, out size);
            for (r = 0; r < 5; r++)
                widths[r] = size.cx / 10;

            // This y matches the text line DisplayStatus used: band top plus three line widths.
            y = LineToUnits(-1) + 3 * e.StatusLineWidth;	// Top status line y-coord
            rect.top = y;
            rect.bottom = y + size.cy;

            // Page, Line and Column info

            if (InPrinting)
            {
                e.TempString = (e.PrtCurPage + 1).ToString();		// Page number
                for (r = e.TempString.Length; r < 4; r++) e.TempString += ' ';
                rect.left = e.TerWinOrgX + e.StatusRowPos;
                // The opaque rectangle spans exactly four cells, matching the four-character
                // padding, so trailing spaces erase leftover digits.
                rect.right = rect.left + 4 * widths[0];
                ExtTextOut(e.TerGr, e.TerWinOrgX + e.StatusRowPos, y, ETO_OPAQUE, rect, e.TempString.ToCharArray(), 4, widths);
            }
            else
            {
                if (!e.TerArg.FittedView)
                {
                    if (e.TerArg.WordWrap && e.TerArg.PrintView)		// In a page setting
                    {
                        if (True(e.TerFlags2 & 128))	// Use display numbers
                            e.TempString = e.PageInfo[e.CurPage].DispNbr.ToString();
                        else
                            e.TempString = (e.CurPage + 1).ToString();
                    }
                    else
                        e.TempString = (e.CurRow + 1).ToString();		// Row

                    for (r = e.TempString.Length; r < 4; r++) e.TempString += ' ';
                    rect.left = e.TerWinOrgX + e.StatusRowPos;
                    rect.right = rect.left + 4 * widths[0];
                    ExtTextOut(e.TerGr, e.TerWinOrgX + e.StatusRowPos, y, ETO_OPAQUE, rect, e.TempString.ToCharArray(), 4, widths);
                }

                // The line value uses five cells, matching the five-character field DisplayStatus
                // reserved.
                e.TempString = GetStatusLineNo().ToString();

                for (r = e.TempString.Length; r < 5; r++) e.TempString += ' ';
                rect.left = e.TerWinOrgX + e.StatusLinePos;
                rect.right = rect.left + 5 * widths[0];
                ExtTextOut(e.TerGr, e.TerWinOrgX + e.StatusLinePos, y, ETO_OPAQUE, rect, e.TempString.ToCharArray(), 5, widths);
			    
                e.TempString = (e.CurCol + 1).ToString();  			// Column number

                for (r = e.TempString.Length; r < 4; r++) e.TempString += ' ';
                rect.left = e.TerWinOrgX + e.StatusColPos;
                rect.right = rect.left + 4 * widths[0];
                ExtTextOut(e.TerGr, e.TerWinOrgX + e.StatusColPos, y, ETO_OPAQUE, rect, e.TempString.ToCharArray(), 4, widths);
            }

            SetTextColor(e.TerGr, oldTextColor);
            SetBkColor(e.TerGr, oldBackColor);

            SetBkMode(e.TerGr, OldBkMode);

            TerResetClipRgn();

            e.InPrinting = InPrinting;
            return (true);
        }

        //  Get correct line number for the status row
        internal int GetStatusLineNo()
        {
            int i, sPos = 0, count, delCount, insCount, insIndex, StatLine;

            // Normal screen display
            if (!e.TerArg.WordWrap || !e.TerArg.PrintView || e.TerArg.FittedView)
            {
                StatLine = e.CurLine;
                if (e.TerArg.FittedView && True(e.TerFlags3 & 4))
                    StatLine -= GetStatusLineNoAdj(0, e.CurLine);
                return StatLine + 1;
            }

            // Default page-relative value: CurLine 57 on a page whose FirstLine is 50 gives 8.
            // Outside PageMode only the header/footer adjustment below changes it.
            StatLine = e.CurLine + 1 - e.PageInfo[e.CurPage].FirstLine;

            int adjust;
            bool InHdrFtr;

            if (e.TerArg.PageMode)
            {
                // Get number of lines on the page
                int PageLines;
                // Lines on the page run up to the next page's first line, or to the end of the
                // text on the last page.
                if (e.CurPage < e.TotalPages - 1)
                    PageLines = e.PageInfo[e.CurPage + 1].FirstLine - e.PageInfo[e.CurPage].FirstLine;
                else
                    PageLines = e.TotalLines - e.PageInfo[e.CurPage].FirstLine;

                int LinesOffset, PageFixedLines, HdrCt;
                LinesOffset = PageFixedLines = e.PageInfo[e.CurPage].FirstLine;

                // A leading run of PAGE_HDR_FTR lines is skipped so PageFixedLines points at the
                // first body line. The skip stops while PageLines is still 1, so at least one line
                // is left to the page.
                if (True(e.PfmtId[e.text[LinesOffset].pfmt].flags & PAGE_HDR_FTR))
                {
                    for (i = LinesOffset; i < e.TotalLines &&
                        True(e.PfmtId[e.text[i].pfmt].flags & PAGE_HDR_FTR) && PageLines > 1;
                        PageLines--, i++)
                        ;
                    PageFixedLines = i;
                }

                if (e.ViewPageHdrFtr)
                {
                    tc.StrHdrFtr HdrFtr;
                    // A negative section index means no header/footer applies; first and last are
                    // set to -1 and HdrCt becomes 0. Otherwise the two boundary lines are
                    // excluded: FirstLine 10 and LastLine 14 give 3.
                    int s = PageHdrSect(e.CurPage, out HdrFtr);
                    if (s < 0) {
                        HdrFtr.FirstLine = HdrFtr.LastLine = -1;
                    }
                    HdrCt = (s < 0) ? 0 : HdrFtr.LastLine - HdrFtr.FirstLine + 1 - 2;

                    // A header with one line whose len is 1 counts as zero lines unless the
                    // header/footer is being edited.
                    if (HdrCt == 1 && HdrFtr.FirstLine >= 0 && HdrFtr.FirstLine + 1 < e.TotalLines && e.text[HdrFtr.FirstLine + 1].len == 1 && !e.EditPageHdrFtr) {
                        HdrCt = 0;
                    }

                    if (True(e.PfmtId[e.text[e.CurLine].pfmt].flags & tc.PARA_HDR))
                    {
                        StatLine = 0;
                        // Inside a header, the count runs back from the current line to the
                        // nearest line flagged LFLAG_HDRS_FTRS, not counting it. A line two past
                        // that marker gives 2.
                        for (i = e.CurLine; i >= 0 && False(e.text[i].flags & LFLAG_HDRS_FTRS); i--) StatLine++;
                    }
                    else if (True(e.PfmtId[e.text[e.CurLine].pfmt].flags & tc.PARA_FTR))
                    {
                        // Footer lines are numbered after the header lines and the page's lines.
                        StatLine = HdrCt + PageLines;
                        for (i = e.CurLine; i >= 0 && False(e.text[i].flags & LFLAG_HDRS_FTRS); i--) StatLine++;
                    }
                    else
                        StatLine = e.CurLine - PageFixedLines + HdrCt + 1;
                }
                else
                {
                    // Without visible headers, numbering is relative to the first body line. With
                    // bit 4 of TerFlags3 set, the adjustment over the page's line range is
                    // subtracted.
                    StatLine = e.CurLine - PageFixedLines + 1;
                    if (True(e.TerFlags3 & 4))
                        StatLine -= GetStatusLineNoAdj(e.PageInfo[e.CurPage].FirstLine, e.PageInfo[e.CurPage].LastLine);
                }
            }

            // Adjust for Header/Footer type lines
            // Also, count header/footer lines only once each
            i = e.PageInfo[e.CurPage].FirstLine;
            // Any PAGE_HDR_FTR line between the page start and the current line lowers the number
            // by one, except the leading run, which the loop skips while InHdrFtr stays true. The
            // result is kept at 1 or more.
            InHdrFtr = True(e.PfmtId[e.text[i].pfmt].flags & PAGE_HDR_FTR);

            for (; i < e.CurLine; i++)
            {
                if (InHdrFtr && True(e.PfmtId[e.text[i].pfmt].flags & PAGE_HDR_FTR)) continue;
                InHdrFtr = false;

                if (True(e.PfmtId[e.text[i].pfmt].flags & PAGE_HDR_FTR)) StatLine--;
            }
            if (StatLine < 1) StatLine = 1;

            return StatLine;
        }

        // Return count of deleted/inserted lines in fit view mode,
        // where count is (ins - del);
        internal int GetStatusLineNoAdj(int FirstLine, int LastLine)
        {
            int i;
            // Walks FirstLine to LastLine. Each line with a nonzero cid adds one to both insCount
            // and delCount. A LineInfo 16 line keeps the largest delCount in count and resets
            // delCount. A LineInfo 32 line adds insCount minus count to the result and resets the
            // counters.
            int result = 0, insertIndex = 0, delCount = 0;
            int insCount = 0, count = 0;

            // A current line before the range contributes nothing.
            if (e.CurLine < FirstLine) return 0;

            // Add inserted, subtract deleted
            for (i = FirstLine; i <= LastLine; i++)
            {
                if (i == e.CurLine)
                {
                    // When the loop reaches the current line and its cid is zero, the pending
                    // counts are dropped. Otherwise insCount minus delCount is added. If CurLine
                    // lies past LastLine, only the sums from LineInfo 32 lines are returned.
                    if (e.text[e.CurLine].cid == 0) break;
                    result += insCount - delCount;
                    break;
                }

                if (True(e.text[i].cid))
                {
                    insCount++;
                    delCount++;
                }

                //  If this is a normal line
                if (LineInfo(i, 16))
                {
                    if (delCount > count) count = delCount;
                    delCount = 0;
                }
                else if (LineInfo(i, 32))
                {
                    // each inserted/deleted section must be counted only once
                    result += insCount - count;		// insCount has to be > or = count
                    insertIndex = delCount = insCount = count = 0;
                }
            }

            return result;
        }
    }
}
