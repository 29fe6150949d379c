using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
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
            internal void Down(MouseButtons b, Point p) { OnMouseDown(new MouseEventArgs(b, 1, p.X, p.Y, 0)); }
            internal void Move(MouseButtons b, Point p) { OnMouseMove(new MouseEventArgs(b, 0, p.X, p.Y, 0)); }
            internal void Up(MouseButtons b, Point p) { OnMouseUp(new MouseEventArgs(b, 1, p.X, p.Y, 0)); }
        }

        /// A form with the Tern, shown at the screen's top left, its evaluation notice closed as a user does.
        private sealed class Window : IDisposable
        {
            internal readonly Form form = new Form();
            internal readonly TestTern ter = new TestTern();
            private Exception failure;

            internal Window(string rtf, bool PageMode)
            {
                bool closed = false;

                Application.ThreadException += Failed;
                form.StartPosition = FormStartPosition.Manual;
                form.Location = Point.Empty;
                form.ClientSize = new Size(640, 400);
                ter.Dock = DockStyle.Fill;
                ter.TerArg.PageMode = PageMode;
                form.Controls.Add(ter);
                Assert.True(ter.InsertRtfBuf(rtf, 0, 0, false));
                ter.CurLine = ter.CurCol = ter.BeginLine = 0;       // the caret at the start, as after loading

                Timer closer = new Timer();
                closer.Interval = 50;
                closer.Tick += delegate
                {
                    foreach (Form f in Application.OpenForms)
                    {
                        foreach (Control c in f.Controls)
                        {
                            if (f != form && f.Text.StartsWith("Evaluation") && c is Button)
                            {
                                closer.Stop();
                                closed = true;
                                ((Button)c).PerformClick();
                                return;
                            }
                        }
                    }
                };
                closer.Start();
                form.Show();
                Pump(() => closed, 10000);
                closer.Dispose();
                Assert.True(closed, "no evaluation notice");
                ter.Refresh();
                Pump(null, 200);
            }

            private void Failed(object sender, System.Threading.ThreadExceptionEventArgs ev)
            {
                if (failure == null)
                    failure = ev.Exception;
            }

            /// Handle the window's messages (timer ticks included) until done or the time is up; true when done.
            internal bool Pump(Func<bool> done, int ms)
            {
                DateTime end = DateTime.Now.AddMilliseconds(ms);
                while (DateTime.Now < end && (done == null || !done()))
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(10);
                }
                Assert.Null(failure);
                return done == null || done();
            }

            /// The client point in the middle of a character of a line.
            internal Point At(int line, int col)
            {
                CDraw d = ter.draw;
                int x = (d.ColToUnits(col, line, 0) + d.ColToUnits(col, line, 2)) / 2;
                int y = d.LineToUnits(line) + d.ScrLineHeight(line, true) / 2;
                return new Point(x - ter.TerWinOrgX + ter.TerWinRect.left, y - ter.TerWinOrgY + ter.TerWinRect.top);
            }

            /// The line at the top of the text area.
            internal int TopLine()
            {
                ter.draw.TerMousePos(Tern.MakeLParam(ter.TerWinRect.left + 100, ter.TerWinRect.top + 2), true);
                return ter.MouseLine;
            }

            /// The control's pixels as they are on the screen.
            internal Bitmap Shot()
            {
                Bitmap bm = new Bitmap(ter.ClientSize.Width, ter.ClientSize.Height);
                using (Graphics gr = Graphics.FromImage(bm))
                    gr.CopyFromScreen(ter.PointToScreen(Point.Empty), Point.Empty, ter.ClientSize);
                return bm;
            }

            public void Dispose()
            {
                Application.ThreadException -= Failed;
                form.Dispose();
            }
        }

        /// A document of n one-line paragraphs "Line 0 of the document." ...
        private static string Lines(int n, string extra = "")
        {
            StringBuilder sb = new StringBuilder(@"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0\fs20 ");
            for (int i = 0; i < n; i++)
                sb.Append("Line " + i + @" of the document.\par ");
            return sb.Append(extra).Append("}").ToString();
        }

        private static int[] Selection(Tern t)
        {
            int a, b, c, d;
            return t.TerGetSelection(out a, out b, out c, out d) ? new[] { a, b, c, d } : null;
        }

        [Fact]
        public void SelectionApiAndADragOverALine()
        {
            using (Window w = new Window(Lines(5), true))
            {
                TestTern t = w.ter;
                Assert.True(t.SelectTerText(1, 2, 2, 3, true));
                Assert.Equal(new[] { 1, 2, 2, 3 }, Selection(t));
                Assert.True(t.DeselectTerText(true));
                Assert.Null(Selection(t));

                // press on the first character of line 1, drag past its end
                int len = t.text[1].len;
                Point beg = w.At(1, 0), end = w.At(1, len - 1);
                end.X += 60;
                t.Down(MouseButtons.Left, beg);
                t.Move(MouseButtons.Left, new Point((beg.X + end.X) / 2, beg.Y));
                t.Move(MouseButtons.Left, end);
                t.Up(MouseButtons.Left, end);
                Assert.Equal(new[] { 1, 0, 1, len - 1 }, Selection(t));
                Assert.Equal("Line 1 of the document.", TernFixture.LineText(t, 1).Substring(0, len - 1));
            }
        }

        [Fact]
        public void SelectsWholeLinesWithTheRightButtonAndCharactersWithTheLeft()
        {
            using (Window w = new Window(Lines(5), true))
            {
                TestTern t = w.ter;
                Point from = w.At(1, 3), to = w.At(3, 5);
                t.Down(MouseButtons.Right, from);
                t.Move(MouseButtons.Right, to);
                t.Up(MouseButtons.Right, to);
                Assert.Equal(new[] { 1, 0, 3, t.text[3].len }, Selection(t));

                // a new press drops the old selection; the character under the mouse is taken in
                t.Down(MouseButtons.Left, from);
                Assert.Null(Selection(t));
                t.Move(MouseButtons.Left, w.At(2, 1));
                t.Move(MouseButtons.Left, to);
                t.Up(MouseButtons.Left, to);
                Assert.Equal(new[] { 1, 3, 3, 6 }, Selection(t));
            }
        }

        [Fact]
        public void NegativeColumnsAreAbsolutePositions()
        {
            using (Window w = new Window(Lines(5), true))
            {
                TestTern t = w.ter;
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
            using (Window w = new Window(Lines(80), false))
            {
                TestTern t = w.ter;
                int last = t.frame[0].ScrLastLine;
                Point below = new Point(w.At(1, 2).X, t.TerWinRect.bottom + 20);
                t.Down(MouseButtons.Left, w.At(1, 2));
                t.Move(MouseButtons.Left, below);
                Assert.True(w.Pump(() => t.BeginLine >= 3, 5000), "no scroll while the mouse is below the text");
                Assert.True(t.HilightEndRow > last, "end " + t.HilightEndRow + " last " + last + " begin " + t.BeginLine + " scrlast " + t.frame[0].ScrLastLine + " winh " + t.WinHeight + " cur " + t.CurLine);
                Assert.Equal(t.frame[0].ScrLastLine, t.HilightEndRow);

                t.Up(MouseButtons.Left, below);
                int top = t.BeginLine;
                w.Pump(null, 300);
                Assert.Equal(top, t.BeginLine);
                Assert.Equal(1, Selection(t)[0]);
            }
        }

        [Fact]
        public void ScrollThumbBringsALaterLineToTheTop()
        {
            using (Window w = new Window(Lines(80), true))
            {
                TestTern t = w.ter;
                Assert.True(t.VerBarOn);
                int pos = (1000 - t.VerThumbSize) / 2;

                // page mode: dragging shows the page box, letting go moves the pages
                t.VerScrollBarScroll(t.TerVScroll, new ScrollEventArgs(ScrollEventType.ThumbTrack, pos));
                Assert.True(t.PageBoxShowing);
                Assert.Equal(0, t.TerWinOrgY);
                t.VerScrollBarScroll(t.TerVScroll, new ScrollEventArgs(ScrollEventType.ThumbPosition, pos));
                Assert.InRange(w.TopLine(), 25, 55);
                Assert.Equal(pos, t.TerVScroll.Value);
            }
            using (Window w = new Window(Lines(80), false))
            {
                TestTern t = w.ter;
                int pos = (1000 - t.VerThumbSize) / 2;
                t.VerScrollBarScroll(t.TerVScroll, new ScrollEventArgs(ScrollEventType.ThumbTrack, pos));
                Assert.InRange(t.BeginLine, 30, 50);
                Assert.Equal(t.BeginLine, w.TopLine());
            }
        }

        [Fact]
        public void MiddleClickScrollsDownOnTheWheelTimerUntilTheNextClick()
        {
            using (Window w = new Window(Lines(80), true))
            {
                TestTern t = w.ter;
                Point center = w.At(5, 3);
                t.Down(MouseButtons.Middle, center);
                t.Up(MouseButtons.Middle, center);
                Assert.True(t.WheelShowing);
                t.Move(MouseButtons.None, new Point(center.X, center.Y + 60));
                Assert.Equal(tc.WheelDownCur, t.Cursor);
                Assert.True(w.Pump(() => w.TopLine() >= 3, 5000), "the wheel did not scroll down");

                t.Down(MouseButtons.Left, center);
                Assert.False(t.WheelShowing);
                int org = t.TerWinOrgY;
                w.Pump(null, 300);
                Assert.Equal(org, t.TerWinOrgY);
            }
        }

        [Fact]
        public void RestingOnALinkShowsItsTargetAndOnAChangeItsReviewer()
        {
            string rtf = @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}{\*\revtbl{Unknown;}{Alice;}}\f0\fs20 Go to "
                + @"{\field{\*\fldinst HYPERLINK ""http://example.com/x""}{\fldrslt here}} now.\par "
                + @"Some {\revised\revauth1 added words} here.\par }";
            using (Window w = new Window(rtf, true))
            {
                TestTern t = w.ter;
                Point link = w.At(0, 7);
                t.Move(MouseButtons.None, link);
                Assert.Equal(Cursors.Hand, t.Cursor);
                Assert.True(w.Pump(() => t.MouseStopDone, 3000));
                Assert.True(t.MouseStopMsgOn);
                Assert.StartsWith("http://example.com/x", t.MsgString[221]);
                using (Bitmap bm = w.Shot())
                    Assert.Equal(Color.FromArgb(255, 255, 225).ToArgb(), bm.GetPixel(link.X, link.Y - 16).ToArgb());

                t.MouseStopDone = false;
                t.Move(MouseButtons.None, w.At(1, 7));
                Assert.True(w.Pump(() => t.MouseStopDone, 3000));
                string tip;
                Assert.True(t.draw.TrackingComment(t.MouseStopLine, t.MouseStopCol, out tip));
                Assert.StartsWith("Alice\nInserted", tip);
            }
        }

        [Fact]
        public void AnimatedPictureTimerShowsTheNextFrame()
        {
            using (Window w = new Window(@"{\rtf1\ansi Picture: {\pict\pngblip\picw16\pich16\picwgoal240\pichgoal240 "
                + Hex(Solid(Color.Blue)) + @"}\par }", true))
            {
                TestTern t = w.ter;
                int pict = 0;
                for (int i = 1; i < t.TotalFonts; i++)
                {
                    if (t.TerFont[i].InUse && (t.TerFont[i].style & 128) != 0)
                        pict = i;
                }
                Assert.True(pict > 0);

                // two more frames, red then green, looping
                int red = t.TerPastePicture("", Solid(Color.Red), 0, 0, false);
                int green = t.TerPastePicture("", Solid(Color.Green), 0, 0, false);
                t.TerFont[pict].anim = new tc.StrAnim { NextAnim = red, delay = 100 };
                t.TerFont[red].anim = new tc.StrAnim { NextAnim = green, delay = 100 };
                t.TerFont[green].anim = new tc.StrAnim { NextAnim = red, delay = 100 };
                t.TerRepaint(false);
                w.Pump(null, 50);

                Func<Color> shown = delegate
                {
                    using (Bitmap bm = w.Shot())
                        return bm.GetPixel(t.TerFont[pict].PictX + t.TerWinRect.left + 8, t.TerFont[pict].PictY + t.TerWinRect.top + 8);
                };
                Assert.True(w.Pump(() => t.TerFont[pict].anim.CurAnim == red, 2000), "no first frame");
                Assert.Equal(Color.Red.ToArgb(), shown().ToArgb());
                Assert.True(w.Pump(() => t.TerFont[pict].anim.CurAnim == green, 2000), "no second frame");
                Assert.Equal(Color.Green.ToArgb(), shown().ToArgb());
            }
        }

        private static Bitmap Solid(Color c)
        {
            Bitmap bm = new Bitmap(16, 16);
            using (Graphics gr = Graphics.FromImage(bm))
                gr.Clear(c);
            return bm;
        }

        private static string Hex(Bitmap bm)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                bm.Save(ms, ImageFormat.Png);
                return BitConverter.ToString(ms.ToArray()).Replace("-", "");
            }
        }
    }
}
