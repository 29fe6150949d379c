/*
 * Renders the editor's ruler and provides drawing helpers that honour right-to-left screen
 * segments and rotated frames. OldDrawRuler paints ticks, numbers, tab stops and indent markers
 * into an off-screen bitmap, registers drag objects for the tabs and indents, then copies the
 * bitmap to the window in one call. SaveHlLine splits a highlighted column range into one piece
 * per visible RTL segment and passes each to AddHlSeg, which stores the rectangle in e.HlSeg after
 * RTL mapping and frame rotation; OurBitBlt and OurExtTextOut apply the same mapping before
 * drawing. These helpers read shared state the caller must set first: e.ScrRtl, e.pScrSeg,
 * e.CurScrSeg, e.TotalScrSeg, e.CurFrame and e.ScrFrameAngle. RedrawNonText repaints the ruler,
 * status line and margin strips chosen by bit flags, and WriteBreakLine draws a centred label with
 * a line on each side.
 */
using System;
using System.Drawing;

namespace CalvoTia.TE
{
    internal partial class CDraw : COp
    {
        // If CanPostpone is true and e.RulerLineX == e.text[e.CurLine].x while a keyboard message is pending,
        //   do not draw now but set e.RulerPending = TRUE.
        // Drawing resets RulerPending = FALSE and RepaintRuler = FALSE.
        internal void OldDrawRuler(bool CanPostpone)
        {
            int i, lm, x, y, yy, pos, xtab, frame, section;
            int index, fw, TxtWid;
            int RulerWidth, LeftUpper, TopLower;
            float dist, dist1;
            string str;
            RECT Rect;
            Pen blackpen, whitepen;
            Brush brush;
            MSG msg;
            tc.StrTab tx;
            Point[] pts = new Point[3];

            // No ruler is shown, so the flags below stay untouched and nothing is drawn.
            if (!e.TerArg.ruler)
            {
                return;
            }
            // When the caret is not engaged, no repaint was forced, the call does not come from
            // horizontal scrolling and nothing is highlighted, the draw is deferred by setting
            // RulerPending.
            if (!e.CaretEngaged && !e.RepaintRuler && e.MessageId != WM_HSCROLL && e.HilightType == (int)HilightEnums.HILIGHT_NORMAL)
            {
                e.RulerPending = true;
                return;
            }
            // RulerLineX holds the x of the line the ruler was last drawn for, so an unchanged x
            // means the ruler would look the same and can wait while keystrokes are queued.
            if (CanPostpone && e.RulerLineX == e.text[e.CurLine].x)
            {
                // 2 = PM_NOYIELD
                if (PeekMessage(out msg, e.hTerWnd, WM_CHAR, WM_CHAR, 2) || PeekMessage(out msg, e.hTerWnd, WM_KEYDOWN, WM_KEYDOWN, 2))
                {
                    e.RulerPending = true;
                    return;
                }
            }
            // Both flags are cleared before drawing so that a later call with CanPostpone does not
            // see a stale pending request.
            e.RulerPending = e.RepaintRuler = false;

            // Section and line x are recorded for the postpone test on the next call.
            e.RulerSection = GetSection(e.CurLine);
            e.RulerLineX = e.text[e.CurLine].x;
            // While highlighting, the ruler shows the paragraph format of the first highlighted
            // row rather than the caret line.
            if (e.HilightType != (int)HilightEnums.HILIGHT_NORMAL)
            {
                e.CurPfmt = e.text[e.HilightBegRow].pfmt;
            }
            else
            {
                e.CurPfmt = e.text[e.CurLine].pfmt;
            }

            // Ruler drag objects left from the previous draw are removed here before this draw
            // registers new ones for tabs and indents.
            DeleteDragObjects((int)DragObjectType.DOT_LeftIndent, (int)DragObjectType.DOT_TabPos);

            // fw is used as screen units per inch: page widths are multiplied by it, and in metric
            // mode it is rescaled to give the centimetre spacing.
            fw = e.ScrResX;
            section = GetSection(e.CurLine);
            // With borders showing, the ruler spans the full page plus both border widths;
            // otherwise it spans only the text width between the margins.
            if (e.BorderShowing)
            {
                TxtWid = (int)(fw * e.TerSect[section].PgWidth) + 2 * UnitToScrX(e.LeftBorderWidth);
            }
            else
            {
                TxtWid = (int)(fw * (e.TerSect[section].PgWidth - e.TerSect[section].LeftMargin - e.TerSect[section].RightMargin));
            }

            // The ruler is widened to at least the visible right edge, e.g. origin 100 and width
            // 600 give at least 700, so ticks fill the window after scrolling.
            if (TxtWid < e.TerWinOrgX + e.TerWinWidth)
            {
                TxtWid = e.TerWinOrgX + e.TerWinWidth;
            }
            // A negative frame number falls back to frame 0, which is also stored as the current
            // frame for RtlX and the hot rectangles.
            frame = GetFrame(e.CurLine);
            if (frame < 0)
            {
                frame = 0;
            }
            e.CurFrame = frame;
            // LeftUpper is the ruler's zero point: the frame's x plus its left spacing, added to
            // every tab and indent position below.
            LeftUpper = e.frame[frame].x + e.frame[frame].SpaceLeft;

            TerResetClipRgn();

            Rect = default(RECT);
            // The horizontal extent is the scrolled window range widened by however far the ruler
            // rectangle reaches past the text window on each side; vertically it runs from 0 to
            // the ruler height.
            Rect.left = e.TerWinOrgX + (e.RulerRect.left - e.TerWinRect.left);
            Rect.right = e.TerWinOrgX + e.TerWinWidth + (e.RulerRect.right - e.TerWinRect.right);
            RulerWidth = Rect.right - Rect.left;
            Rect.top = 0;
            Rect.bottom = e.RulerRect.bottom - e.RulerRect.top;

            // TopLower turns ruler-local y values into window coordinates; it is added to every
            // hot rectangle and object point stored below.
            TopLower = e.TerWinOrgY + e.RulerRect.top - e.TerWinRect.top;

            Graphics gr;
            // Drawing happens in a bitmap one pixel larger than Rect and is copied to the window
            // at the end, so the ruler appears in a single step.
            Bitmap MyBitmap = new Bitmap(Rect.right - Rect.left + 1, Rect.bottom - Rect.top + 1, e.TerGr);
            gr = Graphics.FromImage(MyBitmap);

            gr.ResetTransform();
            // Shifting by -Rect.left lets the scrolled logical x values be drawn directly into a
            // bitmap whose pixel 0 is Rect.left.
            gr.TranslateTransform(-Rect.left, 0);
            SetTextColor(gr, Color.Black);
            SetBkMode(gr, TRANSPARENT);

            blackpen = Pens.Black;
            whitepen = Pens.White;
            OurSetFont(gr, e.hRulerFont);
            brush = new SolidBrush(e.StatusBkColor);
            gr.FillRectangle(brush, new Rectangle(Rect.left, 0, Rect.right + 2 - Rect.left, Rect.bottom + 1 - Rect.top));
            brush.Dispose();

            // A top edge and a baseline at y = RulerFontHeight; tick marks rise above the
            // baseline, and tab and indent markers hang below it.
            DrawShadowLine(gr, Rect.left, Rect.top, Rect.right, Rect.top, blackpen, whitepen);
            y = Rect.top + e.RulerFontHeight;
            DrawShadowLine(gr, Rect.left, y, Rect.right, y, blackpen, whitepen);

            // RTL comes from the caret paragraph and is reset at the end so later drawing is not
            // mirrored.
            e.ScrRtl = True(e.text[e.CurLine].flags2 & (int)TXTF2.PARA_IS_RTL);
            e.pScrSeg = null;
            // Major ticks start at the zero point, one per inch, or in metric mode at
            // fw*10/InchesToMm(1) apart; each is labelled with its running index.
            dist = LeftUpper;
            dist1 = fw;
            if (True(e.TerFlags & (int)TFlags.TFLAG_METRIC))
            {
                dist1 = dist1 * 10 / InchesToMm(1);
            }
            yy = Rect.top;
            index = 0;
            while (dist <= TxtWid)
            {
                // dist stays a float so fractional spacing does not drift; each tick is scaled by
                // ten, rounded and scaled back to an integer pixel on its own.
                xtab = RoundInt((int)(dist * 10), 10) / 10;
                DrawShadowLine(gr, xtab, y, xtab, yy, blackpen, whitepen);
                str = index.ToString();
                x = xtab + 2;
                // In RTL the label is moved 5 pixels left before being mirrored so it sits on the
                // other side of the tick.
                if (e.ScrRtl)
                {
                    x = RtlX(x - 5, 0, frame, default(tc.StrLineSeg));
                }
                // The tick at the zero point gets no label, so numbering visibly begins at 1.
                if (dist > LeftUpper)
                {
                    gr.DrawString(str, e.RulerFont, Brushes.Black, x, yy);
                }
                dist += dist1;
                index++;
            }

            // Half-unit ticks at half the font height; in metric mode the same formula gives half
            // the centimetre spacing.
            dist1 = fw / 2f;
            if (True(e.TerFlags & (int)TFlags.TFLAG_METRIC))
            {
                dist1 = dist1 * 10 / InchesToMm(1);
            }
            dist = LeftUpper + dist1;
            yy = y - e.RulerFontHeight / 2;
            while (dist < TxtWid)
            {
                xtab = RoundInt((int)(dist * 10), 10) / 10;
                DrawShadowLine(gr, xtab, y, xtab, yy, blackpen, whitepen);
                dist += dist1;
            }

            // Eighth-inch ticks at a third of the font height; in metric mode fw/8*20 equals a
            // quarter of the major spacing fw*10, so the marks are quarter centimetres.
            dist1 = fw / 8f;
            if (True(e.TerFlags & (int)TFlags.TFLAG_METRIC))
            {
                dist1 = dist1 * 20 / InchesToMm(1);
            }
            dist = LeftUpper + dist1;
            yy = y - e.RulerFontHeight / 3;
            while (dist < TxtWid)
            {
                xtab = RoundInt((int)(dist * 10), 10) / 10;
                DrawShadowLine(gr, xtab, y, xtab, yy, blackpen, whitepen);
                dist += dist1;
            }

            // The tab table comes from the style being edited, or else from the current paragraph
            // format.
            if (e.EditingParaStyle)
            {
                lm = e.StyleId[e.CurSID].TabId;
            }
            else
            {
                lm = e.PfmtId[e.CurPfmt].TabId;
            }
            tx = e.TerTab[lm];
            for (i = 0; i < tx.count; i++)
            {
                // Tab positions are in twips, converted to screen units and offset by the zero
                // point.
                pos = tx.pos[i];
                pos = TwipsToScrX(pos);
                pos += LeftUpper;
                // The stem length hangs below the baseline and depends on tab type: 3/4 of the
                // font height for center, 2/3 minus one for decimal, 2/3 otherwise.
                if (tx.type[i] == (int)TabType.Center)
                {
                    yy = y + e.RulerFontHeight * 3 / 4;
                }
                else if (tx.type[i] == (int)TabType.Decimal)
                {
                    yy = y + e.RulerFontHeight * 2 / 3 - 1;
                }
                else
                {
                    yy = y + e.RulerFontHeight * 2 / 3;
                }
                DrawShadowLine(gr, pos, y, pos, yy, blackpen, null);
                // Drag objects are registered only when no style is selected or a style is being
                // edited, so tabs belonging to an applied style cannot be dragged on the ruler.
                if (e.CurSID < 0 || e.EditingParaStyle)
                {
                    // A negative slot means none is free and the tab is drawn without a drag
                    // handle; index, the tick counter above, is reused here.
                    if ((index = GetDragObjectSlot()) >= 0)
                    {
                        // The hot rectangle is 60 twips either side of the mirrored x and reaches
                        // from the baseline one pixel below the font height, in window coordinates
                        // via TopLower.
                        xtab = e.ScrRtl ? RtlX(pos, 0, frame, default(tc.StrLineSeg)) : pos;
                        e.DragObj[index].InUse = true;
                        e.DragObj[index].type = (int)DragObjectType.DOT_TabPos;
                        e.DragObj[index].id1 = i;
                        e.DragObj[index].HotRectCount = 1;
                        e.DragObj[index].HotRect[0].left = xtab - TwipsToScrX(60);
                        e.DragObj[index].HotRect[0].top = TopLower + y;
                        e.DragObj[index].HotRect[0].right = xtab + TwipsToScrX(60);
                        e.DragObj[index].HotRect[0].bottom = TopLower + y + e.RulerFontHeight + 1;
                        e.DragObj[index].ObjPointCount = 2;
                        e.DragObj[index].ObjPoint[0].X = xtab;
                        e.DragObj[index].ObjPoint[0].Y = TopLower + y;
                        e.DragObj[index].ObjPoint[1].X = xtab;
                        e.DragObj[index].ObjPoint[1].Y = TopLower + y + e.RulerFontHeight;
                    }
                }
                // Two short diagonals form an arrowhead at the baseline for every tab.
                yy = y + e.RulerFontHeight / 4;
                DrawShadowLine(gr, pos, y, pos - e.RulerFontHeight / 4, yy, blackpen, null);
                DrawShadowLine(gr, pos, y, pos + e.RulerFontHeight / 4, yy, blackpen, null);
                yy = y + e.RulerFontHeight * 2 / 3;
                // The foot shows the type: left tabs extend right, right tabs extend left, decimal
                // gets a short dot, center has no foot.
                if (tx.type[i] == (int)TabType.Left)
                {
                    DrawShadowLine(gr, pos, yy, pos + e.RulerFontHeight / 3, yy, blackpen, null);
                }
                else if (tx.type[i] == (int)TabType.Right)
                {
                    DrawShadowLine(gr, pos, yy, pos - e.RulerFontHeight / 3, yy, blackpen, null);
                }
                else if (tx.type[i] == (int)TabType.Decimal)
                {
                    DrawShadowLine(gr, pos, yy, pos, yy + 2, blackpen, null);
                }
            }
            // Default tab marks start after the last explicit tab, or from 0 with none.
            if (tx.count == 0)
            {
                pos = 0;
            }
            else
            {
                pos = tx.pos[tx.count - 1];
            }
            // This gives the smallest multiple of DefTabWidth strictly above pos+60: with width
            // 720 and last tab 1400, (1460/720+1)*720 = 2160, so the 1440 stop only 40 twips away
            // is skipped.
            pos = ((pos + 60) / e.DefTabWidth + 1) * e.DefTabWidth;
            // The loop ends once a mark reaches TxtWid, or if pos turns negative.
            do
            {
                x = TwipsToScrX(pos);
                x += LeftUpper;
                if (x >= TxtWid)
                {
                    break;
                }
                // Metric mode draws a shadowed tick in the lower half; otherwise an inverted T
                // under the baseline.
                if (True(e.TerFlags & (int)TFlags.TFLAG_METRIC))
                {
                    yy = y + e.RulerFontHeight;
                    DrawShadowLine(gr, x, y + e.RulerFontHeight / 2, x, yy, blackpen, whitepen);
                }
                else
                {
                    yy = y + e.RulerFontHeight / 2;
                    DrawShadowLine(gr, x, y, x, yy, blackpen, null);
                    DrawShadowLine(gr, x - e.RulerFontHeight / 4, yy, x + e.RulerFontHeight / 4, yy, blackpen, null);
                }
                pos += e.DefTabWidth;
            } while (pos >= 0);

            // Left indent triangle below the baseline, pointing right; style values are twips and
            // converted, while paragraph format values are added without conversion.
            if (e.EditingParaStyle)
            {
                pts[0].X = TwipsToScrX(e.StyleId[e.CurSID].LeftIndentTwips);
            }
            else
            {
                pts[0].X = e.PfmtId[e.CurPfmt].LeftIndent;
            }
            pts[0].X += LeftUpper;
            pts[0].Y = y;
            pts[1].X = pts[0].X;
            pts[1].Y = y + e.RulerFontHeight;
            pts[2].X = pts[0].X + e.RulerFontHeight / 2;
            pts[2].Y = y + e.RulerFontHeight / 2;

            // Each vertex is mirrored separately, so in RTL the triangle also points the other
            // way.
            if (e.ScrRtl)
            {
                for (i = 0; i < 3; i++)
                {
                    pts[i].X = RtlX(pts[i].X, 0, frame, default(tc.StrLineSeg));
                }
            }

            gr.FillPolygon(Brushes.Black, pts);
            if (e.CurSID < 0 || e.EditingParaStyle)
            {
                if ((index = GetDragObjectSlot()) >= 0)
                {
                    e.DragObj[index].InUse = true;
                    e.DragObj[index].type = (int)DragObjectType.DOT_LeftIndent;
                    e.DragObj[index].id1 = e.CurPfmt;
                    e.DragObj[index].HotRectCount = 1;
                    // The hot rectangle spans from the triangle's base to its tip; mirroring
                    // reverses the order of those x values, so they are swapped to keep left below
                    // right.
                    e.DragObj[index].HotRect[0].left = pts[0].X;
                    e.DragObj[index].HotRect[0].top = TopLower + pts[0].Y;
                    e.DragObj[index].HotRect[0].right = pts[2].X;
                    if (e.ScrRtl)
                    {
                        SwapInts(ref e.DragObj[index].HotRect[0].left, ref e.DragObj[index].HotRect[0].right);
                    }
                    e.DragObj[index].HotRect[0].bottom = TopLower + pts[1].Y;
                    e.DragObj[index].ObjPointCount = 3;
                    for (i = 0; i < 3; i++)
                    {
                        e.DragObj[index].ObjPoint[i] = pts[i];
                    }
                }
            }

            // First-line indent is left plus first indent, drawn above the baseline from y minus
            // the font height to y.
            if (e.EditingParaStyle)
            {
                pts[0].X = TwipsToScrX(e.StyleId[e.CurSID].LeftIndentTwips + e.StyleId[e.CurSID].FirstIndentTwips);
            }
            else
            {
                pts[0].X = e.PfmtId[e.CurPfmt].LeftIndent + e.PfmtId[e.CurPfmt].FirstIndent;
            }
            pts[0].X += LeftUpper;
            pts[0].Y = y - e.RulerFontHeight;
            pts[1].X = pts[0].X;
            pts[1].Y = y;
            pts[2].X = pts[0].X + e.RulerFontHeight / 2;
            pts[2].Y = y - e.RulerFontHeight / 2;

            if (e.ScrRtl)
            {
                for (i = 0; i < 3; i++)
                {
                    pts[i].X = RtlX(pts[i].X, 0, frame, default(tc.StrLineSeg));
                }
            }

            gr.FillPolygon(Brushes.Black, pts);
            // Registered under DOT_FirstIndent with the same rules as the left indent handle.
            if (e.CurSID < 0 || e.EditingParaStyle)
            {
                if ((index = GetDragObjectSlot()) >= 0)
                {
                    e.DragObj[index].InUse = true;
                    e.DragObj[index].type = (int)DragObjectType.DOT_FirstIndent;
                    e.DragObj[index].id1 = e.CurPfmt;
                    e.DragObj[index].HotRectCount = 1;
                    e.DragObj[index].HotRect[0].left = pts[0].X;
                    e.DragObj[index].HotRect[0].top = TopLower + pts[0].Y;
                    e.DragObj[index].HotRect[0].right = pts[2].X;
                    if (e.ScrRtl)
                    {
                        SwapInts(ref e.DragObj[index].HotRect[0].left, ref e.DragObj[index].HotRect[0].right);
                    }
                    e.DragObj[index].HotRect[0].bottom = TopLower + pts[1].Y;
                    e.DragObj[index].ObjPointCount = 3;
                    for (i = 0; i < 3; i++)
                    {
                        e.DragObj[index].ObjPoint[i] = pts[i];
                    }
                }
            }

            // The right indent is measured back from the wrap width of the caret line, and its
            // triangle points left.
            if (e.EditingParaStyle)
            {
                pts[0].X = TerWrapWidth(e.CurLine, -1) - TwipsToScrX(e.StyleId[e.CurSID].RightIndentTwips);
            }
            else
            {
                pts[0].X = TerWrapWidth(e.CurLine, -1) - e.PfmtId[e.CurPfmt].RightIndent;
            }
            pts[0].X += LeftUpper;
            pts[0].Y = y;
            pts[1].X = pts[0].X;
            pts[1].Y = y + e.RulerFontHeight;
            pts[2].X = pts[0].X - e.RulerFontHeight / 2;
            pts[2].Y = y + e.RulerFontHeight / 2;

            if (e.ScrRtl)
            {
                for (i = 0; i < 3; i++)
                {
                    pts[i].X = RtlX(pts[i].X, 0, frame, default(tc.StrLineSeg));
                }
            }

            gr.FillPolygon(Brushes.Black, pts);
            if (e.CurSID < 0 || e.EditingParaStyle)
            {
                if ((index = GetDragObjectSlot()) >= 0)
                {
                    e.DragObj[index].InUse = true;
                    e.DragObj[index].type = (int)DragObjectType.DOT_RightIndent;
                    e.DragObj[index].id1 = e.CurPfmt;
                    e.DragObj[index].HotRectCount = 1;
                    // pts[2] is the left edge here because this triangle points left; RTL again
                    // swaps the edges.
                    e.DragObj[index].HotRect[0].left = pts[2].X;
                    e.DragObj[index].HotRect[0].top = TopLower + pts[0].Y;
                    e.DragObj[index].HotRect[0].right = pts[0].X;
                    if (e.ScrRtl)
                    {
                        SwapInts(ref e.DragObj[index].HotRect[0].left, ref e.DragObj[index].HotRect[0].right);
                    }
                    e.DragObj[index].HotRect[0].bottom = TopLower + pts[1].Y;
                    e.DragObj[index].ObjPointCount = 3;
                    for (i = 0; i < 3; i++)
                    {
                        e.DragObj[index].ObjPoint[i] = pts[i];
                    }
                }
            }

            SetBkMode(gr, OPAQUE);
            // Destination y equals TopLower, the ruler's top in window coordinates; the source
            // starts at bitmap x 0, which the translation mapped to Rect.left.
            e.TerGr.DrawImage(MyBitmap, new Rectangle(Rect.left, e.TerWinOrgY + Rect.top - (e.TerWinRect.top - e.RulerRect.top), RulerWidth, Rect.bottom - Rect.top),
                new Rectangle(0, Rect.top, RulerWidth, Rect.bottom - Rect.top), GraphicsUnit.Pixel);

            gr.Dispose();
            MyBitmap.Dispose();
            TerResetClipRgn();
            // Cleared so the RTL state of the ruler paragraph does not leak into later drawing.
            e.ScrRtl = false;
        }

