/*
 * Tests RTF reading into a Tern's text store. Each test builds a fresh Tern and loads either
 * Data/features.rtf through TerInsertRtfFile or an inline string through InsertRtfBuf. It then
 * reads the result back through TernFixture's Paragraphs, FontAt, PfmtAt and LineText, and
 * compares the text, character fonts, paragraph formats, tabs, list ids, sections, headers,
 * footers and pages with what the RTF sets.
 */
using System.Drawing;
using Xunit;
using static CalvoTia.TE.Tests.TernFixture;

namespace CalvoTia.TE.Tests
{
    /// Jobs 1 and 2: RTF read into the text store through TerInsertRtfFile and InsertRtfBuf.
    public class RtfReadTests
    {
        private static Tern LoadFeatures()
        {
            Tern e = new Tern();
            // The load must succeed, so a later failure points at the content and not at the
            // reading.
            Assert.True(e.TerInsertRtfFile(DataFile("features.rtf"), 0, 0, false));
            return e;
        }

        [Fact]
        public void TerInsertRtfFileLoadsTheParagraphsOfAFile()
        {
            Tern e = LoadFeatures();

            // The é and the euro sign check that characters outside ASCII come through.
            Assert.Equal(new[] { "Heading", "Plain bold italic under big red caf\u00e9 \u20ac", "Centered", "Left\tRight",
                "Bullet item", "Numbered item" }, Paragraphs(e).GetRange(0, 6).ToArray());
        }

        [Fact]
        public void InsertRtfBufInsertsIntoAnExistingDocumentAtALineAndColumn()
        {
            Tern e = new Tern();
            Assert.True(e.InsertRtfBuf(@"{\rtf1 Hello world\par}", 0, 0, false));

            // Column 6 of "Hello world" is the 'w', so "big " lands between "Hello " and "world".
            Assert.True(e.InsertRtfBuf(@"{\rtf1 {\b big }}", 0, 6, false));

            Assert.Equal("Hello big world", Paragraphs(e)[0]);
            // Bold covers only the inserted run; "world" keeps the style it had.
            Assert.Equal(tc.STYLE_BOLD, FontAt(e, "big").style & tc.STYLE_BOLD);
            Assert.Equal(0, FontAt(e, "world").style & tc.STYLE_BOLD);
        }

