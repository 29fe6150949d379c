using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalvoTia.TE.Tests
{
    /// Helpers the tests share: sample files and reading the text store back.
    internal static class TernFixture
    {
        internal static string DataFile(string name)
        {
            return Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }

        internal static string LineText(Tern e, int line)
        {
            return new string(e.text[line].txt, 0, e.text[line].len);
        }

        /// The body paragraphs (headers, footers and their delimiter lines left out), without their end marks.
        internal static List<string> Paragraphs(Tern e)
        {
            List<string> paras = new List<string>();
            StringBuilder para = new StringBuilder();
            for (int line = 0; line < e.TotalLines; line++)
            {
                if ((e.PfmtId[e.text[line].pfmt].flags & COp.PAGE_HDR_FTR) != 0
                    || (e.text[line].flags & COp.LFLAG_HDRS_FTRS) != 0)
                    continue;
                string text = LineText(e, line);
                // A paragraph or section mark ends the paragraph; text left after the last mark is
                // still returned at 47.
                if (text.Length > 0 && (text[text.Length - 1] == e.ParaChar || text[text.Length - 1] == tc.SECT_CHAR))
                {
                    para.Append(text, 0, text.Length - 1);
                    paras.Add(para.ToString());
                    para.Clear();
                }
                else
                    para.Append(text);
            }
            if (para.Length > 0)
                paras.Add(para.ToString());
            return paras;
        }

        /// The line and font id of the first character of a text.
        internal static tc.StrFont FontAt(Tern e, string text)
        {
            for (int line = 0; line < e.TotalLines; line++)
            {
                int col = LineText(e, line).IndexOf(text);
                if (col >= 0)
                    return e.TerFont[e.text[line].fmt != null ? e.text[line].fmt[col] : e.text[line].UniFmt];
            }
            Assert.Fail("text not found: " + text);
            return null;
        }

        /// The paragraph format of the line that holds a text.
        internal static tc.StrPfmt PfmtAt(Tern e, string text)
        {
            for (int line = 0; line < e.TotalLines; line++)
            {
                if (LineText(e, line).Contains(text))
                    return e.PfmtId[e.text[line].pfmt];
            }
            Assert.Fail("text not found: " + text);
            return null;
        }
    }

    /// A Tern on a form shown at the screen's top left. The first paint shows the evaluation notice, which
    /// Show closes as a user does (its OK button). Exceptions thrown while the window handles a message fail the test.
    internal sealed class TernWindow : IDisposable
    {
        internal readonly Form form = new Form();
        internal readonly Tern ter;
        private Exception failure;

        internal TernWindow(Tern ter, int height)
        {
            this.ter = ter;
            Application.ThreadException += Failed;
            form.StartPosition = FormStartPosition.Manual;
            form.Location = Point.Empty;
            form.ClientSize = new Size(640, height);
            ter.Dock = DockStyle.Fill;
            form.Controls.Add(ter);
        }

        /// Show the form, close the evaluation notice of the first paint, and let the control paint.
        internal void Show()
        {
            bool closed = false;
            Timer closer = new Timer();
            closer.Interval = 50;
            // Once a click succeeds, CloseNotice is no longer called on later ticks, so it never
            // presses a button twice.
            closer.Tick += delegate { closed = closed || CloseNotice(); };
            closer.Start();
            form.Show();
            // Waits at most 10 seconds for the notice to be closed; a failure raised meanwhile
            // also ends the wait, so the Assert.Null in Pump reports it instead of the notice
            // assert.
            Pump(() => closed || failure != null, 10000);
            closer.Dispose();
            Assert.True(closed, "the evaluation notice did not show on the first paint");
            ter.Refresh();
            Pump(null, 300);
        }

        /// Press the OK button of the evaluation notice if it shows.
        private bool CloseNotice()
        {
            foreach (Form f in Application.OpenForms)
            {
                if (f == form || !f.Text.StartsWith("Evaluation"))
                    continue;
                foreach (Control c in f.Controls)
                {
                    if (c is Button)
                    {
                        ((Button)c).PerformClick();
                        return true;
                    }
                }
            }
            return false;
        }

        private void Failed(object sender, System.Threading.ThreadExceptionEventArgs ev)
        {
            // Only the first exception is kept; later ones are dropped.
            failure = failure ?? ev.Exception;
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
            // Every Pump call checks for failures, so an exception from a message fails the test
            // in the next Pump, not where it was thrown.
            Assert.Null(failure);
            // When there is no done condition, the loop runs the full time and Pump always returns
            // true.
            return done == null || done();
        }

        /// The control's pixels as they are on the screen.
        internal Bitmap Shot()
        {
            // CopyFromScreen reads what the screen shows, so any window over the control ends up
            // in the picture.
            Bitmap bm = new Bitmap(ter.ClientSize.Width, ter.ClientSize.Height);
            using (Graphics gr = Graphics.FromImage(bm))
                gr.CopyFromScreen(ter.PointToScreen(Point.Empty), Point.Empty, ter.ClientSize);
            return bm;
        }

        public void Dispose()
        {
            // ThreadException is a static event; removing the handler keeps later tests'
            // exceptions from landing on this disposed window.
            Application.ThreadException -= Failed;
            form.Dispose();
        }
    }
}
