using System.Collections.Generic;
using System.IO;
using System.Text;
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
}
