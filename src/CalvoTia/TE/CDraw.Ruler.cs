/*
 * Draws the horizontal ruler for the paragraph at the caret, or for the first row of a highlight,
 * into an offscreen bitmap and then copies it into the editor window. It also registers drag
 * objects for each tab stop and for the left, first-line and right indent markers, so the mouse
 * code can find them. DrawRuler first decides whether to draw at all: it hands off to
 * OldDrawRuler, exits when the ruler is off, or sets RulerPending to draw later. It then records
 * which section and line the ruler reflects, paints the bands, numbers and ticks, and draws the
 * tab stops and indent markers. The whole pass reads and writes the shared editor state on e, and
 * it clears ScrRtl before returning.
 */
using System.Drawing;

namespace CalvoTia.TE
{
    internal partial class CDraw : COp
    {
        internal void DrawRuler(bool CanPostpone)
        {		// draws ruler for current paragraph
            // When this flag is set, all drawing goes to OldDrawRuler and none of the checks below
            // apply, not even TerArg.ruler.
            if (True(e.TerFlags5 & (int)TFlags5.DontUseRulerArg))
            {
                OldDrawRuler(CanPostpone);
                return;
            }
            if (!e.TerArg.ruler)
                return;
            // Drawing only happens when the caret is engaged, a repaint was forced, the message is
            // WM_HSCROLL, or a highlight is active. In every other case the request is only
            // recorded in RulerPending.
            if (!(e.CaretEngaged || e.RepaintRuler || e.MessageId == WM_HSCROLL 
                || e.HilightType != (int)HilightEnums.HILIGHT_NORMAL))
            {
                e.RulerPending = true;
                return;
            }
            // If the current line starts at the same x as the last ruler drawn, pending WM_CHAR or
            // WM_KEYDOWN messages postpone the redraw. PeekMessage flag 2 is PM_NOYIELD without
            // PM_REMOVE, so the keystrokes stay queued.
            if (CanPostpone && e.RulerLineX == e.text[e.CurLine].x)
                if (PeekMessage(out MSG m, e.hTerWnd, WM_CHAR, WM_CHAR, 2)
                    || PeekMessage(out m, e.hTerWnd, WM_KEYDOWN, WM_KEYDOWN, 2))
                {		// to prevent flickering ruler on fast scrolling
                    e.RulerPending = true;
                    return;
                }
            // Both flags are cleared before drawing, so a later call will not redraw the same
            // state again. RulerLineX is what the postpone test above compares against.
            e.RulerPending = e.RepaintRuler = false;
            e.RulerSection = GetSection(e.CurLine);
            e.RulerLineX = e.text[e.CurLine].x;
            // During a highlight the ruler shows the format of the row where the highlight begins,
            // not the caret line.
            if (e.HilightType != (int)HilightEnums.HILIGHT_NORMAL)
                e.CurPfmt = e.text[e.HilightBegRow].pfmt;
            else
                e.CurPfmt = e.text[e.CurLine].pfmt;
            // Old ruler drag objects are cleared here, before this pass asks GetDragObjectSlot for
            // new slots.
            DeleteDragObjects(5, (int)DragObjectType.DOT_TabPos);		// LeftIndent up to TabPos

            int i, k, frame, n, x, y, y0, yd, z, xt, tabId, half, TxtWid, PixPerInch, x0;
            float xp, wp;
            string s;
            RECT Rct, R;
            Pen darkPen, lightPen;
            Brush bkContentBrush;

            // TxtWid is the ruler length in screen pixels. PgWidth and the margins are multiplied
            // by pixels per inch, so they are in inches. For example, 96 px/in, an 8.5 in page and
            // 1 in margins give 96 * 6.5 = 624 px.
            PixPerInch = e.ScrResX;
            n = GetSection(e.CurLine);
            if (e.BorderShowing)
                TxtWid = (int)(PixPerInch * e.TerSect[n].PgWidth) + 2 * UnitToScrX(e.LeftBorderWidth);
            else
                TxtWid = (int)(PixPerInch * (e.TerSect[n].PgWidth - e.TerSect[n].LeftMargin
                    - e.TerSect[n].RightMargin));
            // The ruler is never shorter than the right edge of the visible window, so marks reach
            // the end of the window even on a narrow page.
            if (TxtWid < e.TerWinOrgX + e.TerWinWidth)
                TxtWid = e.TerWinOrgX + e.TerWinWidth;
            // A negative frame from GetFrame falls back to frame 0. x0, the frame's x plus its
            // left spacing, is the pixel where ruler position zero sits.
            frame = GetFrame(e.CurLine);
            if (frame < 0)
                frame = 0;
            e.CurFrame = frame;
            x0 = e.frame[frame].x + e.frame[frame].SpaceLeft;
            TerResetClipRgn();
            Rct = default(RECT);
            // Rct uses the same horizontal coordinates as the window contents, scroll origin
            // included. Vertically it runs from 0 down to the ruler's height.
            Rct.left = e.TerWinOrgX + (e.RulerRect.left - e.TerWinRect.left);
            Rct.right = e.TerWinOrgX + e.TerWinWidth + (e.RulerRect.right - e.TerWinRect.right);
            k = Rct.right - Rct.left;
            Rct.top = 0;
            Rct.bottom = e.RulerRect.bottom - e.RulerRect.top;
            // y0 turns a y inside the bitmap into a window y. It is added to every drag-object hot
            // rectangle and point below.
            y0 = e.TerWinOrgY + e.RulerRect.top - e.TerWinRect.top;

            tc.StrTab strTab;
            int xScr, BandHeight;

            // The bitmap is one pixel larger each way than Rct. The translation maps Rct.left to
            // bitmap column 0, so the code below can use window x values directly.
            Bitmap bmp = new Bitmap(Rct.right - Rct.left + 1, Rct.bottom - Rct.top + 1, e.TerGr);
            Graphics gr = Graphics.FromImage(bmp);
            gr.ResetTransform();
            gr.TranslateTransform(-Rct.left, 0);
            SetTextColor(gr, Color.Black);
            SetBkMode(gr, TRANSPARENT);
            darkPen = Pens.Black;
            lightPen = Pens.White;
            OurSetFont(gr, e.hRulerFont);

            // A new SolidBrush is created only for a non-white background, and only that brush is
            // disposed. The stock white brush is left alone.
            if (IsSameColor(e.TextDefBkColor, tc.CLR_WHITE))
                bkContentBrush = Brushes.White;
            else
                bkContentBrush = new SolidBrush(e.TextDefBkColor);
            gr.FillRectangle(bkContentBrush, new Rectangle
                (Rct.left, 0, Rct.right + 2 - Rct.left, Rct.bottom + 1 - Rct.top));
            if (!IsSameColor(e.TextDefBkColor, tc.CLR_WHITE))
                bkContentBrush.Dispose();

            bkContentBrush = (e.ToolbarBrush != null ? e.ToolbarBrush : Brushes.LightGray);		// fill ruler background with toolbar color

            // The top and bottom bands, each half the font height tall, get the toolbar color. The
            // middle strip is painted gray left of x0 and right of x0 plus the wrap width. Only
            // the text column keeps the background color. For example, a font height of 16 gives
            // 8-px bands.
            BandHeight = e.RulerFontHeight / 2;
            R = Rct;
            R.bottom = R.top + BandHeight;
            gr.FillRectangle(bkContentBrush, new Rectangle(R.left, R.top, R.right + 2 - R.left, R.bottom + 1 - R.top));
            R = Rct;
            R.top = R.bottom - BandHeight;
            gr.FillRectangle(bkContentBrush, new Rectangle(R.left, R.top, R.right + 2 - R.left, R.bottom + 1 - R.top));
            bkContentBrush = Brushes.Gray;
            R = Rct;
            R.top = R.top + BandHeight;
            R.bottom = R.bottom - BandHeight;
            R.right = x0;
            gr.FillRectangle(bkContentBrush, new Rectangle(R.left, R.top, R.right + 2 - R.left, R.bottom + 1 - R.top));
            R.right = Rct.right;
            R.left = x0 + TerWrapWidth(e.CurLine, -1);
            gr.FillRectangle(bkContentBrush, new Rectangle(R.left, R.top, R.right + 2 - R.left, R.bottom + 1 - R.top));

            DrawShadowLine(gr, Rct.left, Rct.top, Rct.right, Rct.top, darkPen, null);

            // ScrRtl makes RtlX mirror the x positions for a right-to-left paragraph. It is reset
            // at the end of the method.
            e.ScrRtl = True(e.text[e.CurLine].flags2 & (int)TXTF2.PARA_IS_RTL);
            e.pScrSeg = null;

            y = Rct.top + e.RulerFontHeight;
            // Number labels step one inch, or one centimetre in metric: 96 * 10 / 25.4 ≈ 37.8 px
            // at 96 dpi. Starting at x0 - 5 means label 0 fails the xp > x0 test, so numbering
            // shows from 1.
            xp = x0 - 5f;
            wp = PixPerInch;
            if (True(e.TerFlags & (int)TFlags.TFLAG_METRIC))
                wp = wp * 10 / InchesToMm(1f);
            z = Rct.top + BandHeight;
            i = 0;
            while (xp <= TxtWid)
            {
                xt = RoundInt((int)(xp * 10), 10) / 10;
                s = i.ToString();
                xScr = xt;
                // In a right-to-left paragraph the label position is mirrored within the frame.
                if (e.ScrRtl)
                    xScr = RtlX(xScr - 5, 0, frame);
                if (xp > x0)
                    gr.DrawString(s, e.RulerFont, Brushes.Black, xScr, z);
                xp += wp;
                i++;
            }
            // The half-unit step is half an inch, or half a centimetre in metric. Only odd steps
            // are drawn, so these longer ticks fall halfway between the numbers.
            wp = PixPerInch / 2f;
            if (True(e.TerFlags & (int)TFlags.TFLAG_METRIC))
                wp = wp * 10 / InchesToMm(1f);
            xp = x0 + wp;
            z = y - e.RulerFontHeight / 3;
            i = 0;
            while (xp < TxtWid)
            {
                i++;
                if (i % 2 != 0)
                {
                    xt = RoundInt((int)(xp * 10), 10) / 10;
                    DrawShadowLine(gr, xt, z + 2, xt, z + 6, darkPen, lightPen);
                }
                xp += wp;
            }
            // The eighth-unit step is 1/8 inch, or 2.5 mm in metric (96 / 8 * 20 / 25.4 ≈ 9.45
            // px). Every fourth step is skipped. In inches those positions already carry a
            // half-inch tick; in metric they fall on whole centimetres.
            wp = PixPerInch / 8f;
            if (True(e.TerFlags & (int)TFlags.TFLAG_METRIC))
                wp = wp * 20 / InchesToMm(1f);
            xp = x0 + wp;
            z = y - e.RulerFontHeight / 3;
            i = 0;
            while (xp < TxtWid)
            {
                i++;
                if (i % 4 != 0)
                {
                    xt = RoundInt((int)(xp * 10), 10) / 10;
                    DrawShadowLine(gr, xt, z + 3, xt, z + 5, darkPen, lightPen);
                }
                xp += wp;
            }

            // While a paragraph style is edited, the style's tab table is shown; otherwise the
            // paragraph format's table is shown.
            if (e.EditingParaStyle)
                tabId = e.StyleId[e.CurSID].TabId;
            else
                tabId = e.PfmtId[e.CurPfmt].TabId;
            strTab = e.TerTab[tabId];
            for (k = 0; k < strTab.count; k++)
            {
                yd = BandHeight - 2;
                x = strTab.pos[k];
                // Tab positions are stored in twips and are turned into pixels from x0.
                x = TwipsToScrX(x);
                x += x0;
                z = Rct.bottom - BandHeight;
                // Each tab stop gets a vertical stem from just below y down to the top of the
                // bottom band.
                DrawShadowLine(gr, x, y + 1, x, z, darkPen, darkPen);
                // Tab drag objects are registered only with no current style or while editing a
                // style. When no slot is free (sco < 0), the tab is drawn but cannot be dragged.
                if (e.CurSID < 0 || e.EditingParaStyle)
                {
                    int sco = GetDragObjectSlot();
                    if (sco >= 0)
                    {
                        int nRtlX = e.ScrRtl ? RtlX(x, 0, frame) : x;
                        e.DragObj[sco].InUse = true;
                        e.DragObj[sco].type = (int)DragObjectType.DOT_TabPos;
                        e.DragObj[sco].id1 = k;
                        e.DragObj[sco].HotRectCount = 1;
                        // The hot rectangle extends 60 twips to each side of the mirrored x, which
                        // is 4 px at 96 dpi. It spans one font height down from y in window
                        // coordinates.
                        e.DragObj[sco].HotRect[0].left = nRtlX - TwipsToScrX(60);
                        e.DragObj[sco].HotRect[0].top = y0 + y;
                        e.DragObj[sco].HotRect[0].right = nRtlX + TwipsToScrX(60);
                        e.DragObj[sco].HotRect[0].bottom = y0 + y + e.RulerFontHeight + 1;
                        e.DragObj[sco].ObjPointCount = 2;
                        e.DragObj[sco].ObjPoint[0].X = nRtlX;
                        e.DragObj[sco].ObjPoint[0].Y = y0 + y;
                        e.DragObj[sco].ObjPoint[1].X = nRtlX;		// for later drawing
                        e.DragObj[sco].ObjPoint[1].Y = y0 + y + e.RulerFontHeight;
                    }
                }
                // After the one-pixel shift, the foot extends right for type 0 and left for type
                // 1. Any other type gets a foot on both sides. Type 3 also gets a short dash
                // halfway up the stem.
                x++;
                if (strTab.type[k] == 0)
                    DrawShadowLine(gr, x - 1, z, x + yd + 1, z, darkPen, darkPen);
                else if (strTab.type[k] == 1)
                    DrawShadowLine(gr, x, z, x - yd - 1, z, darkPen, darkPen);
                else
                    DrawShadowLine(gr, x - yd, z, x + yd, z, darkPen, darkPen);
                if (strTab.type[k] == 3)
                {
                    z = (y + z) / 2 + 1;
                    DrawShadowLine(gr, x + (yd / 2), z, x + (yd / 2) + 2, z, darkPen, darkPen);
                }
            }
            // Default tab marks start at the first multiple of DefTabWidth past the last explicit
            // tab plus 60 twips. With the last tab at 1500 and a width of 720: (1560 / 720 + 1) *
            // 720 = 2160. With no tabs the first mark is at 720.
            if (strTab.count == 0)
                x = 0;
            else
                x = strTab.pos[strTab.count - 1];
            x = ((x + 60) / e.DefTabWidth + 1) * e.DefTabWidth;
            // Marks stop once they reach TxtWid. The while test also ends the loop if x turns
            // negative.
            do
            {
                xScr = TwipsToScrX(x);
                xScr += x0;
                if (xScr >= TxtWid)
                    break;
                z = Rct.bottom - BandHeight;
                DrawShadowLine(gr, xScr, z + 2, xScr, z + 5, lightPen, null);
                x += e.DefTabWidth;
            }
            while (x >= 0);
            Point[] p = new Point[3];
            // Without border margins, and with the page border hidden or a fitted view, the
            // indents are drawn as triangles. Otherwise they are drawn as five-point markers that
            // reach into the bands.
            if (!e.TerArg.BorderMargin && (!e.ShowPageBorder || e.TerArg.FittedView))
            {
                // Style indents are in twips and get converted. The paragraph format's LeftIndent,
                // FirstIndent and RightIndent are added to x0 without conversion.
                if (e.EditingParaStyle)
                    p[0].X = TwipsToScrX(e.StyleId[e.CurSID].LeftIndentTwips);
                else
                    p[0].X = e.PfmtId[e.CurPfmt].LeftIndent;
                p[0].X += x0;
                // The left-indent triangle lies below y, one font height tall, with its tip
                // pointing right.
                p[0].Y = y;
                p[1].X = p[0].X;
                p[1].Y = y + e.RulerFontHeight;
                p[2].X = p[0].X + e.RulerFontHeight / 2;
                p[2].Y = y + e.RulerFontHeight / 2;
                if (e.ScrRtl)
                {
                    for (k = 0; k < 3; k++)
                        p[k].X = RtlX(p[k].X, 0, frame);
                }
                gr.FillPolygon(Brushes.LightGray, p);
                gr.DrawPolygon(Pens.Black, p);
                // Each hot rectangle runs from the vertical edge to the tip. Mirroring reverses
                // their order, so the swap keeps left below right.
                if (e.CurSID < 0 || e.EditingParaStyle)
                {
                    int sro = GetDragObjectSlot();
                    if (sro >= 0)
                    {
                        e.DragObj[sro].InUse = true;
                        e.DragObj[sro].type = (int)DragObjectType.DOT_LeftIndent;
                        e.DragObj[sro].id1 = e.CurPfmt;
                        e.DragObj[sro].HotRectCount = 1;
                        e.DragObj[sro].HotRect[0].left = p[0].X;
                        e.DragObj[sro].HotRect[0].top = y0 + p[0].Y;
                        e.DragObj[sro].HotRect[0].right = p[2].X;
                        if (e.ScrRtl)
                            SwapInts(ref e.DragObj[sro].HotRect[0].left, ref e.DragObj[sro].HotRect[0].right);
                        e.DragObj[sro].HotRect[0].bottom = y0 + p[1].Y;
                        e.DragObj[sro].ObjPointCount = 3;
                        for (k = 0; k < 3; k++)
                            e.DragObj[sro].ObjPoint[k] = p[k];
                    }
                }
                // The first-line indent is the left indent plus FirstIndent. Its triangle lies
                // above y, from y minus one font height down to y.
                if (e.EditingParaStyle)
                    p[0].X = TwipsToScrX(e.StyleId[e.CurSID].LeftIndentTwips +
                        e.StyleId[e.CurSID].FirstIndentTwips);
                else
                    p[0].X = e.PfmtId[e.CurPfmt].LeftIndent + e.PfmtId[e.CurPfmt].FirstIndent;
                p[0].X += x0;
                p[0].Y = y - e.RulerFontHeight;
                p[1].X = p[0].X;
                p[1].Y = y;
                p[2].X = p[0].X + e.RulerFontHeight / 2;
                p[2].Y = y - e.RulerFontHeight / 2;
                if (e.ScrRtl)
                {
                    for (k = 0; k < 3; k++)
                        p[k].X = RtlX(p[k].X, 0, frame);
                }
                gr.FillPolygon(Brushes.LightGray, p);
                gr.DrawPolygon(Pens.Black, p);
                if (e.CurSID < 0 || e.EditingParaStyle)
                {
                    int sro = GetDragObjectSlot();
                    if (sro >= 0)
                    {
                        e.DragObj[sro].InUse = true;
                        e.DragObj[sro].type = (int)DragObjectType.DOT_FirstIndent;
                        e.DragObj[sro].id1 = e.CurPfmt;
                        e.DragObj[sro].HotRectCount = 1;
                        e.DragObj[sro].HotRect[0].left = p[0].X;
                        e.DragObj[sro].HotRect[0].top = y0 + p[0].Y;
                        e.DragObj[sro].HotRect[0].right = p[2].X;
                        if (e.ScrRtl)
                            SwapInts(ref e.DragObj[sro].HotRect[0].left, ref e.DragObj[sro].HotRect[0].right);
                        e.DragObj[sro].HotRect[0].bottom = y0 + p[1].Y;
                        e.DragObj[sro].ObjPointCount = 3;
                        for (k = 0; k < 3; k++)
                            e.DragObj[sro].ObjPoint[k] = p[k];
                    }
                }
                // The right indent is measured back from the wrap width. Its triangle points left,
                // so the hot rectangle runs from the tip at p[2] to the edge at p[0].
                if (e.EditingParaStyle)
                    p[0].X = TerWrapWidth(e.CurLine, -1) -
                        TwipsToScrX(e.StyleId[e.CurSID].RightIndentTwips);
                else
                    p[0].X = TerWrapWidth(e.CurLine, -1) - e.PfmtId[e.CurPfmt].RightIndent;
                p[0].X += x0;
                p[0].Y = y;
                p[1].X = p[0].X;
                p[1].Y = y + e.RulerFontHeight;
                p[2].X = p[0].X - e.RulerFontHeight / 2;
                p[2].Y = y + e.RulerFontHeight / 2;
                if (e.ScrRtl)
                {
                    for (k = 0; k < 3; k++)
                        p[k].X = RtlX(p[k].X, 0, frame);
                }
                gr.FillPolygon(Brushes.LightGray, p);
                gr.DrawPolygon(Pens.Black, p);
                if (e.CurSID < 0 || e.EditingParaStyle)
                {
                    int sro = GetDragObjectSlot();
                    if (sro >= 0)
                    {
                        e.DragObj[sro].InUse = true;
                        e.DragObj[sro].type = (int)DragObjectType.DOT_RightIndent;
                        e.DragObj[sro].id1 = e.CurPfmt;
                        e.DragObj[sro].HotRectCount = 1;
                        e.DragObj[sro].HotRect[0].left = p[2].X;
                        e.DragObj[sro].HotRect[0].top = y0 + p[0].Y;
                        e.DragObj[sro].HotRect[0].right = p[0].X;
                        if (e.ScrRtl)
                            SwapInts(ref e.DragObj[sro].HotRect[0].left, ref e.DragObj[sro].HotRect[0].right);
                        e.DragObj[sro].HotRect[0].bottom = y0 + p[1].Y;
                        e.DragObj[sro].ObjPointCount = 3;
                        for (k = 0; k < 3; k++)
                            e.DragObj[sro].ObjPoint[k] = p[k];
                    }
                }
            }
            else
            {
                Point[] q = new Point[5];
                // half is half the band plus one, for example 5 px for an 8-px band. Each marker
                // is a pentagon with its point at q[0] on y.
                half = BandHeight / 2 + 1;
                if (e.EditingParaStyle)
                    q[0].X = TwipsToScrX(e.StyleId[e.CurSID].LeftIndentTwips);
                else
                    q[0].X = e.PfmtId[e.CurPfmt].LeftIndent;
                q[0].X += x0;
                // The left-indent pentagon points up at y and widens down to the top of the bottom
                // band.
                q[0].Y = y;
                q[1].X = q[0].X - half;
                q[1].Y = q[0].Y + half;
                q[2].X = q[1].X;
                q[2].Y = Rct.bottom - BandHeight;
                q[3].X = q[0].X + half;
                q[3].Y = q[2].Y;
                q[4].X = q[3].X;
                q[4].Y = q[1].Y;
                if (e.ScrRtl)
                {
                    for (k = 0; k < 5; k++)
                        q[k].X = RtlX(q[k].X, 0, frame);
                }
                gr.FillPolygon(Brushes.LightGray, q);
                gr.DrawPolygon(Pens.Black, q);
                if (e.CurSID < 0 || e.EditingParaStyle)
                {
                    int sro = GetDragObjectSlot();
                    if (sro >= 0)
                    {
                        e.DragObj[sro].InUse = true;
                        e.DragObj[sro].type = (int)DragObjectType.DOT_LeftIndent;
                        e.DragObj[sro].id1 = e.CurPfmt;
                        e.DragObj[sro].HotRectCount = 1;
                        // The shape is symmetric about q[0].X, so the hot rectangle is centred on
                        // it and needs no swap for right-to-left paragraphs.
                        e.DragObj[sro].HotRect[0].left = q[0].X - half;
                        e.DragObj[sro].HotRect[0].top = y0 + q[0].Y;
                        e.DragObj[sro].HotRect[0].right = q[0].X + half;
                        e.DragObj[sro].HotRect[0].bottom = y0 + q[2].Y;
                        e.DragObj[sro].ObjPointCount = 5;
                        for (k = 0; k < 5; k++)
                            e.DragObj[sro].ObjPoint[k] = q[k];
                    }
                }
                if (e.EditingParaStyle)
                    q[0].X = TwipsToScrX(e.StyleId[e.CurSID].LeftIndentTwips +
                        e.StyleId[e.CurSID].FirstIndentTwips);
                else
                    q[0].X = e.PfmtId[e.CurPfmt].LeftIndent + e.PfmtId[e.CurPfmt].FirstIndent;
                q[0].X += x0;
                q[0].Y = y;
                q[1].X = q[0].X - half;
                // The first-indent pentagon points down at y and widens up to the bottom of the
                // top band. Its hot rectangle therefore runs from q[2].Y down to q[0].Y.
                q[1].Y = q[0].Y - half;
                q[2].X = q[1].X;
                q[2].Y = Rct.top + BandHeight;
                q[3].X = q[0].X + half;
                q[3].Y = q[2].Y;
                q[4].X = q[3].X;
                q[4].Y = q[1].Y;
                if (e.ScrRtl)
                {
                    for (k = 0; k < 5; k++)
                        q[k].X = RtlX(q[k].X, 0, frame);
                }
                gr.FillPolygon(Brushes.LightGray, q);
                gr.DrawPolygon(Pens.Black, q);
                if (e.CurSID < 0 || e.EditingParaStyle)
                {
                    int sro = GetDragObjectSlot();
                    if (sro >= 0)
                    {
                        e.DragObj[sro].InUse = true;
                        e.DragObj[sro].type = (int)DragObjectType.DOT_FirstIndent;
                        e.DragObj[sro].id1 = e.CurPfmt;
                        e.DragObj[sro].HotRectCount = 1;
                        e.DragObj[sro].HotRect[0].left = q[0].X - half;
                        e.DragObj[sro].HotRect[0].top = y0 + q[2].Y;
                        e.DragObj[sro].HotRect[0].right = q[0].X + half;
                        e.DragObj[sro].HotRect[0].bottom = y0 + q[0].Y;
                        e.DragObj[sro].ObjPointCount = 5;
                        for (k = 0; k < 5; k++)
                            e.DragObj[sro].ObjPoint[k] = q[k];
                    }
                }
                // The right-indent pentagon has the same downward shape as the left one. It is
                // placed at the wrap width minus the right indent.
                if (e.EditingParaStyle)
                    q[0].X = TerWrapWidth(e.CurLine, -1) -
                        TwipsToScrX(e.StyleId[e.CurSID].RightIndentTwips);
                else
                    q[0].X = TerWrapWidth(e.CurLine, -1) - e.PfmtId[e.CurPfmt].RightIndent;
                q[0].X += x0;
                q[0].Y = y;
                q[1].X = q[0].X - half;
                q[1].Y = q[0].Y + half;
                q[2].X = q[1].X;
                q[2].Y = Rct.bottom - BandHeight;
                q[3].X = q[0].X + half;
                q[3].Y = q[2].Y;
                q[4].X = q[3].X;
                q[4].Y = q[1].Y;
                if (e.ScrRtl)
                {
                    for (k = 0; k < 5; k++)
                        q[k].X = RtlX(q[k].X, 0, frame);
                }
                gr.FillPolygon(Brushes.LightGray, q);
                gr.DrawPolygon(Pens.Black, q);
                if (e.CurSID < 0 || e.EditingParaStyle)
                {
                    int sro = GetDragObjectSlot();
                    if (sro >= 0)
                    {
                        e.DragObj[sro].InUse = true;
                        e.DragObj[sro].type = (int)DragObjectType.DOT_RightIndent;
                        e.DragObj[sro].id1 = e.CurPfmt;
                        e.DragObj[sro].HotRectCount = 1;
                        e.DragObj[sro].HotRect[0].left = q[0].X - half;
                        e.DragObj[sro].HotRect[0].top = y0 + q[0].Y;
                        e.DragObj[sro].HotRect[0].right = q[0].X + half;
                        e.DragObj[sro].HotRect[0].bottom = y0 + q[2].Y;
                        e.DragObj[sro].ObjPointCount = 5;
                        for (k = 0; k < 5; k++)
                            e.DragObj[sro].ObjPoint[k] = q[k];
                    }
                }
            }

            // The background mode is returned to OPAQUE before the bitmap is copied out.
            SetBkMode(gr, OPAQUE);
            k = Rct.right - Rct.left;      // the ruler's width again: k was the loop counter of the marks above
            // The destination top works out to y0. The source starts at bitmap column 0, which the
            // earlier translation mapped to Rct.left.
            e.TerGr.DrawImage(bmp,
                new Rectangle(Rct.left, e.TerWinOrgY + Rct.top - (e.TerWinRect.top - e.RulerRect.top), k, Rct.bottom - Rct.top),
                new Rectangle(0, Rct.top, k, Rct.bottom - Rct.top),
                GraphicsUnit.Pixel
            );

            // The bitmap and its Graphics are disposed here. ScrRtl is cleared so later drawing is
            // not mirrored.
            gr.Dispose();
            bmp.Dispose();
            TerResetClipRgn();
            e.ScrRtl = false;
        }
    }
}
