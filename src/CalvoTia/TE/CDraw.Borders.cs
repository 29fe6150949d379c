/*
 * Paints the editor's background picture, sets the text and background colors for each format, and
 * draws the window margin, HTML-style cell borders and frame edges. All of it works on the shared
 * state object `e`. TextSegmentExists repaints the background under a rectangle and grows
 * `e.DirtyRect`. DeleteTextMap paints the background once and caches it in `e.BkPictBM`, with a
 * device context in `e.hBkPictDC`; DrawBkPictRect later copies pieces of that cache back.
 * PaintBkPict and BkPictOut do the actual picture drawing: once, tiled, or once with the rest
 * filled by the page color. SetFont and SetColor must run before text is drawn, because they leave
 * the chosen font, colors and transparency in `e`. The caret is hidden around direct drawing to
 * the window and shown again afterwards.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
namespace CalvoTia.TE
{
    internal partial class CDraw : COp
    {
        /// <summary>
        /// Always returns false. When `e.ScrollBM` is set it returns at once, without painting and
        /// without touching the dirty rectangle. Otherwise it repaints the background of `rect`
        /// into `e.BufGr` and merges `rect` into `e.DirtyRect`.
        /// </summary>
        internal bool TextSegmentExists(int x, int y, RECT rect)
        {
            if (this.True(e.ScrollBM))
            {
                return false;
            }
            // When both flag words have bit 32 set and transparency is on, the area is filled with
            // either the background picture or the page color. In every other case only a
            // background picture, if there is one, is redrawn.
            if (this.True(e.TerFlags2 & 32) && this.True(e.TerOpFlags & 32) && e.transparent)
            {
                if (this.True(e.BkPictBM))
                {
                    this.DrawBkPictRect(rect, e.BufGr);
                }
                else
                {
                    this.PageColor();
                    // SetBkColor returns the previous background color. That color is restored
                    // after the fill so later drawing keeps its own background. ExtTextOut with
                    // ETO_OPAQUE and no text simply fills `rect` with the background color.
                    Color color = this.SetBkColor(e.BufGr, this.PageColor());
                    this.ExtTextOut(e.BufGr, 0, 0, ETO_OPAQUE, rect, null, 0, null);
                    this.SetBkColor(e.BufGr, color);
                }
            }
            else
            {
                if (this.True(e.BkPictBM))
                {
                    this.DrawBkPictRect(rect, e.BufGr);
                }
            }
            // A left edge of -1 marks an empty dirty rectangle, so the first rectangle replaces
            // it. Each later rectangle widens it to the bounding box of both. Example: dirty
            // (10,10,50,50) merged with (40,5,80,30) gives (10,5,80,50).
            if (e.DirtyRect.left == -1)
            {
                e.DirtyRect = rect;
            }
            else
            {
                if (rect.left < e.DirtyRect.left)
                {
                    e.DirtyRect.left = rect.left;
                }
                if (rect.top < e.DirtyRect.top)
                {
                    e.DirtyRect.top = rect.top;
                }
                if (rect.right > e.DirtyRect.right)
                {
                    e.DirtyRect.right = rect.right;
                }
                if (rect.bottom > e.DirtyRect.bottom)
                {
                    e.DirtyRect.bottom = rect.bottom;
                }
            }
            return false;
        }
        /// <summary>
        /// Copies the matching part of the cached background (`e.hBkPictDC`) into `gr` and always
        /// returns true. The cache's (0,0) corresponds to the window origin, so the source point is
        /// the rectangle minus `TerWinOrgX`/`TerWinOrgY`. Example: origin (100,20) and a rect at
        /// (150,60) read from (50,40) in the cache. The caret is hidden during the copy and shown
        /// again only when it is enabled and not hidden.
        /// </summary>
        internal bool DrawBkPictRect(RECT rect, Graphics gr)
        {
            if ((e.CaretEnabled && !e.CaretHidden))
            {
                HideCaret(e.hTerWnd);
            }
            if (this.True(e.BkPictBM))
            {
                // In right-to-left screen mode the rectangle is mirrored for the current screen
                // segment. The null check and the `CurScrSeg < TotalScrSeg` bound keep the
                // `pScrSeg` index in range.
                bool rtl = e.ScrRtl && e.pScrSeg != null && e.CurScrSeg < e.TotalScrSeg;
                if (rtl)
                {
                    RtlRect(ref rect, e.CurFrame, e.pScrSeg[e.CurScrSeg]);
                }
                BitBlt(gr, rect.left, rect.top, (rect.right - rect.left), (rect.bottom - rect.top), e.hBkPictDC, (rect.left - e.TerWinOrgX), (rect.top - e.TerWinOrgY), SRCCOPY);
            }
            if ((e.CaretEnabled && !e.CaretHidden))
            {
                ShowCaret(e.hTerWnd);
            }
            return true;
        }
        /// <summary>
        /// Acts only when `RedrawBackground` is true and a background picture id is set. If a
        /// cached bitmap exists and there is no back buffer, the cache is drawn straight onto the
        /// window. If there is no cache, the background is painted and the cache is built from it.
        /// In every case `PaintFlag` is reset and true is returned.
        /// </summary>
        internal bool DeleteTextMap(bool RedrawBackground)
        {
            this.dm("DeleteTextMap");
            if (RedrawBackground && e.BkPictId > 0)
            {
                if (this.True(e.BkPictBM))
                {
                    if (e.BufGr == null)
                    {
                        // Source rectangle (0,0,width,height) of the cache lands at the window
                        // origin, the reverse of the offset that DrawBkPictRect uses.
                        e.TerGr.DrawImage(e.BkPictBM, new Rectangle(e.TerWinOrgX, e.TerWinOrgY, e.TerWinWidth, e.TerWinHeight), new Rectangle(0, 0, e.TerWinWidth, e.TerWinHeight), GraphicsUnit.Pixel);
                        if ((e.CaretEnabled && !e.CaretHidden))
                        {
                            ShowCaret(e.hTerWnd);
                        }
                    }
                }
                else
                {
                    // A zero or negative window size skips building the cache, since a bitmap
                    // needs a positive width and height.
                    if (e.TerWinWidth > 0 && e.TerWinHeight > 0)
                    {
                        // The background is painted into the back buffer when one exists,
                        // otherwise onto the window itself.
                        Graphics gr = (this.True(e.BufGr) ? e.BufGr : e.TerGr);
                        this.PaintBkPict(gr);
                        if ((e.BkPictBM = new Bitmap(e.TerWinWidth, e.TerWinHeight, e.TerGr)) != null)
                        {
                            Graphics bm = Graphics.FromImage(e.BkPictBM);
                            // With a back buffer, the area just painted is copied out of it,
                            // starting at the window origin, so the cache holds exactly the
                            // painted pixels. Without a back buffer, the bitmap is cleared to the
                            // page color and painted directly.
                            if (e.BufBM != null)
                                bm.DrawImage(e.BufBM, new Rectangle(0, 0, e.TerWinWidth, e.TerWinHeight), new Rectangle(e.TerWinOrgX, e.TerWinOrgY, e.TerWinWidth, e.TerWinHeight), GraphicsUnit.Pixel);
                            else
                            {   // no back buffer to copy from: paint the background into the bitmap
                                bm.Clear(this.PageColor());
                                this.PaintBkPict(bm);
                            }
                            // This Graphics object, its device context and the GDI bitmap handle
                            // stay alive in `e` for as long as the cache is used. DrawBkPictRect
                            // blits from `hBkPictDC`, and `hPrevBkPictBM` keeps the object that
                            // SelectObject replaced.
                            e.BkPictGr = bm;
                            e.hBkPictDC = Win32.GetGraphicsDC(e.BkPictGr);     // a device context that draws on BkPictGr
                            e.hBkPictBM = e.BkPictBM.GetHbitmap();
                            e.hPrevBkPictBM = SelectObject(e.hBkPictDC, e.hBkPictBM);
                            if ((e.CaretEnabled && !e.CaretHidden))
                            {
                                ShowCaret(e.hTerWnd);
                            }
                        }
                    }
                }
            }
            e.PaintFlag = PAINT_NON_SPECIAL;
            return true;
        }
        /// <summary>
        /// Draws the background picture into `gr` and returns true; it returns at once when there
        /// is no picture id. A metafile picture aimed at the window or the back buffer is first
        /// rendered into a temporary bitmap filled with the page color, and that bitmap is then
        /// copied to the target. The temporary Graphics and bitmap are disposed before returning.
        /// </summary>
        internal bool PaintBkPict(Graphics gr)
        {
            RECT rect = new RECT();
            Graphics BkGr = null;
            Graphics BufGr = gr;
            Bitmap BkBM = null;
            this.dm("PaintBkPict");
            if (e.BkPictId == 0)
            {
                return true;
            }
            // For a metafile picture the target area, (0,0) to the window width and height, is
            // filled with the page color before the picture is drawn over it.
            if (e.TerFont[e.BkPictId].ImageType == ImageFormat.Wmf.Guid)
            {
                if ((gr == e.TerGr) || (gr == e.BufGr))
                {
                    if ((BkBM = new Bitmap(e.TerWinWidth, e.TerWinHeight, e.TerGr)) == null)
                    {
                        return false;
                    }
                    if ((BkGr = Graphics.FromImage(BkBM)) == null)
                    {
                        return false;
                    }
                    BufGr = BkGr;
                }
                rect.left = rect.top = 0;
                rect.right = (rect.left + e.TerWinWidth);
                rect.bottom = (rect.top + e.TerWinHeight);
                this.SetBkColor(BufGr, this.PageColor());
                this.ExtTextOut(BufGr, 0, 0, ETO_OPAQUE, rect, null, 0, null);
            }
            // When drawing lands directly on the window or the back buffer, the picture is placed
            // at the current window origin.
            if ((BufGr == e.TerGr) || (BufGr == e.BufGr))
            {
                if ((e.CaretEnabled && !e.CaretHidden))
                {
                    HideCaret(e.hTerWnd);
                }
                this.BkPictOut(BufGr, e.TerWinOrgX, e.TerWinOrgY);
                if ((e.CaretEnabled && !e.CaretHidden))
                {
                    ShowCaret(e.hTerWnd);
                }
            }
            else
            {
                // Any other target is treated as an offscreen surface. The window rectangle and
                // origin are temporarily swapped for zero-based values, because BkPictOut and
                // TerSetClipRgn read them. They are restored before the final copy, so that copy
                // uses the real origin.
                RECT savedTerWinRect = e.TerWinRect;
                int savedTerWinOrgX = e.TerWinOrgX;
                int savedTerWinOrgY = e.TerWinOrgY;
                e.TerWinRect = rect;
                e.TerWinOrgX = 0;
                e.TerWinOrgY = 0;
                this.BkPictOut(BufGr, 0, 0);
                e.TerWinRect = savedTerWinRect;
                e.TerWinOrgX = savedTerWinOrgX;
                e.TerWinOrgY = savedTerWinOrgY;
                // The temporary bitmap exists only on the metafile path. It is copied to the
                // caller's target at the window origin, with the caret hidden around the copy.
                if ((this.True(BkGr) && this.True(BkBM)))
                {
                    if ((gr == e.TerGr) || (gr == e.BufGr))
                    {
                        if ((e.CaretEnabled && !e.CaretHidden))
                        {
                            HideCaret(e.hTerWnd);
                        }
                        gr.DrawImage(BkBM, new Rectangle(e.TerWinOrgX, e.TerWinOrgY, e.TerWinWidth, e.TerWinHeight), new Rectangle(0, 0, e.TerWinWidth, e.TerWinHeight), GraphicsUnit.Pixel);
                        if ((e.CaretEnabled && !e.CaretHidden))
                        {
                            ShowCaret(e.hTerWnd);
                        }
                    }
                }
            }
            // `BkGr` is only ever created from `BkBM`, so both are disposed together.
            if (this.True(BkGr))
            {
                BkGr.Dispose();
                BkBM.Dispose();
            }
            return true;
        }
        /// <summary>
        /// Places the background picture according to `e.BkPictFlag` and always returns true. The
        /// picture size comes from the picture font entry: width from `CharWidth[24]`, height from
        /// `height`. Flag 1 draws the picture once at (x,y). `TiledBkPict` repeats it across the
        /// window. Any other value draws it once and then fills the uncovered area with the page
        /// color.
        /// </summary>
        internal bool BkPictOut(Graphics gr, int x, int y)
        {
            int CharWidth = e.TerFont[e.BkPictId].CharWidth[24];
            int CharHeight = e.TerFont[e.BkPictId].height;
            this.dm("BkPictOut");
            if (e.BkPictFlag == 1)
            {
                this.PictOut(gr, x, y, CharWidth, CharHeight, e.BkPictId, 1, -1, false);
            }
            else
            {
                if (e.BkPictFlag == TiledBkPict)
                {
                    int xx = x + e.TerWinWidth;
                    int yy = y + e.TerWinHeight;
                    // Bit 65536 of `TerFlags` is set after the first tile is drawn. At the end it
                    // is cleared only if it was clear on entry, so the caller's value survives.
                    // Example: a 300x200 window with a 128x64 picture draws tiles at x = 0, 128,
                    // 256 and y = 0, 64, 128, 192, which is 12 tiles, the last row and column
                    // running past the window edge.
                    bool save = this.True(e.TerFlags & 65536);
                    // The clip region is set before the loop and reset after it, bracketing all
                    // tiles.
                    this.TerSetClipRgn();
                    for (int curY = y; curY < yy; curY += CharHeight)
                    {
                        for (int curX = x; curX < xx; curX += CharWidth)
                        {
                            this.PictOut(gr, curX, curY, CharWidth, CharHeight, e.BkPictId, 1, -1, false);
                            e.TerFlags |= 65536;
                        }
                    }
                    if (!save)
                    {
                        e.TerSetFlags(false, 65536);
                    }
                    this.TerResetClipRgn();
                }
                else
                {
                    this.PictOut(gr, x, y, CharWidth, CharHeight, e.BkPictId, 1, -1, false);
                    // The page-color fill happens only when the target is the window or the back
                    // buffer.
                    if ((gr == e.TerGr) || (gr == e.BufGr))
                    {
                        RECT rr;
                        // Two strips are filled with the page color: one to the right of the
                        // picture, as tall as the picture, and one below it across the full window
                        // width. Example: a 400x300 window with a 150x100 picture gives a right
                        // strip from x+150 to x+400 and y to y+100, and a bottom strip from x to
                        // x+400 and y+100 to y+300.
                        if (CharWidth < e.TerWinWidth)
                        {
                            rr.left = (x + CharWidth);
                            rr.right = (x + e.TerWinWidth);
                            rr.top = y;
                            rr.bottom = (y + CharHeight);
                            this.SetBkColor(gr, this.PageColor());
                            this.ExtTextOut(gr, 0, 0, ETO_OPAQUE, rr, null, 0, null);
                        }
                        if (CharHeight < e.TerWinHeight)
                        {
                            rr.left = x;
                            rr.right = (x + e.TerWinWidth);
                            rr.top = (y + CharHeight);
                            rr.bottom = (y + e.TerWinHeight);
                            this.SetBkColor(gr, this.PageColor());
                            this.ExtTextOut(gr, 0, 0, ETO_OPAQUE, rr, null, 0, null);
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Clips `e.TerGr` to the window area: the rectangle starts at the window origin and has
        /// the size of `TerWinRect`. No clip is set while `OpDCIsOpen(e.TerGr)` reports true, but
        /// TerResetClipRgn always clears the clip.
        /// </summary>
        internal bool TerSetClipRgn()
        {
            Rectangle r = default;
            r.X = e.TerWinOrgX;
            r.Y = e.TerWinOrgY;
            r.Width = (e.TerWinRect.right - e.TerWinRect.left);
            r.Height = (e.TerWinRect.bottom - e.TerWinRect.top);
            if (!this.OpDCIsOpen(e.TerGr))
            {
                e.TerGr.SetClip(r);
            }
            return true;
        }
        internal bool TerResetClipRgn()
        {
            e.TerGr.ResetClip();
            return true;
        }
        /// <summary>
        /// Applies the colors for format `fmt` unless `area` is 'N', then records `fmt` in
        /// `CurFmtId`. For picture-object formats it returns there, leaving the current font
        /// unchanged. Otherwise it selects the printer font while printing and the screen font at
        /// other times, and hands its handle to OurSetFont.
        /// </summary>
        internal bool SetFont(Graphics gr, ushort fmt, char area)
        {
            if (area != 'N')
            {
                this.SetColor(gr, area, fmt);
            }
            e.CurFmtId = fmt;
            if (this.True(e.TerFont[fmt].style & tc.WF_PICT_OBJ))
            {
                return true;
            }
            if (e.InPrinting)
            {
                e.TerCurFont = e.PrtFont[fmt].font;
                e.hTerCurFont = e.PrtFont[fmt].hFont;
            }
            else
            {
                e.TerCurFont = e.TerFont[fmt].font;
                e.hTerCurFont = e.TerFont[fmt].hFont;
            }
            this.OurSetFont(gr, e.hTerCurFont);
            return true;
        }
        /// <summary>
        /// Works out the text and background colors for format `font` in the given area. It applies
        /// them to `gr`, stores them in `CurForeColor` and `CurBackColor`, and decides between
        /// transparent and opaque drawing. Area 'P' takes the paragraph or page color and then
        /// continues as 'T'. 'H' inverts both colors. 'S' uses the status colors.
        /// </summary>
        internal bool SetColor(Graphics gr, char area, int font)
        {
            Color TextColor;
            Color BkColor;
            Color PageBkColor;
            int Shade;
            byte r;
            byte g;
            byte b;
            bool NormalShading = true;
            bool Fill = false;
            // A negative `CurFrame` is clamped to 0 because it indexes `e.frame` further down.
            if (e.CurFrame < 0)
            {
                e.CurFrame = 0;
            }
            // `Fill` becomes true only for a frame whose paragraph-frame id is in range, whose
            // flags have any bit of 131200 set, and whose FillPattern is nonzero. `Fill` later
            // forces opaque drawing.
            if (e.CurFrame > 0)
            {
                int ParaFrameId = e.frame[e.CurFrame].ParaFrameId;
                if (((ParaFrameId > 0) && (ParaFrameId < e.TotalParaFrames)))
                {
                    if (this.True(e.ParaFrame[ParaFrameId].flags & 131200))
                    {
                        Fill = (e.ParaFrame[ParaFrameId].FillPattern != 0);
                    }
                }
            }
            // The background falls back in steps: the font's text background, then the paragraph
            // background, then the page color. Each step is taken only when the previous color is
            // white.
            BkColor = e.TerFont[font].TextBkColor;
            if (this.IsSameColor(BkColor, tc.CLR_WHITE))
            {
                BkColor = e.ParaBackColor;
            }
            if (this.IsSameColor(BkColor, tc.CLR_WHITE))
            {
                BkColor = this.PageColor();
            }
            if (area == 'P')
            {
                if ((e.ParaBackColor != tc.CLR_WHITE))
                {
                    BkColor = e.ParaBackColor;
                }
                else
                {
                    BkColor = this.PageColor();
                }
                area = 'T';
            }
            // The frame background likewise falls back to the page color when it is white.
            PageBkColor = e.FrameBkColor;
            if ((PageBkColor == tc.CLR_WHITE))
            {
                PageBkColor = this.PageColor();
            }
            // Frame shading changes the background only when that background is still the page
            // color, the area is 'T' or 'H', and the paragraph has neither shading nor a color. A
            // `FrameShading` of -1 uses the frame color as it is.
            if (((e.FrameShading != 0) || ((PageBkColor != this.PageColor()) || this.True(e.PaintFrameFlags & 1024))))
            {
                if ((BkColor == this.PageColor()))
                {
                    if (((area == 'T') || (area == 'H')))
                    {
                        if (((e.ParaShading == 0) && (e.ParaBackColor == tc.CLR_WHITE)))
                        {
                            if ((e.FrameShading == -1))
                            {
                                BkColor = PageBkColor;
                            }
                            else
                            {
                                if (((PageBkColor != this.PageColor()) || this.True(e.PaintFrameFlags & 1024)))
                                {
                                    // A colored frame is darkened channel by channel by the
                                    // shading percentage, with negative shading treated as 0.
                                    // Example: (200,100,50) at 20 percent becomes (160,80,40).
                                    int shading = ((e.FrameShading > 0) ? e.FrameShading : 0);
                                    r = ((byte)((PageBkColor.R * (100 - shading) / 100)));
                                    g = ((byte)((PageBkColor.G * (100 - shading) / 100)));
                                    b = ((byte)((PageBkColor.B * (100 - shading) / 100)));
                                    BkColor = this.ToColor(r, g, b);
                                }
                                else
                                {
                                    // Without a frame color, the percentage becomes a grey level.
                                    // Example: 20 gives 51, and ~51 & 255 gives 204, so the
                                    // background is (204,204,204). Shading below 80 turns off
                                    // `NormalShading`, so automatic text color is not inverted
                                    // later.
                                    Shade = ((e.FrameShading * 255) / 100);
                                    if ((Shade > 255))
                                    {
                                        Shade = 255;
                                    }
                                    Shade = (~Shade & 255);
                                    BkColor = this.ToColor(Shade, Shade, Shade);
                                    if ((e.FrameShading < 80))
                                    {
                                        NormalShading = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (e.FullCellHilight)
            {
                area = 'H';
            }
            // The font's text color is replaced by the reviewer's insertion color and then by the
            // deletion color. A font carrying both revisions ends up with the deletion color
            // because it is assigned last.
            TextColor = e.TerFont[font].TextColor;
            if (this.True(e.TerFont[font].InsRev))
            {
                TextColor = e.reviewer[e.TerFont[font].InsRev].InsColor;
            }
            if (this.True(e.TerFont[font].DelRev))
            {
                TextColor = e.reviewer[e.TerFont[font].DelRev].DelColor;
            }
            if ((e.PageBkColor != tc.CLR_WHITE))
            {
                NormalShading = false;
            }
            // Automatic text color is replaced by the inverse of the background only while
            // `NormalShading` holds and bit 536870912 of `TerFlags3` is clear. If it is not
            // replaced it stays `CLR_AUTO`. Black is then mapped to `TextDefColor`.
            if (((TextColor == tc.CLR_AUTO) && this.False(e.TerFlags3 & 536870912)))
            {
                if (NormalShading)
                {
                    TextColor = this.ReverseColor(BkColor);
                }
            }
            if ((TextColor == tc.CLR_BLACK))
            {
                TextColor = e.TextDefColor;
            }
            // For text in a read-only document with bit 16 of `TerFlags3` set, black turns mid
            // grey and other colors are XORed with `PROTECT_COLOR`. Otherwise, text is XORed with
            // (63,63,63) when any of these holds: protected text, op flag 1024, a protected frame,
            // header or footer text seen while not editing it, or `CurSID >= 0`.
            if ((area == 'T'))
            {
                if ((e.TerArg.ReadOnly && this.True(e.TerFlags3 & 16)))
                {
                    if ((TextColor == Color.Black))
                    {
                        TextColor = ToColor(128, 128, 128);
                    }
                    else
                    {
                        TextColor = this.XOrColor(TextColor, tc.PROTECT_COLOR);
                    }
                }
                else if (((this.True(e.TerFont[font].style & tc.STYLE_PROTECT) && e.ModifyProtectColor) || ((e.TerArg.ReadOnly && this.True(e.TerFlags3 & 16)) || (this.True(e.TerOpFlags & 1024) || (((this.True(e.frame[e.CurFrame].flags & 16384) && e.ModifyProtectColor) || (((e.ViewPageHdrFtr && !e.EditPageHdrFtr) && this.True(e.PfmtId[e.CurPfmt].flags & PAGE_HDR_FTR)) || (e.CurSID >= 0))))))))
                {
                    TextColor = this.XOrColor(TextColor, ToColor(63, 63, 63));
                }
            }
            else
            {
                // Highlighted text inverts both the text and background colors; protected text is
                // XORed with the protect color before it is inverted.
                if ((area == 'H'))
                {
                    if ((this.True(e.TerFont[font].style & tc.STYLE_PROTECT) && e.ModifyProtectColor))
                    {
                        TextColor = this.ReverseColor(this.XOrColor(TextColor, tc.PROTECT_COLOR));
                    }
                    else
                    {
                        TextColor = this.ReverseColor(TextColor);
                    }
                    BkColor = this.ReverseColor(BkColor);
                }
                else
                {
                    if ((area == 'S'))
                    {
                        TextColor = e.StatusColor;
                        BkColor = e.StatusBkColor;
                    }
                }
            }
            // `ParaShading` is scaled so that 10000 maps to 255; shading only applies here when
            // the paragraph has no color. Example: 2500 gives a shade of 63. Shades from 104 to
            // 152 are pulled down to 104, so 5000, which gives 127, becomes 104. A page-color
            // background is XORed from white; any other background is XORed from itself.
            if ((this.True(e.ParaShading) && (e.ParaBackColor == tc.CLR_WHITE)))
            {
                Shade = ((e.ParaShading * 255) / 10000);
                if ((Shade > 255))
                {
                    Shade = 255;
                }
                if ((Shade >= 104) && (Shade <= 152))
                {
                    Shade = 104;
                }
                Color fore = this.ToColor(Shade, Shade, Shade);
                if ((!e.HtmlMode || this.False(e.TerFont[font].style & e.LinkStyle)))
                {
                    if (((TextColor == e.TerFont[0].TextColor) && (e.ParaShading >= 80)))
                    {
                        TextColor = this.XOrColor(TextColor, fore);
                    }
                }
                if ((BkColor == this.PageColor()))
                {
                    BkColor = this.XOrColor(Color.White, fore);
                }
                else
                {
                    BkColor = this.XOrColor(BkColor, fore);
                }
            }
            else if ((e.ParaShading != 0))
            {
                byte db = ((byte)(((255 * e.ParaShading) / 10000)));
                r = BkColor.R;
                g = BkColor.G;
                b = BkColor.B;
                r = ((byte)((r < db ? 0 : r - db)));
                g = ((byte)((g < db ? 0 : g - db)));
                b = ((byte)((b < db ? 0 : b - db)));
                BkColor = this.ToColor(r, g, b);
            }
            // When shading or a paragraph color would leave the text the same color as the
            // background, the text is inverted. Automatic color counts as black for this
            // comparison.
            if (this.True(e.ParaShading) || e.ParaBackColor != tc.CLR_WHITE)
            {
                Color temp = TextColor == tc.CLR_AUTO ? tc.CLR_BLACK : TextColor;
                if (temp == BkColor)
                {
                    TextColor = this.ReverseColor(BkColor);
                }
            }
            // Text of dynamic fields, of field id 6, and of ids 7 and 2 when bit 65536 of
            // `TerFlags2` is clear gets both colors XORed with (63,63,63).
            if (((e.TerFont[font].FieldId > 0) && this.IsDynField(e.TerFont[font].FieldId)) || ((e.TerFont[font].FieldId == 6) || ((e.TerFont[font].FieldId == 7) && this.False(e.TerFlags2 & 65536)) || ((e.TerFont[font].FieldId == 2) && this.False(e.TerFlags2 & 65536))))
            {
                TextColor = this.XOrColor(TextColor, ToColor(63, 63, 63));
                BkColor = this.XOrColor(BkColor, ToColor(63, 63, 63));
            }
            this.SetTextColor(gr, TextColor);
            this.SetBkColor(gr, BkColor);
            e.CurForeColor = TextColor;
            e.CurBackColor = BkColor;
            // Transparency starts from `EnableTransparent` and is turned off when the background
            // differs from the page color or the frame is filled. Any non-page background is
            // therefore painted opaquely.
            e.transparent = e.EnableTransparent;
            if ((BkColor != this.PageColor()))
            {
                e.transparent = false;
            }
            if (Fill)
            {
                e.transparent = false;
            }
            this.SetBkMode(gr, (e.transparent ? TRANSPARENT : OPAQUE));
            return true;
        }
        /// <summary>
        /// Fills the area outside the text window with `TextBorderColor` and returns true. It does
        /// nothing unless border margins are on or print preview is active. The transform and clip
        /// are reset inside a saved Graphics state so fills use device coordinates. That state is
        /// restored at the end, and `RedrawBorder` is cleared.
        /// </summary>
        internal bool TerDrawBorder()
        {
            if (!e.TerArg.BorderMargin && !e.InPrintPreview)
            {
                return true;
            }
            RECT r;
            var save = e.TerGr.Save();
            e.TerGr.ResetTransform();
            this.SetBkMode(e.TerGr, OPAQUE);
            this.SetBkColor(e.TerGr, e.TextBorderColor);
            this.TerResetClipRgn();
            RECT TotalRect = e.TerRect;
            if (e.InPrintPreview)
            {
                // In print preview the whole client area below the toolbar is filled, after
                // HideControl(-1).
                this.HideControl(-1);
                TotalRect.top = (TotalRect.top + e.ToolBarHeight);
                this.ExtTextOut(e.TerGr, 0, 0, ETO_OPAQUE, TotalRect, null, 0, null);
            }
            else
            {
                // When a ruler is shown, the top edge becomes the ruler's bottom rather than the
                // toolbar height; the status bar height is taken off the bottom.
                if ((e.StatusBarHeight != 0 || e.ToolBarHeight != 0 || e.TerArg.ruler))
                {
                    TotalRect.top = (TotalRect.top + e.ToolBarHeight);
                    if (e.TerArg.ruler)
                    {
                        TotalRect.top = e.RulerRect.bottom;
                    }
                    TotalRect.bottom = (TotalRect.bottom - e.StatusBarHeight);
                }
                // Each side strip is the part of `TotalRect` beyond `TerWinRect`. Example:
                // TotalRect (0,30,800,580) and TerWinRect (20,40,780,560) give a top strip
                // (0,30,800,40), a bottom strip (0,560,800,580), a left strip (0,30,20,580) and a
                // right strip (780,30,800,580). The corners are filled twice.
                if ((TotalRect.top < e.TerWinRect.top))
                {
                    if ((TotalRect.left < TotalRect.right))
                    {
                        r = TotalRect;
                        r.bottom = e.TerWinRect.top;
                        this.ExtTextOut(e.TerGr, 0, 0, ETO_OPAQUE, r, null, 0, null);
                    }
                }
                if ((TotalRect.bottom > e.TerWinRect.bottom))
                {
                    if ((TotalRect.left < TotalRect.right))
                    {
                        r = TotalRect;
                        r.top = e.TerWinRect.bottom;
                        this.ExtTextOut(e.TerGr, 0, 0, ETO_OPAQUE, r, null, 0, null);
                    }
                }
                if ((TotalRect.left < e.TerWinRect.left))
                {
                    if ((TotalRect.top < TotalRect.bottom))
                    {
                        r = TotalRect;
                        r.right = e.TerWinRect.left;
                        this.ExtTextOut(e.TerGr, 0, 0, ETO_OPAQUE, r, null, 0, null);
                    }
                }
                if ((TotalRect.right > e.TerWinRect.right))
                {
                    if ((TotalRect.top < TotalRect.bottom))
                    {
                        r = TotalRect;
                        r.left = e.TerWinRect.right;
                        this.ExtTextOut(e.TerGr, 0, 0, ETO_OPAQUE, r, null, 0, null);
                    }
                }
            }

            e.TerGr.Restore(save);
            e.RedrawBorder = false;
            return true;
        }
        /// <summary>
        /// Draws a bevelled cell border and returns true; cells with flag 16 are skipped. The
        /// border bands are first cleared, then outer lines are drawn with a light pen on the top
        /// and left and a dark pen on the bottom and right. Inner lines use the opposite pens.
        /// `doneWhite` and `doneBlack` mark pens created here, so stock pens are never disposed.
        /// </summary>
        internal bool DrawHtmlCellBorder(Graphics gr, int CellId, int x1, int y1, int x2, int y2, int[] BorderWidth, bool screen)
        {
            Pen penBlack = Pens.Black;
            Pen penWhite = Pens.White;
            Color OldBkColor = Color.White;
            bool doneWhite = false;
            bool doneBlack = false;
            bool blackLine = true;
            RECT r;
            int i;
            int k;
            int thickLeft;
            int thickRight;
            int thickTop;
            int thickBottom;
            bool isFirstRow = false;
            bool isLastRow = false;
            bool NoLeft = false;
            bool NoRight = false;
            // Frames from `FirstPage2Frame` onward belong to the page after `FirstFramePage`.
            int LastPage = e.CurFrame >= e.FirstPage2Frame ? e.FirstFramePage + 1 : e.FirstFramePage;
            if (this.True(e.cell[CellId].flags & 16))
            {
                return true;
            }
            int drawThick;
            // On screen the lines are one pixel wide. For print they are 15 twips in device units.
            // Outer lines sit 3 line widths (`blackInc`) from the inner ones, and side lines start
            // 2 widths (`greyInc`) above.
            if (screen)
            {
                drawThick = 1;
            }
            else
            {
                drawThick = this.TwipsToUnitX(15);
                penBlack = new Pen(Color.Black);
                penWhite = new Pen(ToColor(0x3F3F3F), drawThick);
                doneWhite = doneBlack = true;
            }
            int greyInc = 2 * drawThick;
            int blackInc = 3 * drawThick;
            // Rows split across pages skip the top band and top line when continued from the
            // previous page, and the bottom ones when continued on the next page.
            bool hasFirstCellOnPrevPage = this.IsPartRow(true, e.cell[CellId].row, LastPage);
            bool hasFirstCellOnNextPage = this.IsPartRow(false, e.cell[CellId].row, LastPage);
            // In read-only mode, when the frame's first line is a one-character section line and
            // the row is not continued from the previous page, the inner lines are left out.
            if (e.TerArg.ReadOnly)
            {
                int SectLine = e.frame[e.CurFrame].PageFirstLine;
                if (this.True(e.text[SectLine].tabw) && this.True(e.text[SectLine].tabw.type & tc.PM_USESECT) && e.text[SectLine].len == 1 && !hasFirstCellOnPrevPage)
                {
                    blackLine = false;
                }
            }
            // `BorderWidth` is read as [0] top, [1] bottom, [2] left and [3] right, in twips.
            if (screen)
            {
                thickLeft = this.TwipsToScrX((BorderWidth[2]));
                thickRight = this.TwipsToScrX((BorderWidth[3]));
                thickTop = this.TwipsToScrY((BorderWidth[0]));
                thickBottom = this.TwipsToScrY((BorderWidth[1]));
            }
            else
            {
                thickLeft = this.TwipsToUnitX((BorderWidth[2]));
                thickRight = this.TwipsToUnitX((BorderWidth[3]));
                thickTop = this.TwipsToUnitY((BorderWidth[0]));
                thickBottom = this.TwipsToUnitY((BorderWidth[1]));
            }
            // `NextRow` is followed RowSpan-1 times to reach the cell's last spanned row; for
            // example RowSpan 3 takes two steps. Running off the table (k <= 0) also counts as the
            // last row.
            k = e.cell[CellId].row;
            if (this.IsFirstTableRow(k))
            {
                isFirstRow = true;
            }
            for (i = e.cell[CellId].RowSpan; i > 1; i--)
            {
                if (k > 0)
                {
                    k = e.TableRow[k].NextRow;
                }
            }
            if (((k <= 0) || this.IsLastTableRow(k)))
            {
                isLastRow = true;
            }
            // A cell with no previous or next cell lies on the outer left or right edge of its
            // row.
            if ((e.cell[CellId].PrevCell <= 0))
            {
                NoLeft = true;
            }
            if ((e.cell[CellId].NextCell <= 0))
            {
                NoRight = true;
            }
            // On screen the bands are erased with the page color and the old background color is
            // restored afterwards; in print the current background color is used.
            if (screen)
            {
                OldBkColor = this.SetBkColor(gr, this.PageColor());
            }
            SetRect(out r, x1, y1, x2, (y1 + thickTop));
            if (!hasFirstCellOnPrevPage)
            {
                ExtTextOut(gr, 0, 0, ETO_OPAQUE, r, null, 0, null);
            }
            SetRect(out r, x1, (y2 - thickBottom), x2, y2);
            if (!hasFirstCellOnNextPage)
            {
                ExtTextOut(gr, 0, 0, ETO_OPAQUE, r, null, 0, null);
            }
            SetRect(out r, x1, y1, (x1 + thickLeft), y2);
            ExtTextOut(gr, 0, 0, ETO_OPAQUE, r, null, 0, null);
            SetRect(out r, (x2 - thickRight), y1, x2, y2);
            ExtTextOut(gr, 0, 0, ETO_OPAQUE, r, null, 0, null);
            if (screen)
            {
                SetBkColor(gr, OldBkColor);
            }
            // An explicit cell border color replaces both pens. On a white screen page, automatic
            // color switches the light pen to a light grey.
            if (e.cell[CellId].BorderColor[0] != tc.CLR_AUTO)
            {
                if (doneWhite)
                {
                    penWhite.Dispose();
                }
                if (doneBlack)
                {
                    penBlack.Dispose();
                }
                doneWhite = doneBlack = false;
                penWhite = new Pen(e.cell[CellId].BorderColor[0]);
                penBlack = new Pen(e.cell[CellId].BorderColor[0]);
                doneWhite = doneBlack = true;
            }
            else
            {
                if (((screen == true) && (this.PageColor() == Color.White)))
                {
                    if (doneWhite)
                    {
                        penWhite.Dispose();
                    }
                    if (doneBlack)
                    {
                        penBlack.Dispose();
                    }
                    doneWhite = doneBlack = false;
                    penWhite = new Pen(ToColor(0xAFAFAF));
                    doneWhite = true;
                }
            }
            // Each outer line pulls the drawing rectangle inward so the inner lines fall inside
            // it. Example: on screen `blackInc` is 3, so the inner top line sits 3 pixels below
            // the outer one.
            if (isFirstRow)
            {
                this.DrawShadowLine(gr, x1, y1, (x2 - drawThick), y1, penWhite, null);
                y1 += blackInc;
            }
            if (isLastRow)
            {
                this.DrawShadowLine(gr, x1, (y2 - drawThick), (x2 - drawThick), (y2 - drawThick), penBlack, null);
                y2 = (y2 - drawThick);
            }
            if (NoLeft)
            {
                this.DrawShadowLine(gr, x1, (y1 - greyInc), x1, y2, penWhite, null);
                x1 += blackInc;
            }
            if (NoRight)
            {
                this.DrawShadowLine(gr, (x2 - drawThick), (y1 - greyInc), (x2 - drawThick), y2, penBlack, null);
                x2 = (x2 - drawThick);
            }
            // Inner lines use the dark pen on the top and left and the light pen on the bottom and
            // right, reversing the outer edges. The top and bottom lines are skipped at page
            // continuations, as in the band fill.
            if (blackLine)
            {
                if (!hasFirstCellOnPrevPage)
                {
                    this.DrawShadowLine(gr, x1, y1, (x2 - blackInc), y1, penBlack, null);
                }
                this.DrawShadowLine(gr, x1, y1, x1, (y2 - blackInc), penBlack, null);
                if (!hasFirstCellOnNextPage)
                {
                    this.DrawShadowLine(gr, (x1 + drawThick), (y2 - blackInc), (x2 - blackInc), (y2 - blackInc), penWhite, null);
                }
                this.DrawShadowLine(gr, (x2 - blackInc), (y1 + drawThick), (x2 - blackInc), (y2 - blackInc), penWhite, null);
            }
            if (doneWhite)
            {
                penWhite.Dispose();
            }
            if (doneBlack)
            {
                penBlack.Dispose();
            }
            if (!screen)
            {
                penBlack.Dispose();
                penWhite.Dispose();
            }
            return true;
        }
        /// <summary>
        /// Draws one frame or cell edge and returns true. `border` 1 and 2 are horizontal edges (1
        /// grows down from y1, 2 up from it); 4 and 8 are vertical (4 grows right from x1, 8 left
        /// from it). A positive `thickness` is in twips and is converted to pixels before drawing.
        /// A zero thickness draws a dotted line instead.
        /// </summary>
        internal bool DrawFrameBorder(Graphics gr, int x1, int y1, int x2, int y2, int thickness, int border)
        {
            RECT r = new RECT();
            int ParaFrameId;
            Color TextColor = Color.Black;
            Pen BorderPen;
            int CellId = e.frame[e.CurFrame].CellId;
            int LastPage = e.CurFrame >= e.FirstPage2Frame ? e.FirstFramePage + 1 : e.FirstFramePage;
            bool save = e.ScrRtl;
            // A cell with CellAux flag 16 has its edge skipped only when every cell in its row has
            // that flag.
            if ((CellId > 0) && this.True(e.CellAux[CellId].flags & 16))
            {
                bool hide = true;
                int row = e.cell[CellId].row;
                int cp = e.TableRow[row].FirstCell;
                while (cp > 0)
                {
                    if (this.False(e.CellAux[cp].flags & 16))
                    {
                        hide = false;
                    }
                    cp = e.cell[cp].NextCell;
                }
                if (hide)
                {
                    return true;
                }
            }
            // Conversion uses the Y scale for horizontal lines (y1 == y2) and the X scale
            // otherwise. Outside a cell, a nonzero width that rounds to 0 becomes 1 pixel. Edges 1
            // and 4 of a cell get the full width, at least 1.
            if ((thickness > 0))
            {
                int save_thickness = thickness;
                if ((CellId == 0))
                {
                    if ((y1 == y2))
                    {
                        thickness = this.TwipsToScrY(thickness);
                    }
                    else
                    {
                        thickness = this.TwipsToScrX(thickness);
                    }
                    if ((thickness == 0))
                    {
                        if ((save_thickness > 0))
                        {
                            thickness = 1;
                        }
                    }
                }
                else
                {
                    if ((((border == 1) || (border == 4))))
                    {
                        bool skip = true;
                        if ((border == 1) || skip)
                        {
                            if ((y1 == y2))
                            {
                                thickness = this.TwipsToScrY(thickness);
                            }
                            else
                            {
                                thickness = this.TwipsToScrX(thickness);
                            }
                            if ((thickness <= 0))
                            {
                                thickness = 1;
                            }
                        }
                        else
                        {
                            int thick1 = this.TwipsToScrX(thickness);
                            if ((thick1 <= 0))
                            {
                                thick1 = 1;
                            }
                            thickness = (this.TwipsToScrX(thickness) - thick1);
                        }
                    }
                    else
                    {
                        // Edge 8 gets the full width only for the last cell in its row, or always
                        // in right-to-left mode, where the last cell's width is halved first.
                        // Other edges get the full width when GetBorderCell returns 0 or less.
                        bool checkCell;
                        if ((border == 8))
                        {
                            int nextCell = e.cell[CellId].NextCell;
                            checkCell = (nextCell <= 0);
                            if (e.ScrRtl)
                            {
                                checkCell = true;
                                if (e.cell[CellId].NextCell <= 0)
                                {
                                    thickness = thickness / 2;
                                }
                            }
                        }
                        else
                        {
                            checkCell = (this.GetBorderCell(CellId, LastPage, true) <= 0);
                        }
                        if ((checkCell))
                        {
                            if ((y1 == y2))
                            {
                                thickness = this.TwipsToScrY(thickness);
                            }
                            else
                            {
                                thickness = this.TwipsToScrX(thickness);
                            }
                            if ((thickness <= 0))
                            {
                                thickness = 1;
                            }
                        }
                        else
                        {
                            // A shared edge draws the double-width conversion minus the
                            // single-width one. Example: if one width converts to 1 pixel and
                            // double to 3, this edge gets 2.
                            int thick1;
                            if ((y1 == y2))
                            {
                                thick1 = this.TwipsToScrY(thickness);
                            }
                            else
                            {
                                thick1 = this.TwipsToScrX(thickness);
                            }
                            if ((thick1 <= 0))
                            {
                                thick1 = 1;
                            }
                            if ((y1 == y2))
                            {
                                thickness = (this.TwipsToScrY((2 * thickness)) - thick1);
                            }
                            else
                            {
                                thickness = (this.TwipsToScrX((2 * thickness)) - thick1);
                            }
                        }
                    }
                }
                // A conversion that ends at zero or below draws nothing.
                if ((thickness <= 0))
                {
                    return true;
                }
            }
            // Zero thickness draws a dotted line, but only when the frame has this edge bit and
            // the cell does not. In frames with flag 131072, edges 4 and 8 are swapped first.
            if ((thickness == 0))
            {
                if ((this.True(e.frame[e.CurFrame].flags & 131072)))
                {
                    if ((border == 4))
                    {
                        border = 8;
                    }
                    else if ((border == 8))
                    {
                        border = 4;
                    }
                }
                if ((this.False(e.frame[e.CurFrame].border & border)))
                {
                    return true;
                }
                if ((CellId > 0))
                {
                    if (this.True(e.cell[CellId].border & border))
                    {
                        return true;
                    }
                }
                // For a cell's top edge, any part already covered by the previous row's span is
                // skipped, unless the row starts a new page or continues across pages. Example:
                // previous row 100..400; edge 150..350 is skipped; edge 50..300 is cut to 50..100;
                // edges 50..90 or 50..450 stay whole.
                if ((CellId > 0) && (border == 1))
                {
                    int currRow = e.cell[CellId].row;
                    int prevRow = e.TableRow[currRow].PrevRow;
                    if (prevRow >= 0)
                    {
                        bool cont = false;
                        if (e.TableAux[prevRow].LastPage != e.TableAux[currRow].FirstPage)
                        {
                            cont = true;
                        }
                        if (!cont && e.TableAux[currRow].LastPage == LastPage && e.TableAux[currRow].LastPage != e.TableAux[currRow].FirstPage)
                        {
                            cont = true;
                        }
                        if ((!cont))
                        {
                            int prevBegX = this.UnitToScrX(e.TableAux[prevRow].FrmBegX);
                            int prevEndX = this.UnitToScrX(e.TableAux[prevRow].FrmEndX);
                            if (x1 >= prevBegX && x2 <= prevEndX)
                            {
                                return true;
                            }
                            bool overlap = x1 < prevBegX && x2 > prevEndX;
                            if (!overlap && x1 < prevBegX && x2 <= prevBegX)
                            {
                                overlap = true;
                            }
                            if (!overlap && x2 > prevEndX && x1 >= prevEndX)
                            {
                                overlap = true;
                            }
                            if (!overlap)
                            {
                                if (x1 < prevBegX)
                                {
                                    x2 = prevBegX;
                                }
                                if (x2 > prevEndX)
                                {
                                    x1 = prevEndX;
                                }
                            }
                        }
                    }
                }
                // In a frame with flag 131072, a right edge given as x1 = x2 = -1 is drawn at 0.
                if (this.True(e.frame[e.CurFrame].flags & 131072) && border == 8 && x1 == -1 && x2 == -1)
                {
                    x1 = x2 = 0;
                }
                if (e.FullCellHilight)
                {
                    return DrawDottedLine(gr, x1, y1, x2, y2, Color.White);
                }
                else
                {
                    return DrawDottedLine(gr, x1, y1, x2, y2, Color.Black);
                }
            }
            // The edge color comes from BorderColor index 0 to 3 for edges 1, 2, 4 and 8. A
            // paragraph frame with any bit of 131200 overrides it with its LineColor, and flag
            // 2048 draws a dotted line in that color.
            if ((border == 1))
            {
                TextColor = e.frame[e.CurFrame].BorderColor[0];
            }
            if ((border == 2))
            {
                TextColor = e.frame[e.CurFrame].BorderColor[1];
            }
            if ((border == 4))
            {
                TextColor = e.frame[e.CurFrame].BorderColor[2];
            }
            if ((border == 8))
            {
                TextColor = e.frame[e.CurFrame].BorderColor[3];
            }
            ParaFrameId = e.frame[e.CurFrame].ParaFrameId;
            if (this.True(e.ParaFrame[ParaFrameId].flags & 131200))
            {
                TextColor = e.ParaFrame[ParaFrameId].LineColor;
            }
            if (((ParaFrameId > 0) && this.True(e.ParaFrame[ParaFrameId].flags & 2048)))
            {
                return DrawDottedLine(gr, x1, y1, x2, y2, TextColor);
            }
            // `ScrRtl` is cleared while drawing and restored from `save` before returning. All
            // earlier returns happen before the change, so they leave it untouched.
            e.ScrRtl = false;
            // One-pixel black lines use the stock pen; any other color gets a new pen that is
            // disposed after use.
            if ((thickness == 1))
            {
                if (e.FullCellHilight)
                {
                    this.DrawShadowLine(gr, x1, y1, x2, y2, Pens.White, null);
                }
                else
                {
                    if ((TextColor == Color.Black))
                    {
                        BorderPen = Pens.Black;
                    }
                    else
                    {
                        BorderPen = new Pen(TextColor, 1.0f);
                    }
                    this.DrawShadowLine(gr, x1, y1, x2, y2, BorderPen, null);
                    if ((TextColor != Color.Black))
                    {
                        BorderPen.Dispose();
                    }
                }
            }
            else
            {
                // Thicker edges are filled rectangles. Example: thickness 3 on edge 2 at y1 = 100
                // gives rows 98 to 100. ReleaseOpDC is called before the fill.
                if ((thickness > 1))
                {
                    if (border == 1 || border == 2)
                    {
                        if ((border == 1))
                        {
                            r.top = y1;
                        }
                        else
                        {
                            r.top = (y1 - thickness + 1);
                        }
                        r.bottom = (r.top + thickness);
                        r.left = x1;
                        r.right = x2;
                    }
                    else
                    {
                        if ((border == 4))
                        {
                            r.left = x1;
                        }
                        else
                        {
                            r.left = (x1 - thickness + 1);
                        }
                        r.right = (r.left + thickness);
                        r.top = y1;
                        r.bottom = y2;
                    }
                    this.ReleaseOpDC(gr, true);
                    if ((e.FullCellHilight))
                    {
                        this.OurFillRectangle(gr, tc.CLR_WHITE, r);
                    }
                    else
                    {
                        this.OurFillRectangle(gr, TextColor, r);
                    }
                }
            }
            e.ScrRtl = save;
            return true;
        }
    }
}
