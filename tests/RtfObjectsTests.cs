using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;
using static CalvoTia.TE.Tests.TernFixture;

namespace CalvoTia.TE.Tests
{
    /// Jobs 1 and 2 for the rest of RTF: tables, pictures, objects, shapes and frames, fields,
    /// bookmarks, tags, form fields and revisions read into the store.
    public class RtfObjectsTests
    {
        private static Tern LoadObjects()
        {
            Tern e = new Tern();
            Assert.True(e.TerInsertRtfFile(DataFile("objects.rtf"), 0, 0, false));
            return e;
        }

        /// The line that holds a text.
        private static tc.StrLine LineAt(Tern e, string text)
        {
            // The first line that contains the text is returned. Assert.Fail throws, so null is
            // never returned.
            for (int line = 0; line < e.TotalLines; line++)
            {
                if (LineText(e, line).Contains(text))
                    return e.text[line];
            }
            Assert.Fail("text not found: " + text);
            return null;
        }

        /// The picture (its font-table slot) in front of a text.
        private static tc.StrFont PictBefore(Tern e, string text)
        {
            // A picture is one TXO_PICT character in the text. Searching for it with the text
            // behind picks the picture just before that text.
            tc.StrFont pict = FontAt(e, (char)tc.TXO_PICT + text);
            // The WF_PICT_OBJ bit marks the slot as a picture rather than a font.
            Assert.Equal(tc.WF_PICT_OBJ, pict.style & tc.WF_PICT_OBJ);
            return pict;
        }

        /// The text of each cell of a row, in order (without cell and row ends).
        private static string[] RowTexts(Tern e, int row)
        {
            List<string> texts = new List<string>();
            string CellEnd = new string(e.CellChar, 1), RowEnd = new string((char)tc.TXO_ENDROW, 1);
            // Cells are chained by NextCell, and a value of 0 or less ends the chain.
            for (int cell = e.TableRow[row].FirstCell; cell > 0; cell = e.cell[cell].NextCell)
            {
                StringBuilder text = new StringBuilder();
                // Lines are gathered by cell id, so a cell of several lines reads as one string.
                for (int line = 0; line < e.TotalLines; line++)
                {
                    if (e.text[line].cid == cell)
                        text.Append(LineText(e, line).Replace(CellEnd, "").Replace(RowEnd, ""));
                }
                texts.Add(text.ToString());
            }
            return texts.ToArray();
        }

        [Fact]
        public void TableRowsKeepTheirCellsWidthsTextBordersAndShading()
        {
            Tern e = LoadObjects();
            int a1 = LineAt(e, "A1").cid, b1 = LineAt(e, "B1").cid, row1 = e.cell[a1].row, row2 = e.TableRow[row1].NextRow;

            Assert.Equal(new[] { "A1", "B1" }, RowTexts(e, row1));
            Assert.Equal(new[] { "A2", "B2" }, RowTexts(e, row2));
            Assert.Equal(-1, e.TableRow[row2].NextRow);
            // A negative MinHeight is the RTF \trrh form for an exact row height.
            Assert.Equal((100, 108, -400, tc.PARA_CENTER),
                (e.TableRow[row1].indent, e.TableRow[row1].CellMargin, e.TableRow[row1].MinHeight, e.TableRow[row1].align));
            // Cell x and width come from consecutive \cellx: 100 + 1900 = 2000, where B1 starts,
            // and 2000 + 3000 = 5000.
            Assert.Equal((100, 1900, 2000, 3000), (e.cell[a1].x, e.cell[a1].width, e.cell[b1].x, e.cell[b1].width));

            // sides with their widths and colours; a side without \brdrw is a thin line
            Assert.Equal((1 | 2, 10, 30, Color.Red.ToArgb()),
                (e.cell[a1].border, e.cell[a1].BorderWidth[0], e.cell[a1].BorderWidth[1], e.cell[a1].BorderColor[1].ToArgb()));
            Assert.Equal((4, 10), (e.cell[b1].border, e.cell[b1].BorderWidth[2]));
            Assert.Equal(0, e.cell[LineAt(e, "A2").cid].border);

            // background colour; 50 % green shading over white; vertical alignment
            Assert.Equal(Color.Blue.ToArgb(), e.cell[a1].BackColor.ToArgb());
            // Taking green as 0,128,0, 50 % over white moves each channel halfway to 255: 0 gives
            // 128 and 128 gives 192.
            Assert.Equal(Color.FromArgb(128, 192, 128).ToArgb(), e.cell[b1].BackColor.ToArgb());
            Assert.Equal(tc.CELL_VALIGN_CENTER, e.cell[b1].flags & (tc.CELL_VALIGN_CENTER | tc.CELL_VALIGN_BOTTOM));
        }

