/*
 * Paints the editor's frames (the laid-out boxes for body text, table cells, paragraph frames,
 * pictures, footnotes and page borders) onto a Graphics, either as a full repaint or as a partial
 * one limited to one line or a range of lines. PaintFrames first lines up the window origin and
 * the caret with the frame that holds the current line. It then walks the frames in one or five
 * passes, works out each visible frame's screen rectangle and its first and last visible lines,
 * and hands the frame to the matching drawing routine. FrameToDraw decides whether a frame takes
 * part in a partial paint, and ClearScrForXparentWrite blanks the window before transparent
 * drawing.
 */
using System.Drawing;

namespace CalvoTia.TE {
    internal partial class CDraw : COp {
        /// <summary>
        /// Paints every frame that lies in the window, and along the way can move the caret line
        /// and column and the window origins. e.CurFrame serves as a cursor during the loop and is
        /// restored from SaveFrame at the end. PaintLine is the line to repaint in PAINT_ONE_LINE
        /// mode, and it is overwritten in PAINT_W_PAGE_BREAK mode.
        /// </summary>
        internal void PaintFrames(Graphics gr, int PaintLine) {
            int l, n, p, s;
            int row = 0;
            int LineHt, SaveFrame, TopBdr, LeftBdr, passes, FrameEndY, line, LastFitLine, LineY, pfid;
            bool CaretBelow = false;
            bool CaretAbove = false;
            int left, right, top, bottom;
            bool CaretInFrame, behind, rotated;
            int SaveBorder;
            // Kept so the window clear further down can tell whether PaintFlag changed into
            // PAINT_NON_SPECIAL during the origin and caret adjustments.
            int SavePaintFlag = e.PaintFlag;
            
            dm("PaintFrames");
            // Drag objects of kinds 9, 10 and 11 are the cell and row handles that
            // CreateCellDragObj and CreateRowDragObj add near the end of the loop. They are
            // rebuilt only on full paints, and partial paints also skip the frame refresh.
            if (e.PaintFlag != PAINT_ONE_LINE && e.PaintFlag != PAINT_W_PAGE_BREAK) {
                DeleteDragObjects(9, 9);
                DeleteDragObjects(11, 11);
                DeleteDragObjects(10, 10);
                if (e.WrapFlag != 1) {
                    // A full frame refresh is requested unless the paint comes from command 600,
                    // page-down, an up or down command, a scroll-bar message or a typed character;
                    // in those cases RefreshFrames gets false.
                    var full = False(e.CommandId == 600 || e.CommandId == ID_PGDN || e.CommandId == ID_UP || e.CommandId == ID_DOWN || e.MessageId == WM_HSCROLL || e.MessageId == WM_VSCROLL || e.MessageId == WM_CHAR);
                    RefreshFrames(full);
                }
            }
            // On WM_PAINT, if the window's right edge has gone past the page text width, the
            // horizontal origin is pulled back, but not below 0. For example, width 800 with a
            // 600-wide window at OrgX 300 gives OrgX 200. Both graphics transforms are then
            // rebuilt for the new origin, and the cached clip region is discarded.
            if (e.OnWmPaint) {
                var width = PageTextWidth();
                if (e.TerWinOrgX + e.TerWinWidth > width) {
                    e.TerWinOrgX = width - e.TerWinWidth;
                    if (e.TerWinOrgX < 0) {
                        e.TerWinOrgX = 0;
                    }
                    if (e.UseWin) {
                        ReleaseOpDC(e.TerGr, true);
                        e.TerGr.ResetTransform();
                        // The window graphics are also offset by the window rectangle's top-left
                        // corner, while the buffer graphics below are translated by the origin
                        // alone.
                        e.TerGr.TranslateTransform(-e.TerWinOrgX + e.TerWinRect.left, -e.TerWinOrgY + e.TerWinRect.top);
                    }
                    if (True(e.BufGr)) {
                        ReleaseOpDC(e.BufGr, true);
                        e.BufGr.ResetTransform();
                        e.BufGr.TranslateTransform(-e.TerWinOrgX, -e.TerWinOrgY);
                    }
                    if (True(e.CurClipRgn)) {
                        e.CurClipRgn.Dispose();
                    }
                    e.CurClipRgn = null;
                }
            }
            // If the caret line ends a paragraph and is the first line of a page after the first
            // frame page, the lookup uses the line before it, which is the last line of the
            // preceding page.
            line = e.CurLine;
            if (line > 0 && True(e.text[line].flags & tc.TX_ENDPAR) && e.CurPage > e.FirstFramePage && line == e.PageInfo[e.CurPage].FirstLine) {
                line--;
            }
            e.CurFrame = GetFrame(line);
            // When no frame holds that line, the caret moves forward to the first line of the
            // current page that has a frame. If no line on the page has one, nothing is painted.
            if (e.CurFrame < 0) {
                for (; line <= e.PageInfo[e.CurPage].LastLine; line++) {
                    if ((e.CurFrame = GetFrame(line)) >= 0) {
                        break;
                    }
                }
                if (line > e.PageInfo[e.CurPage].LastLine) {
                    return;
                }
                e.CurLine = line;
            }
            pfid = e.text[e.CurLine].fid;
            // The caret counts as inside a paragraph frame when its line's paragraph frame has
            // flag 8, or when the line has flag 16384 and the character format at the caret has a
            // ParaFID.
            CaretInFrame = pfid > 0 && True(e.ParaFrame[pfid].flags & 8);
            if (!CaretInFrame && True(e.text[e.CurLine].flags & 16384)) {
                var cfmt = GetCurCfmt(e.CurLine, e.CurCol);
                if (e.TerFont[cfmt].ParaFID > 0) {
                    CaretInFrame = true;
                }
            }
            // LineY starts at the frame's text top (y plus SpaceTop), and FrameEndY is the frame
            // bottom minus SpaceTop. The loop adds up the heights of lines at the frame's table
            // level until it reaches the caret line.
            LineY = e.frame[e.CurFrame].y + e.frame[e.CurFrame].SpaceTop;
            FrameEndY = e.frame[e.CurFrame].y + e.frame[e.CurFrame].height - e.frame[e.CurFrame].SpaceTop;
            LastFitLine = -1;
            line = e.frame[e.CurFrame].PageFirstLine;
            for (; line <= e.CurLine; line++) {
                if (TableLevel(line) == e.frame[e.CurFrame].level) {
                    LineHt = ScrLineHeight(line, true);
                    // LastFitLine is the line before the first line (after the frame's first)
                    // whose top plus a quarter of its height reaches FrameEndY. For example, top
                    // 480, height 20 and FrameEndY 485 give 480+5 >= 485, so the previous line is
                    // the last that fits. It stays -1 when every line up to the caret fits.
                    if (LineY + LineHt / 4 >= FrameEndY && LastFitLine < 0 && line > e.frame[e.CurFrame].PageFirstLine) {
                        LastFitLine = line - 1;
                    }
                    if (line >= e.CurLine) {
                        break;
                    }
                    LineY += LineHt;
                }
            }
            // CaretBelow and CaretAbove compare the caret line's top with the window edges. They
            // control the origin snap further down.
            if (LineY > e.TerWinOrgY + e.TerWinHeight - ScrLineHeight(e.CurLine, true)) {
                CaretBelow = true;
            }
            if (LineY < e.TerWinOrgY) {
                CaretAbove = true;
            }
            // From here on, LineY is the bottom of the caret line.
            LineY += ScrLineHeight(line, true);
            // With TerFlags3 bit 32, a caret past the last fitting line is pulled back to the end
            // of that line, or to column 0 if the line is empty. Otherwise, SetYOrigin brings the
            // caret line's bottom into view when it is off screen, provided the caret is engaged
            // and outside a paragraph frame, ScrollBM is zero and no drag-drop is running. In the
            // remaining cases only the window-relative Y is stored.
            if (True(e.TerFlags3 & 32) && e.CurLine > LastFitLine && LastFitLine >= 0) {
                e.CurLine = LastFitLine;
                e.CurCol = e.text[e.CurLine].len - 1;
                if (e.CurCol < 0) {
                    e.CurCol = 0;
                }
            } else if (e.CaretEngaged && !CaretInFrame && False(e.ScrollBM) && !e.InDragDrop && (LineY <= e.TerWinOrgY || LineY > e.TerWinOrgY + e.TerWinHeight)) {
                SetYOrigin(e.CurLine);
            } else {
                e.CurLineY = LineY - e.TerWinOrgY;
            }
            // TerFlags3 bit 128 pins the vertical origin to 0.
            if (True(e.TerFlags3 & 128) && e.TerWinOrgY != 0) {
                e.TerWinOrgY = 0;
                SetTerWindowOrg();
            }
            // The caret line may have changed above, so its frame is looked up again. Without a
            // frame there is nothing to paint.
            if ((e.CurFrame = GetFrame(e.CurLine)) < 0) {
                return;
            }
            if (e.WinYOffsetLine < 0) {
                // When the caret line is above the window, inside a frame that straddles the
                // window top, the origin is snapped to a line boundary. The walk stops at the
                // first line whose top is below the origin or, when CaretBelow is false, whose
                // middle is. For example, with origin 125 and 20-high lines at 100 and 120, the
                // walk stops at 120 (120+10 > 125), so the origin moves to 120 and CurLineY grows
                // by 5.
                if (CaretAbove && e.CaretEngaged && !CaretInFrame && False(e.ScrollBM) && !e.InDragDrop && False(e.TerFlags3 & 128) && e.frame[e.CurFrame].y + e.frame[e.CurFrame].SpaceTop < e.TerWinOrgY && e.frame[e.CurFrame].y + e.frame[e.CurFrame].height > e.TerWinOrgY) {
                    LineY = e.frame[e.CurFrame].y + e.frame[e.CurFrame].SpaceTop;
                    line = e.frame[e.CurFrame].PageFirstLine;
                    for (; line < e.CurLine; line++) {
                        if (TableLevel(line) == e.frame[e.CurFrame].level) {
                            LineHt = ScrLineHeight(line, true);
                            if (!CaretBelow && LineY + LineHt / 2 > e.TerWinOrgY || LineY > e.TerWinOrgY) {
                                break;
                            }
                            LineY += LineHt;
                        }
                    }
                    if (LineY != e.TerWinOrgY) {
                        e.CurLineY -= LineY - e.TerWinOrgY;
                        e.TerWinOrgY = LineY;
                        SetTerWindowOrg();
                        // With a background picture, the text map is deleted once the origin has
                        // moved.
                        if (e.BkPictId > 0) {
                            DeleteTextMap(true);
                        }
                    }
                }
            }
            // The window is cleared for transparent drawing only when the paint mode has become
            // PAINT_NON_SPECIAL since entry.
            if (e.PaintFlag == PAINT_NON_SPECIAL && e.PaintFlag != SavePaintFlag) {
                ClearScrForXparentWrite(gr);
            }
            // The loop reuses e.CurFrame for each frame it paints, so the current value is saved
            // for restoring afterwards.
            SaveFrame = e.CurFrame;
            if (e.CaretEnabled && !e.CaretHidden) {
                HideCaret(e.hTerWnd);
            }
            TerSetClipRgn();
            // The loop rebuilds both values: BeginLine is the first visible line of a frame cut
            // off at the window top, and WinHeight is the total count of visible lines.
            e.BeginLine = -1;
            e.WinHeight = 0;
            // Watermark pictures are drawn before all other frames, for watermark frames that
            // overlap the window, and the main loop skips watermark frames. The lower bound of the
            // vertical test uses ScrY and ScrHeight as the loop last set them.
            if (e.WmParaFID > 0 && e.PaintFlag >= PAINT_NON_SPECIAL) {
                p = 0;
                for (; p < e.TotalFrames; p++) {
                    if (!False(e.frame[p].flags & FRAME_WATERMARK) && e.frame[p].ScrX < e.TerWinOrgX + e.TerWinWidth && e.frame[p].ScrX + e.frame[p].ScrWidth > e.TerWinOrgX && e.frame[p].y < e.TerWinOrgY + e.TerWinHeight && e.frame[p].ScrY + e.frame[p].ScrHeight > e.TerWinOrgY) {
                        pfid = e.frame[p].ParaFrameId;
                        var pict = e.ParaFrame[pfid].pict;
                        if (pict > 0) {
                            PictOut(gr, e.frame[p].ScrX, e.frame[p].ScrY, e.frame[p].width, e.frame[p].height, pict, 1, 0, true);
                        }
                    }
                }
            }
            // With frames already sorted, one pass in DispFrame order paints them all. Otherwise
            // five passes filter them. Pass 0 takes frames with no paragraph frame, and passes 1
            // to 3 take only paragraph frames. Pass 3 takes only frames behind text, and pass 4
            // only FRAME_BORDER frames. Passes 0 to 2 and pass 4 skip frames behind text, and
            // passes 0 to 3 skip border frames.
            passes = e.FramesSorted ? 1 : 5;
            for (n = 0; n < passes; n++) {
                for (l = 0; l < e.TotalFrames; l++) {
                    p = e.frame[l].DispFrame;
                    if (!True(e.frame[p].flags & FRAME_WATERMARK)) {
                        pfid = e.frame[p].ParaFrameId;
                        if (!e.FramesSorted) {
                            // Among non-empty paragraph frames, pass 1 takes those not holding the
                            // caret line and pass 2 those holding it, so the caret's frame is
                            // painted later. Empty paragraph frames are taken in pass 1, and from
                            // pass 2 on only when their BoxFrame is not the frame itself.
                            if (n == 0 && pfid != 0 || n > 0 && pfid == 0 && False(e.frame[p].flags & FRAME_BORDER) || n == 1 && !e.frame[p].empty && e.CurLine >= e.frame[p].PageFirstLine && e.CurLine <= e.frame[p].PageLastLine || n > 1 && e.frame[p].empty && e.frame[p].BoxFrame == p && pfid > 0 || n == 2 && !e.frame[p].empty && (e.CurLine < e.frame[p].PageFirstLine || e.CurLine > e.frame[p].PageLastLine)) {
                                continue;
                            }
                            behind = True(e.ParaFrame[pfid].flags & PARA_FRAME_BEHIND_TEXT);
                            // A behind-text frame with flag 512 and a fill pattern is treated as a
                            // frame in front of the text.
                            if (behind && True(e.ParaFrame[pfid].flags & 512) && e.ParaFrame[pfid].FillPattern > 0) {
                                behind = false;
                            }
                            if (n != 3 && behind != false || n == 3 && !behind || n != 4 && True(e.frame[p].flags & FRAME_BORDER) || n == 4 && False(e.frame[p].flags & FRAME_BORDER)) {
                                continue;
                            }
                        }
                        e.CurFrame = p;
                        // Transparency is on for frames with flag 16, or for all frames when
                        // TerFlags2 bit 32 is set. It is reset to false at the end.
                        e.EnableTransparent = True(e.frame[e.CurFrame].flags & 16) || True(e.TerFlags2 & 32);
                        // With TerOpFlags bit 4 and outside repagination, a multi-line frame with
                        // no paragraph frame whose first line belongs to a paragraph frame has
                        // that line dropped from its stored PageFirstLine.
                        if (True(e.TerOpFlags & 4) && !e.repaginating && e.frame[p].ParaFrameId == 0 && e.frame[p].PageFirstLine < e.frame[p].PageLastLine) {
                            var first = e.frame[p].PageFirstLine;
                            if (first >= 0 && first < e.TotalLines && e.text[first].fid > 0) {
                                e.frame[p].PageFirstLine++;
                            }
                        }
                        // Screen geometry starts from the laid-out box minus the SpaceTop strip,
                        // and the clipping below narrows it to the window. Flag 4 is cleared here
                        // and set again only for frames found visible.
                        e.frame[p].ScrX = e.frame[p].x;
                        e.frame[p].ScrY = e.frame[p].y + e.frame[p].SpaceTop;
                        e.frame[p].ScrWidth = e.frame[p].width;
                        e.frame[p].ScrHeight = e.frame[p].height - e.frame[p].SpaceTop;
                        e.frame[p].ScrFirstLine = -1;
                        // Partial paints keep ScrLastLine from the previous paint.
                        if (e.PaintFlag != PAINT_ONE_LINE && e.PaintFlag != PAINT_W_PAGE_BREAK) {
                            e.frame[p].ScrLastLine = -1;
                        }
                        e.frame[p].flags = tc.ResetUintFlag(ref e.frame[p].flags, 4);
                        // Border bits may be cleared below for edges cut off by the window.
                        // SaveBorder puts them back after the frame is drawn.
                        SaveBorder = e.frame[p].border;
                        rotated = false;
                        // Frames with rotated text bypass the horizontal and top-edge visibility
                        // tests and are not clipped to the window.
                        if (e.frame[p].ParaFrameId > 0) {
                            rotated = e.ParaFrame[e.frame[p].ParaFrameId].TextAngle > 0;
                        } else if (e.frame[p].CellId > 0) {
                            rotated = e.cell[e.frame[p].CellId].TextAngle > 0;
                        }
                        if (e.frame[p].ScrX < e.TerWinOrgX + e.TerWinWidth || rotated) {
                            if (e.frame[p].ScrX + e.frame[p].ScrWidth > e.TerWinOrgX || rotated) {
                                if (e.frame[p].y < e.TerWinOrgY + e.TerWinHeight) {
                                    if (e.frame[p].ScrY + e.frame[p].ScrHeight > e.TerWinOrgY || rotated) {
                                        // A cell frame whose cell has flag 16 is skipped unless
                                        // the frame has flag 32768.
                                        if (e.frame[p].CellId <= 0 || !True(e.cell[e.frame[p].CellId].flags & 16) || !False(e.frame[p].flags & 32768)) {
                                            e.frame[p].flags |= 4;
                                            // A draw-object frame gets two zero-height row slots
                                            // at its top on full paints. Its line or rectangle is
                                            // drawn in every mode except one-line paints.
                                            if (!e.frame[p].empty && True(e.frame[p].flags & FRAME_DRAW_OBJECT)) {
                                                e.frame[p].ScrFirstLine = e.frame[p].ScrLastLine = e.frame[p].PageFirstLine;
                                                if (e.PaintFlag != PAINT_ONE_LINE && e.PaintFlag != PAINT_W_PAGE_BREAK) {
                                                    e.frame[p].ScrFirstLine = e.frame[p].ScrLastLine = e.frame[p].PageFirstLine;
                                                    e.frame[p].RowOffset = row;
                                                    e.RowX[row] = 0;
                                                    e.RowY[row] = e.frame[p].ScrY;
                                                    e.RowHeight[row] = 0;
                                                    // row counts the used slots in RowX, RowY and
                                                    // RowHeight across the whole paint, and the arrays
                                                    // grow once it reaches MaxLinesPerWin.
                                                    row += 2;
                                                    if (row >= e.MaxLinesPerWin) {
                                                        ExpandRowArrays(row);
                                                    }
                                                }
                                                if (e.PaintFlag != PAINT_ONE_LINE) {
                                                    if (True(e.ParaFrame[pfid].flags & tc.PFLAGS_LINE)) {
                                                        DrawLineObject(gr, p);
                                                    } else if (True(e.ParaFrame[pfid].flags & 512)) {
                                                        DrawRectObject(gr, p);
                                                    }
                                                }
                                            } else if (!e.frame[p].empty && True(e.frame[p].flags & FRAME_PICT)) {
                                                DrawPictFrame(gr, p);
                                            } else if (True(e.frame[p].flags & FRAME_FOOTNOTES)) {
                                                DrawFootnote(gr, p, true);
                                            } else {
                                                // A text frame takes its shading and background from
                                                // the frame. With ParaFrame flags 131200, a
                                                // white-backed or non-cell frame drops its shading
                                                // to -1, and takes the paragraph frame's background
                                                // when that frame has a fill pattern.
                                                e.FrameShading = e.frame[p].shading;
                                                e.FrameBkColor = e.frame[p].BackColor;
                                                e.PaintFrameFlags = e.frame[p].flags;
                                                if (True(e.ParaFrame[pfid].flags & 131200)) {
                                                    if (IsSameColor(e.FrameBkColor, tc.CLR_WHITE) || e.frame[p].CellId == 0) {
                                                        if (e.ParaFrame[pfid].FillPattern > 0) {
                                                            e.FrameBkColor = e.ParaFrame[pfid].BackColor;
                                                        }
                                                        e.FrameShading = -1;
                                                    }
                                                }
                                                // Border widths are converted from twips to screen
                                                // units, but only for the top edge (bit 1) and the
                                                // left edge (bit 4).
                                                TopBdr = LeftBdr = 0;
                                                if (True(e.frame[p].border & 1)) {
                                                    TopBdr = TwipsToScrY(e.frame[p].BorderWidth[0]);
                                                }
                                                if (True(e.frame[p].border & 4)) {
                                                    LeftBdr = TwipsToScrY(e.frame[p].BorderWidth[2]);
                                                }
                                                // The SpaceTop strip between the top border and the
                                                // text top is filled with the 'T' color by writing
                                                // an empty string over it. This happens only when
                                                // FrameToDraw accepts the frame, the strip is deeper
                                                // than the border and its lower edge is below the
                                                // window top. For example, y 100, SpaceTop 30 and
                                                // border 5 give a strip from 105 to 130.
                                                if (e.PaintFlag >= PAINT_NON_SPECIAL && FrameToDraw(p, PaintLine) && e.frame[p].SpaceTop - TopBdr > 0 && e.frame[p].ScrY > e.TerWinOrgY && e.frame[p].y < e.TerWinOrgY + e.TerWinHeight) {
                                                    SetRect(out var rect, e.frame[p].ScrX + LeftBdr, e.frame[p].y + TopBdr, e.frame[p].ScrX + e.frame[p].ScrWidth - LeftBdr + 1, e.frame[p].ScrY);
                                                    SetColor(gr, 'T', 0);
                                                    if (True(e.BkPictId)) {
                                                        e.transparent = true;
                                                    }
                                                    TerTextOut(gr, rect.left, rect.top, rect, null, 0, null, 0);
                                                }
                                                e.frame[p].ScrFirstLine = e.frame[p].PageFirstLine;
                                                if (e.PaintFlag != PAINT_ONE_LINE && e.PaintFlag != PAINT_W_PAGE_BREAK) {
                                                    e.frame[p].ScrLastLine = e.frame[p].PageLastLine;
                                                }
                                                // These are the frame's full box before clipping,
                                                // and they position the cell drag handles. For an
                                                // empty frame of a cell with no NextCell and flag
                                                // 1048576, one edge moves in by a pixel: the left
                                                // edge for flag 131072, the right edge otherwise.
                                                left = e.frame[p].ScrX;
                                                right = e.frame[p].ScrX + e.frame[p].ScrWidth;
                                                top = e.frame[p].y;
                                                bottom = top + e.frame[p].height;
                                                if (e.frame[p].empty && e.frame[p].CellId > 0 && e.cell[e.frame[p].CellId].NextCell == -1 && True(e.frame[p].flags & 1048576)) {
                                                    if (True(e.frame[p].flags & 131072)) {
                                                        left++;
                                                    } else {
                                                        right--;
                                                    }
                                                }
                                                // For a frame that starts above the window, lines
                                                // are skipped until one reaches past the origin.
                                                // Lines at another table level count as zero height,
                                                // and the walk stops at ScrLastLine. ScrY, ScrHeight
                                                // and ScrFirstLine then start at that line, and the
                                                // top border bit is cleared. For example, ScrY 100,
                                                // origin 130 and 20-high lines give 140 > 130 on the
                                                // second line, so ScrY becomes 120 and ScrHeight
                                                // shrinks by 20.
                                                if (!e.frame[p].empty && e.frame[p].ScrY < e.TerWinOrgY && !rotated) {
                                                    LineY = e.frame[p].ScrY;
                                                    line = e.frame[p].ScrFirstLine;
                                                    while (true) {
                                                        if (TableLevel(line) != e.frame[p].level) {
                                                            LineHt = 0;
                                                        } else {
                                                            LineHt = ScrLineHeight(line, true);
                                                        }
                                                        if (LineY + LineHt > e.TerWinOrgY || line == e.frame[p].ScrLastLine) {
                                                            break;
                                                        }
                                                        LineY += LineHt;
                                                        line++;
                                                    }
                                                    e.frame[p].ScrHeight = e.frame[p].height - (LineY - e.frame[p].ScrY);
                                                    e.frame[p].ScrY = LineY;
                                                    e.frame[p].ScrFirstLine = line;
                                                    // BeginLine keeps the first such line found across
                                                    // all frames.
                                                    if (e.BeginLine < 0) {
                                                        e.BeginLine = line;
                                                    }
                                                    e.frame[p].border &= -2;
                                                }
                                                // A frame that runs past the window bottom is cut
                                                // off there, and border bit 2 is cleared until
                                                // SaveBorder restores it.
                                                if (e.frame[p].ScrY + e.frame[p].ScrHeight > e.TerWinOrgY + e.TerWinHeight && !rotated) {
                                                    e.frame[p].ScrHeight = e.TerWinOrgY + e.TerWinHeight - e.frame[p].ScrY;
                                                    e.frame[p].border &= -3;
                                                }
                                                // FRAME_TO_RIGHT frames stretch to the window's
                                                // right edge. The last frame stretches to both the
                                                // right and the bottom edges.
                                                if (p < e.TotalFrames - 1 && True(e.frame[p].flags & FRAME_TO_RIGHT) && !rotated) {
                                                    e.frame[p].ScrWidth = e.TerWinOrgX + e.TerWinWidth - e.frame[p].ScrX;
                                                }
                                                if (p == e.TotalFrames - 1 && !rotated) {
                                                    e.frame[p].ScrWidth = e.TerWinOrgX + e.TerWinWidth - e.frame[p].ScrX;
                                                    e.frame[p].ScrHeight = e.TerWinOrgY + e.TerWinHeight - e.frame[p].ScrY;
                                                }
                                                e.SectLine = GetSectDisplayLine(e.CurFrame);
                                                // In one-line mode only PaintLine's row, counted
                                                // from ScrFirstLine, is painted. The break ends this
                                                // pass's frame loop as soon as the frame holding
                                                // that line is found.
                                                if (e.PaintFlag == PAINT_ONE_LINE) {
                                                    if (!e.frame[p].empty && TableLevel(PaintLine) == e.frame[p].level && PaintLine >= e.frame[p].ScrFirstLine && PaintLine <= e.frame[p].ScrLastLine) {
                                                        PaintRows(gr, PaintLine - e.frame[p].ScrFirstLine, PaintLine - e.frame[p].ScrFirstLine);
                                                        break;
                                                    }
                                                }
                                                // In range mode, each line from PaintBegLine to
                                                // PaintEndLine that falls in this frame is
                                                // repainted, with PaintLine reused as the loop
                                                // variable. This pass's frame loop stops when
                                                // PaintEndLine lies in this frame.
                                                if (e.PaintFlag == PAINT_W_PAGE_BREAK) {
                                                    PaintLine = e.PaintBegLine;
                                                    for (; PaintLine <= e.PaintEndLine; PaintLine++) {
                                                        if (!e.frame[p].empty && TableLevel(PaintLine) == e.frame[p].level && PaintLine >= e.frame[p].ScrFirstLine && PaintLine <= e.frame[p].ScrLastLine) {
                                                            PaintRows(gr, PaintLine - e.frame[p].ScrFirstLine, PaintLine - e.frame[p].ScrFirstLine);
                                                        }
                                                    }
                                                    if (!e.frame[p].empty && e.PaintEndLine >= e.frame[p].ScrFirstLine && e.PaintEndLine <= e.frame[p].ScrLastLine) {
                                                        break;
                                                    }
                                                }
                                                // On full paints, the frame's starting slot in the
                                                // row arrays is recorded before PaintRows runs.
                                                // FRAME_PAGE_BORDER frames paint no rows.
                                                if (e.PaintFlag != PAINT_ONE_LINE && e.PaintFlag != PAINT_W_PAGE_BREAK) {
                                                    e.frame[e.CurFrame].RowOffset = row;
                                                    if (False(e.frame[p].flags & FRAME_PAGE_BORDER)) {
                                                        PaintRows(gr, 0, 9999);
                                                    }
                                                    // Cell frames get drag handles when there is no
                                                    // highlight or an unstretched one, and neither frame
                                                    // flags 528384 nor TerFlags3 bit 2 are set. Unless
                                                    // TerFlags5 bit 1048576 is set, the row's first cell
                                                    // adds a kind 10 handle for the row, and every cell
                                                    // adds a kind 9 handle on its right edge. Unless
                                                    // TerFlags5 bit 131072 is set, a kind 11 handle runs
                                                    // along the bottom. Flag 131072 swaps left and
                                                    // right.
                                                    if (e.frame[e.CurFrame].CellId > 0) {
                                                        if (e.HilightType == 0 || !e.StretchHilight) {
                                                            if (False(e.frame[e.CurFrame].flags & 528384) && False(e.TerFlags3 & 2)) {
                                                                var RowId = e.frame[e.CurFrame].RowId;
                                                                var rtl = True(e.frame[e.CurFrame].flags & 131072);
                                                                if (False(e.TerFlags5 & 1048576)) {
                                                                    if (e.TableRow[RowId].FirstCell == e.frame[e.CurFrame].CellId) {
                                                                        CreateCellDragObj(10, e.frame[p].RowId, rtl ? right : left, top, bottom);
                                                                    }
                                                                    CreateCellDragObj(9, e.frame[p].CellId, rtl ? left : right, top, bottom);
                                                                }
                                                                if (False(e.TerFlags5 & 131072)) {
                                                                    CreateRowDragObj(11, e.frame[p].CellId, rtl ? right : left, rtl ? left : right, bottom);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    if (!e.frame[p].empty) {
                                                        s = e.frame[p].ScrLastLine - e.frame[p].ScrFirstLine + 1;
                                                        row += s + 1;
                                                        if (row >= e.MaxLinesPerWin) {
                                                            ExpandRowArrays(row);
                                                        }
                                                    }
                                                    // Page-end frames mark the page break 2 pixels above
                                                    // the frame bottom when that Y is in the window,
                                                    // except in fitted view or with TerFlags2 bit 8192.
                                                    // The last frame, when more pages follow
                                                    // LastFramePage, writes MsgString[145] as a break
                                                    // line. The frame before FirstPage2Frame draws a
                                                    // black dotted line, and other frames draw a light
                                                    // dotted line when EditPageHdrFtr is set. The first
                                                    // two are skipped while BorderShowing is set.
                                                    if (True(e.frame[p].flags & FRAME_PAGE_END) && !e.TerArg.FittedView && False(e.TerFlags2 & 8192)) {
                                                        var BreakY = e.frame[p].y + e.frame[p].height - 2;
                                                        if (BreakY >= e.TerWinOrgY && BreakY < e.TerWinOrgY + e.TerWinHeight) {
                                                            if (p == e.TotalFrames - 1 && e.LastFramePage + 1 < e.TotalPages) {
                                                                if (!e.BorderShowing) {
                                                                    WriteBreakLine(gr, e.MsgString[145], e.TerWinOrgX, BreakY, e.TerWinWidth, null);
                                                                }
                                                            } else if (p == e.FirstPage2Frame - 1) {
                                                                if (e.frame[p].height > 0 && !e.BorderShowing) {
                                                                    DrawDottedLine(gr, e.frame[p].x, BreakY, e.frame[p].x + e.frame[p].width, BreakY, Color.Black);
                                                                }
                                                            } else if (e.EditPageHdrFtr) {
                                                                DrawLightDottedLine(gr, e.frame[p].x, BreakY, e.frame[p].x + e.frame[p].width, BreakY);
                                                            }
                                                        }
                                                    }
                                                    if (True(e.frame[p].flags & FRAME_BORDER)) {
                                                        DrawPageBorder(gr, p);
                                                    }
                                                }
                                                if (True(e.frame[p].flags & FRAME_PAGE_BORDER)) {
                                                    DrawPageBorderBox(gr, p);
                                                }
                                                // Border bits cleared by the clipping are restored,
                                                // so the frame's border data is unchanged for the
                                                // next paint.
                                                e.frame[p].border = SaveBorder;
                                                // WinHeight sums the visible line counts of
                                                // non-empty frames.
                                                if (!e.frame[p].empty) {
                                                    e.WinHeight += e.frame[p].ScrLastLine - e.frame[p].ScrFirstLine + 1;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // When no frame was cut off at the window top, BeginLine falls back to the caret line.
            e.CurFrame = SaveFrame;
            if (e.BeginLine < 0) {
                e.BeginLine = e.CurLine;
            }
            e.EnableTransparent = false;
        }

        /// <summary>
        /// Tells whether a frame holds a line being repainted. In PAINT_ONE_LINE mode that line is
        /// PaintLine, and in PAINT_W_PAGE_BREAK mode it is any line from PaintBegLine to
        /// PaintEndLine. The line must also be at the frame's table level and within ScrFirstLine
        /// to ScrLastLine, and empty frames never match. Every other mode draws every frame.
        /// </summary>
        internal bool FrameToDraw(int FrameNo, int PaintLine) {
            dm("FrameToDraw");
            if (e.PaintFlag == PAINT_ONE_LINE) {
                if (!e.frame[FrameNo].empty && TableLevel(PaintLine) == e.frame[FrameNo].level && PaintLine >= e.frame[FrameNo].ScrFirstLine && PaintLine <= e.frame[FrameNo].ScrLastLine) {
                    return true;
                }
            } else if (e.PaintFlag == PAINT_W_PAGE_BREAK) {
                PaintLine = e.PaintBegLine;
                for (; PaintLine <= e.PaintEndLine; PaintLine++) {
                    if (!e.frame[FrameNo].empty && TableLevel(PaintLine) == e.frame[FrameNo].level && PaintLine >= e.frame[FrameNo].ScrFirstLine && PaintLine <= e.frame[FrameNo].ScrLastLine) {
                        return true;
                    }
                }
            } else {
                return true;
            }

            return false;
        }

        /// <summary>
        /// When TerFlags2 bit 32 is set and the mode is PAINT_NON_SPECIAL or PAINT_ALL_NO_BK, the
        /// whole window rectangle is cleared, and CurFrame is set to 0 and left there. It always
        /// returns true, and PaintFrames ignores the result.
        /// </summary>
        internal bool ClearScrForXparentWrite(Graphics gr) {
            if (True(e.TerFlags2 & 32)) {
                if (e.PaintFlag == PAINT_NON_SPECIAL || e.PaintFlag == PAINT_ALL_NO_BK) {
                    e.CurFrame = 0;
                    ClearEOL(gr, e.TerWinOrgX, e.TerWinOrgY, e.TerWinOrgX + e.TerWinWidth, e.TerWinOrgY + e.TerWinHeight, true);
                }
            }

            return true;
        }
    }
}
