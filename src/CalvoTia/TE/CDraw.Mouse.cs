/*
 * Manages selection ("hilight") state driven by mouse drags and shift-key navigation, the
 * wheel-scroll indicator, the delayed mouse-stop popup, and the drawing of frame, page-section,
 * paragraph and line-object borders. The methods share their state through fields on e, and most
 * of them end by calling PaintTer to redraw after changing it. TerSetHilight may start the hilight
 * timer when the pointer is past an edge, and KillHilightTimer stops it. ActivateWheel stores the
 * wheel anchor, SetWheelTimer reads it to choose a scroll timer, and ResetWheel clears both.
 * SetMouseStopTimer records the text position under the pointer and arms a timer; MouseStopAction
 * later reads that position and calls DrawMouseStopMsg.
 */
using System;
using System.Windows.Forms;

namespace CalvoTia.TE
{
    internal partial class CDraw : COp
    {   // processes mouse clicks and motions that affect hilighting
        //-----------------------------------------------------------------------
        //
        // Function:    TerSetHilight
        //
        // Arguments: button:   Identifies which mouse button action occured
        //            lParam    where mouse cursor is at
        //            scrolling true when hilighting and we are scrolling
        //
        // Description: set stretch hilight to begin and mouse-cursor pos
        //
        //--------------------------------------------------------------------