        [Fact]
        public void AWordTableWithATableStyleKeepsItsCellsAndTheTextAfterIt()
        {
            Tern e = new Tern();
            // The \ts11 table style is defined in the stylesheet and used by the row. The text
            // after \row must land outside the table.
            Assert.True(e.InsertRtfBuf(@"{\rtf1{\stylesheet{\ql Normal;}{\*\ts11\tsrowd\trpaddl108 \ql Normal Table;}}\pard Before.\par"
                + @"\trowd\ts11\trgaph108\cellx4567\cellx9242\pard\intbl Cell one\cell Cell two\cell\row\pard After the table.\par}", 0, 0, false));

            Assert.Equal(new[] { "Cell one", "Cell two" }, RowTexts(e, e.cell[LineAt(e, "Cell one").cid].row));
            // A cid of 0 means the line is in no cell.
            Assert.Equal(0, LineAt(e, "After the table.").cid);
        }

        [Fact]
        public void MergedAndNestedCellsKeepTheirSpansLevelsAndParents()
        {
            Tern e = LoadObjects();

            // \clmrg joins two columns; \clvmrg continues the cell above
            tc.StrCell m1 = e.cell[LineAt(e, "M1").cid], v1 = e.cell[LineAt(e, "V1").cid];
            Assert.Equal(new[] { "M1", "V1" }, RowTexts(e, m1.row));
            // The empty third cell continues V1 from the row above.
            Assert.Equal(new[] { "M2", "M3", "" }, RowTexts(e, e.TableRow[m1.row].NextRow));
            // The merged cell spans both columns: x 0, width 5000.
            Assert.Equal((2, 0, 5000), (m1.ColSpan, m1.x, m1.width));
            Assert.Equal((1, 2), (v1.ColSpan, v1.RowSpan));

            // a table in the second cell of a row
            int outer = LineAt(e, "Outer").cid, holder = e.cell[outer].NextCell;
            int n1 = LineAt(e, "N1").cid, n2 = LineAt(e, "N2").cid;
            // The holder cell reads empty because its lines belong to the nested table's cells.
            Assert.Equal(new[] { "Outer", "" }, RowTexts(e, e.cell[outer].row));
            Assert.Equal(new[] { "N1", "N2" }, RowTexts(e, e.cell[n1].row));
            // Outer cells are level 0. Nested cells are level 1 and point back to the cell that
            // holds them.
            Assert.Equal((0, 4000), (e.cell[holder].level, e.cell[holder].width));
            Assert.Equal((1, holder, 1500), (e.cell[n1].level, e.cell[n1].ParentCell, e.cell[n1].width));
            Assert.Equal((1, holder, 2000), (e.cell[n2].level, e.cell[n2].ParentCell, e.cell[n2].width));
        }

        [Fact]
        public void PicturesGetASlotTheirTypeAndTheirSizeInTwipsAndPixels()
        {
            Tern e = LoadObjects();

            tc.StrFont png = PictBefore(e, "B"), sized = PictBefore(e, "D"), wmf = PictBefore(e, "F"), dib = PictBefore(e, "H");
            Assert.Equal((ImageFormat.Png.Guid, 2, 3), (png.ImageType, png.image.Width, png.image.Height));
            // 1440 twips to the inch at 96 pixels gives 15 twips a pixel. So 30 x 45 twips is 2 x
            // 3 pixels, and the sized picture's 300 x 450 twips is 20 x 30 pixels.
            Assert.Equal((30, 45, 2, 3), (png.PictWidth, png.PictHeight, png.CharWidth[24], png.height));
            Assert.Equal((300, 450, 20, 30), (sized.PictWidth, sized.PictHeight, sized.CharWidth[24], sized.height));

            Assert.IsType<Metafile>(wmf.image);
            Assert.NotEqual(IntPtr.Zero, wmf.hMeta);
            // 1440 x 720 twips is 96 x 48 pixels at 15 twips a pixel.
            Assert.Equal((ImageFormat.Wmf.Guid, 1440, 720, 96, 48),
                (wmf.ImageType, wmf.PictWidth, wmf.PictHeight, wmf.CharWidth[24], wmf.height));

            Assert.Equal((2, 3, 30, 45), (dib.image.Width, dib.image.Height, dib.PictWidth, dib.PictHeight));

            // an embedded object shows its result picture and keeps its data
            tc.StrFont obj = PictBefore(e, "Object");
            Assert.Equal((1, 1, 5), (obj.ObjectType, obj.ObjData[0], obj.ObjData[1]));
            Assert.Equal(2, obj.image.Width);
        }