        // Save hilite seg (logical to target) for word-wrapped line.
        internal bool SaveHlLine(Graphics gr, int LineNo, int HiBegCol, int HiEndCol, int y, int height)
        {
            int i, n;
            // CurScrSeg is changed per segment below and must be restored for the caller.
            int save_seg = e.CurScrSeg;

            // With RTL segments the highlight is split into one piece per segment, since the
            // pieces can land apart on screen after mirroring.
            if (e.ScrRtl && True(e.pScrSeg))    // RTL, must break up into parts
            {
                n = e.TotalScrSeg;
            }
            else
            {
                n = 1;
            }

            for (i = 0; i < n; i++)      // Must add each part
            {
                int col, col_end;

                // Segments outside the half-open range [HiBegCol, HiEndCol) are skipped; the rest
                // are clipped, e.g. segment col 10 count 5 and highlight 12..20 give col 12 and
                // col_end 14.
                if (e.ScrRtl && True(e.pScrSeg) && n > 1)   // RTL, make sure our part is visible
                {
                    if (HiBegCol >= e.pScrSeg[i].col + e.pScrSeg[i].count ||
                        HiEndCol <= e.pScrSeg[i].col)
                    {
                        continue;
                    }
                    if (HiBegCol <= e.pScrSeg[i].col)
                    {
                        col = e.pScrSeg[i].col;
                    }
                    else
                    {
                        col = HiBegCol;
                    }
                    if (HiEndCol >= e.pScrSeg[i].col + e.pScrSeg[i].count)
                    {
                        col_end = e.pScrSeg[i].col + e.pScrSeg[i].count;
                    }
                    else
                    {
                        col_end = HiEndCol;
                    }
                    col_end--;
                }
                else    // LTR
                {
                    col = HiBegCol;
                    col_end = HiEndCol - 1;     // -1 because ColToUnits returns 1 past end
                }
                int LeftX = ColToUnits(col, LineNo, 0);
                int RightX = ColToUnits(col_end, LineNo, 2);

                if (e.ScrRtl && True(e.pScrSeg))        // RTL, make sure we get the right segment when we do reversals
                {
                    // AddHlSeg maps x through the current segment, so it must point at the segment
                    // this piece came from.
                    e.CurScrSeg = i;
                }

                AddHlSeg(gr, LeftX, y, RightX - LeftX, height);
            }
            e.CurScrSeg = save_seg;         // Restore saved seg
            return true;
        }