        internal unsafe bool TerSetHilight( MouseButtons button, int lParam, bool scrolling )
        {
            // Starts or extends a selection from one mouse event. If a flag disallows hilighting
            // it does nothing. Otherwise it detects a drag, may hand off to table-column
            // selection, scrolls when the pointer overshoots an edge, and drops a finished
            // selection on a new click. It then starts a new one, with left giving a column range
            // and right giving whole lines. Finally it computes the end column, repaints the
            // changed area and, while scrolling, arms the hilight timer. Every path returns true.
            int x1, y1, y2, curCol, endCol; int curLine;
            int textId = 0;
            MSG msg;
            bool hilightTimer = false;
            bool oldStretchHilight, oldFrameRefresh;
            bool dragged = false;
            // Bit 0x40000000 of TerFlags3 must be clear for any hilighting; when it is set the
            // method returns true before touching any state.
            bool hilightingOK = False(e.TerFlags3 & 0x40000000);
            // Captured before HilightType can change below, so the end-of-text extension further
            // down can tell whether this call began with no selection.
            bool hadNoHilight = e.HilightType == (int)HilightEnums.HILIGHT_NORMAL;
            if (!hilightingOK)
            {
                return true;
            }

            // Taken before TerMousePos, in the non-scrolling branch, recomputes e.MouseLine and
            // e.MouseCol. A selection started in this call is therefore anchored at the earlier
            // position, not at the current pointer.
            curLine = e.MouseLine;
            curCol  = e.MouseCol;
            // Bit 0x80000 of TerOpFlags is tested again directly in the end-of-text check below.
            bool AllowNoSelection = True(e.TerOpFlags & 0x80000);
            // Any running hilight timer is stopped first and re-armed at the end only if still
            // needed, so repeated calls never leave two timers running.
            KillHilightTimer();

            //-------------------
            // mouse is beyond a scrolling edge
            //-------------------

            if (scrolling)
            {
                // In scrolling calls there is no drag test and no TerMousePos; the existing mouse
                // line and column are used and the timer path is forced.
                hilightTimer = true;
            }
            //-------------------
            // mouse is in our window
            //-------------------

            else
            {
                // mouse must be at least 1/4 char apart from previous click to signal
                // a drag-hilight - in addition, it must be at least 1/8 line apart
                x1 = Math.Abs( (short)LOWORD( lParam ) - e.MouseX );
                y1 = Math.Abs( (short)HIWORD( lParam ) - e.MouseY );
                // The LOWORD/HIWORD values are cast to short so negative coordinates stay
                // negative. Example: with tmAveCharWidth 8, tmHeight 16 and leading 0, the pointer
                // must move more than 2 pixels sideways or more than 2 pixels vertically from
                // e.MouseX/e.MouseY to count as a drag.
                dragged = x1 > e.TerTextMet.tmAveCharWidth/4
                    || y1 > (e.TerTextMet.tmHeight + e.TerTextMet.tmExternalLeading)/8;
                if( e.VerySmallMovement && dragged )
                {
                    // A real drag clears the small-movement flag. The flag is set again whenever
                    // this method sees HilightType normal.
                    e.VerySmallMovement = false;
                }
                // TerMousePos updates e.MouseLine, e.MouseCol and e.MouseOverShoot from lParam,
                // and everything after this reads those updated values.
                TerMousePos( lParam, true );
                // When a column selection with the table selection cursor showing stays inside the
                // same table as its anchor, HilightTableCol takes over and its result is returned
                // directly.
                if( e.TblSelCursShowing
                    && (e.MouseOverShoot == ' ')
                    && (e.HilightType == (int)HilightEnums.HILIGHT_COL)
                    && InSameTable( e.text[e.HilightBegRow].cid,
                                e.text[e.MouseLine].cid ) )
                {
                    return HilightTableCol( e.MouseLine, false, true );
                }
            }

            // Any drag cancels the frame-clicked state.
            if (dragged)
                e.FrameClicked = false;

            if( button == MouseButtons.Left || button == MouseButtons.Right
                || button == MouseButtons.Middle || scrolling )
            {
                // A non-blank MouseOverShoot means the pointer is past a window edge. The text is
                // scrolled with painting suppressed, the mouse position snaps to the caret
                // position that ScrollText leaves, and the timer is requested so the scroll
                // repeats.
                if (e.MouseOverShoot != ' ')
                {
                    e.PaintEnabled = false;
                    ScrollText();
                    e.PaintEnabled = true;
                    e.MouseLine = e.CurLine;
                    // On page header or footer lines the column computed by TerMousePos is kept
                    // instead of taking e.CurCol.
                    if( False(e.text[e.CurLine].flags2 & (int)TXTF2.PAGEHEADER_FOOTER) )
                    {
                        e.MouseCol = e.CurCol;
                    }
                    hilightTimer = true;
                }
            }
            // A selection that is no longer stretching is discarded by any button press, with a
            // repaint to erase it, so the block below can start a fresh one.
            if( e.HilightType != (int)HilightEnums.HILIGHT_NORMAL
                    && !e.StretchHilight )
            {
                switch( button )
                {
                    case MouseButtons.Left:
                    case MouseButtons.Right:
                    case MouseButtons.Middle:
                        e.HilightType = (int)HilightEnums.HILIGHT_NORMAL;
                        e.WrapFlag = WRAP_NONE;
                        PaintTer();
                        break;
                }
            }
            if( e.HilightType == (int)HilightEnums.HILIGHT_NORMAL )
            {

                // Middle button, or no button, leaves HilightType normal, so no new selection
                // starts; only the small-movement flag is set.
                switch( button)
                {
                    case MouseButtons.Left:
                        e.HilightType = (int)HilightEnums.HILIGHT_COL;
                        break;
                    case MouseButtons.Right:
                        e.HilightType = (int)HilightEnums.HILIGHT_LINE;
                        break;
                    default:
                        break;
                }
                if (e.HilightType != (int)HilightEnums.HILIGHT_NORMAL)
                {
                    // HilightEndRow is set to -1 so the first comparison in the stretch block
                    // always sees a change and sets the real end.
                    e.HilightBegRow = curLine;
                    e.HilightBegCol = curCol;
                    e.HilightEndRow = e.HilightEndCol = -1;
                    e.StretchHilight = true;
                    e.HilightWithColCursor = false;
                    e.Capture = true;
                }
                e.VerySmallMovement = true;
            }
            // Default end is the pointer column. The branch below widens it by one for forward
            // selections so the character under the pointer is included.
            endCol = e.MouseCol;
            if( !hilightTimer && e.MouseLine < e.TotalLines-1
                        && e.MouseCol < e.text[e.MouseLine].len )
            {
                // Example: a forward selection with MouseCol 5 on a 20-character line gives endCol
                // 6. With word wrap, MouseCol 19 gives 20, which reaches the line length and is
                // pulled back to 19. This is skipped while scrolling, on the last line and past
                // the text.
                if( e.HilightEndRow > e.HilightBegRow
                    || e.HilightEndRow == e.HilightBegRow
                        && e.HilightEndCol >= e.HilightBegCol )
                {
                    endCol = endCol + 1;
                    if( e.TerArg.WordWrap && endCol >= e.text[e.MouseLine].len )
                    {
                        endCol = endCol - 1;    // don't hilight mark at end of wrapped lines
                    }
                }
            }
            // Bit 0x80000 is already set when this branch runs, so AllowNoSelection is true here.
            // The extra column is added only when a selection existed before this call.
            if (!hilightTimer && (endCol == (e.text[e.MouseLine].len - 1))
                && (e.TerOpFlags & 0x80000) != 0)
            {	// allow endCol to extend past end of text
                if (!hadNoHilight || !AllowNoSelection)
                    endCol++;
            }
            // A double-click selection is locked to its word only while the pointer stays on the
            // word's line.
            if( e.DblClickHilight && e.MouseLine != e.DblClickEndRow )
            {   // moved outside of double-clicked word or moved to different line
                e.DblClickHilight = false;
            }
            // Example: HilightBegCol 10 and DblClickEndCol 15 with the pointer at column 12 give
            // endCol 15, so the whole word stays selected.
            if( e.DblClickHilight && endCol >= e.HilightBegCol && endCol < e.DblClickEndCol )
            {   // don't change end of hilight when double clicked and moving left-to-right
                // within the double-clicked object
                endCol = e.DblClickEndCol;
            }

            if (e.StretchHilight)
            {
                // Nothing is repainted unless the end actually moved. textId keeps the cid of the
                // old end line so page mode can tell whether the end crossed into another cid.
                if (e.HilightEndRow != e.MouseLine || e.HilightEndCol != endCol)
                {
                    if (e.HilightEndRow >= 0 && e.HilightEndRow < e.TotalLines)
                        textId = e.text[e.HilightEndRow].cid;
                    e.HilightEndRow = e.MouseLine;
                    e.HilightEndCol = endCol;
                    // Both ends are clamped into the text; an end past the last line goes to the
                    // end of the last line, and a beginning past it goes to the start of the last
                    // line.
                    if (e.HilightBegRow >= e.TotalLines)
                    {
                        e.HilightBegRow = e.TotalLines - 1;
                        e.HilightBegCol = 0;
                    }
                    if( e.HilightEndRow >= e.TotalLines )
                    {
                        e.HilightEndRow = e.TotalLines-1;
                        e.HilightEndCol = e.text[e.HilightEndRow].len;
                    }

                    // While scrolling, the caret follows the selection end and the whole window is
                    // repainted.
                    if( hilightTimer )
                    {
                        e.CurLine = e.MouseLine;
                        e.CurCol  = endCol;
                        e.CurRow  = e.CurLine-e.BeginLine;
                        PaintTer();
                    }
                    else
                    {
                        // y1..y2 is the line span between the old caret line and the new pointer
                        // line, which is the area the partial repaint needs to cover.
                        y1=e.CurLine; y2=e.MouseLine;
                        if( e.CurLine > e.MouseLine )
                        {
                            y1=e.MouseLine; y2=e.CurLine;
                        }
                        // StretchHilight and FrameRefreshEnabled are turned off only for the
                        // repaint and restored right after, on both the page-mode and normal
                        // branches.
                        oldStretchHilight = e.StretchHilight;
                        e.StretchHilight = false;
                        oldFrameRefresh = e.FrameRefreshEnabled;
                        e.FrameRefreshEnabled = false;
                        if( e.TerArg.PageMode )
                        {
                            e.CurLine = e.MouseLine;
                            // The caret column is kept inside the pointer line for the repaint,
                            // and is left alone on empty lines.
                            if( e.CurCol >= e.text[e.MouseLine].len && e.text[e.MouseLine].len > 0 )
                            {
                                e.CurCol = e.text[e.MouseLine].len-1;
                            }

                            // The repaint spans one line beyond y1..y2 on each side. A single-line
                            // change narrows it to PAINT_ONE_LINE, but any later condition forces
                            // PAINT_NON_SPECIAL: ends with different cids, an end that left
                            // textId, flag 0x4000 on the start line, overlaying frames, a picture,
                            // or angled text.
                            e.PaintBegLine = y1 - 1;
                            e.PaintEndLine = y2 + 1;
                            e.PaintFlag = PAINT_W_PAGE_BREAK;
                            if( (e.TerFlags2 & (int)TerFlags2.TF2_PERM_BUBBLE_SELECT)!=0 )
                                e.PaintFlag = PAINT_NON_SPECIAL;
                            if( y1 == y2 )
                                e.PaintFlag = PAINT_ONE_LINE;
                            if( e.text[e.HilightBegRow].cid != e.text[e.HilightEndRow].cid )
                                e.PaintFlag = PAINT_NON_SPECIAL;
                            else if( e.text[e.HilightEndRow].cid != textId )
                                e.PaintFlag = PAINT_NON_SPECIAL;
                            else if( True(e.text[e.HilightBegRow].flags & 0x4000) )
                                e.PaintFlag = PAINT_NON_SPECIAL;
                            else if( e.HasOverlayingFrames )
                                e.PaintFlag = PAINT_NON_SPECIAL;
                            else if( LineInfo(e.HilightBegRow, LI_PICT) )
                                e.PaintFlag = PAINT_NON_SPECIAL;
                            else if( LineTextAngle(e.HilightBegRow) > 0 )
                                e.PaintFlag = PAINT_NON_SPECIAL;
                            e.WrapFlag = WRAP_NONE;
                            PaintTer();
                        }
                        else
                        {
                            e.CurLine   = e.MouseLine;
                            e.CurRow    = e.CurLine-e.BeginLine;
                            e.PaintFlag = PAINT_NON_SPECIAL;
                            e.WrapFlag = WRAP_NONE;
                            PaintTer();
                        }
                        e.StretchHilight = oldStretchHilight;
                        e.FrameRefreshEnabled = oldFrameRefresh;
                        e.CurLine    = e.MouseLine;
                        e.CurCol     = endCol;
                        // Keeps the caret on the last line's final character: on a 12-character
                        // last line, endCol 12 becomes CurCol 11. An empty last line keeps column
                        // 0.
                        if( (e.CurLine+1) == e.TotalLines
                                && e.CurCol >= e.text[e.CurLine].len
                                && e.CurCol > 0 )
                        {   // keep o.k. at end of very last line
                            e.CurCol--;
                        }
                        // CurRow is the caret line relative to e.BeginLine; it must be recomputed
                        // after CurLine changes and before OurSetCaretPos.
                        e.CurRow     = e.CurLine-e.BeginLine;
                        OurSetCaretPos();
                    }
                }
            }



            // The timer is armed only if PeekMessage finds no queued message in the range 0x200 to
            // 0x20A; a queued one drives the next call instead. HilightTimerOn records whether
            // SetTimer succeeded, so KillHilightTimer knows whether to stop it.
            if( hilightTimer
                && !PeekMessage(out msg, (IntPtr)0, 0x200, 0x20A, 2) )
            {
                if( !e.HilightTimerOn )
                    e.HilightTimerOn = True(SetTimer(e.hTerWnd, TIMER_HILIGHT, 40));
            }
            return true;
        }