        [Fact]
        public void BinaryPictureDataIsReadByItsByteCount()
        {
            byte[] png = File.ReadAllBytes(DataFile("objects-link.png"));
            // \binN is followed by N raw bytes. Each byte goes in as a char of the same value, so
            // bytes that look like braces or backslashes test the byte count.
            StringBuilder rtf = new StringBuilder(@"{\rtf1 A{\pict\pngblip\bin" + png.Length + " ");
            foreach (byte b in png)
                rtf.Append((char)b);
            rtf.Append(@"}B\par}");

            Tern e = new Tern();
            Assert.True(e.InsertRtfBuf(rtf.ToString(), 0, 0, false));

            // The whole picture is one character between A and B.
            Assert.Equal("A" + (char)tc.TXO_PICT + "B", Paragraphs(e)[0]);
            Assert.Equal((2, 3), (PictBefore(e, "B").image.Width, PictBefore(e, "B").image.Height));
        }

        [Fact]
        public void APictureWithBrokenHexDataDoesNotStopTheRestOfTheDocument()
        {
            Tern e = new Tern();
            // "zz" is not hex. The text must go on, and the loop checks that no picture slot stays
            // in use.
            Assert.True(e.InsertRtfBuf(@"{\rtf1 A{\pict\pngblip 89504e470d0a1a0a00zz0d0a}B\par After\par}", 0, 0, false));

            Assert.Equal(new[] { "AB", "After" }, Paragraphs(e).GetRange(0, 2).ToArray());
            for (int i = 0; i < e.TotalFonts; i++)
                Assert.False(e.TerFont[i].InUse && (e.TerFont[i].style & tc.WF_PICT_OBJ) != 0);

            // metafile data that System.Drawing cannot read
            e = new Tern();
            // Four hex digits are too short for a metafile. Both pictures are dropped and A, B and
            // C are kept.
            Assert.True(e.InsertRtfBuf(@"{\rtf1 A{\pict\wmetafile8 0100}B{\pict\emfblip 0100}C\par}", 0, 0, false));
            Assert.Equal("ABC", Paragraphs(e)[0]);
        }

        [Fact]
        public void ALinkedPictureIsLoadedFromTheFileNextToTheRtf()
        {
            Tern e = LoadObjects();

            tc.StrFont link = PictBefore(e, "Linked");
            // The link is kept as a full path.
            Assert.Equal(Path.GetFullPath(DataFile("objects-link.png")), link.LinkFile);
            Assert.Equal((2, 3, 30, 45), (link.image.Width, link.image.Height, link.PictWidth, link.PictHeight));

            // a shape's picture named by pibName, a character of the name written as an escaped hex escape
            string name = Path.GetFullPath(DataFile("objects-link.png")).Replace("-", @"\\'2d");
            e = new Tern();
            // Each '-' of the path is written as \\'2d, so the file is found only if that escape
            // turns back into '-'.
            Assert.True(e.InsertRtfBuf(@"{\rtf1 {\shp{\*\shpinst\shpleft0\shptop0\shpright600\shpbottom900{\sp{\sn shapeType}{\sv 75}}"
                + @"{\sp{\sn pibName}{\sv " + name + @"}}}}Shape\par}", 0, 0, false));
            // Slots are searched from 1 because the shape's slot number is not fixed.
            Assert.Contains(Enumerable.Range(1, e.TotalFonts - 1), i => e.TerFont[i].InUse && e.TerFont[i].LinkFile == Path.GetFullPath(DataFile("objects-link.png")));
        }