        // Add a rectangular highlight area
        internal bool AddHlSeg(Graphics gr, int DestX, int DestY, int DestWidth, int DestHeight)
        {
            int n;
            RECT rc;
            int p, x, y;

            // The array grows 10 entries at a time once full, e.g. with 10 slots the eleventh
            // segment raises the limit to 20.
            n = e.TotalHlSegs;
            e.TotalHlSegs++;
            if (e.TotalHlSegs > e.MaxHlSegs)
            {
                e.MaxHlSegs += 10;
                e.HlSeg = ReAlloc(e.HlSeg, e.MaxHlSegs);
            }

            // Both edges are mirrored through the current segment; mirroring can reverse them, so
            // they are swapped and the width recomputed.
            if (e.ScrRtl && True(e.pScrSeg) && e.CurScrSeg < e.TotalScrSeg)     // RTL, map x to actual
            {
                x = RtlX(DestX, 0, e.CurFrame, e.pScrSeg[e.CurScrSeg]);
                p = RtlX(DestX + DestWidth, 0, e.CurFrame, e.pScrSeg[e.CurScrSeg]);
                if (p < x)
                {
                    SwapInts(ref x, ref p);
                }
                DestX = x;
                DestWidth = p - x;
            }

            // Unrotated frames store the rectangle as given.
            if (e.ScrFrameAngle == 0)
            {
                e.HlSeg[n].x = DestX;
                e.HlSeg[n].y = DestY;
                e.HlSeg[n].width = DestWidth;
                e.HlSeg[n].height = DestHeight;
                return true;
            }

            // In a rotated frame the rectangle is rotated, the smaller corner becomes the origin,
            // and width and height are stored exchanged.
            SetRect(out rc, DestX, DestY, DestX + DestWidth, DestY + DestHeight);
            FrameRotateRect(ref rc, e.CurFrame);
            if (rc.left < rc.right)
            {
                x = rc.left;
            }
            else
            {
                x = rc.right;
            }
            if (rc.top < rc.bottom)
            {
                y = rc.top;
            }
            else
            {
                y = rc.bottom;
            }
            e.HlSeg[n].x = x;
            e.HlSeg[n].y = y;
            e.HlSeg[n].width = DestHeight;
            e.HlSeg[n].height = DestWidth;
            return true;
        }