        //-----------------------------------------------------------------------
        //
        // Function:    AdjustHilight
        //
        // Description: decide if to keep hilight end within page
        //
        //--------------------------------------------------------------------

        internal bool AdjustHilight()
        {
            // Trims a column selection that begins in a page header/footer paragraph so it stops
            // before the next header/footer-flagged line. Picture selections and other hilight
            // types are left alone. It always returns true.
            int n, pfmt;
            int oldEndRow;
            int oldEndCol;

            if( e.HilightType != (int)HilightEnums.HILIGHT_COL | e.PictureClicked )
                return true;

            // AdjustBlockForTable(true) may reshape the block around tables; a repaint follows
            // only when it reports a change.
            if( AdjustBlockForTable(true) )
                PaintTer();

            if( e.HilightBegRow >= e.TotalLines )
                return true;
            pfmt = e.text[e.HilightBegRow].pfmt;
            // Example: begin row 10, end row 15, with LFLAG_HDRS_FTRS on row 13. The scan stops at
            // n = 13, so the end becomes row 12 at its full length. When the whole document is
            // selected no trimming is done.
            if( True(e.PfmtId[pfmt].flags & PAGE_HDR_FTR) && !AllSelected() )
            {
                oldEndRow = e.HilightEndRow;
                oldEndCol = e.HilightEndCol;
                for( n=e.HilightBegRow+1;
                            n < e.TotalLines && n <= e.HilightEndRow;n++)
                {
                    if(True(e.text[n].flags & LFLAG_HDRS_FTRS))
                        break;
                }
                // If no flagged line lies within the selection, the scan ends at HilightEndRow + 1
                // and the selection is unchanged.
                if( n-1 < e.HilightEndRow )
                {
                    e.HilightEndRow = n-1;
                    e.HilightEndCol = e.text[e.HilightEndRow].len;
                    if( oldEndRow != e.HilightEndRow
                            || oldEndCol != e.HilightEndCol )
                    {
                        PaintTer();
                    }
                }
            }
            return true;
        }

        //-----------------------------------------------------------------------
        //
        // Function:    TerSetCharHilight
        //
        // Description: determine what kind of hilight when using shift-arrow
        //              keys or shift-nav tags
        //--------------------------------------------------------------------

        internal bool TerSetCharHilight()
        {
            // Prepares hilighting for shift-arrow navigation by reading the live Shift state. With
            // Shift down it starts a zero-width column selection at the caret unless one exists,
            // and sets StretchHilight so later caret moves extend it. Without Shift it drops any
            // column selection and repaints.
            KillHilightTimer();
            // A clicked picture's selection is dropped first, so shift-navigation starts fresh
            // from the caret instead of extending the picture selection.
            if (e.PictureClicked)
                e.HilightType = (int)HilightEnums.HILIGHT_NORMAL;
            bool shiftHilight = True(GetKeyState((int)VKey.VK_SHIFT) & (int)KeyState.GetKeyStateDown);
            if (shiftHilight)
            {

                if (e.HilightType != (int)HilightEnums.HILIGHT_COL)
                {
                    e.HilightType = (int)HilightEnums.HILIGHT_COL;
                    e.HilightBegRow = e.HilightEndRow = e.CurLine;
                    e.HilightBegCol = e.HilightEndCol = e.CurCol;
                }
                e.StretchHilight = true;
            }
            else if (e.HilightType == (int)HilightEnums.HILIGHT_COL)
            {
                e.HilightType = (int)HilightEnums.HILIGHT_NORMAL;
                PaintTer();
            }
            // These resets run on every path, whether or not Shift is held.
            e.InputFontId = -1;
            e.PictureClicked = e.FrameClicked = false;
            e.HilightWithColCursor = false;
            return true;
        }


        //-----------------------------------------------------------------------
        //
        // Function:    KillHilightTimer
        //
        // Description: kill hilight timer if timer is on .
        //
        //--------------------------------------------------------------------

        internal bool KillHilightTimer()
        {
            // Does nothing when no timer is recorded as on, so callers can call it at any time.
            if (e.HilightTimerOn)
            {
                KillTimer(e.hTerWnd, TIMER_HILIGHT);
                e.HilightTimerOn = false;
            }
            return true;
        }

        //-----------------------------------------------------------------------
        //
        // Function:    SyncHilight
        //
        // Description: adjust at end fo hilight to better sync  with end in
        //      printing and page-mode
        //--------------------------------------------------------------------

