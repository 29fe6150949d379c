/*
 * Tests print preview of a Tern by reading its pixels back from the screen. The constructor loads
 * a three-page document whose first page is red and second page blue, then shows it in a
 * TernWindow. Shot pumps messages before each capture. Sheets finds the white paper along one row
 * of pixels, and ColourAt with Red or Blue shows which pages are visible. Preview swaps the
 * fixture window for one that holds another document and is already in preview.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace CalvoTia.TE.Tests
{
    /// Job 12: print preview of a three-page document (red text on page 1, blue on page 2; or of another one) in a
    /// Tern on a shown form; the window's pixels are read back from the screen. The evaluation notice of the first paint
    /// is closed as a user does (its OK button).
    public class PreviewTests
    {
        /// <summary>
        /// The page is 5760 by 4320 twips (4 by 3 inches) with half-inch margins. Colour 1 is
        /// (220,0,0) and colour 2 is (0,0,200), so \cf1 and \cf2 let Red and Blue tell page one
        /// from page two. The two \page breaks make three pages.
        /// </summary>
        private const string ThreePages = @"{\rtf1\sectd\pgwsxn5760\pghsxn4320\marglsxn720\margrsxn720\margtsxn720\margbsxn720"
            + @"{\colortbl;\red220\green0\blue0;\red0\green0\blue200;}\fs24 "
            + @"{\cf1 Page one}\par\page {\cf2 Page two}\par\page Page three\par}";

        /// <summary>
        /// The form's client area is 640 by 480 pixels, and the Tern fills it.
        /// </summary>
        private readonly TernWindow window = new TernWindow(new Tern(), 480);
        private readonly Tern ter;

        /// The form shown with the document (its paper the document's), the caret on the first page.
        public PreviewTests()
        {
            ter = window.ter;
            ter.TerFlags3 |= 32768;
            Assert.True(ter.InsertRtfBuf(ThreePages, 0, 0, false));
            // The caret is put at the start of the document before showing, so the view opens on
            // page one.
            ter.CurLine = ter.CurCol = 0;
            window.Show();
            Assert.Equal(3, ter.TotalPages);
        }

        /// The control's pixels as they are on the screen, once it has handled its messages.
        private Bitmap Shot()
        {
            window.Pump(null, 300);
            return window.Shot();
        }

        /// The sheets of paper across the middle of the preview: runs of white at least 100 pixels long.
        private List<Rectangle> Sheets(Bitmap bm)
        {
            List<Rectangle> sheets = new List<Rectangle>();
            // The row lies halfway between the toolbar's bottom and the bitmap's bottom. For
            // example, a toolbar height of 30 and a height of 480 give y 255. The last 20 columns
            // are left out.
            int y = (ter.ToolBarHeight + bm.Height) / 2, start = -1, limit = bm.Width - 20;   // not the scroll bar
            // x goes one past the last column checked. There white is forced false so that a run
            // still open is closed, and GetPixel is clamped to stay in bounds.
            for (int x = 0; x <= limit; x++)
            {
                Color c = bm.GetPixel(Math.Min(x, limit - 1), y);
                bool white = x < limit && c.R > 240 && c.G > 240 && c.B > 240;
                if (white && start < 0)
                    start = x;
                else if (!white && start >= 0)
                {
                    // Shorter white runs, such as gaps between letters, are not counted as sheets.
                    if (x - start >= 100)
                        sheets.Add(new Rectangle(start, y, x - start, 1));
                    start = -1;
                }
            }
            return sheets;
        }

        /// The leftmost x of the pixels of a colour, -1 when none.
        private static int ColourAt(Bitmap bm, Func<Color, bool> match)
        {
            // The scan goes column by column, so the first match is the leftmost pixel, not the
            // topmost.
            for (int x = 0; x < bm.Width; x++)
                for (int y = 0; y < bm.Height; y++)
                    if (match(bm.GetPixel(x, y)))
                        return x;
            return -1;
        }

        /// <summary>
        /// The bounds take the colour table's (220,0,0) and nearby shades; Blue does the same for
        /// (0,0,200).
        /// </summary>
        private static bool Red(Color c) { return c.R > 160 && c.G < 80 && c.B < 80; }
        private static bool Blue(Color c) { return c.B > 140 && c.R < 60 && c.G < 60; }

        /// The preview of another document instead (the fixture's window closed), in a window as high.
        private TernWindow Preview(string rtf)
        {
            // Disposing the fixture window unhooks its ThreadException handler and closes its form
            // before the new form is shown at the same place.
            window.Dispose();
            TernWindow w = new TernWindow(new Tern(), 480);
            w.ter.TerFlags3 |= 32768;
            Assert.True(w.ter.InsertRtfBuf(rtf, 0, 0, false));
            w.Show();
            Assert.True(w.ter.TerPrintPreview(true));
            // Pumped here because callers take w.Shot directly, without Shot's own pumping.
            w.Pump(null, 300);
            return w;
        }

        [Fact]
        public void ToolbarButtonSwitchesBetweenOneAndTwoPages()
        {
            using (window)
            {
                Assert.True(ter.TerPrintPreview(true));
                // In one-page preview the button offers the other mode, "Two Page".
                Assert.Equal("Two Page", ter.PvTlb.PvPages.Text);
                using (Bitmap bm = Shot())
                {
                    using (Bitmap button = bm.Clone(ter.PvTlb.PvPages.Bounds, bm.PixelFormat))
                        Assert.True(ColourAt(button, c => c.R < 90 && c.G < 90 && c.B < 90) >= 0, "no toolbar button");
                    Assert.Single(Sheets(bm));
                    Assert.True(ColourAt(bm, Red) > 0, "no text on the page");
                    Assert.True(ColourAt(bm, Blue) < 0, "the second page shows");
                    // The pixel three below the toolbar at the left edge must be an equal-channel
                    // grey darker than 200.
                    Color desk = bm.GetPixel(3, ter.ToolBarHeight + 3);
                    Assert.True(desk.R < 200 && desk.R == desk.G && desk.G == desk.B, "no grey desk under the toolbar");
                }

                // A click switches to two pages, and the label changes to offer "One Page".
                ter.PvTlb.PvPages.PerformClick();
                Assert.Equal("One Page", ter.PvTlb.PvPages.Text);
                using (Bitmap bm = Shot())
                {
                    Assert.Equal(2, Sheets(bm).Count);
                    int red = ColourAt(bm, Red), blue = ColourAt(bm, Blue);
                    // Red must lie left of the first sheet's right edge and blue right of the
                    // second sheet's left edge, which puts page 1 on the left and page 2 on the
                    // right.
                    Assert.True(red > 0 && blue > Sheets(bm)[1].Left && red < Sheets(bm)[0].Right, "pages 1 and 2 are not side by side");
                }

                ter.PvTlb.PvPages.PerformClick();
                Assert.Equal("Two Page", ter.PvTlb.PvPages.Text);
                using (Bitmap bm = Shot())
                {
                    Assert.Single(Sheets(bm));
                    Assert.True(ColourAt(bm, Blue) < 0, "still two pages");
                }
            }
        }

        [Fact]
        public void ThumbMovesThroughThePages()
        {
            using (window)
            {
                ter.TerPrintPreview(true);
                // The position goes in the high 16 bits. (1000 - VerThumbSize) / 2 centres the
                // thumb on a bar taken as 1000 units; for example, a size of 200 gives 400 << 16.
                // Of three pages, the middle one is page two.
                ter.draw.VerThumbPos(((1000 - ter.VerThumbSize) / 2) << 16);
                using (Bitmap bm = Shot())
                {
                    Assert.Single(Sheets(bm));
                    Assert.True(ColourAt(bm, Blue) > 0 && ColourAt(bm, Red) < 0, "the middle of the bar does not show page 2");
                }
            }
        }

        [Fact]
        public void LeavingPreviewRestoresTheEditingView()
        {
            // Taken before preview starts, so it shows the editing view to compare against.
            using (window)
            using (Bitmap before = Shot())
            {
                ter.TerPrintPreview(true);
                // The capture is thrown away; it only lets the preview paint before preview is
                // left.
                Shot().Dispose();
                Assert.True(ter.TerPrintPreview(false));
                // The preview toolbar must be removed from the control.
                foreach (Control c in ter.Controls)
                    Assert.False(c is PvTlbControl, "the toolbar stays");
                using (Bitmap after = Shot())
                {
                    // Every pixel must match, so any leftover of the preview fails at its
                    // coordinates.
                    for (int y = 0; y < before.Height; y++)
                        for (int x = 0; x < before.Width; x++)
                            if (before.GetPixel(x, y) != after.GetPixel(x, y))
                                Assert.Fail("the view differs from before at " + x + ", " + y);
                }
            }
        }

        [Fact]
        public void TableShowsTheLinesBetweenItsCells()
        {
            using (TernWindow w = Preview(DisplayTests.Page + DisplayTests.Table))
            using (Bitmap bm = w.Shot())
            {
                Func<Color, bool> dark = c => c.R < 90 && c.G < 90 && c.B < 90;
                Rectangle all = new Rectangle(Point.Empty, bm.Size);
                // a and d are the rectangles Find gives for the red and blue text of the table.
                Rectangle a = DisplayTests.Find(bm, all, Red), d = DisplayTests.Find(bm, all, Blue);
                // The strip from a's right edge to d's left edge, at a's height, must hold a dark
                // pixel: the column border. The next check looks below a for the row border.
                Assert.False(DisplayTests.Find(bm, Rectangle.FromLTRB(a.Right, a.Top, d.Left, a.Bottom), dark).IsEmpty, "no line between the columns");
                Assert.False(DisplayTests.Find(bm, Rectangle.FromLTRB(a.Left, a.Bottom, a.Right, d.Top), dark).IsEmpty, "no line between the rows");
            }
        }

        [Fact]
        public void TabLeaderDotsShowOnEveryLine()
        {
            // a letter page, shown smaller than on screen; the leaders red, the text black, in six sizes
            string lines = "";
            // The sizes are \fs16 to \fs41 in steps of 5 half-points. A right tab at 8000 twips
            // has dot leaders, and only the tab is in \cf1, so only the leader dots are red.
            for (int i = 0; i < 6; i++)
                lines += @"\pard\tqr\tldot\tx8000\fs" + (16 + 5 * i) + @" Bolts{\cf1\tab}1,200\par";
            using (TernWindow w = Preview(@"{\rtf1{\colortbl;\red220\green0\blue0;}" + lines + "}"))
            using (Bitmap bm = w.Shot())
            {
                int leaders = 0;
                bool above = false;
                // A count is added only where a red row follows a row without red, so each band of
                // leader dots counts once. Two leaders that touch would count as one.
                for (int y = 0; y < bm.Height; y++)
                {
                    bool red = !DisplayTests.Find(bm, new Rectangle(0, y, bm.Width, 1), Red).IsEmpty;
                    if (red && !above)
                        leaders++;
                    above = red;
                }
                Assert.Equal(6, leaders);
            }
        }
    }
}