        // We've got to draw using this so we can do embedded frames
        internal bool OurBitBlt(Graphics gr, int DestX, int DestY, int DestWidth,
            int DestHeight, Graphics SrcGr, Bitmap SrcBM, int SrcX, int SrcY, int rop)
        {
            RECT rc;
            int x, y;
            int p;

            // Same RTL mapping as AddHlSeg, applied to the destination before copying.
            if (e.ScrRtl && True(e.pScrSeg) && e.CurScrSeg < e.TotalScrSeg)     // RTL, map x to actual
            {
                x = RtlX(DestX, 0, e.CurFrame, e.pScrSeg[e.CurScrSeg]);
                p = RtlX(DestX + DestWidth, 0, e.CurFrame, e.pScrSeg[e.CurScrSeg]);
                if (p < x)
                {
                    SwapInts(ref x, ref p);
                }
                DestX = x;
                DestWidth = p - x;
            }

            if (e.ScrFrameAngle == 0)
            {
                return BitBlt(gr, DestX, DestY, DestWidth, DestHeight, SrcGr, SrcBM, SrcX, SrcY, rop);
            }

            // The rotated case mirrors AddHlSeg: the smaller rotated corner is the origin and
            // width and height are passed exchanged.
            SetRect(out rc, DestX, DestY, DestX + DestWidth, DestY + DestHeight);
            FrameRotateRect(ref rc, e.CurFrame);
            if (rc.left < rc.right)
            {
                x = rc.left;
            }
            else
            {
                x = rc.right;
            }
            if (rc.top < rc.bottom)
            {
                y = rc.top;
            }
            else
            {
                y = rc.bottom;
            }
            return BitBlt(gr, x, y, DestHeight, DestWidth, SrcGr, SrcBM, SrcX, SrcY, rop);
        }

