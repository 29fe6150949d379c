using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CalvoTia.TE
{
    /// GDI-style drawing helpers on a Graphics (text colour, back colour, back mode, font, text output, primitives) and RECT conversions.
    internal partial class COp
    {
        //---------------------------------------------------------------------------
        // RECT conversions
        //---------------------------------------------------------------------------

        /*****************************************************************************
            SetRect:
            Fill a RECT from its four sides.
        ******************************************************************************/
        internal void SetRect(out RECT rect, int left, int top, int right, int bottom)
        {
            rect.left = left;
            rect.top = top;
            rect.right = right;
            rect.bottom = bottom;
        }

        /*****************************************************************************
            ToRect:
            The RECT of a Rectangle (right and bottom exclusive).
        ******************************************************************************/
        internal RECT ToRect(Rectangle rectangle)
        {
            RECT rect;
            SetRect(out rect, rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom);
            return rect;
        }

        /*****************************************************************************
            ToRectangle:
            The Rectangle of a RECT (right and bottom exclusive).
        ******************************************************************************/
        internal Rectangle ToRectangle(RECT rect)
        {
            return Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom);
        }

        //---------------------------------------------------------------------------
        // Device context state
        //---------------------------------------------------------------------------

        // The GDI state of a Graphics, kept per Graphics as GDI keeps it per device context: text colour,
        // back colour, back mode and selected font, with GDI's defaults until set.
        class DCState
        {
            internal Color TextColor = tc.CLR_BLACK;
            internal Color BkColor = tc.CLR_WHITE;
            internal int BkMode = OPAQUE;
            internal Font font;             // null: the default font (e.TerFont[0])
        }

        // How text output places the glyphs of a font: ascent and descent in pixels (rounded from the
        // cell ascent and descent, as CreateOneFont measures the fonts of the table), the distance from
        // the y given to DrawString down to the base line it draws on, how many pixels right of a glyph's
        // outline an unscaled DrawString puts its ink (and so past the advance it is laid out with), and the
        // font without underline and strike-through that TerTextOut draws its runs with (it draws those
        // lines itself).
        class FontMetrics
        {
            internal int ascent;
            internal int descent;
            internal int DrawBase;
            internal int DrawLeft;
            internal Font PlainFont;
        }

        // The state of each Graphics and the metrics of each font, dropped with their Graphics or font.
        static readonly ConditionalWeakTable<Graphics, DCState> DCStates = new ConditionalWeakTable<Graphics, DCState>();
        static readonly ConditionalWeakTable<Font, FontMetrics> FontMetricsTable = new ConditionalWeakTable<Font, FontMetrics>();

        // String formats of the text output (typographic: no padding, trailing spaces counted; and right to left).
        [ThreadStatic] static StringFormat TextFormat;
        [ThreadStatic] static StringFormat RtlTextFormat;

        /*****************************************************************************
            GetDCState:
            The GDI state of a Graphics (made with GDI's defaults on first use).
        ******************************************************************************/
        DCState GetDCState(Graphics gr)
        {
            // Each Graphics gets one state, made on its first use and dropped when the Graphics is
            // collected.
            return DCStates.GetValue(gr, delegate (Graphics g) { return new DCState(); });
        }

        /*****************************************************************************
            SetTextColor:
            Set the text colour of a Graphics; returns the previous one.
        ******************************************************************************/
        internal Color SetTextColor(Graphics gr, Color color)
        {
            DCState dc;
            Color old;

            // Without a Graphics nothing is stored, and GDI's default is returned as the previous
            // colour.
            if (gr == null)
                return tc.CLR_BLACK;
            dc = GetDCState(gr);
            old = dc.TextColor;
            dc.TextColor = color;
            return old;
        }

        /*****************************************************************************
            SetBkColor:
            Set the back colour of a Graphics (opaque text, ETO_OPAQUE fills); returns the previous one.
        ******************************************************************************/
        internal Color SetBkColor(Graphics gr, Color color)
        {
            DCState dc;
            Color old;

            if (gr == null)
                return tc.CLR_WHITE;
            dc = GetDCState(gr);
            old = dc.BkColor;
            dc.BkColor = color;
            return old;
        }

        /*****************************************************************************
            SetBkMode:
            Set the back mode of a Graphics (1 transparent, 2 opaque); returns the previous one.
        ******************************************************************************/
        internal int SetBkMode(Graphics gr, int mode)
        {
            DCState dc;
            int old;

            if (gr == null)
                return OPAQUE;
            dc = GetDCState(gr);
            old = dc.BkMode;
            // Any other mode leaves the state as it was; the previous mode is still returned.
            if (mode == TRANSPARENT || mode == OPAQUE)
                dc.BkMode = mode;
            return old;
        }

        /*****************************************************************************
            OurSetFont:
            Select the font that text output on a Graphics uses; returns the previous one.
        ******************************************************************************/
        internal Font OurSetFont(Graphics gr, Font font)
        {
            DCState dc;
            Font old;

            if (gr == null)
                return null;
            dc = GetDCState(gr);
            old = dc.font;
            dc.font = font;
            return old;
        }

        /*****************************************************************************
            SelectedFont:
            The font selected into a Graphics (the default font when none is).
        ******************************************************************************/
        Font SelectedFont(DCState dc)
        {
            if (dc.font != null)
                return dc.font;
            // With no selected font, the first font of the table is used, then the system default.
            if (e.TotalFonts > 0 && e.TerFont[0].font != null)
                return e.TerFont[0].font;
            return SystemFonts.DefaultFont;
        }

        /*****************************************************************************
            GetOpDC:
            The device context of a Graphics held open for GDI drawing: none (Win32 opens no GDI
            device contexts and nothing opens one into e.OpGr[]), so IntPtr.Zero, and every
            drawing primitive takes its managed branch.
        ******************************************************************************/
        internal IntPtr GetOpDC(Graphics gr)
        {
            return IntPtr.Zero;
        }

        /*****************************************************************************
            ReleaseOpDC:
            Release the device context that GetOpDC opened for a Graphics (all: every open one);
            true when one was released: never, as GetOpDC opens none.
        ******************************************************************************/
        internal bool ReleaseOpDC(Graphics gr, bool all)
        {
            return false;
        }

        /*****************************************************************************
            ReleaseOpDC:
            Release the device context of a Graphics (ReleaseOpDC with all false).
        ******************************************************************************/
        internal bool ReleaseOpDC(Graphics gr)
        {
            return ReleaseOpDC(gr, false);
        }

        /*****************************************************************************
            OpDCIsOpen:
            True while GetOpDC holds a device context of a Graphics.
        ******************************************************************************/
        internal bool OpDCIsOpen(Graphics gr)
        {
            return GetOpDC(gr) != IntPtr.Zero;
        }

        //---------------------------------------------------------------------------
        // Text output and measurement
        //---------------------------------------------------------------------------

        /*****************************************************************************
            MakeTextFormats:
            Make this thread's string formats of the text output.
        ******************************************************************************/
        static void MakeTextFormats()
        {
            // The formats are per thread, as StringFormat objects are not shared between threads.
            // Both are made together, so RtlTextFormat is set whenever TextFormat is.
            if (TextFormat != null)
                return;
            TextFormat = (StringFormat)StringFormat.GenericTypographic.Clone();
            // NoWrap and NoClip keep a run on one line and unclipped by its layout box; removing
            // LineLimit lets a partly fitting line still show.
            TextFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
            TextFormat.FormatFlags &= ~StringFormatFlags.LineLimit;
            RtlTextFormat = (StringFormat)TextFormat.Clone();
            RtlTextFormat.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
        }

        /*****************************************************************************
            GetFontMetrics:
            How text output places the glyphs of a font (measured once per font).
        ******************************************************************************/
        static FontMetrics GetFontMetrics(Graphics gr, Font font)
        {
            // Metrics are measured with the Graphics of the first call for a font, and every later
            // call reuses them, even on a Graphics of another resolution. Fonts are keyed by
            // reference, so an equal but separate Font object is measured again.
            return FontMetricsTable.GetValue(font, delegate (Font f) { return MeasureFontMetrics(gr, f); });
        }

        /*****************************************************************************
            MeasureFontMetrics:
            Measure how text output places the glyphs of a font.
        ******************************************************************************/
        static FontMetrics MeasureFontMetrics(Graphics gr, Font font)
        {
            FontMetrics fm = new FontMetrics();
            FontFamily family = font.FontFamily;
            FontStyle plain;
            float em, size;

            size = EmPixels(gr, font);
            em = family.GetEmHeight(font.Style);
            if (em > 0)
            {
                // Cell ascent and descent are in design units and are scaled by em pixels over em
                // height. Ascent is at least 1 and descent at least 0.
                fm.ascent = Math.Max(1, (int)Math.Round(family.GetCellAscent(font.Style) * size / em));
                fm.descent = Math.Max(0, (int)Math.Round(family.GetCellDescent(font.Style) * size / em));
            }
            else
            {
                // Without an em height, the em is split 80/20; for example, 16 pixels give ascent
                // 13 and descent 3.
                fm.ascent = Math.Max(1, (int)Math.Round(size * 0.8f));
                fm.descent = Math.Max(0, (int)Math.Round(size * 0.2f));
            }

            plain = font.Style & ~(FontStyle.Underline | FontStyle.Strikeout);
            // With no underline or strike-through the font is its own plain font. Otherwise a new
            // Font is made, and it lives as long as the table's entry for the font.
            fm.PlainFont = (plain == font.Style) ? font : new Font(font.FontFamily, font.Size, plain, font.Unit);
            fm.DrawBase = MeasureDrawBase(fm.PlainFont, size, out fm.DrawLeft);
            // When nothing could be drawn, the base line is assumed at the ascent, so text is
            // drawn at the y given.
            if (fm.DrawBase < 0)
                fm.DrawBase = fm.ascent;
            return fm;
        }

        /*****************************************************************************
            EmPixels:
            The em size of a font in pixels on a Graphics.
        ******************************************************************************/
        static float EmPixels(Graphics gr, Font font)
        {
            if (font.Unit == GraphicsUnit.Pixel)
                return font.Size;
            // Points become pixels at the Graphics' vertical resolution, or 96 without one. For
            // example, 12 pt at 96 dpi is 16 pixels.
            return font.SizeInPoints * ((gr != null) ? gr.DpiY : 96f) / 72f;
        }

        /*****************************************************************************
            MeasureDrawBase:
            How far below the y given to DrawString the base line of a font falls, in pixels: the
            row under the lowest ink of an "H" drawn at a known y; -1 when nothing is drawn. Left:
            how far right of its outline's first pixel column the ink of that "H" starts (0 at least).
        ******************************************************************************/
        static int MeasureDrawBase(Font font, float size, out int left)
        {
            int top, width, height, x, y;
            int[] pixels;
            RectangleF outline;

            MakeTextFormats();
            // The "H" is drawn at y = top, leaving about an em plus 4 pixels of room above it, and
            // the bitmap is three tops high so ink below the base line is not cut off. For
            // example, size 16 gives top 20 and a 40 x 60 bitmap.
            top = (int)Math.Ceiling(size) + 4;
            width = 2 * top;
            height = 3 * top;

            using (Bitmap bm = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(bm))
                {
                    g.Clear(Color.White);
                    g.DrawString("H", font, Brushes.Black, 4, top, TextFormat);
                }
                using (GraphicsPath path = new GraphicsPath())
                {
                    path.AddString("H", font.FontFamily, (int)font.Style, size, new PointF(4, top), TextFormat);
                    outline = path.GetBounds();
                }

                BitmapData data = bm.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                pixels = new int[width * height];
                for (y = 0; y < height; y++)
                    Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * width, width);
                bm.UnlockBits(data);
            }

            // the first column with any ink, against the outline's first column
            left = -1;
            for (x = 0; x < pixels.Length && outline.Width > 0; x++)
            {
                // (pixel >> 16) & 0xFF is the red byte of an ARGB pixel, and black on white leaves
                // all three channels alike. The loose 250 threshold catches faint antialiased
                // edges. x % width turns the flat index into a column, so the whole bitmap is
                // scanned for the leftmost inked column.
                if (((pixels[x] >> 16) & 0xFF) < 250 && (left < 0 || x % width < left))
                    left = x % width;
            }
            // The ink column is taken against the outline's first whole column. For example, ink
            // at column 6 and an outline starting at 4.3 give 2. With no ink, or an empty outline
            // (the loop above does not run), left is 0.
            left = (left < 0) ? 0 : Math.Max(0, left - (int)Math.Floor(outline.Left));

            for (y = height - 1; y >= 0; y--)
            {
                for (x = 0; x < width; x++)
                {
                    // The lowest row holding a pixel darker than mid grey is the bottom of the
                    // "H"'s ink, which sits on the base line. The row under it, less top, is the
                    // drop from DrawString's y to the base line. For example, top 20 and ink
                    // ending on row 35 give 16.
                    if (((pixels[y * width + x] >> 16) & 0xFF) < 128)
                        return y + 1 - top;
                }
            }
            return -1;
        }

        /*****************************************************************************
            MeasureText:
            The width in pixels of a string drawn in a font as ExtTextOut draws it without widths.
        ******************************************************************************/
        static int MeasureText(Graphics gr, Font font, string text)
        {
            MakeTextFormats();
            // Without a Graphics the run is measured on a temporary 1 x 1 bitmap, at that bitmap's
            // resolution.
            if (text.Length == 0)
                return 0;
            if (gr == null)
            {
                using (Bitmap bm = new Bitmap(1, 1))
                using (Graphics g = Graphics.FromImage(bm))
                    return (int)Math.Round(g.MeasureString(text, font, PointF.Empty, TextFormat).Width);
            }
            return (int)Math.Round(gr.MeasureString(text, font, PointF.Empty, TextFormat).Width);
        }

        /*****************************************************************************
            ExtTextOut:
            Draw text with the current font and colours, the top of its character cell at y (TA_TOP),
            as GDI does: options ETO_OPAQUE (2) fills the rectangle with the back colour, ETO_CLIPPED (4)
            clips the text to it, ETO_RTLREADING (128) lays the text out right to left; the opaque
            back mode fills the text's cell; dx[i] is the advance of character i in pixels (null: the
            font's own advances). Control characters take their advance without a glyph.
        ******************************************************************************/
        internal int ExtTextOut(Graphics gr, int x, int y, int options, RECT rect, char[] text, int count, int[] dx)
        {
            DCState dc;
            Font font;
            FontMetrics fm;
            GraphicsState state;
            Rectangle box = ToRectangle(rect);
            bool rtl = True(options & ETO_RTLREADING);
            int i, width, pos, w, DrawX, DrawY;
            float[] elements;
            string s;

            if (gr == null)
                return 0;
            dc = GetDCState(gr);

            // The rectangle is filled before the text checks, so a call with no text still erases
            // it, which TerTextOut relies on.
            if (True(options & ETO_OPAQUE) && box.Width > 0 && box.Height > 0)
            {
                using (SolidBrush brush = new SolidBrush(dc.BkColor))
                    gr.FillRectangle(brush, box);
            }

            if (text == null || count <= 0)
                return 1;
            if (count > text.Length)
                count = text.Length;
            // Widths shorter than the run are ignored, and the font's own advances are used
            // instead of reading past dx.
            if (dx != null && dx.Length < count)
                dx = null;

            MakeTextFormats();
            font = SelectedFont(dc);
            fm = GetFontMetrics(gr, font);
            s = new string(text, 0, count);
            width = 0;
            if (dx != null)
            {
                for (i = 0; i < count; i++)
                    width += dx[i];
            }
            else
                width = MeasureText(gr, font, s);

            // Save and Restore undo the clip of ETO_CLIPPED, so it does not outlive this call.
            state = gr.Save();
            if (True(options & ETO_CLIPPED))
                gr.IntersectClip(box);

            // The opaque back mode fills only the text's cell (width x ascent + descent from x,
            // y), apart from any ETO_OPAQUE rectangle.
            if (dc.BkMode == OPAQUE && width > 0)
            {
                using (SolidBrush brush = new SolidBrush(dc.BkColor))
                    gr.FillRectangle(brush, x, y, width, fm.ascent + fm.descent);
            }

            // This shifts the draw so the base line lands at y + ascent, as GDI's TA_TOP places
            // it. For example, y 100, ascent 15 and DrawBase 18 draw at 97. When DrawBase fell
            // back to ascent, DrawY is y.
            DrawY = y + fm.ascent - fm.DrawBase;
            using (Matrix m = gr.Transform)     // scaled (as in preview), DrawString puts the ink on the outline
            {
                elements = m.Elements;
                // DrawLeft is taken off only when the transform has no scale on either axis; under
                // any scale x is used as given.
                DrawX = (elements[0] == 1 && elements[3] == 1) ? x - fm.DrawLeft : x;
            }
            using (SolidBrush brush = new SolidBrush(dc.TextColor))
            {
                if (dx == null)
                {
                    if (rtl)
                        gr.DrawString(s, font, brush, new RectangleF(DrawX, DrawY, width + 1, 2 * (fm.ascent + fm.descent)), RtlTextFormat);
                    else
                        gr.DrawString(s, font, brush, DrawX, DrawY, TextFormat);
                }
                else
                {
                    // each character at the advance given; right to left from the run's right end
                    pos = rtl ? DrawX + width : DrawX;
                    for (i = 0; i < count; i++)
                    {
                        w = dx[i];
                        // A surrogate pair is drawn as one string and takes the sum of both
                        // advances; i++ skips its second half.
                        if (char.IsHighSurrogate(text[i]) && i + 1 < count && char.IsLowSurrogate(text[i + 1]))
                        {
                            w += dx[i + 1];
                            if (rtl)
                                pos -= w;
                            gr.DrawString(s.Substring(i, 2), font, brush, pos, DrawY, TextFormat);
                            if (!rtl)
                                pos += w;
                            i++;
                            continue;
                        }
                        if (rtl)
                            pos -= w;
                        // Spaces and control characters get no glyph, but their advance still
                        // moves pos.
                        if (text[i] > ' ')
                            gr.DrawString(s.Substring(i, 1), font, brush, pos, DrawY, TextFormat);
                        if (!rtl)
                            pos += w;
                    }
                }
            }

            gr.Restore(state);
            return 1;
        }

        /*****************************************************************************
            ExtTextOut:
            Draw text without a rectangle (ExtTextOut with an empty rectangle).
        ******************************************************************************/
        internal int ExtTextOut(Graphics gr, int x, int y, int options, char[] text, int count, int[] dx)
        {
            // The all-zero rectangle is empty, so ETO_OPAQUE fills nothing here and ETO_CLIPPED
            // clips all the text away.
            return ExtTextOut(gr, x, y, options, new RECT(), text, count, dx);
        }

        /*****************************************************************************
            TextOut:
            Draw the first characters of a string with the current font and colours.
        ******************************************************************************/
        internal bool TextOut(Graphics gr, int x, int y, string text, int count)
        {
            if (text == null)
                return false;
            // A negative count draws nothing and still returns true; only a null string or
            // Graphics gives false.
            return ExtTextOut(gr, x, y, 0, new RECT(), text.ToCharArray(), Math.Min(count, text.Length), null) != 0;
        }

        /*****************************************************************************
            TerTextOut:
            Draw a run of document text with the current font (e.CurFmtId, selected by SetFont) and
            colours, the top of its character cell at y, each character at the pixel width given
            (the widths of LwrCharWidth that WordWrap laid the line out with), clipped to rect (the
            run's part of the row). The rectangle is first erased: the background picture is put
            back where the back colour is the page's, else the back colour fills it unless the text
            is transparent (e.ParaFrameSpace: the room of a paragraph frame, erased with the page
            colour). With no text only the rectangle is erased. Underline (single, double), strike-
            through, character boxes and the paragraph border of the row are drawn on the run; the
            rectangle goes into the dirty rectangle (TextSegmentExists). RTL segments and rotated
            frames go through OurExtTextOut. TerOpFlags 32: clear the background even when the text
            is transparent (TerFlags2 & 32); TerOpFlags 0x20000000: the rectangle is the rest of a
            line (ClearEOL): no mirroring, no border. BaseHeight, the row's ascent, is not needed: y
            is already the cell top of the run's own font.
        ******************************************************************************/
        internal bool TerTextOut(Graphics gr, int x, int y, RECT rect, char[] text, int count, ushort[] widths, int BaseHeight)
        {
            int options = ETO_CLIPPED, font = e.CurFmtId, i, width = 0, SaveBkMode = 0;
            bool ToEOL = True(e.TerOpFlags & 0x20000000), BkPict, clear;
            Color SaveBkColor = tc.CLR_WHITE;
            Font SaveFont = null;
            DCState dc;
            int[] dx = null;
            tc.StrFont f;

            if (gr == null)
                return false;
            if (text == null || count < 0)
                count = 0;
            if (text != null && count > text.Length)
                count = text.Length;
            // An out-of-range format id falls back to font 0.
            if (font < 0 || font >= e.TotalFonts)
                font = 0;
            f = e.TerFont[font];
            dc = GetDCState(gr);

            // the rectangle: dirty, and erased
            e.draw.TextSegmentExists(x, y, rect);
            clear = rect.right > rect.left && rect.bottom > rect.top;
            BkPict = clear && e.BkPictId > 0 && e.BkPictBM != null && !e.ParaFrameSpace && IsSameColor(dc.BkColor, PageColor());
            if (BkPict)
            {
                // On the back buffer the background picture is not drawn here.
                if (gr != e.BufGr)
                    e.draw.DrawBkPictRect(rect, gr);
            }
            else if (clear && (!e.transparent || (True(e.TerOpFlags & 32) && True(e.TerFlags2 & 32) && gr != e.BufGr)))
            {
                options |= ETO_OPAQUE;
                // The page colour is lent as back colour here. The same condition at the restore
                // below puts the old one back, as ETO_OPAQUE is set only in this branch.
                if (e.ParaFrameSpace || e.transparent)
                    SaveBkColor = SetBkColor(gr, PageColor());
            }

            if (count > 0 && !HiddenText(font) && False(f.style & tc.WF_PICT_OBJ))
            {
                // Given widths shorter than the run are not used; the run is measured and drawn
                // with the font's own advances.
                if (widths != null && widths.Length >= count)
                {
                    dx = new int[count];
                    for (i = 0; i < count; i++)
                        width += dx[i] = widths[i];
                }
                else
                {
                    width = MeasureText(gr, SelectedFont(dc), new string(text, 0, count));
                }

                // the run, with the font's underline and strike-through left to the lines below
                SaveFont = OurSetFont(gr, GetFontMetrics(gr, SelectedFont(dc)).PlainFont);
                // Over the background picture the text is drawn transparent so the picture stays
                // under the glyphs; the back mode is set back after.
                if (BkPict)
                    SaveBkMode = SetBkMode(gr, TRANSPARENT);
                e.draw.OurExtTextOut(gr, x, y, options, rect, text, count, dx);
                if (BkPict)
                    SetBkMode(gr, SaveBkMode);
                OurSetFont(gr, SaveFont);

                TextDecorations(gr, f, x, y, width, rect);
                // Only an italic run leaves its font index in e.OverhangFont; any other run clears
                // it to -1.
                e.OverhangFont = True(f.style & tc.STYLE_ITALIC) ? font : -1;
            }
            else if (True(options & ETO_OPAQUE))
            {
                // A rest-of-line erase goes straight to ExtTextOut rather than OurExtTextOut, so
                // it is not mirrored.
                if (ToEOL)
                    ExtTextOut(gr, x, y, ETO_OPAQUE, rect, null, 0, null);
                else
                    e.draw.OurExtTextOut(gr, x, y, ETO_OPAQUE, rect, null, 0, null);
            }

            if (True(options & ETO_OPAQUE) && (e.ParaFrameSpace || e.transparent))
                SetBkColor(gr, SaveBkColor);

            if (!ToEOL && clear && True(e.TextBorder & PARA_BOX))
                e.draw.DrawParaBorder(gr, rect, true);
            return true;
        }

        /*****************************************************************************
            TerTextOut:
            Draw a run of document text (TerTextOut with base height 0).
        ******************************************************************************/
        internal bool TerTextOut(Graphics gr, int x, int y, RECT rect, char[] text, int count, ushort[] widths)
        {
            return TerTextOut(gr, x, y, rect, text, count, widths, 0);
        }

        /*****************************************************************************
            TextDecorations:
            Draw the lines of a run of text of a font (width pixels from x, its cell top at y, within
            rect): underline (STYLE_ULINE) under the base line in the underline colour (automatic: the
            text colour), a second one below it for double underline (STYLE_ULINED), strike-through
            (STYLE_STRIKE) in the text colour, and the sides of character boxes (e.CharBoxLeft/Right).
        ******************************************************************************/
        void TextDecorations(Graphics gr, tc.StrFont f, int x, int y, int width, RECT rect)
        {
            Color TextColor = GetDCState(gr).TextColor, LineColor;
            // Lines are clamped to the rectangle, and none is drawn when nothing of the run lies
            // within it.
            int x1 = Math.Max(x, rect.left), x2 = Math.Min(x + width, rect.right), em, thick, ly;

            em = (f.font != null) ? (int)Math.Round(EmPixels(gr, f.font)) : f.BaseHeight;
            // Line thickness is 7.3% of the em, at least 1 pixel: em 16 gives 1, em 30 gives 2.
            thick = Math.Max(1, (int)Math.Round(em * 0.073));

            if (x2 > x1 && True(f.style & (tc.STYLE_ULINE | tc.STYLE_ULINED)))
            {
                // A fully transparent underline colour, or the automatic one, means the text
                // colour.
                LineColor = (f.UlineColor.A == 0 || IsSameColor(f.UlineColor, tc.CLR_AUTO)) ? TextColor : f.UlineColor;
                using (Pen pen = new Pen(LineColor, thick))
                {
                    // The pen is centred on ly, so adding half its thickness puts the line's top
                    // edge one pixel under the base line. For example, y 100, BaseHeight 13 and
                    // thick 2 give ly 115.
                    ly = y + f.BaseHeight + 1 + thick / 2;
                    e.draw.DrawShadowLine(gr, x1, ly, x2, ly, pen, null);
                    if (True(f.style & tc.STYLE_ULINED))
                    {
                        ly += thick + TwipsToScrY(30);
                        e.draw.DrawShadowLine(gr, x1, ly, x2, ly, pen, null);
                    }
                }
            }

            if (x2 > x1 && True(f.style & tc.STYLE_STRIKE))
            {
                using (Pen pen = new Pen(TextColor, thick))
                {
                    // Strike-through sits 27% of the em above the base line: em 20 puts it 5
                    // pixels up.
                    ly = y + f.BaseHeight - em * 27 / 100;
                    e.draw.DrawShadowLine(gr, x1, ly, x2, ly, pen, null);
                }
            }

            if (e.CharBoxLeft || e.CharBoxRight)
            {
                using (Pen pen = new Pen(TextColor, 1))
                {
                    if (e.CharBoxLeft)
                        e.draw.DrawShadowLine(gr, rect.left, rect.top, rect.left, rect.bottom - 1, pen, null);
                    if (e.CharBoxRight)
                        e.draw.DrawShadowLine(gr, rect.right - 1, rect.top, rect.right - 1, rect.bottom - 1, pen, null);
                }
            }
        }

        /*****************************************************************************
            GetTextExtentPoint:
            The width and height of the first characters of a string in a font (the selected one when
            null), as ExtTextOut draws them without widths.
        ******************************************************************************/
        internal bool GetTextExtentPoint(Graphics gr, Font font, string text, int count, out SIZE size)
        {
            FontMetrics fm;

            size.cx = size.cy = 0;
            if (font == null)
                font = (gr != null) ? SelectedFont(GetDCState(gr)) : SelectedFont(new DCState());
            if (text == null)
                text = "";
            if (count > text.Length)
                count = text.Length;
            if (count < 0)
                count = 0;

            // With a null Graphics the metrics are made at 96 dpi.
            fm = GetFontMetrics(gr, font);
            size.cx = MeasureText(gr, font, text.Substring(0, count));
            size.cy = fm.ascent + fm.descent;
            return true;
        }

        /*****************************************************************************
            TerTextExtentX:
            The width of the first characters of a string in the selected font.
        ******************************************************************************/
        internal int TerTextExtentX(Graphics gr, string text, int count)
        {
            SIZE size;

            GetTextExtentPoint(gr, null, text, count, out size);
            return size.cx;
        }

        //---------------------------------------------------------------------------
        // Drawing primitives
        //---------------------------------------------------------------------------

        /*****************************************************************************
            SetPixel:
            Set one pixel: one device pixel, as GDI does, also where the Graphics is
            scaled down (print preview), which would shrink a 1 x 1 square to none.
        ******************************************************************************/
        internal bool SetPixel(Graphics gr, int x, int y, Color color)
        {
            PointF[] pt = { new PointF(x, y) };

            if (gr == null)
                return false;
            GraphicsState state = gr.Save();
            using (Matrix m = gr.Transform)
                m.TransformPoints(pt);
            // The point is mapped to device pixels and the transform dropped, so the 1 x 1 fill
            // covers one device pixel whatever the scale; Restore brings the transform back.
            gr.ResetTransform();
            using (SolidBrush brush = new SolidBrush(color))
                gr.FillRectangle(brush, pt[0].X, pt[0].Y, 1, 1);
            gr.Restore(state);
            return true;
        }

        /*****************************************************************************
            Polygon:
            Fill a polygon with a colour.
        ******************************************************************************/
        internal bool Polygon(Graphics gr, Color BrushColor, Point[] points)
        {
            // Fewer than three points draw nothing and return false.
            if (gr == null || points == null || points.Length < 3)
                return false;
            using (SolidBrush brush = new SolidBrush(BrushColor))
                gr.FillPolygon(brush, points);
            return true;
        }

        /*****************************************************************************
            Ellipse:
            Draw an ellipse in a rectangle, filled with a colour and/or outlined with a pen.
        ******************************************************************************/
        internal bool Ellipse(Graphics gr, bool fill, Color BrushColor, Pen pen, RECT rect)
        {
            if (gr == null)
                return false;
            if (fill)
            {
                using (SolidBrush brush = new SolidBrush(BrushColor))
                    gr.FillEllipse(brush, ToRectangle(rect));
            }
            if (pen != null)
                gr.DrawEllipse(pen, ToRectangle(rect));
            return true;
        }

        /*****************************************************************************
            FillRect:
            Fill a rectangle with a colour.
        ******************************************************************************/
        internal bool FillRect(Graphics gr, Color BrushColor, ref RECT rect)
        {
            if (gr == null)
                return false;
            using (SolidBrush brush = new SolidBrush(BrushColor))
                gr.FillRectangle(brush, ToRectangle(rect));
            return true;
        }

        /*****************************************************************************
            BitBlt:
            Copy a block of a bitmap to a Graphics (rop: SRCCOPY).
        ******************************************************************************/
        internal bool BitBlt(Graphics gr, int DestX, int DestY, int width, int height, Graphics SrcGr, Bitmap SrcBM, int SrcX, int SrcY, int rop)
        {
            // Whatever rop holds, the block is copied as is.
            if (gr == null || SrcBM == null || width <= 0 || height <= 0)
                return false;
            // Source and destination are the same size, so only the Graphics' transform scales the
            // copy.
            gr.DrawImage(SrcBM, new Rectangle(DestX, DestY, width, height), new Rectangle(SrcX, SrcY, width, height), GraphicsUnit.Pixel);
            return true;
        }

        /*****************************************************************************
            BitBlt:
            Copy a block of a device context to a Graphics (rop: SRCCOPY): a memory DC of Win32
            gives its bitmap; the background picture's DC (e.hBkPictDC, Win32's DC of e.BkPictGr)
            gives the background picture's bitmap (e.BkPictBM).
        ******************************************************************************/
        internal bool BitBlt(Graphics gr, int DestX, int DestY, int width, int height, IntPtr hSrcDC, int SrcX, int SrcY, int rop)
        {
            Bitmap SrcBM = Win32.GetDCBitmap(hSrcDC);

            // When no memory bitmap is found for the DC, the background picture's DC gives the
            // picture's bitmap.
            if (SrcBM == null && hSrcDC == e.hBkPictDC)
                SrcBM = e.BkPictBM;
            return BitBlt(gr, DestX, DestY, width, height, null, SrcBM, SrcX, SrcY, rop);
        }

        /*****************************************************************************
            DrawHlSegs:
            Draw the hilighted segments of e.HlSeg[] (document pixels) on a Graphics (the window's
            when null): inverted on the back buffer (e.BufGr, whose pixels can be read), on the window
            filled with the hilight colour, translucent so that the text shows through.
        ******************************************************************************/
        internal bool DrawHlSegs(Graphics gr)
        {
            int i;
            Rectangle rect;

            if (gr == null)
                gr = e.TerGr;
            if (gr == null)
                return false;

            // Alpha 96 of 255 keeps the text visible under the hilight.
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(96, SystemColors.Highlight)))
            {
                for (i = 0; i < e.TotalHlSegs && i < e.HlSeg.Length; i++)
                {
                    rect = new Rectangle(e.HlSeg[i].x, e.HlSeg[i].y, e.HlSeg[i].width, e.HlSeg[i].height);
                    if (rect.Width <= 0 || rect.Height <= 0)
                        continue;
                    if (gr == e.BufGr && e.BufBM != null)
                    {
                        // HlSeg is in document pixels and the bitmap starts at the window origin,
                        // hence the offset.
                        rect.Offset(-e.TerWinOrgX, -e.TerWinOrgY);
                        // Flush makes drawing still pending on the Graphics land in the bitmap
                        // before its pixels are read.
                        gr.Flush();
                        InvertBitmapRect(e.BufBM, rect);
                    }
                    else
                        gr.FillRectangle(brush, rect);
                }
            }
            return true;
        }

        /*****************************************************************************
            InvertBitmapRect:
            Invert the colours of a rectangle of a bitmap (pixels of the bitmap).
        ******************************************************************************/
        static void InvertBitmapRect(Bitmap bm, Rectangle rect)
        {
            BitmapData data;
            int[] row;
            int x, y;

            // The rectangle is cut to the bitmap, as LockBits takes only a rectangle inside it.
            rect.Intersect(new Rectangle(0, 0, bm.Width, bm.Height));
            if (rect.Width <= 0 || rect.Height <= 0)
                return;

            // Scan0 points at the rectangle's first pixel, so rows are read from there by Stride.
            data = bm.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            row = new int[rect.Width];
            for (y = 0; y < rect.Height; y++)
            {
                Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, rect.Width);
                for (x = 0; x < rect.Width; x++)
                    row[x] ^= 0x00FFFFFF;
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, rect.Width);
            }
            bm.UnlockBits(data);
        }
    }
}