        internal bool SyncHilight()
        {
            // Moves the selection end to the caret. For a forward selection under word wrap, an
            // end at column 0 right after a line ending in a break goes back to the end of that
            // line. Example: an end at row 8 column 0 with row 7 ending in a break becomes row 7
            // at its length; if row 7 is an LI_ROW line, it goes one line further back.
            // HilightAtCurPos suppresses this.
            e.HilightEndRow = e.CurLine;
            e.HilightEndCol = e.CurCol;
            if( e.HilightEndRow > e.HilightBegRow
            || (e.HilightEndRow == e.HilightBegRow
                    && e.HilightEndCol > e.HilightBegCol) )
            {
                if( e.TerArg.WordWrap && !e.HilightAtCurPos
                    && e.HilightEndCol == 0 && e.HilightEndRow > 0
                    && LineEndsInBreak(e.HilightEndRow-1) )
                {
                    e.HilightEndRow--;
                    e.HilightEndCol = e.text[e.HilightEndRow].len;
                    if( LineInfo(e.HilightEndRow, LI_ROW) && e.HilightEndRow > 0 )
                    {
                        e.HilightEndRow--;
                        e.HilightEndCol = e.text[e.HilightEndRow].len;
                    }
                }
            }
            return true;
        }

        //-----------------------------------------------------------------------
        //
        // Function:    ActivateWheel
        //
        // Description: start activity
        //
        //--------------------------------------------------------------------

        internal bool ActivateWheel( int lParam )
        {
        	// Enters wheel-scroll mode at the click point. It disengages the caret, drops a
        	// picture selection and stores the anchor that SetWheelTimer compares against. The
        	// repaint lets DrawWheel show the indicator.
        	if( e.CaretEngaged )
        		DisengageCaret();
            if( e.PictureClicked )
            {
                e.HilightType = (int)HilightEnums.HILIGHT_NORMAL;
                e.PictureClicked = false;
            }
            e.WheelShowing = true;
            e.WheelX = (short)LOWORD(lParam);
            e.WheelY = (short)HIWORD(lParam);
            e.WheelCur = tc.WheelFullCur;
            TerSetCursorShape(lParam, false);
            PaintTer();
            return true;
        }

        //-----------------------------------------------------------------------
        //
        // Function:    DrawWheel
        //
        // Description: draw the wheel-scroll indicator
        //
        //--------------------------------------------------------------------

        internal bool DrawWheel( System.Drawing.Graphics gr )
        {
            int x, y;
            int size = 14;
            System.Drawing.Color foreColor, backColor;
            System.Drawing.Pen pen;
            System.Drawing.Point[] pts = new System.Drawing.Point[3];

            // Converts the window-relative anchor into drawing coordinates by removing the window
            // rectangle offset and adding the scroll origin.
            x = e.WheelX - e.TerWinRect.left + e.TerWinOrgX;
            y = e.WheelY - e.TerWinRect.top  + e.TerWinOrgY;

            // Gray is used unless it equals the page color, in which case white is used so the
            // indicator stays visible.
            foreColor = ToColor( 0x7f7f7f ); // gray
            if( foreColor == PageColor() )
            {
                foreColor = System.Drawing.Color.White;
            }
            backColor = PageColor();

            pen = new System.Drawing.Pen(foreColor);

            System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(backColor);
            // A circle of radius 14, 28 across, centered on the anchor, filled with the page color
            // and outlined in the foreground color.
            gr.FillEllipse( brush,
                    x-size, y-size, 2*size, 2*size );
            gr.DrawEllipse( pen,x-size, y-size, 2*size, 2*size );
            pen.Dispose();
            brush.Dispose();

            brush = new System.Drawing.SolidBrush( foreColor );
            gr.FillEllipse( brush,
                    x-2, y-2, 5, 5 );

            // Up arrow: apex 12 above center, base 4 above, reaching 8 to each side. Down arrow:
            // apex 11 below, base 4 below, reaching 7 to each side. A 5-pixel dot marks the
            // center.
            pts[0].X = x;           pts[0].Y = y-(size-2);
            pts[1].X = x-(size-6);  pts[1].Y = y-4;
            pts[2].X = x+(size-6);  pts[2].Y = y-4;
            gr.FillPolygon( brush, pts );
            pts[0].X = x;           pts[0].Y = y+(size-3);
            pts[1].X = x-(size-7);  pts[1].Y = y+4;
            pts[2].X = x+(size-7);  pts[2].Y = y+4;
            gr.FillPolygon( brush, pts );
            brush.Dispose();
            return true;
        }

        //-----------------------------------------------------------------------
        //
        // Function:    SetWheelTimer
        //
        // Description:  control speed of wheel scroll depending on distance of
        //                mouse pointer
        //--------------------------------------------------------------------

        internal bool SetWheelTimer( int lParam, bool reset )
        {
            int mouseY, time;
            int millisecs = 100;
            int size = 14;

            // Both direction timers are always stopped first, so at most one runs. With reset true
            // the method stops there, which is how ResetWheel uses it.
            if( e.WheelTimerUpOn )
            {
                KillTimer( e.hTerWnd, TIMER_WHEEL_UP );
                e.WheelTimerUpOn = false;
            }
            if( e.WheelTimerDownOn )
            {
                KillTimer( e.hTerWnd, TIMER_WHEEL_DOWN );
                e.WheelTimerDownOn = false;
            }
            if( reset )
                return true;


            // Within 14 pixels of the anchor, vertically, no timer runs and the full-wheel cursor
            // is shown.
            e.WheelCur = tc.WheelFullCur;
            mouseY = (short)HIWORD(lParam);
            if( mouseY <= e.WheelY - size )
            {
                e.WheelCur = tc.WheelUpCur;
                // The interval shrinks as the distance grows. With WheelY 200, mouseY 186 gives
                // 100/(14/14) = 100, mouseY 158 gives 100/3 = 33, and mouseY 0 gives 100/14 = 7.
                // The divisor is at least 1 because this branch requires a distance of at least
                // 14.
                time = millisecs / ((e.WheelY-mouseY)/size);
                e.WheelTimerUpOn = True( SetTimer( e.hTerWnd, TIMER_WHEEL_UP, time ));
            }
            else if( mouseY >= e.WheelY + size )
            {
                e.WheelCur = tc.WheelDownCur;
                time = millisecs / ((mouseY-e.WheelY)/size);
                e.WheelTimerDownOn = True( SetTimer( e.hTerWnd, TIMER_WHEEL_DOWN, time ));
            }
            return true;
        }

        //-----------------------------------------------------------------------
        //
        // Function:    ResetWheel
        //
        // Description:  reset wheel-scrolling
        //--------------------------------------------------------------------

        internal bool ResetWheel()
        {
            // Does nothing unless wheel mode is showing. It stops the timers, clears the wheel
            // cursor and restores the normal shape, then repaints to erase the indicator.
            if( !e.WheelShowing )
                return true;

            SetWheelTimer( 0, true );
            e.WheelShowing = false;
            if( True(e.WheelCur) )
            {
                e.WheelCur = null;
                TerSetCursorShape( 0, false );
            }
            PaintTer();

            return true;
        }