        // We've got to draw using this so we can do embedded frames
        internal int OurExtTextOut(Graphics gr, int x, int y, int options, RECT rect, Char[] txt, int count, int[] pDX)
        {
            int p, q;
            RECT rc;
            // RTL mapping applies only when segments exist and CurScrSeg is within range.
            bool RtlSeg = e.ScrRtl && True(e.pScrSeg) && e.CurScrSeg < e.TotalScrSeg;
            rc = rect;
            if (RtlSeg)
            {
                // Start x is mirrored with the clip rectangle's width so the run keeps its extent,
                // and the clip rectangle is mirrored to match.
                x = RtlX(x, rc.right - rc.left, e.CurFrame, e.pScrSeg[e.CurScrSeg]);
                RtlRect(ref rc, e.CurFrame, e.pScrSeg[e.CurScrSeg]);
            }
            // Drawn directly when the platform can rotate text or the frame is unrotated;
            // otherwise coordinates are rotated below.
            if (tc.OSCanRotate || e.ScrFrameAngle == 0)
            {
                bool rtl = RtlSeg ? e.pScrSeg[e.CurScrSeg].rtl : false;
                if (rtl)   // If the segment is right to left the OS will reverse the text and we don't want that...
                {
                    int i, adj;
                    int tot = 0;
                    int[] pDx = new int[count + 1];
                    if (count > 0)
                    {
                        for (i = 0; i < count; i++)
                        {
                            pDx[i] = pDX[count - i - 1];
                            tot += pDx[i];
                        }
                        SIZE size;
                        int factor = 2;             // Make sure we are within 2..
                        GetTextExtentPoint(gr, e.TerFont[e.CurFmtId].hFont, txt.ToString(), count, out size);
                        if (e.InPrinting)
                        {
                            factor = ScrToUnitX(factor);
                        }
                        adj = 0;
                        if (size.cx > tot + factor)
                        {
                            adj = -((size.cx - tot) / count + 1);
                        }
                        else if (size.cx < tot - factor)
                        {
                            adj = (tot - size.cx) / count;
                        }
                        // RTL segments are drawn with option bit 128 added and without a
                        // per-character width array.
                        return ExtTextOut(gr, x, y, options | 128, rc, txt, count, null);    // no pDX here
                    }
                    else
                    {
                        return ExtTextOut(gr, x, y, options | 128, rc, txt, count, null);
                    }
                }
                else
                {
                    // A font marked RTL adds the same option bit while keeping the caller's
                    // widths.
                    if (e.TerFont[e.CurFmtId].rtl)
                    {
                        options |= 128;
                    }
                    return ExtTextOut(gr, x, y, options, rc, txt, count, pDX);
                }
            }
            // Without platform rotation, the start point and clip rectangle are rotated into the
            // frame before output.
            p = FrameRotateX(x, y, e.CurFrame);
            q = FrameRotateY(x, y, e.CurFrame);
            FrameRotateRect(ref rc, e.CurFrame);
            if (e.TerFont[e.CurFmtId].rtl)
            {
                options |= 128;
            }
            return ExtTextOut(gr, p, q, options, rc, txt, count, pDX);
        }