        [Fact]
        public void FieldsKeepTheirIdsCodesAndResults()
        {
            // The date is read before and after loading, so a day change during the load still
            // passes.
            string before = DateTime.Now.ToString("yyyy-MM-dd");
            Tern e = LoadObjects();
            string after = DateTime.Now.ToString("yyyy-MM-dd");

            // the hyperlink shows its result; the date field shows today's date in its picture
            string para = Paragraphs(e).Find(p => p.StartsWith("See "));
            Assert.Contains(para, new[] { "See link text and " + before + ".", "See link text and " + after + "." });

            // The date field is found by the year, its first four characters.
            tc.StrFont link = FontAt(e, "link text"), date = FontAt(e, after.Substring(0, 4));
            Assert.Equal((14, "\"http://example.com/\""), (link.FieldId, link.FieldCode));
            Assert.Equal((8, "yyyy-MM-dd"), (date.FieldId, date.FieldCode));
            Assert.Equal(0, FontAt(e, "See").FieldId);
        }

        [Fact]
        public void BookmarksAndTagsMarkTheCharacterAfterThem()
        {
            Tern e = LoadObjects();

            tc.StrLine line = LineAt(e, "Marked");
            string text = new string(line.txt, 0, line.len);
            // ctid holds a CharTag index per character. A tag sits on the first character of the
            // text that follows it.
            tc.StrCharTag mark = e.CharTag[line.ctid[text.IndexOf("Marked")]], tag = e.CharTag[line.ctid[text.IndexOf("Tagged")]];

            Assert.Equal((1, "mark1"), (mark.type, mark.name));
            Assert.Equal((0, "tag1", 7, "info"), (tag.type, tag.name, tag.AuxInt, tag.AuxText));
            // A ctid of 0 means the character carries no tag.
            Assert.Equal(0, line.ctid[text.IndexOf("text")]);
        }

        [Fact]
        public void TextBoxesDrawnBoxesAndPositionedParagraphsBecomeParaFrames()
        {
            Tern e = LoadObjects();

            tc.StrParaFrame box = e.ParaFrame[LineAt(e, "Box text").fid], framed = e.ParaFrame[LineAt(e, "Framed text").fid],
                drawn = e.ParaFrame[LineAt(e, "Drawn text").fid];
            Assert.Equal((1440, 720, 2880, 1440), (box.x, box.ParaY, box.width, box.height));
            Assert.Equal((2880, 1440, 3000, 1000), (framed.x, framed.ParaY, framed.width, framed.height));
            Assert.Equal((100, 200, 2000, 800), (drawn.x, drawn.ParaY, drawn.width, drawn.height));
            Assert.Equal(tc.PM_USEABSX | tc.PM_USEABSY, framed.flags & (tc.PM_USEABSX | tc.PM_USEABSY));

            // Three different ids show each box got its own frame. An fid of 0 means no frame.
            Assert.Equal(3, new HashSet<int> { LineAt(e, "Box text").fid, LineAt(e, "Framed text").fid, LineAt(e, "Drawn text").fid }.Count);
            Assert.Equal((0, 0), (LineAt(e, "Body").fid, LineAt(e, "End").fid));
            Assert.DoesNotContain("Result", Paragraphs(e));
        }

        [Fact]
        public void ACheckBoxFormFieldBecomesACheckBox()
        {
            Tern e = LoadObjects();

            tc.StrFont box = PictBefore(e, " ticked");
            Assert.Equal((3, "Check1"), (box.FieldId, box.form.name));
            Assert.True(Assert.IsType<CheckBox>(box.ctl).Checked);
        }

        [Fact]
        public void InsertedAndDeletedRunsNameTheirReviewer()
        {
            Tern e = LoadObjects();

            tc.StrFont inserted = FontAt(e, "inserted"), deleted = FontAt(e, "deleted"), plain = FontAt(e, "Old");
            // InsRev and DelRev index the reviewer table, and 0 means no revision.
            Assert.Equal(("Alice Smith", 0), (e.reviewer[inserted.InsRev].name, inserted.DelRev));
            Assert.Equal((0, "Alice Smith"), (deleted.InsRev, e.reviewer[deleted.DelRev].name));
            Assert.Equal((0, 0), (plain.InsRev, plain.DelRev));
        }
    }
}