        //-----------------------------------------------------------------------
        //
        // Function:    SetMouseStopTimer
        //
        // Description:  enable or reset timer to see if mouse stops guiding
        //--------------------------------------------------------------------

        internal bool SetMouseStopTimer( int lParam )
        {
            // Tracks where the pointer rests so a popup can follow once it stays still. Returns
            // early if the pointer has not moved while a timer is pending.
            e.MouseX = (short)LOWORD(lParam);
            e.MouseY = (short)HIWORD(lParam);

            if( e.MouseStopTimerOn
                && e.MouseX == e.MouseStopX
                && e.MouseY == e.MouseStopY )
            {
                return true;
            }
            e.MouseStopX = e.MouseX;
            e.MouseStopY = e.MouseY;
            // Maps the pointer to a text position. If it is still over the same character while
            // the timer is pending, the timer keeps running instead of restarting, so small moves
            // do not delay the popup.
            TerMousePos( lParam, true );
            if( e.MouseStopTimerOn && e.MouseLine == e.MouseStopLine
                    && e.MouseCol == e.MouseStopCol )
            {   // under the mouse is the same as before, but mouse has moved
                return true;
            }
            // After a popup has been shown for this text position, staying over it does not re-arm
            // the timer, so the message is not repeated.
            if( e.MouseStopDone && e.MouseLine == e.MouseStopLine
                    && e.MouseCol == e.MouseStopCol )
            {   // just did message and mouse is still over same text as when it
                // stopped before
                return true;
            }
            // The new text position is stored for MouseStopAction. A pending timer is left
            // running; otherwise a timer with a 500 interval starts and MouseStopDone is cleared.
            e.MouseStopLine = e.MouseLine;
            e.MouseStopCol  = e.MouseCol;
            if( e.MouseStopTimerOn )
                return true;

            SetTimer( e.hTerWnd, TIMER_MOUSE_STOP, 500 );
            e.MouseStopTimerOn = true;
            e.MouseStopDone = false;
            return true;
        }

        //-----------------------------------------------------------------------
        //
        // Function:    MouseStopAction
        //
        // Description:  wait for the mouse to stop and take some action
        //--------------------------------------------------------------------

        internal bool MouseStopAction()
        {   // chk to see if char near mouse is tracking comment

            // Runs when the mouse-stop timer fires. It stops the timer and repaints to erase any
            // earlier popup. It then shows either the tracking comment at the stored position or
            // MsgString[221] when InvokeTextLink(false, …) returns true. MouseStopDone is set in
            // every case, which SetMouseStopTimer checks.
            string cmt = "";
            // stop the timer
            KillTimer( e.hTerWnd, TIMER_MOUSE_STOP );
            e.MouseStopTimerOn = false;

            if( e.MouseStopMsgOn )
            {
                PaintTer();
            }
            if( TrackingComment( e.MouseStopLine, e.MouseStopCol, out cmt ))
            {
                DrawMouseStopMsg( e.TerGr, cmt );
            }
            else if( InvokeTextLink( false, e.MouseStopLine, e.MouseStopCol ) )
            {
                DrawMouseStopMsg( e.TerGr, e.MsgString[221] );
            }
            e.MouseStopDone = true;

            return true;
        }
        /// <summary>
        /// draw message showing when mouse is stopped over a tracking comment
        /// </summary>
        /// <param name="gr"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        internal bool DrawMouseStopMsg( System.Drawing.Graphics gr, string text )
        {
            // Draws a tooltip-style box near the stored pointer position, with alternate lines in
            // bold and regular ruler fonts. It draws nothing in print preview or when the box
            // would not fit in the window, but MouseStopMsgOn is still set.
            int    lineHt, boxWd;
            System.Drawing.Pen pen1 = System.Drawing.Pens.White, pen2 = System.Drawing.Pens.Black;
            bool ownPen1 = false, moveAside = false;
            System.Drawing.Brush brush;
            COp.RECT rc = new COp.RECT();
            int     pad = 5;
            COp.SIZE size = new COp.SIZE();
            int    ii, begPos;
            int numLines = 0;
            string[] lines = new string[10];

            if( e.InPrintPreview )
            {
                return true;
            }
            // Splits on '\n' into at most 10 lines, and later lines are dropped. "a\nb" yields "a"
            // and "b", and a trailing newline yields an empty last line.
            for( ii=begPos=0; ii <= text.Length; ii++)
            {
                if( ii == text.Length || text[ii] == '\n' )
                {
                    lines[numLines] = text.Substring( begPos, ii - begPos );
                    numLines++;
                    begPos = ii+1;
                    if( numLines >= 10 )
                        break;
                }
            }
            // Height is one ruler-font height per line plus half a line: 3 lines at height 16 give
            // 56.
            lineHt = e.RulerFontHeight * numLines + (e.RulerFontHeight/2);
            if( lineHt < e.TerWinHeight )
            {
                boxWd = 0;
                for( ii=0; ii < numLines; ii++ )
                {
                    GetTextExtentPoint( gr, e.RulerFontBold, lines[ii],
                                lines[ii].Length, out size );
                    if( size.cx > boxWd )
                        boxWd = size.cx;
                }
                // Width is the widest line measured in the bold font, plus 5 pixels of padding on
                // each side.
                boxWd += pad*2;
                if( boxWd < e.TerWinWidth )
                {
                    // The box bottom sits 10 pixels above the pointer. If the box would pass the
                    // top or bottom of the window it is pinned inside, and moveAside then shifts
                    // it half its width plus 10 toward the roomier side so it does not cover the
                    // pointer.
                    rc.top = e.TerWinOrgY + (e.MouseStopY - e.TerWinRect.top - lineHt - 10 );
                    moveAside = false;
                    if( rc.top <= e.TerWinOrgY )
                    {
                        rc.top = e.TerWinOrgY + 1;
                        moveAside = true;
                    }
                    rc.bottom = rc.top + lineHt;
                    if( rc.bottom >= e.TerWinOrgY + e.TerWinHeight )
                    {
                        rc.bottom = e.TerWinOrgY + e.TerWinHeight - 1;
                        rc.top = rc.bottom - lineHt;
                        moveAside = true;
                    }
                    rc.left = e.TerWinOrgX + ( e.MouseStopX - e.TerWinRect.left - boxWd/2 );
                    if( moveAside )
                    {   // below page - move left or right of cursor
                        if( e.MouseStopX - e.TerWinRect.left < e.TerWinWidth/2 )
                            rc.left += (boxWd/2 + 2*pad);
                        else
                            rc.left -= (boxWd/2 + 2*pad);
                    }
                    // Horizontal clamping keeps the whole box inside the window, checking the left
                    // edge before the right.
                    if( rc.left < e.TerWinOrgX )
                        rc.left = e.TerWinOrgX;
                    rc.right = rc.left + boxWd;
                    if( rc.right >= e.TerWinOrgX + e.TerWinWidth )
                    {
                        rc.right = e.TerWinOrgX + e.TerWinWidth - 1;
                        rc.left = rc.right - boxWd;
                    }

                    // On a white page the white highlight pen is swapped for a light gray pen this
                    // method creates and disposes. The pens taken from Pens are shared and are not
                    // disposed.
                    if( PageColor() == System.Drawing.Color.White )
                    {
                        pen1 = new System.Drawing.Pen( ToColor( 175, 175, 175 ));
                        ownPen1=true;
                    }
                    brush = new System.Drawing.SolidBrush( ToColor( 255, 255, 225 ) );
                    gr.FillRectangle( brush, ToRectangle(rc) );
                    brush.Dispose();
                    DrawShadowBox( gr, rc.left,rc.top, rc.right,rc.bottom, pen1, pen2 );
                    int y = rc.top + e.RulerFontHeight/4;
                    for( ii=0; ii < numLines; ii++ )
                    {
                        // Even-indexed lines use the bold font and odd ones the regular font,
                        // starting a quarter line below the box top.
                        System.Drawing.Font font = (ii % 2) > 0 ? e.RulerFont : e.RulerFontBold;
                        gr.DrawString( lines[ii], font,
                            System.Drawing.Brushes.Black,
                            rc.left+pad, y );
                        y+=e.RulerFontHeight;
                    }
                }
            }
            if( ownPen1 )
                pen1.Dispose();
            e.MouseStopMsgOn = true;
            return true;
        }


