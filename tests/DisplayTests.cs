/*
 * Renders RTF documents in a shown Tern window and checks the pixels of a screenshot of it. Open
 * loads the RTF and shows the form, then each test takes a Shot and uses Find with a colour
 * predicate to locate what was painted. Each test then asserts positions and sizes that it derives
 * from twips at 96 pixels per inch, so 1440 twips make an inch of 96 pixels and 15 twips make one
 * pixel. Tests that change the document or mode after showing call Pump so the message loop
 * repaints before the next shot.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace CalvoTia.TE.Tests
{
    /// Jobs 3, 4, 5, 7 and 13: a Tern on a shown form paints its document, ruler and status line into its window,
    /// whose pixels are read back from the screen. Every window first shows the evaluation notice, which the
    /// test closes as a user does (its OK button).
    public class DisplayTests
    {
        /// A Tern on a shown form, loaded with RTF through InsertRtfBuf; the RTF's page (paper and margins)
        /// becomes the document's.
        private static TernWindow Open(string rtf)
        {
            // The form is built around a fresh Tern and stays hidden until the document is in, so
            // its first paint already has the loaded text.
            TernWindow w = new TernWindow(new Tern(), 480);
            w.ter.TerFlags3 |= 32768;
            // InsertRtfBuf at position 0, 0 returns true on success, so this assert fails the test
            // if the RTF is rejected.
            Assert.True(w.ter.InsertRtfBuf(rtf, 0, 0, false));
            w.Show();
            return w;
        }

        /// The bounding box of the pixels of an area that match; empty when none.
        internal static Rectangle Find(Bitmap bm, Rectangle area, Func<Color, bool> match)
        {
            // The sentinels mean right stays -1 when no pixel matches, and the return uses that to
            // choose Rectangle.Empty.
            int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
            // The area is clipped to the bitmap first, so callers may pass areas that reach past
            // an edge, such as a box 30 pixels above text near the top.
            area.Intersect(new Rectangle(0, 0, bm.Width, bm.Height));
            for (int y = area.Top; y < area.Bottom; y++)
            {
                for (int x = area.Left; x < area.Right; x++)
                {
                    if (!match(bm.GetPixel(x, y)))
                        continue;
                    left = Math.Min(left, x);
                    right = Math.Max(right, x);
                    top = Math.Min(top, y);
                    bottom = Math.Max(bottom, y);
                }
            }
            // FromLTRB takes exclusive right and bottom edges, hence the + 1: a single match at
            // (5, 7) gives a 1 x 1 rectangle at (5, 7).
            return right < 0 ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
        }

        /// <summary>
        /// The colour tests are loose ranges so anti-aliased edges of text in the colour table's
        /// colours still match; Red accepts 220, 0, 0 and Blue accepts 0, 0, 200.
        /// </summary>
        private static bool Red(Color c) { return c.R > 160 && c.G < 80 && c.B < 80; }
        private static bool Blue(Color c) { return c.B > 140 && c.R < 60 && c.G < 60; }
        /// <summary>
        /// Dark catches black text, borders and page box lines alike.
        /// </summary>
        private static bool Dark(Color c) { return c.R < 90 && c.G < 90 && c.B < 90; }
        private static bool White(Color c) { return c.R > 240 && c.G > 240 && c.B > 240; }
        /// <summary>
        /// Teal brackets 0, 160, 160, the fill used by TealShowsBehindTheText.
        /// </summary>
        private static bool Teal(Color c) { return c.R < 30 && c.G > 140 && c.G < 180 && c.B > 140 && c.B < 180; }

        private static Rectangle All(Bitmap bm) { return new Rectangle(0, 0, bm.Width, bm.Height); }

        /// Whether a pixel near a point (within 1 pixel) matches.
        private static bool Near(Bitmap bm, int x, int y, Func<Color, bool> match)
        {
            // A 3 x 3 square centred on the point lets a one-pixel line be found even when
            // rounding puts it one pixel off.
            return !Find(bm, new Rectangle(x - 1, y - 1, 3, 3), match).IsEmpty;
        }

        /// A small page (4 x 3 inches, half-inch margins: text 288 pixels wide) that fits the window; red, blue, orange.
        internal const string Page = @"{\rtf1\sectd\pgwsxn5760\pghsxn4320\marglsxn720\margrsxn720\margtsxn720\margbsxn720"
            + @"{\colortbl;\red220\green0\blue0;\red0\green0\blue200;\red255\green160\blue0;}\fs24 ";

        [Fact]
        public void ShowsARedBoldRunInRedOnItsLine()
        {
            // Colour index 1 of Page's table is red; \b makes the middle paragraph bold.
            using (TernWindow w = Open(Page + @"Black line one\par {\cf1\b Red bold run}\par Black line three\par}"))
            using (Bitmap bm = w.Shot())
            {
                Rectangle red = Find(bm, All(bm), Red);
                Assert.False(red.IsEmpty, "no red text");
                // The windows above and below start 4 pixels left of the red run, so glyphs of the
                // black lines that start a little further left are still inside.
                Rectangle above = Find(bm, new Rectangle(red.Left - 4, red.Top - 30, red.Width, 30), Dark);
                Rectangle below = Find(bm, new Rectangle(red.Left - 4, red.Bottom, red.Width, 30), Dark);
                Assert.False(above.IsEmpty || below.IsEmpty, "the red run is not between the lines around it");
                // The red line's left edge must be within 2 pixels of the line above, so all three
                // lines start at the same margin.
                Assert.InRange(red.Left - above.Left, -2, 2);
                // At 12 pt, which is \fs24, the em is 16 pixels, and 10 to 24 allows for the ink
                // of the glyphs alone.
                Assert.InRange(red.Height, 10, 24);
            }
        }

        [Fact]
        public void ARunsLastGlyphIsPaintedWhole()
        {
            // a red 'o' in Times New Roman 8 pt, against the same glyph drawn on its own
            Func<Color, bool> inked = c => c.R > c.G + 4;
            // \fs16 is 8 pt, so this is one small glyph with nothing after it on the line.
            using (TernWindow w = Open(Page + @"{\fonttbl{\f1\froman Times New Roman;}}\f1\fs16\cf1 o\par}"))
            using (Bitmap bm = w.Shot())
            using (Bitmap whole = new Bitmap(40, 40))
            using (Font font = new Font("Times New Roman", 160 * 96 / 1440f, GraphicsUnit.Pixel))
            {
                using (Graphics gr = Graphics.FromImage(whole))
                {
                    gr.Clear(Color.White);
                    // GenericTypographic draws without the padding of the default format, so the
                    // ink box is the glyph's own.
                    gr.DrawString("o", font, Brushes.Red, 10, 10, StringFormat.GenericTypographic);
                }
                // Only the widths of the reddish ink are compared; a clipped last glyph would give
                // a narrower width on screen.
                Assert.Equal(Find(whole, All(whole), inked).Width, Find(bm, All(bm), inked).Width);
            }
        }

        [Fact]
        public void RulerShowsTheInchesAndMarginsOfTheCurrentParagraph()
        {
            // Colour 2 is blue, so the paragraph's text marks where the text area starts.
            using (TernWindow w = Open(Page + @"{\cf2 Left}\par}"))
            using (Bitmap bm = w.Shot())
            {
                Rectangle text = Find(bm, All(bm), Blue);
                Assert.False(text.IsEmpty);
                // The ruler is taken to be twice the ruler font's height tall, and the text must
                // start below it.
                int x0 = text.Left, ruler = 2 * w.ter.RulerFontHeight;
                Assert.True(text.Top > ruler);

                // the inch numbers 1 and 2 from the text's left edge; the margins grey, the text area white
                Assert.False(Find(bm, new Rectangle(x0 + 96 - 8, 0, 12, ruler), Dark).IsEmpty, "no 1");
                Assert.False(Find(bm, new Rectangle(x0 + 192 - 8, 0, 12, ruler), Dark).IsEmpty, "no 2");
                // 12 pixels into the left margin, halfway down the ruler, the pixel must be
                // exactly 128, 128, 128.
                Assert.Equal(Color.FromArgb(128, 128, 128).ToArgb(), bm.GetPixel(x0 - 12, ruler / 2).ToArgb());
                // 288 pixels is the 3-inch text width, so this probe lies 12 pixels into the right
                // margin.
                Assert.Equal(Color.FromArgb(128, 128, 128).ToArgb(), bm.GetPixel(x0 + 288 + 12, ruler / 2).ToArgb());
                // 150 pixels from the text's left edge lies inside the text area between the 1 and
                // 2 marks, where the ruler is white.
                Assert.True(White(bm.GetPixel(x0 + 144 + 6, ruler / 2)));
            }
        }

        [Fact]
        public void StatusLineShowsAtTheBottom()
        {
            using (TernWindow w = Open(Page + @"Text\par}"))
            {
                Rectangle info, numbers;
                using (Bitmap bm = w.Shot())
                {
                    // The status line takes the last StatusBarHeight rows of the window.
                    int h = bm.Height, top = h - w.ter.StatusBarHeight;
                    // A pixel 4 rows above the bottom at x 60 must be the status line's background
                    // colour.
                    Color back = bm.GetPixel(60, h - 4);
                    Assert.Equal(w.ter.StatusBkColor.ToArgb(), back.ToArgb());
                    // 3 rows above the status line the colour differs, so the bar does not reach
                    // above its own top.
                    Assert.NotEqual(back.ToArgb(), bm.GetPixel(60, top - 3).ToArgb());
                    // The leftmost 40 pixels of the status line must hold dark text.
                    Assert.False(Find(bm, new Rectangle(0, top, 40, h - top), Dark).IsEmpty, "no INS");
                    // The middle half of the status line's width is where the page, line and
                    // column numbers are looked for.
                    info = new Rectangle(bm.Width / 4, top, bm.Width / 2, h - top);
                    numbers = Find(bm, info, Dark);
                    Assert.False(numbers.IsEmpty, "no page, line, column");
                }

                // a selection repaints only the numbers: in the status line's font, where they were
                Assert.True(w.ter.SelectTerText(0, 1, 0, 3, true));
                // Pump runs the message loop for up to 300 ms so the repaint reaches the screen.
                w.Pump(null, 300);
                using (Bitmap bm = w.Shot())
                    Assert.Equal((numbers.Top, numbers.Bottom), (Find(bm, info, Dark).Top, Find(bm, info, Dark).Bottom));
            }
        }

        [Fact]
        public void TerRepaintShowsAChange()
        {
            using (TernWindow w = Open(Page + @"Before\par}"))
            {
                // The second RTF has its own colour table, where index 1 is blue, and goes in at
                // -1, -1 with false as its last argument.
                Assert.True(w.ter.InsertRtfBuf(@"{\rtf1{\colortbl;\red0\green0\blue200;}\cf1 Added in blue\par}", -1, -1, false));
                w.Pump(null, 300);
                using (Bitmap bm = w.Shot())
                    Assert.True(Find(bm, All(bm), Blue).IsEmpty, "shown before TerRepaint");
                // TerRepaint then paints it, and the pump lets that paint land before the next
                // shot.
                Assert.True(w.ter.TerRepaint(false));
                w.Pump(null, 300);
                using (Bitmap bm = w.Shot())
                    Assert.False(Find(bm, All(bm), Blue).IsEmpty, "not shown after TerRepaint");
            }
        }

        [Fact]
        public void TableCellsShowTheirBordersAndShading()
        {
            // Each side has a single 15-twip border, which is one pixel wide.
            const string border = @"\clbrdrt\brdrs\brdrw15\clbrdrl\brdrs\brdrw15\clbrdrb\brdrs\brdrw15\clbrdrr\brdrs\brdrw15";
            // The cells end at 1800 and 3600 twips, 120 and 240 pixels, and \clcbpat3 shades only
            // the second cell with the orange of colour 3.
            using (TernWindow w = Open(Page + @"\trowd" + border + @"\cellx1800\clcbpat3" + border + @"\cellx3600"
                + @"\pard\intbl A\cell B\cell\row\pard After\par}"))
            using (Bitmap bm = w.Shot())
            {
                // The predicate matches the orange of colour 3, 255, 160, 0.
                Rectangle shade = Find(bm, All(bm), c => c.R > 240 && c.G > 140 && c.G < 180 && c.B < 30);
                Assert.InRange(shade.Width, 117, 121);   // the second cell: 1800 twips
                // mid is the shading's middle row, where the side borders are probed.
                int mid = shade.Top + shade.Height / 2;
                // shade.Right is exclusive, so it is the first pixel past the shading, where the
                // right border lies.
                Assert.True(Near(bm, shade.Left - 1, mid, Dark) && Near(bm, shade.Right, mid, Dark), "no left, right border");
                // The top and bottom borders are probed 60 pixels into the cell.
                Assert.True(Near(bm, shade.Left + 60, shade.Top - 1, Dark) && Near(bm, shade.Left + 60, shade.Bottom, Dark), "no top, bottom border");
                // 120 pixels left of the shading is the first cell's left border, and 60 pixels
                // in, near its bottom, the unshaded first cell is white.
                Assert.True(Near(bm, shade.Left - 120, mid, Dark) && White(bm.GetPixel(shade.Left - 60, shade.Bottom - 2)), "first cell");
            }

            // a blue cell of a table nested in an orange cell keeps its own shading
            using (TernWindow w = Open(Page + @"\trowd\clcbpat3\cellx3600\pard\intbl\itap2 N\nestcell{\*\nesttableprops\trowd\clcbpat2\cellx1800\nestrow}"
                + @"{\nonesttables\par}\pard\intbl\cell\row\pard After\par}"))
            using (Bitmap bm = w.Shot())
                Assert.InRange(Find(bm, All(bm), Blue).Width, 100, 121);
        }

        /// Word's half-point border on every side of a cell; a 2 x 2 table of such cells: red A top left, blue D bottom right.
        private const string HalfPoint = @"\clbrdrt\brdrs\brdrw10\clbrdrl\brdrs\brdrw10\clbrdrb\brdrs\brdrw10\clbrdrr\brdrs\brdrw10";
        /// <summary>
        /// 10 twips is two thirds of a pixel, so these lines must still be drawn when narrower than
        /// a pixel.
        /// </summary>
        internal const string Table = @"\trowd" + HalfPoint + @"\cellx1800" + HalfPoint + @"\cellx3600\pard\intbl{\cf1 A}\cell\cell\row"
            + @"\trowd" + HalfPoint + @"\cellx1800" + HalfPoint + @"\cellx3600\pard\intbl\cell{\cf2 D}\cell\row\pard\par}";

        [Fact]
        public void TableShowsTheLinesBetweenItsCellsAtHalfAPoint()
        {
            using (TernWindow w = Open(Page + Table))
            using (Bitmap bm = w.Shot())
            {
                Rectangle a = Find(bm, All(bm), Red), d = Find(bm, All(bm), Blue);
                // Between A's right edge and D's left edge, in A's rows, a dark vertical line must
                // separate the columns.
                Assert.False(Find(bm, Rectangle.FromLTRB(a.Right, a.Top, d.Left, a.Bottom), Dark).IsEmpty, "no line between the columns");
                // Between A's bottom and D's top, in A's columns, a dark horizontal line must
                // separate the rows.
                Assert.False(Find(bm, Rectangle.FromLTRB(a.Left, a.Bottom, a.Right, d.Top), Dark).IsEmpty, "no line between the rows");
            }
        }

        [Fact]
        public void BoxedParagraphShowsItsBottomLine()
        {
            // \box puts a border on every side; the red text is inside the box and the blue text
            // follows it outside.
            using (TernWindow w = Open(Page + @"\pard\box\brdrs\brdrw10 {\cf1 Boxed}\par\pard{\cf2 Plain after}\par}"))
            using (Bitmap bm = w.Shot())
            {
                Rectangle boxed = Find(bm, All(bm), Red), after = Find(bm, All(bm), Blue);
                // The rows between the boxed text and the next paragraph must hold a dark line
                // under the boxed text's columns.
                Assert.False(Find(bm, Rectangle.FromLTRB(boxed.Left, boxed.Bottom, boxed.Right, after.Top), Dark).IsEmpty, "no bottom line");
            }

            // a top border alone, in HTML mode
            using (TernWindow w = Open(Page + @"\pard\brdrt\brdrs\brdrw10 {\cf1 Top line}\par\pard Plain after\par}"))
            {
                // After HtmlMode is switched on, the view is repainted and pumped so the shot
                // shows that mode's painting.
                w.ter.HtmlMode = true;
                Assert.True(w.ter.TerRepaint(false));
                w.Pump(null, 300);
                using (Bitmap bm = w.Shot())
                {
                    Rectangle text = Find(bm, All(bm), Red);
                    // The top border is looked for in the 12 rows just above the red text.
                    Assert.False(Find(bm, new Rectangle(text.Left, text.Top - 12, text.Width, 12), Dark).IsEmpty, "no top line");
                }
            }
        }

        [Fact]
        public void PictureSitsOnItsLineAtItsSize()
        {
            // picwgoal 720 and pichgoal 540 twips come to 48 x 36 pixels, whatever the picture's
            // own size of 8 x 6.
            using (TernWindow w = Open(Page + @"{\cf1 Pic }{\pict\pngblip\picw8\pich6\picwgoal720\pichgoal540 "
                + @"89504e470d0a1a0a0000000d4948445200000008000000060802000000716748ac000000114944415478da63f8cff01f2b6218480900"
                + @"061a5fa14ba0a8cb0000000049454e44ae426082}\par}"))
            using (Bitmap bm = w.Shot())
            {
                Rectangle text = Find(bm, All(bm), Red);
                // pict is the box of pixels with high red and blue and low green, which none of
                // the text colours produce.
                Rectangle pict = Find(bm, All(bm), c => c.R > 200 && c.G < 60 && c.B > 200);
                Assert.InRange(pict.Width, 47, 49);      // 720 x 540 twips
                Assert.InRange(pict.Height, 35, 37);
                // The picture starts 1 to 8 pixels after the red text, which leaves room for the
                // space after "Pic".
                Assert.InRange(pict.Left - text.Right, 1, 8);
                Assert.InRange(pict.Bottom - text.Bottom, -2, 2);   // on the baseline
            }
        }

        [Fact]
        public void RightAlignedParagraphEndsAtTheRightMargin()
        {
            // \qr is set after the first \par, so it right-aligns only the second paragraph.
            using (TernWindow w = Open(Page + @"{\cf1 Left}\par\qr{\cf2 Right}\par}"))
            using (Bitmap bm = w.Shot())
            {
                Rectangle left = Find(bm, All(bm), Red), right = Find(bm, All(bm), Blue);
                Assert.InRange(right.Right - left.Left, 282, 289);   // 3 inches, less the glyphs' side bearings
                // The right-aligned text sits below the left one, in a paragraph of its own.
                Assert.True(right.Top > left.Bottom);
            }
        }

        [Fact]
        public void PageModeShowsPageBoxesAndThePageBreak()
        {
            // The page is 4320 x 2880 twips, 3 x 2 inches, with quarter-inch margins, and \page
            // starts page two.
            using (TernWindow w = Open(@"{\rtf1\sectd\pgwsxn4320\pghsxn2880\marglsxn360\margrsxn360\margtsxn360\margbsxn360"
                + @"{\colortbl;\red220\green0\blue0;\red0\green0\blue200;}\fs24{\cf1 Page one}\page{\cf2 Page two}\par}"))
            using (Bitmap bm = w.Shot())
            {
                Rectangle one = Find(bm, All(bm), Red), two = Find(bm, All(bm), Blue);
                // Both pages' text starts at the same x, so the page boxes are stacked vertically.
                Assert.Equal(one.Left, two.Left);

                // page one's box (3 x 2 inches) around its text, a gap, then page two's box
                int x = one.Left + 10, top = one.Top, bottom = one.Bottom;
                while (top > 0 && !Dark(bm.GetPixel(x, top))) top--;
                while (bottom < two.Top && !Dark(bm.GetPixel(x, bottom))) bottom++;
                // 2 inches is 192 pixels, with one pixel of slack either way.
                Assert.InRange(bottom - top, 191, 193);
                // Just below page one's box the pixel is neither white page nor dark line, so it
                // is the gap colour between pages.
                Assert.False(White(bm.GetPixel(x, bottom + 3)) || Dark(bm.GetPixel(x, bottom + 3)), "no gap between the pages");
                Assert.InRange(two.Top - bottom, 24, 80);
                // The scan walks left from the text on a row 3 pixels below its top until it
                // reaches the box's left edge.
                int left = one.Left - 1;
                while (left > 0 && !Dark(bm.GetPixel(left, one.Top + 3))) left--;
                // 360 twips is a quarter inch, 24 pixels, so the distance is expected between 23
                // and 27.
                Assert.InRange(one.Left - left, 23, 27);    // the left margin: a quarter inch
            }
        }

        /// The dark pixels of an area, row by row.
        private static string Glyph(Bitmap bm, Rectangle area)
        {
            // The mask is row-major: index i is column i % width and row i / width, so two glyphs
            // compare equal only if their dark pixels match pixel for pixel.
            char[] mask = new char[area.Width * area.Height];
            for (int i = 0; i < mask.Length; i++)
                mask[i] = Dark(bm.GetPixel(area.Left + i % area.Width, area.Top + i / area.Width)) ? '#' : '.';
            return new string(mask);
        }

        [Fact]
        public void FooterShowsThePageNumberAndThePageCount()
        {
            // The footer is centred and holds a PAGE field and a NUMPAGES field, separated by a
            // space, on both pages.
            using (TernWindow w = Open(@"{\rtf1\sectd\pgwsxn4320\pghsxn2880\marglsxn360\margrsxn360\margtsxn360\margbsxn360"
                + @"{\colortbl;\red220\green0\blue0;}\fs24{\footer\pard\qc {\field{\*\fldinst PAGE}{\fldrslt 1}} "
                + @"{\field{\*\fldinst NUMPAGES}{\fldrslt 1}}\par}\cf1 One\page Two\par}"))
            using (Bitmap bm = w.Shot())
            {
                // the fields on their shading (white turned grey): PAGE, then NUMPAGES, in each page's footer
                Func<Color, bool> shade = c => c.R == 192 && c.G == 192 && c.B == 192;
                // The search starts below the ruler, so only shading on the pages is found.
                Rectangle all = Find(bm, new Rectangle(0, 2 * w.ter.RulerFontHeight, bm.Width, bm.Height), shade);
                string[] glyphs = new string[4];
                // i is 0 for the first page's footer, at the top of all the shading, and 2 for the
                // last 30 rows, which are the second page's footer.
                for (int i = 0; i < 4; i += 2)
                {
                    Rectangle row = Find(bm, new Rectangle(all.Left, i == 0 ? all.Top : all.Bottom - 30, all.Width, 30), shade);
                    // The walk goes right along the row's top while it stays on shading, stopping
                    // where the first field's shading ends.
                    int x = row.Left;
                    while (shade(bm.GetPixel(x, row.Top)))
                        x++;
                    // The first shaded box is the PAGE field and the next one to its right is the
                    // NUMPAGES field.
                    glyphs[i] = Glyph(bm, Rectangle.FromLTRB(row.Left, row.Top, x, row.Bottom));
                    glyphs[i + 1] = Glyph(bm, Find(bm, Rectangle.FromLTRB(x, row.Top, row.Right, row.Bottom), shade));
                }
                Assert.Equal(2, w.ter.TotalPages);
                Assert.Equal(glyphs[1], glyphs[3]);         // the count on both pages
                Assert.Equal(glyphs[3], glyphs[2]);         // page 2: its number is the count
                Assert.NotEqual(glyphs[1], glyphs[0]);      // page 1: not
            }
        }

        [Fact]
        public void TextAfterAColumnBreakStartsTheNextColumn()
        {
            // The new section has two columns with a 720-twip gap and no break, and \column sends
            // the blue text to the second column.
            using (TernWindow w = Open(Page + @"First\par\sect\cols2\colsx720\sbknone {\cf1 Same}\column {\cf2 Same}\par}"))
            using (Bitmap bm = w.Shot())
            {
                Rectangle one = Find(bm, All(bm), Red), two = Find(bm, All(bm), Blue);
                // Both runs start on the same row, since a column break goes to the top of the
                // next column.
                Assert.Equal(one.Top, two.Top);
                Assert.InRange(two.Left - one.Left, 160, 176);   // a column (3 inches less the half-inch gap, halved) and the gap
            }
        }

        [Fact]
        public void BodyTextRunsBesideAParagraphFrameInTheViewAndInPreview()
        {
            // a paragraph frame (\pvpara, 3000 twips from the left margin, 2000 wide) over thirty blue words,
            // on a page that fits the window (6 inches wide, half-inch margins)
            string words = "";
            // The loop gives " w01" to " w30", so each word is a 'w' and two digits.
            for (int i = 1; i <= 30; i++)
                words += " w" + i.ToString("00");
            // The page is 8640 twips, 6 inches wide; the frame sits 3000 twips from the left
            // margin and is 2000 wide, and the thirty words follow it.
            using (TernWindow w = Open(@"{\rtf1\sectd\pgwsxn8640\pghsxn5760\marglsxn720\margrsxn720\margtsxn720\margbsxn720"
                + @"{\colortbl;\red0\green0\blue200;}\fs24\pard\phmrg\posx3000\pvpara\posy0\absw2000 FRAME\par\pard\cf1" + words + @"\par}"))
            {
                // each word where the row painter puts it (document pixels), none under the frame
                Tern t = w.ter;
                // The frame taken is the first entry with ParaFrameId above 0, and its box is in
                // document units.
                tc.StrFrame f = Array.Find(t.frame, fr => fr != null && fr.ParaFrameId > 0);
                Rectangle frame = new Rectangle(f.x, f.y, f.width, f.height);
                List<Rectangle> found = new List<Rectangle>();
                // The loop reads the words' positions from the Tern's own layout, in the same
                // units as the frame's box.
                for (int line = 0; line < t.TotalLines; line++)
                {
                    string text = TernFixture.LineText(t, line);
                    int y = t.draw.LineToUnits(line), h = t.draw.ScrLineHeight(line, true);
                    // Lines whose fid is not 0 are skipped, so only body text counts; each 'w'
                    // found starts a word whose box spans columns col to col + 2.
                    for (int col = text.IndexOf('w'); t.text[line].fid == 0 && col >= 0; col = text.IndexOf('w', col + 1))
                        found.Add(Rectangle.FromLTRB(t.draw.ColToUnits(col, line, 0), y, t.draw.ColToUnits(col + 2, line, 2), y + h));
                }
                // All thirty words must be on body lines, and none of their boxes may overlap the
                // frame.
                Assert.Equal(30, found.Count);
                Assert.DoesNotContain(found, r => r.IntersectsWith(frame));

                // and painted there: in the view, then in the preview (the page's sheet at its scale)
                using (Bitmap bm = w.Shot())
                    Assert.All(found, r => Assert.False(Find(bm, new Rectangle(r.X - t.TerWinOrgX + t.TerWinRect.left,
                        r.Y - t.TerWinOrgY + t.TerWinRect.top, r.Width, r.Height), Blue).IsEmpty, "a word does not show"));
                // In preview the page is drawn as a white sheet at a smaller scale, so the
                // expected positions are recomputed.
                Assert.True(t.TerPrintPreview(true));
                w.Pump(null, 300);
                using (Bitmap bm = w.Shot())
                {
                    // The sheet is the white box below the toolbar, leaving out the rightmost 20
                    // columns of pixels.
                    Rectangle sheet = Find(bm, new Rectangle(0, t.ToolBarHeight, bm.Width - 20, bm.Height - t.ToolBarHeight), White);
                    // scale is the sheet's pixel width over the page width in screen units.
                    float scale = sheet.Width / (t.ScrResX * t.TerSect[0].PgWidth);
                    // Document coordinates start LeftBorderWidth before the page, so that offset
                    // is removed before scaling.
                    int gap = t.LeftBorderWidth;
                    Assert.All(found, r => Assert.False(Find(bm, Rectangle.FromLTRB(sheet.X + (int)(scale * (r.Left - gap)), sheet.Y + (int)(scale * (r.Top - gap)),
                        sheet.X + (int)(scale * (r.Right - gap)), sheet.Y + (int)(scale * (r.Bottom - gap))), Blue).IsEmpty, "a word does not show in preview"));
                }
            }
        }

        /// A teal picture of a size, set as the window's background picture, shows behind the text.
        private static void TealShowsBehindTheText(int width, int height, Action<Tern, Bitmap> set)
        {
            using (TernWindow w = Open(Page + @"Over the background\par}"))
            {
                // The picture is filled with 0, 160, 160, which Teal matches.
                Bitmap pict = new Bitmap(width, height);
                using (Graphics gr = Graphics.FromImage(pict))
                    gr.Clear(Color.FromArgb(0, 160, 160));
                set(w.ter, pict);
                w.Pump(null, 300);
                using (Bitmap bm = w.Shot())
                {
                    Rectangle teal = Find(bm, All(bm), Teal);
                    // The text is looked for inside the teal area shrunk by 4 pixels, so it must
                    // lie over the picture and not beside it.
                    Rectangle text = Find(bm, Rectangle.Inflate(teal, -4, -4), Dark);
                    // Over 300 x 200 pixels of teal means the picture covers more than the
                    // 288-pixel text width, not just one tile or the text lines.
                    Assert.True(teal.Width > 300 && teal.Height > 200, "the picture does not fill the page");
                    Assert.False(text.IsEmpty, "no text over the picture");
                }
            }
        }

        [Fact]
        public void BackgroundPictureShowsBehindTheText()
        {
            // The 20 x 20 bitmap is pasted as a picture, and its id is set as a tiled background,
            // so it must repeat to fill the page.
            TealShowsBehindTheText(20, 20, (ter, pict) =>
                Assert.True(ter.TerSetBkPictId(ter.TerPastePicture("", pict, 0, 0, false), COp.TiledBkPict, true)));
        }

        [Fact]
        public void BackgroundImageShowsBehindTheText()
        {
            // A 640 x 480 picture is set through the BackgroundImage property instead of a picture
            // id.
            TealShowsBehindTheText(640, 480, (ter, pict) => ter.BackgroundImage = pict);
        }
    }
}