        [Fact]
        public void CharacterRunsGetTheirFaceSizeStyleAndColour()
        {
            Tern e = LoadFeatures();

            tc.StrFont heading = FontAt(e, "Heading"), plain = FontAt(e, "Plain");
            // Sizes are in twips: 280 is 14 pt, 240 is 12 pt, and 360 below is 18 pt.
            Assert.Equal(("Arial", 280, tc.STYLE_BOLD), (heading.TypeFace, heading.TwipsSize, heading.style & tc.STYLE_BOLD));
            Assert.Equal(("Times New Roman", 240, 0), (plain.TypeFace, plain.TwipsSize, plain.style));
            Assert.Equal(tc.STYLE_BOLD, FontAt(e, "bold").style);
            Assert.Equal(tc.STYLE_ITALIC, FontAt(e, "italic").style);
            Assert.Equal(tc.STYLE_ULINE, FontAt(e, "under").style);
            Assert.Equal(360, FontAt(e, "big").TwipsSize);
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), FontAt(e, "red").TextColor.ToArgb());
            // "caf" comes after "big red" and is back at 240, so the size ends with its run.
            Assert.Equal(240, FontAt(e, "caf").TwipsSize);
        }

        [Fact]
        public void ParagraphsGetIndentsAlignmentSpacingStyleTabsAndListLevels()
        {
            Tern e = LoadFeatures();

            tc.StrPfmt plain = PfmtAt(e, "Plain");
            // These are twips: a 720 left indent, a 360 right indent and a -360 hanging first
            // line, with justified alignment.
            Assert.Equal((720, 360, -360, tc.PARA_JUSTIFY),
                (plain.LeftIndentTwips, plain.RightIndentTwips, plain.FirstIndentTwips, plain.flags & tc.PARA_ALIGN));
            Assert.Equal(tc.PARA_CENTER, PfmtAt(e, "Centered").flags & tc.PARA_ALIGN);

            tc.StrPfmt heading = PfmtAt(e, "Heading");
            // The style name is found through the paragraph's StyId in StyleId.
            Assert.Equal((240, 60, "Heading 1"), (heading.SpaceBefore, heading.SpaceAfter, e.StyleId[heading.StyId].name));

            tc.StrTab tabs = e.TerTab[PfmtAt(e, "Left").TabId];
            // There is one tab stop, right-aligned at 5000 twips with dot leaders.
            Assert.Equal((1, 5000, (int)TabType.Right, tc.TAB_LEADER_DOT), (tabs.count, tabs.pos[0], tabs.type[0], (int)tabs.flags[0]));

            tc.StrBlt bullet = e.TerBlt[PfmtAt(e, "Bullet item").BltId], number = e.TerBlt[PfmtAt(e, "Numbered item").BltId];
            // The bullet and the numbered item use list ids 1 and 2, both at level 0.
            Assert.Equal((1, 0), (bullet.ls, bullet.lvl));
            Assert.Equal((2, 0), (number.ls, number.lvl));
        }

        [Fact]
        public void OldStyleNumberedParagraphsCountUpFromTheirStart()
        {
            // the second list names a font (\pnf) that the font table does not hold
            Tern e = new Tern();
            // The first list counts in decimal and puts "." after each number. The second counts
            // in capital letters and puts ")" after each, and its paragraphs have no \pntext, so
            // their numbers can come only from the \pn settings.
            Assert.True(e.InsertRtfBuf(@"{\rtf1{\fonttbl{\f0 Arial;}}\pard{\pntext 1.\tab}{\*\pn\pnlvlbody\pndec\pnstart1{\pntxta.}}"
                + @"\fi-360\li720 one\par{\pntext 2.\tab}two\par{\pntext 3.\tab}three\par"
                + @"\pard{\*\pn\pnlvlbody\pnucltr\pnf31507\pnstart1{\pntxta)}}\fi-360\li720 four\par five\par}", 0, 0, false));

            string[] numbers = new string[5];
            for (int line = 0; line < 5; line++)
                e.draw.BulletText(line, e.text[line].pfmt, out numbers[line], out _);
            Assert.Equal(new[] { "1.", "2.", "3.", "A)", "B)" }, numbers);
        }

        [Fact]
        public void SectionsHeadersFootersFootnotesAndPagesAreRead()
        {
            Tern e = LoadFeatures();

            // When section 0 has no header (FirstLine below 0), section 1 is used.
            tc.StrSect first = e.TerSect[e.TerSect[0].hdr.FirstLine >= 0 ? 0 : 1];
            // Landscape, 11 by 8.5 inches, with 0.75-inch side margins.
            Assert.Equal((false, 11f, 8.5f, 0.75f, 0.75f), (first.IsPortrait, first.PgWidth, first.PgHeight, first.LeftMargin, first.RightMargin));

            // FirstLine is the header's delimiter line, so its text is on the next line.
            Assert.Equal("Header text\n", LineText(e, first.hdr.FirstLine + 1));
            // Header lines carry 4096 in the PAGE_HDR_FTR bits and footer lines carry 8192.
            Assert.Equal(4096, e.PfmtId[e.text[first.hdr.FirstLine + 1].pfmt].flags & COp.PAGE_HDR_FTR);
            Assert.Equal("Footer text\n", LineText(e, first.ftr.FirstLine + 1));
            Assert.Equal(8192, e.PfmtId[e.text[first.ftr.FirstLine + 1].pfmt].flags & COp.PAGE_HDR_FTR);

            // The footnote's own text is marked as a footnote; the body text "Note here" that
            // refers to it is not.
            Assert.Equal(tc.efFootnote, FontAt(e, " The footnote.").style & tc.efFootnote);
            Assert.Equal(0, FontAt(e, "Note here").style & tc.efFootnote);

            Assert.Equal(2, e.TotalPages);
            // Pages count from 0 here, so PageInfo[1] is the second page, and it starts with the
            // second section.
            Assert.Equal(1, e.text[e.PageInfo[1].FirstLine].page);
            Assert.Contains("Second section", LineText(e, e.PageInfo[1].FirstLine));
        }

        [Fact]
        public void ReadingFailsOnTextThatIsNotRtfAMissingFileAndStopsWhereTheInputEnds()
        {
            Tern e = new Tern();

            // Text without an RTF header and a missing file both fail, and the document stays one
            // empty paragraph.
            Assert.False(e.InsertRtfBuf("Just some text", 0, 0, false));
            Assert.False(e.TerInsertRtfFile(DataFile("missing.rtf"), 0, 0, false));
            Assert.Equal(new[] { "" }, Paragraphs(e).ToArray());

            // The unclosed groups still succeed. "Second" has no end mark and comes back as the
            // last paragraph because Paragraphs keeps trailing text.
            Assert.True(e.InsertRtfBuf(@"{\rtf1 First\par {\b Second", 0, 0, false));
            Assert.Equal(new[] { "First", "Second" }, Paragraphs(e).ToArray());
        }
    }
}