        //-----------------------------------------------------------------------
        //
        // Function:    DrawPageBorder
        //
        // Description:  draw the border lines of a frame
        //--------------------------------------------------------------------

        internal bool DrawPageBorder( System.Drawing.Graphics gr, int FrameNo )
        {
            System.Drawing.Pen pen1 = System.Drawing.Pens.Black, pen2=null;
            int     border;
            int     x, y, wd, ht;
            int lftWd;

            // Draws each frame side whose border bit is set. A thick border adds a 3-wide second
            // pen, passed only for the top and left sides. The top and bottom lines are inset at
            // both ends by the left border width converted with UnitToScrX.
            border = e.frame[FrameNo].flags & FRAME_BORDER;
            if( True(border & FRAME_BORDER_THICK) )
            {
                pen2 = new System.Drawing.Pen( System.Drawing.Color.Black, 3 );
            }
            x = e.frame[FrameNo].x;
            y = e.frame[FrameNo].y;
            wd = e.frame[FrameNo].width;
            ht = e.frame[FrameNo].height;
            lftWd = UnitToScrX( e.frame[FrameNo].LeftBorderWdth );
            if( True(border & FRAME_BORDER_BOT) )
                DrawShadowLine( gr, x+lftWd, y+ht-1, x+wd-lftWd, y+ht-1, pen1, null );
            if( True(border & FRAME_BORDER_TOP) )
                DrawShadowLine( gr, x+lftWd, y, x+wd-lftWd,y, pen1, pen2 );
            if( True(border & FRAME_BORDER_RIGHT) )
                DrawShadowLine( gr, x+wd-1, y, x+wd-1, y+ht, pen1, null );
            if( True(border & FRAME_BORDER_LEFT) )
                DrawShadowLine( gr, x, y, x, y+ht, pen1, pen2 );
            // Only the pen created here is disposed; pen1 is the shared black pen.
            if( True(pen2) )
                pen2.Dispose();
            return true;
        }

        //-----------------------------------------------------------------------
        //
        // Function:    DrawPageBorderBox
        //
        // Description:  draw empty box border
        //--------------------------------------------------------------------

