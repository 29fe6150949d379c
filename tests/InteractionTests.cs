/*
 * Drives a shown Tern through its protected mouse handlers and its scroll bar handler, then reads
 * back the selection, scroll position, cursor and tips. Open loads the RTF and resets the caret
 * before showing. At turns a line and column into a client point, and TopLine asks TerMousePos
 * which line is under the top of the text area. Timed behaviour such as auto-scroll, the wheel,
 * the mouse-stop tip and picture animation only advances while Pump runs the message loop, so
 * those tests poll with Pump and a timeout.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace CalvoTia.TE.Tests
{
    /// Jobs 6, 8, 9, 10 and 11: a Tern on a shown form, driven through its own mouse and scroll bar handlers
    /// as the window calls them, its timers ticking through the message loop.
    public class InteractionTests
    {
        /// A Tern whose mouse handlers the tests call as the window does.
        private sealed class TestTern : Tern
        {
            /// <summary>
            /// The down and up events carry a click count of 1, and the move events 0.
            /// </summary>
            internal void Down(MouseButtons b, Point p) { OnMouseDown(new MouseEventArgs(b, 1, p.X, p.Y, 0)); }
            internal void Move(MouseButtons b, Point p) { OnMouseMove(new MouseEventArgs(b, 0, p.X, p.Y, 0)); }
            internal void Up(MouseButtons b, Point p) { OnMouseUp(new MouseEventArgs(b, 1, p.X, p.Y, 0)); }
        }

        /// A TestTern on a shown form, loaded with RTF through InsertRtfBuf, the caret at the start as after loading.
        private static TernWindow Open(string rtf, bool PageMode)
        {
            TernWindow w = new TernWindow(new TestTern(), 400);
            // PageMode is set before loading, so the document is laid out in the chosen mode.
            w.ter.TerArg.PageMode = PageMode;
            Assert.True(w.ter.InsertRtfBuf(rtf, 0, 0, false));
            // The caret and the top line go back to the start, as they are after loading a file.
            w.ter.CurLine = w.ter.CurCol = w.ter.BeginLine = 0;
            w.Show();
            return w;
        }

        /// The client point in the middle of a character of a line.
        private static Point At(TernWindow w, int line, int col)
        {
            CDraw d = w.ter.draw;
            // x is halfway between the two positions ColToUnits gives for the column, so the point
            // falls inside the character.
            int x = (d.ColToUnits(col, line, 0) + d.ColToUnits(col, line, 2)) / 2;
            int y = d.LineToUnits(line) + d.ScrLineHeight(line, true) / 2;
            // Document units become client pixels by subtracting the scroll origin and adding the
            // text area's offset.
            return new Point(x - w.ter.TerWinOrgX + w.ter.TerWinRect.left, y - w.ter.TerWinOrgY + w.ter.TerWinRect.top);
        }

        /// The line at the top of the text area.
        private static int TopLine(TernWindow w)
        {
            // The probe is 100 pixels in and 2 below the text area's top, so it hits the first
            // visible line.
            w.ter.draw.TerMousePos(Tern.MakeLParam(w.ter.TerWinRect.left + 100, w.ter.TerWinRect.top + 2), true);
            return w.ter.MouseLine;
        }

        /// A document of n one-line paragraphs "Line 0 of the document." ...
        private static string Lines(int n, string extra = "")
        {
            // Arial at \fs20 is 10 pt; each line is its own paragraph.
            StringBuilder sb = new StringBuilder(@"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0\fs20 ");
            for (int i = 0; i < n; i++)
                sb.Append("Line " + i + @" of the document.\par ");
            // extra goes after the last line and before the closing brace, so callers can add RTF.
            return sb.Append(extra).Append("}").ToString();
        }

        private static int[] Selection(Tern t)
        {
            int a, b, c, d;
            // The selection comes back as first line, first column, last line, last column, or
            // null when nothing is selected.
            return t.TerGetSelection(out a, out b, out c, out d) ? new[] { a, b, c, d } : null;
        }

        [Fact]
        public void SelectionApiAndADragOverALine()
        {
            using (TernWindow w = Open(Lines(5), true))
            {
                TestTern t = (TestTern)w.ter;
                Assert.True(t.SelectTerText(1, 2, 2, 3, true));
                Assert.Equal(new[] { 1, 2, 2, 3 }, Selection(t));
                Assert.True(t.DeselectTerText(true));
                Assert.Null(Selection(t));

                // press on the first character of line 1, drag past its end
                int len = t.text[1].len;
                // end is first put on the last character, then moved 60 pixels further right, past
                // the line's end.
                Point beg = At(w, 1, 0), end = At(w, 1, len - 1);
                end.X += 60;
                t.Down(MouseButtons.Left, beg);
                t.Move(MouseButtons.Left, new Point((beg.X + end.X) / 2, beg.Y));
                t.Move(MouseButtons.Left, end);
                t.Up(MouseButtons.Left, end);
                // The selection stops at len - 1, so a drag past the end takes the text but not
                // the line's last position, the paragraph end.
                Assert.Equal(new[] { 1, 0, 1, len - 1 }, Selection(t));
                // The selected columns are exactly the line's words.
                Assert.Equal("Line 1 of the document.", TernFixture.LineText(t, 1).Substring(0, len - 1));
            }
        }

        [Fact]
        public void SelectsWholeLinesWithTheRightButtonAndCharactersWithTheLeft()
        {
            using (TernWindow w = Open(Lines(5), true))
            {
                TestTern t = (TestTern)w.ter;
                Point from = At(w, 1, 3), to = At(w, 3, 5);
                t.Down(MouseButtons.Right, from);
                t.Move(MouseButtons.Right, to);
                t.Up(MouseButtons.Right, to);
                Assert.Equal(new[] { 1, 0, 3, t.text[3].len }, Selection(t));

                // a new press drops the old selection; the character under the mouse is taken in
                t.Down(MouseButtons.Left, from);
                // A new left press clears the old selection before any drag.
                Assert.Null(Selection(t));
                t.Move(MouseButtons.Left, At(w, 2, 1));
                t.Move(MouseButtons.Left, to);
                t.Up(MouseButtons.Left, to);
                Assert.Equal(new[] { 1, 3, 3, 6 }, Selection(t));
            }
        }

        [Fact]
        public void NegativeColumnsAreAbsolutePositions()
        {
            using (TernWindow w = Open(Lines(5), true))
            {
                TestTern t = (TestTern)w.ter;
                // RowColToAbs gives absolute positions; with -1 as the column, SelectTerText reads
                // each line argument as one.
                int beg = t.draw.RowColToAbs(1, 2), end = t.draw.RowColToAbs(3, 4);
                Assert.True(t.SelectTerText(beg, -1, end, -1, false));
                Assert.Equal(new[] { 1, 2, 3, 4 }, Selection(t));

                // an end at the start of a line after a paragraph end stays on that paragraph's line
                Assert.True(t.SelectTerText(beg, -1, t.draw.RowColToAbs(2, 0), -1, false));
                Assert.Equal(new[] { 1, 2, 1, t.text[1].len }, Selection(t));
            }
        }

        [Fact]
        public void DragPastTheBottomScrollsUntilTheButtonIsLetGo()
        {
            using (TernWindow w = Open(Lines(80), false))
            {
                TestTern t = (TestTern)w.ter;
                // last is the last visible line before any scrolling.
                int last = t.frame[0].ScrLastLine;
                // The drag point is 20 pixels below the text area, which starts auto-scroll.
                Point below = new Point(At(w, 1, 2).X, t.TerWinRect.bottom + 20);
                t.Down(MouseButtons.Left, At(w, 1, 2));
                t.Move(MouseButtons.Left, below);
                // Scrolling runs on a timer, so the pump runs until at least three lines have
                // scrolled off, for up to 5 s.
                Assert.True(w.Pump(() => t.BeginLine >= 3, 5000), "no scroll while the mouse is below the text");
                Assert.True(t.HilightEndRow > last, "end " + t.HilightEndRow + " last " + last + " begin " + t.BeginLine + " scrlast " + t.frame[0].ScrLastLine + " winh " + t.WinHeight + " cur " + t.CurLine);
                // While scrolling, the selection's end follows the last visible line.
                Assert.Equal(t.frame[0].ScrLastLine, t.HilightEndRow);

                t.Up(MouseButtons.Left, below);
                int top = t.BeginLine;
                w.Pump(null, 300);
                // After the button is let go, the top line stays put through 300 ms of messages,
                // so the scroll timer has stopped.
                Assert.Equal(top, t.BeginLine);
                Assert.Equal(1, Selection(t)[0]);
            }
        }

        [Fact]
        public void ScrollThumbBringsALaterLineToTheTop()
        {
            using (TernWindow w = Open(Lines(80), true))
            {
                TestTern t = (TestTern)w.ter;
                Assert.True(t.VerBarOn);
                // pos places the thumb midway, taking the scroll range as 1000 as the test does.
                int pos = (1000 - t.VerThumbSize) / 2;

                // page mode: dragging shows the page box, letting go moves the pages
                t.VerScrollBarScroll(t.TerVScroll, new ScrollEventArgs(ScrollEventType.ThumbTrack, pos));
                // In page mode, dragging the thumb only shows the page box; the origin stays at 0.
                Assert.True(t.PageBoxShowing);
                Assert.Equal(0, t.TerWinOrgY);
                t.VerScrollBarScroll(t.TerVScroll, new ScrollEventArgs(ScrollEventType.ThumbPosition, pos));
                // ThumbPosition then scrolls, putting a line near the middle of the 80 at the top.
                Assert.InRange(TopLine(w), 25, 55);
                Assert.Equal(pos, t.TerVScroll.Value);
            }
            using (TernWindow w = Open(Lines(80), false))
            {
                TestTern t = (TestTern)w.ter;
                int pos = (1000 - t.VerThumbSize) / 2;
                // Outside page mode, ThumbTrack scrolls at once, so the top line is near the
                // middle as the thumb moves.
                t.VerScrollBarScroll(t.TerVScroll, new ScrollEventArgs(ScrollEventType.ThumbTrack, pos));
                Assert.InRange(t.BeginLine, 30, 50);
                Assert.Equal(t.BeginLine, TopLine(w));
            }

            // the caret put on a tall last line below the view: the lines above it go out of view
            using (TernWindow w = Open(Lines(79, @"\fs400 Tall\par "), false))
            {
                TestTern t = (TestTern)w.ter;
                t.CurLine = 79;
                Assert.True(t.TerQuickRepaint());
                Assert.InRange(79, t.BeginLine, t.frame[0].ScrLastLine);
            }
        }

        [Fact]
        public void MiddleClickScrollsDownOnTheWheelTimerUntilTheNextClick()
        {
            using (TernWindow w = Open(Lines(80), true))
            {
                TestTern t = (TestTern)w.ter;
                Point center = At(w, 5, 3);
                t.Down(MouseButtons.Middle, center);
                // A middle click, pressed and let go, turns wheel mode on.
                t.Up(MouseButtons.Middle, center);
                Assert.True(t.WheelShowing);
                // Moving 60 pixels below the click point selects the down cursor.
                t.Move(MouseButtons.None, new Point(center.X, center.Y + 60));
                Assert.Equal(tc.WheelDownCur, t.Cursor);
                Assert.True(w.Pump(() => TopLine(w) >= 3, 5000), "the wheel did not scroll down");

                t.Down(MouseButtons.Left, center);
                // A left press ends wheel mode, and the origin is then unchanged after 300 ms of
                // messages.
                Assert.False(t.WheelShowing);
                int org = t.TerWinOrgY;
                w.Pump(null, 300);
                Assert.Equal(org, t.TerWinOrgY);
            }
        }

        [Fact]
        public void RestingOnALinkShowsItsTargetAndOnAChangeItsReviewer()
        {
            // The revision table's second entry is the reviewer that \revauth1 names for the added
            // words.
            string rtf = @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}{\*\revtbl{Unknown;}{Alice;}}\f0\fs20 Go to "
                + @"{\field{\*\fldinst HYPERLINK ""http://example.com/x""}{\fldrslt here}} now.\par "
                + @"Some {\revised\revauth1 added words} here.\par }";
            using (TernWindow w = Open(rtf, true))
            {
                TestTern t = (TestTern)w.ter;
                Point link = At(w, 0, 7);
                t.Move(MouseButtons.None, link);
                // Resting on a link switches to the hand cursor; the tip waits for the mouse-stop
                // timer.
                Assert.Equal(Cursors.Hand, t.Cursor);
                Assert.True(w.Pump(() => t.MouseStopDone, 3000));
                Assert.True(t.MouseStopMsgOn);
                // The tip text is read from the message string slot the Tern fills with the link's
                // target.
                Assert.StartsWith("http://example.com/x", t.MsgString[221]);
                using (Bitmap bm = w.Shot())     // the tip box above the link
                    Assert.Contains(Enumerable.Range(Math.Max(0, link.Y - 30), 30), y => bm.GetPixel(link.X, y).ToArgb() == Color.FromArgb(255, 255, 225).ToArgb());

                // The flag is cleared so the second rest is awaited on its own.
                t.MouseStopDone = false;
                t.Move(MouseButtons.None, At(w, 1, 7));
                Assert.True(w.Pump(() => t.MouseStopDone, 3000));
                string tip;
                Assert.True(t.draw.TrackingComment(t.MouseStopLine, t.MouseStopCol, out tip));
                // The tip starts with the reviewer's name from the revision table, then the kind
                // of change.
                Assert.StartsWith("Alice\nInserted", tip);
            }

            // following a link (Ctrl+click): to a bookmark moves the caret there; a program is not run
            Tern e = new Tern();
            Assert.True(e.InsertRtfBuf(@"{\rtf1\ansi {\field{\*\fldinst HYPERLINK \\l ""end""}{\fldrslt Back}}\par The {\*\bkmkstart end}end.\par "
                + @"{\field{\*\fldinst HYPERLINK ""/bin/true""}{\fldrslt Run}}\par }", 0, 0, false));
            Assert.True(e.draw.InvokeTextLink(true, 0, 1));
            Assert.Equal((1, 4), (e.CurLine, e.CurCol));
            Assert.False(e.draw.InvokeTextLink(true, 2, 1));
        }

        [Fact]
        public void AnimatedPictureTimerShowsTheNextFrame()
        {
            // a linked GIF of two frames, red then green, each shown for 0.2 s
            string gif = TernFixture.DataFile("anim.gif").Replace('\\', '/');
            using (TernWindow w = Open(@"{\rtf1\ansi Picture: {\field{\*\fldinst INCLUDEPICTURE """ + gif + @"""}{\fldrslt }}\par }", true))
            {
                TestTern t = (TestTern)w.ter;
                // "Picture: " is nine characters, so column 9 holds the picture, and its fmt entry
                // indexes TerFont.
                int pict = t.text[0].fmt[9];
                Assert.True(t.TerFont[pict].anim != null, "the GIF does not play");
                int red = 1;        // the first frame's slot shows the picture's own image
                // The red frame is the other slot that shares the picture's image.
                while (red == pict || t.TerFont[red].image != t.TerFont[pict].image)
                    red++;
                // The frame after the red one is the green one.
                int green = t.TerFont[red].anim.NextAnim;

                Func<Color> shown = delegate
                {
                    // Each sample reads a pixel 8 pixels inside the picture, in client
                    // coordinates.
                    using (Bitmap bm = w.Shot())
                        return bm.GetPixel(t.TerFont[pict].PictX + t.TerWinRect.left + 8, t.TerFont[pict].PictY + t.TerWinRect.top + 8);
                };
                // Each 0.2 s frame appears only while the message loop runs, so the pump waits up
                // to 2 s for the green frame, then for the red one again.
                Assert.True(w.Pump(() => t.TerFont[pict].anim.CurAnim == green, 2000), "no second frame");
                Assert.Equal(Color.FromArgb(0, 160, 0).ToArgb(), shown().ToArgb());
                Assert.True(w.Pump(() => t.TerFont[pict].anim.CurAnim == red, 2000), "the frames do not loop");
                Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), shown().ToArgb());
            }
        }
    }
}