        /// <summary>
        /// spill bits select work: 1 left margin strip, 2 right strip, 4 top strip plus ruler, 8
        /// bottom strip plus status line.
        /// </summary>
        internal bool RedrawNonText(int spill)
        {
            Color OldColor;

            // Without a window there is nothing to repaint and the call reports success.
            if (!e.UseWin)
            {
                return true;
            }

            int OldWinFlags, NewWinFlags;

            // -16 = GWL_STYLE, 0x2000000 = WS_CLIPCHILDREN
            OldWinFlags = NewWinFlags = Win32.GetWindowLong(e.hTerWnd, -16);
            // The style is restored at the end only if it was actually changed.
            tc.ResetUintFlag(ref NewWinFlags, 0x2000000);
            Win32.SetWindowLong(e.hTerWnd, -16, NewWinFlags);

            if (True(spill & 4) && e.TerArg.ruler)
            {
                e.RepaintRuler = true;                  // must force redraw
                DrawRuler(false);
            }
            if (True(spill & 8) && e.TerArg.ShowStatus)
            {
                DisplayStatus();
            }
            RECT rc = default(RECT);
            // Each margin strip is 75 twips wide, painted by an opaque ExtTextOut with no text in
            // the default background colour.
            if (e.TerArg.BorderMargin)
            {
                OldColor = SetBkColor(e.TerGr, e.TextDefBkColor);
                if (True(spill & 1))
                {
                    rc.left = e.TerWinOrgX - TwipsToScrX(75);
                    rc.right = e.TerWinOrgX;
                    rc.top = e.TerWinOrgY - e.TerWinRect.top;
                    rc.bottom = rc.top + e.TerRect.bottom;
                    ExtTextOut(e.TerGr, rc.left, rc.top, ETO_OPAQUE, rc, null, 0, null);
                }
                if (True(spill & 2))
                {
                    rc.left = e.TerWinOrgX + e.TerWinWidth;
                    // The right strip gets one extra pixel beyond its 75 twips.
                    rc.right = rc.left + TwipsToScrX(75) + 1;
                    rc.top = e.TerWinOrgY - e.TerWinRect.top;
                    rc.bottom = rc.top + e.TerRect.bottom;
                    ExtTextOut(e.TerGr, rc.left, rc.top, ETO_OPAQUE, rc, null, 0, null);
                }
                if (True(spill & 4))
                {
                    rc.left = e.TerWinOrgX - TwipsToScrX(75);
                    rc.right = rc.left + e.TerRect.right;
                    rc.top = e.TerWinOrgY - TwipsToScrY(75);
                    rc.bottom = e.TerWinOrgY;
                    ExtTextOut(e.TerGr, rc.left, rc.top, ETO_OPAQUE, rc, null, 0, null);
                }
                if (True(spill & 8))
                {
                    rc.left = e.TerWinOrgX - TwipsToScrX(75);
                    rc.right = rc.left + e.TerRect.right;
                    rc.top = e.TerWinOrgY + e.TerWinHeight;
                    rc.bottom = rc.top + TwipsToScrY(75);
                    ExtTextOut(e.TerGr, rc.left, rc.top, ETO_OPAQUE, rc, null, 0, null);
                }
                SetBkColor(e.TerGr, OldColor);
            }
            if (NewWinFlags != OldWinFlags)
            {
                Win32.SetWindowLong(e.hTerWnd, -16, OldWinFlags);
            }
            return true;
        }