        internal bool DrawPageBorderBox( System.Drawing.Graphics gr, int FrameNo )
        {
            System.Drawing.Pen pen1, penx;
            int     x, y, wd, ht;
            int     border, sect;
            int     n, leftSpc, topSpc, botSpc, rightSpc;
            int     lineGap = 30;
            bool[]  thin = new bool[5] {false,false,false,false,false};
            bool    shadowPen = false;
            int     ii, lineCount, widthParts, linesWidth;
            float   unitWidth;
            int[]   penWidths = new int[5];
            COp.RECT rc;

            // Draws a section page border around a frame as one to three concentric lines, sized
            // from the section's border width and type. It fills the gap to the frame white on
            // colored pages. widthParts counts thin lines as 1 unit and thick ones as 2: type 4 is
            // thick and thin, giving 3; type 5 is thick, thin, thick, giving 5; type 7 is thin,
            // thick, thin, giving 4.
            x = e.frame[FrameNo].x;
            y = e.frame[FrameNo].y;
            wd = e.frame[FrameNo].width;
            ht = e.frame[FrameNo].height;
            sect = e.frame[FrameNo].sect;

            border = e.TerSect[sect].border;
            lineCount = 1;
            widthParts = 2;
            if( e.TerSect[sect].BorderType == 1 )
            {
                lineCount = 2;
                widthParts = 4;
            }
            else if( e.TerSect[sect].BorderType == 2 )
            {
                lineCount = 3;
                widthParts = 6;
            }
            else if( e.TerSect[sect].BorderType == 3 )
            {
                shadowPen = true;
            }
            else if( e.TerSect[sect].BorderType == 4 )
            {
                lineCount = 2;
                thin[1] = true;
                widthParts = 3;
            }
            else if( e.TerSect[sect].BorderType == 6 )
            {
                lineCount = 2;
                thin[0] = true;
                widthParts = 3;
            }
            else if( e.TerSect[sect].BorderType == 5 )
            {
                lineCount = 3;
                thin[1] = true;
                widthParts = 5;
            }
            else if( e.TerSect[sect].BorderType == 7 )
            {
                lineCount = 3;
                thin[0] = thin[2] = true;
                widthParts = 4;
            }

            // Halves the gap between lines until the per-unit width exceeds the gap, the gap
            // reaches 15, or there is one line. Example: type 2 with BorderWidth 100 gives 40/6,
            // about 6.7, at gap 30, so the gap becomes 15. That gives 70/6, about 11.7, and the
            // loop stops, so each pen is 23 wide.
            while( true )
            {
                linesWidth = e.TerSect[sect].BorderWidth[0] - lineGap*(lineCount-1);
                unitWidth = (float)linesWidth/(float)widthParts;
                if( unitWidth > lineGap || lineGap <= 15 || lineCount == 1 )
                {
                    break;
                }
                lineGap /= 2;
            }
            for( ii=0; ii < lineCount; ii++ )
            {
                penWidths[ii] = (int)(unitWidth*(thin[ii] ? 1 : 2));
            }

            /* fill in white space  */
            if( e.PageBkColor != tc.CLR_WHITE && !e.InPrinting )
            {


                // The border space for each side, stored as top, bottom, left, right, is converted
                // to device units, and four rectangles fill the area between frame and border with
                // white.
                topSpc = e.TerSect[sect].BorderSpace[0];
                topSpc = e.InPrinting ? TwipsToUnitY( topSpc ) : TwipsToScrY( topSpc );
                if( e.InPrintPreview )
                    topSpc -= ScrToUnitY(2);
                botSpc = e.TerSect[sect].BorderSpace[1];
                botSpc = e.InPrinting ? TwipsToUnitY(botSpc) : TwipsToScrY(botSpc);
                leftSpc = e.TerSect[sect].BorderSpace[2];
                leftSpc = e.InPrinting ? TwipsToUnitX( leftSpc ) : TwipsToScrX( leftSpc );
                if( e.InPrintPreview )
                    leftSpc -= ScrToUnitY(2);
                rightSpc = e.TerSect[sect].BorderSpace[3];
                rightSpc = e.InPrinting ? TwipsToUnitX( rightSpc ) : TwipsToScrX( rightSpc );
                SetRect( out rc, x - leftSpc, y - topSpc, x + wd + rightSpc, y );
                OurFillRectangle( gr, tc.CLR_WHITE, rc );
                SetRect( out rc, x - leftSpc, y + ht, x + wd + rightSpc, y + ht + botSpc );
                OurFillRectangle( gr, tc.CLR_WHITE, rc );
                SetRect( out rc, x - leftSpc, y - topSpc, x, y + ht + botSpc );
                OurFillRectangle( gr, tc.CLR_WHITE, rc );
                SetRect( out rc, x + wd, y - topSpc, x + wd + rightSpc, y + ht + botSpc );
                OurFillRectangle( gr, tc.CLR_WHITE, rc );
            }

            // Bits 0x01, 0x02, 0x04 and 0x08 draw the top, bottom, left and right sides, as the
            // coordinates show. With shadow type, a second pen uses the border color ORed with
            // 0x808080, doubled in width for thin lines.
            penx = null;
            for( ii=0; ii < lineCount; ii++ )
            {
                pen1 = OurCreatePen( penWidths[ii], e.TerSect[sect].BorderColor,
                                 out tc.SkipInt );
                if( shadowPen )
                {
                    penx = OurCreatePen( e.TerSect[sect].BorderWidth[0] * (thin[ii] ? 2 : 1),
                        ToColor( ToColorRef( e.TerSect[sect].BorderColor )
                            | 0x808080 ),
                            out tc.SkipInt );
                }
                if( True(border & 0x01) )
                    DrawShadowLine(gr, x          ,y          , x+wd        ,y          , pen1, penx );
                if( True(border & 0x02) )
                    DrawShadowLine(gr, x          ,y+ht       , x+wd        ,y+ht       , pen1, penx );
                if( True(border & 0x04))
                    DrawShadowLine(gr, x          ,y          , x           ,y+ht       , pen1, penx );
                if( True(border & 0x08) )
                    DrawShadowLine(gr, x+wd       ,y          , x+wd        ,y+ht       , pen1, penx );
                // The next line steps inward by the gap plus half of both pen widths, in twips,
                // then converted: gap 30 with widths 85 and 85 gives 115.
                if( (ii+1) < lineCount )
                {
                    n = lineGap + (penWidths[ii]+penWidths[ii+1])/2;
                    n = e.InPrinting ? TwipsToUnitX(n) : TwipsToScrX(n);
                    x += n;
                    y += n;
                    wd -= 2*n;
                    ht -= 2*n;
                }
                // Both pens are created on each pass and disposed before the next, and penx is
                // reset so a non-shadow pass never reuses it.
                pen1.Dispose();
                if( True(penx) )
                    penx.Dispose();
                penx = null;
            }
            return true;
        }

        //-----------------------------------------------------------------------
        //
        // Function:    OurCreatePen
        //
        // Description:  for printing, get minimum size for nice borders
        //--------------------------------------------------------------------
        internal System.Drawing.Pen OurCreatePen( int TwipsThick, System.Drawing.Color color, out int pDeviceThick )
        {
            // Converts a twips thickness to printer units when printing and to screen pixels
            // otherwise. It never returns a pen thinner than 1, so narrow borders still show, and
            // reports the device thickness through pDeviceThick.
            int thickness;

            if( e.InPrinting )
                thickness = TwipsToUnitX( TwipsThick );
            else
                thickness = TwipsToScrX( TwipsThick );
            if( thickness < 1 )
                thickness = 1;
            pDeviceThick = thickness;
            return new System.Drawing.Pen( color, thickness );
        }

        //-----------------------------------------------------------------------
        //
        // Function:    DrawParaBorder
        //
        // Description:  draw the paragraph border
        //
        //--------------------------------------------------------------------