        internal bool WriteBreakLine(Graphics gr, string BreakString, int x, int y, int width, Pen pen)
        {
            int n;
            SIZE size;
            bool SaveRtl = e.ScrRtl;

            // At 50 percent zoom or less the current font becomes the first document font instead
            // of the ruler font, though the label is still measured with the ruler font.
            if (e.ZoomPercent <= 50)
            {
                e.TerCurFont = e.TerFont[0].font;
            }
            else
            {
                e.TerCurFont = e.RulerFont;
            }
            OurSetFont(gr, e.hRulerFont);

            GetTextExtentPoint(gr, e.RulerFont, BreakString, BreakString.Length, out size);
            // A label at least three quarters of the width is dropped, e.g. width 200 and label
            // 160 leave only lines from x to x+100 and x+100 to x+200.
            if (size.cx >= width * 3 / 4)       // Text too wide, draw only the lines...
            {
                size.cx = 0;
            }

            if (e.ScrRtl)
            {
                x = RtlX(x, width, e.CurFrame, default(tc.StrLineSeg));
            }
            // n is the gap left of the centred label, e.g. width 200 and label 60 give n = 70,
            // text at x+70 and lines x..x+70 and x+130..x+200.
            n = (width - size.cx) / 2;
            if (n < 0)
            {
                n = 0;
            }

            Color c;
            c = SetTextColor(gr, Color.Black);
            if (size.cx > 0)
            {
                // The label is centred vertically on y.
                TextOut(gr, x + n, y - size.cy / 2, BreakString, BreakString.Length);
            }
            SetTextColor(gr, c);
            // x was already mirrored above, so RTL is switched off while the side lines are drawn
            // and restored afterwards.
            e.ScrRtl = false;
            // With no pen the side lines are drawn dotted in black.
            if (True(pen))
            {
                DrawShadowLine(gr, x, y, x + n, y, pen, null);
                DrawShadowLine(gr, x + n + size.cx, y, x + width, y, pen, null);
            }
            else
            {
                DrawDottedLine(gr, x, y, x + n, y, Color.Black);
                DrawDottedLine(gr, x + n + size.cx, y, x + width, y, Color.Black);
            }
            e.ScrRtl = SaveRtl;
            return true;
        }
    }
}