        internal bool DrawParaBorder( System.Drawing.Graphics gr, COp.RECT TextRect, bool outer )
        {
            int     x1, x2, lx, rx, ty, by;
            int     sb1, sb2;
            COp.RECT     rc;
            int     thick1, spc, thick, outThick, space;
            bool	drawLeft = false, drawRight = false;
            bool	drawTop = false, drawBot = false;

            // Draws the paragraph border sides selected in e.TextBorder around the text rectangle.
            // The rectangle is widened by the surrounding space before and after, then narrowed by
            // the paragraph's own spacing, and spc is the gap between box and text.
            rc = TextRect;
            rc.top -= e.SpaceBef;
            rc.bottom += e.SpaceAft;
            if( e.InPrinting )
                spc = TwipsToUnitY(e.ParaBoxSpace);
            else
                spc = TwipsToScrY(e.ParaBoxSpace);
            rc.top += e.ParaSpcBef;
            rc.bottom -= e.ParaSpcAft;
            // The base line is one point, at least one device unit, and a thick border doubles it.
            if( e.InPrinting )
                thick1 = PointsToUnitX(1);
            else
                thick1 = PointsToScrX(1);
            if( thick1 < 1 )
                thick1 = 1;
            if( (e.TextBorder & tc.PARA_BOX_THICK) != 0 )
                thick = thick1 * 2;
            else
                thick = thick1;
            space = 0;
            // A double border draws twice. The outer call offsets its lines outward, and the
            // recursive inner call at the end draws at the box edges. Example: thick1 = thick = 1
            // gives outThick 3 and space -2, so the outer lines sit 2 units outside
            // BoxLeft/BoxRight and 2 above the top line.
            if( (e.TextBorder & tc.PARA_BOX_DOUBLE) != 0 )
            {
                if( outer )
                {
                    outThick = 2*thick + thick1;
                    space = -(thick1 + thick);
                }
                else
                    outThick = thick;
            }
            else
                outThick = thick;
            // When bit 0x80000 of TerFlags3 is set, SpaceBef and SpaceAft are not added to the top
            // and bottom offsets.
            if( (e.TerFlags3 & 0x80000) != 0 )
            {
                sb1 = space;
                sb2 = space + 1;
            }
            else
            {
                sb1 = space;
                sb1 += e.SpaceBef;
                sb2 = space + 1;        // the last pixel row of rc: rc.bottom is the next row's first
                sb2 += e.SpaceAft;
            }
            x1 = e.BoxLeft - (outThick-thick) - spc;
            x2 = e.BoxRight + (outThick-thick) + spc;
            if( (e.TextBorder & tc.PARA_BOX_TOP) != 0 )
                drawTop = true;
            // The bottom line is drawn for either the bottom or the between flag; the between case
            // raises it by two base thicknesses below.
            if( (e.TextBorder & (tc.PARA_BOX_BOT | tc.PARA_BOX_BETWEEN)) != 0 )
                drawBot = true;
            // A vertical side is drawn only if its x position falls inside the rectangle
            // horizontally.
            if( (e.TextBorder & tc.PARA_BOX_LEFT) != 0 && x1 >= rc.left && x1 < rc.right )
                drawLeft = true;
            if( (e.TextBorder & tc.PARA_BOX_RIGHT) != 0 && x2 >= rc.left && x2 < rc.right )
                drawRight = true;

            // Returning before the pen is created avoids allocating one when no side is drawn.
            if(!drawTop && !drawBot && !drawLeft && !drawRight)
                return true;
            // CLR_AUTO is drawn as black.
            System.Drawing.Pen pen1 = new System.Drawing.Pen(
                    IsSameColor(e.ParaBoxColor, tc.CLR_AUTO)
                                ? System.Drawing.Color.Black : e.ParaBoxColor, thick);

            if( drawTop )
            {   // keep the horizontal line within the text rectangle
                lx = x1 < rc.left ? rc.left : x1;
                rx = x2 > rc.right ? rc.right : x2;
                ty = by = rc.top + sb1;
                DrawShadowLine( gr, lx, ty, rx, by, pen1, null );
                // In HTML mode, a top border without a bottom gets a white line one unit below it.
                if( e.HtmlMode && !drawBot )
                    DrawShadowLine( gr, lx, ty + 1, rx, by + 1, System.Drawing.Pens.White, null );
            }
            if( drawBot )
            {	// keep the horizontal line within the text rectangle
                lx = x1 < rc.left ? rc.left : x1;
                rx = x2 > rc.right ? rc.right : x2;
                ty = by = rc.bottom - sb2;
                if( (e.TextBorder & tc.PARA_BOX_BETWEEN) != 0 )
                    ty = by = by - 2 * thick1;
                // Skipped when clamping leaves no length between the clamped ends.
                if (rx > lx)
                    DrawShadowLine( gr, lx, ty, rx, by, pen1, null );
            }
            // Vertical sides run between the top and bottom lines when those are drawn, and
            // otherwise span the full rectangle height.
            if( drawLeft )
            {
                lx = rx = x1;
                ty = rc.top;
                if( drawTop ) ty += sb1;
                by = rc.bottom;
                if( drawBot ) by -= sb2;
                DrawShadowLine( gr, lx, ty, rx, by, pen1, null );
            }
            if( drawRight )
            {
                lx = rx = x2;
                ty = rc.top;
                if( drawTop ) ty += sb1;
                by = rc.bottom;
                if( drawBot ) by -= sb2;
                DrawShadowLine( gr, lx, ty, rx, by, pen1, null );

            }
            pen1.Dispose();
            // Only the outer pass recurses, and the inner call passes outer = false, so the
            // recursion goes one level deep.
            if( (e.TextBorder & tc.PARA_BOX_DOUBLE) != 0 )
            {
                if( outer )
                    DrawParaBorder( gr, TextRect, false );
            }
            return true;
        }

    //-----------------------------------------------------------------------
    //
    // Function:    DrawLineObject
    //
    // Description:  draw a line
    //--------------------------------------------------------------------

    internal bool DrawLineObject( System.Drawing.Graphics gr, int FrameNo )
    {
        // Draws a line-type paragraph frame. It skips empty frames, frames whose ParaFrame lacks
        // PFLAGS_LINE, and frames with flag 0x40000.
        int     n;
        System.Drawing.Drawing2D.DashStyle style = System.Drawing.Drawing2D.DashStyle.Solid;
        COp.POINT    pt1, pt2;

        if( e.frame[FrameNo].empty
                || False(e.ParaFrame[e.frame[FrameNo].ParaFrameId].flags & tc.PFLAGS_LINE)
                )
            return true;
        if( True(e.ParaFrame[e.frame[FrameNo].ParaFrameId].flags & 0x40000) )
        {
            return true;
        }

        n = e.ParaFrame[e.frame[FrameNo].ParaFrameId].pict;
        // When pict indexes a valid PICT_TYPE_LINE entry, from 1 to TotalFonts - 1, that entry
        // records the frame's window-relative position and the frame number.
        if( n > 0 && n < e.TotalFonts
            && e.TerFont[n].PictType == (int)PictTypes.PICT_TYPE_LINE )
        {
            e.TerFont[n].PictX = e.frame[FrameNo].x - e.TerWinOrgX;
            e.TerFont[n].PictY = e.frame[FrameNo].y - e.TerWinOrgY;
            e.TerFont[n].DispFrame = FrameNo;
        }


        // Endpoints come from GetLinePoints, and the width in twips is converted for the printer
        // or the screen.
        GetLinePoints( FrameNo, out pt1.x, out pt1.y, out pt2.x, out pt2.y );
        if( e.InPrinting )
        {
            n = TwipsToUnitX( e.ParaFrame[e.frame[FrameNo].ParaFrameId].LineWdth );
        }
        else
            n = TwipsToScrX(e.ParaFrame[e.frame[FrameNo].ParaFrameId].LineWdth);
        // A dashed line is drawn dotted at width 1 regardless of LineWdth.
        if( True(e.ParaFrame[e.frame[FrameNo].ParaFrameId].flags
                    & (int)PfrmFlagsEnum.PFLAG_DASH_LINE) )
        {
            style = System.Drawing.Drawing2D.DashStyle.Dot;
            n = 1;
        }
        System.Drawing.Pen linePen = new System.Drawing.Pen(
            e.ParaFrame[e.frame[FrameNo].ParaFrameId].LineColor, n);
        linePen.DashStyle = style;

        DrawShadowLine( gr, pt1.x, pt1.y, pt2.x, pt2.y , linePen, null );
        linePen.Dispose();
        return true;
    }
    }
}
