using System;
using System.Drawing;

namespace CalvoTia.TE
{
    /// The RTF control-word dispatcher: ProcessRtfControl and the word groups it hands the words to.
    internal partial class CRtfr : COp
    {
        /*****************************************************************************
            ProcessRtfControl:
            Act on the control word just read (rtf.CurWord, IntParam, param,
            IgnoreText). Returns 0 to go on, 1 when the input ended inside a group,
            2 for data that cannot be read, 3 when the text could not be imported
            (the error is already reported).
        ******************************************************************************/
        internal int ProcessRtfControl(tc.ClsRtf rtf)
        {
            string word = rtf.CurWord;
            int ret;

            // words that stand for text: they add to the pending text
            if ((ret = RtfTextWord(rtf, word)) >= 0)
                return ret;

            // every other word may change the formatting: the pending text goes first
            if (!FlushRtfText(rtf))
                return 3;

            // The groups are tried in this order and the first result of 0 or more ends the word,
            // so a word that two groups know (\chftn, \cell) reaches the later group only when the
            // earlier one returns -1.
            if ((ret = RtfDestWord(rtf, word)) >= 0)
                return ret;

            if ((ret = RtfDocWord(rtf, word)) >= 0)
                return ret;

            if ((ret = RtfSectWord(rtf, word)) >= 0)
                return ret;

            if ((ret = RtfParaWord(rtf, word)) >= 0)
                return ret;

            if ((ret = RtfCharWord(rtf, word)) >= 0)
                return ret;

            if ((ret = RtfObjectWord(rtf, word)) >= 0)
                return ret;

            // an unknown destination after \* is skipped; another unknown word is ignored
            if (rtf.IgnoreText)
                return SkipRtfDest(rtf);

            // An unknown word outside a \* destination is dropped and reading goes on.
            return 0;
        }

        /*****************************************************************************
            RtfTextWord:
            The words that stand for characters: paragraph, line, page, column and
            section ends, tabs, \u, typographic symbols, the footnote number in a
            note. -1 when the word is none of them.
        ******************************************************************************/
        internal int RtfTextWord(tc.ClsRtf rtf, string word)
        {
            ref tc.StrRtfGroup g = ref rtf.group[rtf.GroupLevel];
            string str;

            switch (word)
            {
                case "par":
                    // After a paragraph end a \ftnalt no longer renumbers the last reference mark,
                    // because RenumberRtfEndnoteMark returns on a negative line.
                    rtf.FtnMarkLine = -1;
                    return AddRtfChar(rtf, e.ParaChar) && FlushRtfText(rtf) ? 0 : 3;

                case "line":
                    // A line break within a paragraph is character 11, not the paragraph
                    // character.
                    return AddRtfChar(rtf, (char)11) ? 0 : 3;

                case "tab":
                    return AddRtfChar(rtf, '\t') ? 0 : 3;

                case "page":
                    return SendRtfBreak(rtf, (char)tc.TXO_PAGE) ? 0 : 3;

                case "column":
                    return SendRtfBreak(rtf, (char)tc.COL_CHAR) ? 0 : 3;

                case "sect":
                    return SendRtfBreak(rtf, (char)tc.SECT_CHAR) ? 0 : 3;

                case "u":
                    return AddRtfUnicode(rtf, rtf.IntParam) ? 0 : 3;

                case "uc":
                    g.UcIgnoreCount = Math.Max(0, rtf.IntParam);
                    return 0;

                case "bullet":      return AddRtfChar(rtf, '\u2022') ? 0 : 3;
                case "emdash":      return AddRtfChar(rtf, '\u2014') ? 0 : 3;
                case "endash":      return AddRtfChar(rtf, '\u2013') ? 0 : 3;
                case "emspace":     return AddRtfChar(rtf, '\u2003') ? 0 : 3;
                case "enspace":     return AddRtfChar(rtf, '\u2002') ? 0 : 3;
                case "qmspace":     return AddRtfChar(rtf, '\u2005') ? 0 : 3;
                case "lquote":      return AddRtfChar(rtf, '\u2018') ? 0 : 3;
                case "rquote":      return AddRtfChar(rtf, '\u2019') ? 0 : 3;
                case "ldblquote":   return AddRtfChar(rtf, '\u201C') ? 0 : 3;
                case "rdblquote":   return AddRtfChar(rtf, '\u201D') ? 0 : 3;
                case "zwj":         return AddRtfChar(rtf, '\u200D') ? 0 : 3;
                case "zwnj":        return AddRtfChar(rtf, '\u200C') ? 0 : 3;
                case "ltrmark":     return AddRtfChar(rtf, '\u200E') ? 0 : 3;
                case "rtlmark":     return AddRtfChar(rtf, '\u200F') ? 0 : 3;
                case "~":           return AddRtfChar(rtf, '\u00A0') ? 0 : 3;  // nonbreaking space
                case "-":           return AddRtfChar(rtf, '\u00AD') ? 0 : 3;  // optional hyphen
                case "_":           return AddRtfChar(rtf, '\u2011') ? 0 : 3;  // nonbreaking hyphen

                case "cell":
                case "nestcell":
                    // a cell end puts the text before it in the table, also without \intbl
                    // (the cell end itself: RtfTableWord)
                    if (!g.InTable)
                    {
                        g.InTable = true;
                        // The table level is only ever raised here, never lowered.
                        g.level = Math.Max(g.level, RtfTableInitLevel(rtf));
                    }
                    // InTable is set before -1 is returned, so the flush in ProcessRtfControl
                    // sends the text before the cell end as table text.
                    return -1;

                case ":":           // index subentry, formula: nothing to show
                case "|":
                    return 0;

                case "chftn":
                    if (False(g.style & FNOTEALL))
                        return -1;                          // the reference mark in the text: RtfDocWord

                    // the number at the start of the note repeats its reference mark
                    if (True(g.style & tc.efEndnote))
                        FmtRtfFootnoteNbr(rtf, out str, rtf.EndStart + Math.Max(0, rtf.EndNbr - 1), rtf.EndNumFmt);
                    else
                        FmtRtfFootnoteNbr(rtf, out str, rtf.FtnStart + Math.Max(0, rtf.FtnNbr - 1), rtf.FtnNumFmt);

                    // Inside the note the number already counted is repeated: FtnNbr 3 with
                    // \ftnstart1 gives 3, and a note with no mark before it (FtnNbr 0) gives the
                    // start number.
                    for (int i = 0; i < str.Length; i++)
                        if (!AddRtfChar(rtf, str[i]))
                            return 3;
                    return 0;
            }

            return -1;
        }

        /*****************************************************************************
            RtfDestWord:
            Destinations: the tables and groups that have readers of their own, header,
            footer and footnote groups, and the groups that hold no document text
            (skipped). -1 when the word is none of them.
        ******************************************************************************/
        internal int RtfDestWord(tc.ClsRtf rtf, string word)
        {
            ref tc.StrRtfGroup g = ref rtf.group[rtf.GroupLevel];

            switch (word)
            {
                case "fonttbl":
                    return ReadRtfFontTable(rtf);

                case "colortbl":
                    return ReadRtfColorTable(rtf);

                case "stylesheet":
                    g.gflags |= tc.RGFLAGS_STYLESHEET;      // each group in it defines a style (GetRtfWord)
                    return 0;

                case "listtable":
                    return ReadRtfList(rtf);

                case "listoverridetable":
                    return ReadRtfListOr(rtf);

                case "revtbl":
                    // A reviewer table that cannot be read ends the read as input that ended
                    // inside a group.
                    return ReadRtfReviewers(rtf) ? 0 : 1;

                case "pn":
                    return ReadRtfBullet(rtf);

                case "ds":                  // a section or table style: skipped where the stylesheet defines it
                case "ts":
                    // Outside a style definition \ds and \ts are ignored and the group's text is
                    // read on.
                    return True(g.gflags & tc.RGFLAGS_STYLEDEF) ? SkipRtfDest(rtf) : 0;

                case "header":
                case "headerr":
                    // The flag bits say whether the document keeps its own block of this kind;
                    // then the whole group is skipped.
                    return BeginRtfHdrFtr(rtf, (char)tc.HDR_CHAR, tc.PARA_HDR, True(rtf.flags & 1024));
                case "headerf":
                    return BeginRtfHdrFtr(rtf, (char)tc.FHDR_CHAR, tc.PARA_HDR, True(rtf.flags1 & 8));
                case "footer":
                case "footerr":
                    return BeginRtfHdrFtr(rtf, (char)tc.FTR_CHAR, tc.PARA_FTR, True(rtf.flags & 2048));
                case "footerf":
                    return BeginRtfHdrFtr(rtf, (char)tc.FFTR_CHAR, tc.PARA_FTR, True(rtf.flags1 & 16));

                case "footnote":
                    // The note flag goes on the group's character style, which the \chftn inside
                    // the note tests.
                    g.style |= tc.efFootnote;
                    return 0;

                case "ftnalt":
                    g.style |= tc.efEndnote;
                    // This must run before the note's own \chftn, which reads EndNbr - 1 as the
                    // number just given here.
                    RenumberRtfEndnoteMark(rtf);
                    return 0;

                // groups that hold no document text
                case "headerl":             // left-page header/footer: the control keeps one per section
                // Left-page blocks are skipped so that each section keeps only one header and one
                // footer.
                case "footerl":
                case "pntext":              // the number text of a paragraph: the numbering is rebuilt
                case "listtext":
                case "info":
                case "xmlnstbl":
                case "latentstyles":
                case "themedata":
                case "colorschememapping":
                case "datastore":
                case "generator":
                case "rsidtbl":
                case "mmathPr":
                case "pgdsctbl":
                case "filetbl":
                case "userprops":
                case "docvar":
                case "private":
                case "protusertbl":
                case "defchp":
                case "defpap":
                case "wgrffmtfilter":
                case "fchars":
                case "lchars":
                case "template":
                case "listpicture":
                case "nonesttables":        // the text other readers show instead of nested tables
                case "nonshppict":          // the picture other readers show instead of a shape picture
                case "ftnsep":
                case "ftnsepc":
                case "ftncn":
                case "aftnsep":
                case "aftnsepc":
                case "aftncn":
                case "xe":
                case "tc":
                case "tcn":
                case "atnid":
                case "atnauthor":
                case "annotation":
                    return SkipRtfDest(rtf);
            }

            return -1;
        }

        /*****************************************************************************
            RtfDocWord:
            Document words: default font and language, paper and margins of the
            document, widow control, revisions, footnote numbering, the footnote
            reference mark. -1 when the word is none of them.
        ******************************************************************************/
        internal int RtfDocWord(tc.ClsRtf rtf, string word)
        {
            ref tc.StrRtfGroup g = ref rtf.group[rtf.GroupLevel];
            tc.StrSect doc;
            // When pasting with this flag set, the paper, margin and orientation words are ignored
            // so the document keeps its page.
            bool KeepPage = e.RtfInput >= 2 && True(rtf.flags & 128);    // pasting: the document keeps its page
            string str;
            int field;
            bool ok;

            switch (word)
            {
                case "deff":
                    g.DefFont = rtf.IntParam;
                    g.gflags2 &= ~2;                        // GetRtfDefaultFont looks it up again
                    return 0;

                case "deflang":
                    // The language goes to the read and to the current group.
                    rtf.lang = g.lang = rtf.IntParam;
                    return 0;

                case "paperw":
                case "paperh":
                case "margl":
                case "margr":
                case "margt":
                case "margb":
                case "landscape":
                    if (KeepPage)
                        return 0;

                    // A document word changes both the page \sectd restores and the section being
                    // read.
                    doc = GetRtfDocSect(rtf);
                    SetRtfPageWord(rtf, doc, word);
                    SetRtfPageWord(rtf, rtf.sect, word);

                    // The paper size in twips is also kept for the document; margins and
                    // orientation do not change it.
                    if (word == "paperw" || word == "paperh")
                    {
                        if (word == "paperw")
                            rtf.PaperWidth = rtf.IntParam;
                        else
                            rtf.PaperHeight = rtf.IntParam;
                        SetRtfDocPaperSize(rtf);
                    }
                    return 0;

                case "widowctrl":
                    // \widowctrl0 turns widow control off.
                    rtf.SetWidowOrphan = rtf.IntParam != 0;
                    return 0;

                case "revisions":
                    rtf.EnableTracking = true;
                    return 0;

                // footnote and endnote numbering (document and section words)
                case "ftnnar": case "sftnnar": case "ftnnchi": case "sftnnchi":
                    // \ftnnchi and \aftnnchi fall back to format 0, the same as arabic numbers.
                    rtf.FtnNumFmt = 0; return 0;
                case "ftnnalc": case "sftnnalc":
                    rtf.FtnNumFmt = 1; return 0;
                case "ftnnauc": case "sftnnauc":
                    rtf.FtnNumFmt = 2; return 0;
                case "ftnnrlc": case "sftnnrlc":
                    rtf.FtnNumFmt = 3; return 0;
                case "ftnnruc": case "sftnnruc":
                    rtf.FtnNumFmt = 4; return 0;
                case "aftnnar": case "saftnnar": case "aftnnchi": case "saftnnchi":
                    rtf.EndNumFmt = 0; return 0;
                case "aftnnalc": case "saftnnalc":
                    rtf.EndNumFmt = 1; return 0;
                case "aftnnauc": case "saftnnauc":
                    rtf.EndNumFmt = 2; return 0;
                case "aftnnrlc": case "saftnnrlc":
                    rtf.EndNumFmt = 3; return 0;
                case "aftnnruc": case "saftnnruc":
                    rtf.EndNumFmt = 4; return 0;
                case "ftnstart": case "sftnstart":
                    rtf.FtnStart = rtf.IntParam; return 0;
                case "aftnstart": case "saftnstart":
                    rtf.EndStart = rtf.IntParam; return 0;

                case "chftn":
                    // the reference mark in the text: the next footnote number, a text piece of its own
                    rtf.FtnNbr++;
                    // The counter goes up before the number is formatted: with \ftnstart5 the
                    // third mark reads 5 + 3 - 1 = 7.
                    FmtRtfFootnoteNbr(rtf, out str, rtf.FtnStart + rtf.FtnNbr - 1, rtf.FtnNumFmt);

                    // The field id is switched to TF_FTNOTE_MRK only while the mark is flushed,
                    // and restored even when the flush fails, so later text of the group is not
                    // tagged as a mark.
                    field = g.FieldId;
                    g.FieldId = tc.TF_FTNOTE_MRK;
                    // OutBuf is replaced, not appended to: ProcessRtfControl flushed the pending
                    // text before this group was called.
                    rtf.OutBuf = str;
                    rtf.OutBufLen = str.Length;
                    ok = FlushRtfText(rtf);
                    rtf.group[rtf.GroupLevel].FieldId = field;

                    // The line that holds the mark, kept so that a following \ftnalt can renumber
                    // it; \par clears it.
                    rtf.FtnMarkLine = e.CurLine - 1;
                    return ok ? 0 : 3;
            }

            return -1;
        }

        /*****************************************************************************
            RtfSectWord:
            Section words: \sectd, the section's paper, margins, orientation,
            columns, header/footer distances, title page, break kind, page numbers
            and page borders. -1 when the word is none of them.
        ******************************************************************************/
        internal int RtfSectWord(tc.ClsRtf rtf, string word)
        {
            ref tc.StrRtfGroup g = ref rtf.group[rtf.GroupLevel];
            tc.StrSect sect = rtf.sect;

            // Without a section these words are not handled here; they reach the later groups and
            // are dropped there.
            if (sect == null)
                return -1;

            switch (word)
            {
                case "sectd":
                    // \sectd starts from a copy, so section words never change the document page.
                    rtf.sect = GetRtfDocSect(rtf).Copy();
                    return 0;

                case "pgwsxn":
                case "pghsxn":
                case "marglsxn":
                case "margrsxn":
                case "margtsxn":
                case "margbsxn":
                case "lndscpsxn":
                    SetRtfPageWord(rtf, sect, word);
                    return 0;

                case "cols":
                    // \cols0 or a negative count gives one column.
                    sect.columns = Math.Max(1, rtf.IntParam);
                    return 0;

                case "colsx":
                    sect.ColumnSpace = rtf.IntParam / 1440f;
                    return 0;

                case "headery":
                    sect.HdrMargin = rtf.IntParam / 1440f;
                    return 0;

                case "footery":
                    sect.FtrMargin = rtf.IntParam / 1440f;
                    return 0;

                case "titlepg":
                    sect.TitlePage = rtf.IntParam != 0;
                    return 0;

                case "sbknone":     sect.BreakType = tc.SECT_BRK_NONE; return 0;
                case "sbkcol":      sect.BreakType = tc.SECT_BRK_COL; return 0;
                case "sbkpage":     sect.BreakType = tc.SECT_BRK_PAGE; return 0;
                case "sbkeven":     sect.BreakType = tc.SECT_BRK_EVEN; return 0;
                case "sbkodd":      sect.BreakType = tc.SECT_BRK_ODD; return 0;

                case "pgnstarts":
                    sect.FirstPageNo = rtf.IntParam;
                    return 0;

                case "pgnrestart":
                    sect.RestartPageNo = true;
                    return 0;

                case "pgncont":
                    sect.RestartPageNo = false;
                    return 0;

                // page borders: the border words that follow describe this side
                case "pgbrdrt":     return SetRtfBorderKind(rtf, 14);
                case "pgbrdrb":     return SetRtfBorderKind(rtf, 15);
                case "pgbrdrl":     return SetRtfBorderKind(rtf, 16);
                case "pgbrdrr":     return SetRtfBorderKind(rtf, 17);
            }

            return -1;
        }

        /*****************************************************************************
            RtfParaWord:
            Paragraph words: \pard, indents, spacing, alignment, keep and widow
            flags, direction, borders and shading, tab stops, list, style and
            outline level. -1 when the word is none of them.
        ******************************************************************************/
        internal int RtfParaWord(tc.ClsRtf rtf, string word)
        {
            ref tc.StrRtfGroup g = ref rtf.group[rtf.GroupLevel];
            int n = rtf.IntParam;
            bool on = n != 0;
            Color color;

            switch (word)
            {
                case "pard":
                    {
                        // The style number is saved across ResetRtfPara so that a \pard inside a
                        // style definition keeps the number given by \s.
                        int StyId = g.ParaStyId;
                        bool InStyle = True(g.gflags & tc.RGFLAGS_STYLEDEF);

                        ResetRtfPara(rtf);
                        if (InStyle)
                            g.ParaStyId = StyId;        // a style keeps its own number
                        // A tab kind or leader read before \pard does not reach a \tx after it.
                        rtf.CurTabType = rtf.CurTabFlags = 0;
                        return 0;
                    }

                // indents and spacing, twips
                case "li": case "lin":      g.LeftIndent = n; return 0;
                case "ri": case "rin":      g.RightIndent = n; return 0;
                case "fi":                  g.FirstIndent = n; return 0;
                case "sb":                  g.SpaceBefore = n; return 0;
                case "sa":                  g.SpaceAfter = n; return 0;

                case "sl":
                    // >0 at least, <0 exactly so many twips; 0 single (automatic)
                    g.SpaceBetween = (rtf.param.Length == 0) ? 0 : n;
                    // \sl clears any percent spacing, so \slmult must follow its \sl to take
                    // effect.
                    g.LineSpacing = 0;
                    return 0;

                case "slmult":
                    // a multiple of single spacing (240 twips): LineSpacing in percent of a single line
                    if (on && g.SpaceBetween != 0)
                    {
                        // \sl360\slmult1 gives 360 * 100 / 240 = 150 percent; \sl-480\slmult1
                        // gives 200. SpaceBetween then goes to 0 so only the percent counts;
                        // \slmult0 keeps the twips.
                        g.LineSpacing = MulDiv(Math.Abs(g.SpaceBetween), 100, 240);
                        g.SpaceBetween = 0;
                    }
                    return 0;

                // alignment
                case "ql":                  g.flags &= ~tc.PARA_ALIGN; return 0;
                case "qc":                  g.flags = (g.flags & ~tc.PARA_ALIGN) | tc.PARA_CENTER; return 0;
                case "qr":                  g.flags = (g.flags & ~tc.PARA_ALIGN) | tc.PARA_RIGHT; return 0;
                case "qj": case "qd":       g.flags = (g.flags & ~tc.PARA_ALIGN) | tc.PARA_JUSTIFY; return 0;

                // pagination
                case "keep":                SetRtfBit(ref g.pflags, tc.PMF_KEEP, on); return 0;
                case "keepn":               SetRtfBit(ref g.pflags, tc.PMF_KEEPNEXT, on); return 0;
                case "pagebb":              SetRtfBit(ref g.pflags, tc.PMF_PAGEBB, on); return 0;
                case "widctlpar":           g.pflags |= tc.PMF_WIDOW; return 0;
                case "nowidctlpar":         g.pflags &= ~tc.PMF_WIDOW; return 0;

                // direction
                case "rtlpar":              g.flow = 1; return 0;
                case "ltrpar":              g.flow = 0; return 0;

                // borders: the side first, then the words that describe it
                case "brdrt":               return SetRtfBorderKind(rtf, 0);
                case "brdrb":               return SetRtfBorderKind(rtf, 1);
                case "brdrl":               return SetRtfBorderKind(rtf, 2);
                case "brdrr":               return SetRtfBorderKind(rtf, 3);
                case "box":                 return SetRtfBorderKind(rtf, 12);
                case "brdrbtw":             return SetRtfBorderKind(rtf, 18);
                case "brdrbar":             return SetRtfBorderKind(rtf, 19);

                case "brdrw":
                    // The width goes to the side named by the last border side word.
                    g.BorderWidth[rtf.CurBorder] = n;
                    return UpdateRtfSectBorder(rtf);

                case "brsp":
                    g.BorderSpace[rtf.CurBorder] = n;
                    // All paragraph sides share one BorderMargin: the last \brsp read wins.
                    if (IsRtfParaBorder(rtf.CurBorder))
                        g.BorderMargin = n;
                    return UpdateRtfSectBorder(rtf);

                case "brdrcf":
                    // An automatic page border colour is stored as black; paragraph and other
                    // borders keep the value as read.
                    color = GetRtfColor(rtf, n, tc.CLR_AUTO);
                    g.BorderColor[rtf.CurBorder] = color;
                    if (IsRtfParaBorder(rtf.CurBorder))
                        g.ParaBorderColor = color;
                    else if (IsRtfPageBorder(rtf.CurBorder))
                        rtf.sect.BorderColor = IsSameColor(color, tc.CLR_AUTO) ? Color.Black : color;
                    return 0;

                case "brdrs": case "brdrth": case "brdrdb": case "brdrtriple": case "brdrsh":
                case "brdrdot": case "brdrdash": case "brdrhair": case "brdrdashsm": case "brdrdashd": case "brdrdashdd":
                case "brdrthtnsg": case "brdrthtnmg": case "brdrthtnlg":
                case "brdrtnthsg": case "brdrtnthmg": case "brdrtnthlg":
                case "brdrtnthtnsg": case "brdrtnthtnmg": case "brdrtnthtnlg":
                case "brdrwavy": case "brdrwavydb": case "brdrdashdotstr": case "brdremboss": case "brdrengrave":
                case "brdrinset": case "brdroutset": case "brdrframe": case "brdrnone": case "brdrnil":
                    SetRtfBorderStyle(rtf, word);
                    return 0;

                // shading
                case "shading":             g.ParShading = n; return 0;
                // An automatic or index-0 background is white.
                case "cbpat":               g.ParaBkColor = GetRtfColor(rtf, n, tc.CLR_WHITE, true); return 0;

                // tab stops: kind and leader first, then the position
                case "tqr":                 rtf.CurTabType = (int)TabType.Right; return 0;
                case "tqc":                 rtf.CurTabType = (int)TabType.Center; return 0;
                case "tqdec":               rtf.CurTabType = (int)TabType.Decimal; return 0;
                case "tldot": case "tlmdot":    rtf.CurTabFlags = tc.TAB_LEADER_DOT; return 0;
                case "tlhyph":              rtf.CurTabFlags = tc.TAB_LEADER_HYPH; return 0;
                case "tlul":                rtf.CurTabFlags = tc.TAB_LEADER_ULINE; return 0;
                case "tlth":                rtf.CurTabFlags = tc.TAB_LEADER_THICK; return 0;
                case "tleq":                rtf.CurTabFlags = tc.TAB_LEADER_EQUAL; return 0;

                case "tx":
                    // AddRtfTab clears the kind and leader after each stop, so every \tx takes
                    // only the words read just before it.
                    AddRtfTab(rtf, n);
                    return 0;

                case "tb":                  // bar tabs are not kept
                    // The kind and leader of a bar tab are cleared so they do not go to the next
                    // \tx.
                    rtf.CurTabType = rtf.CurTabFlags = 0;
                    return 0;

                // lists
                case "ls":
                    // A list number outside the translation table means no list.
                    g.RtfLs = (n > 0 && rtf.XlateLs != null && n < rtf.XlateLs.Length) ? n : 0;
                    return 0;

                case "ilvl":
                    // The level is held to 0..8: \ilvl12 gives 8, \ilvl-1 gives 0.
                    g.ListLvl = Math.Max(0, Math.Min(8, n));
                    return 0;

                // styles
                case "s":
                    // Inside a style definition \s names the style; elsewhere it applies that
                    // style to the group.
                    if (True(g.gflags & tc.RGFLAGS_STYLEDEF))
                        g.ParaStyId = n;            // the style being defined
                    else
                        InitGroupFromStyle(rtf, n, 2, true);
                    return 0;

                case "snext":
                    g.NextStyId = n;
                    return 0;

                case "outlinelevel":
                    g.OutlineLevel = n;
                    return 0;
            }

            return -1;
        }

        /*****************************************************************************
            RtfCharWord:
            Character words: \plain, font, size, styles, colours, language,
            character style, spacing, scaling, offset and revision marks. -1 when
            the word is none of them.
        ******************************************************************************/
        internal int RtfCharWord(tc.ClsRtf rtf, string word)
        {
            ref tc.StrRtfGroup g = ref rtf.group[rtf.GroupLevel];
            int n = rtf.IntParam;
            bool on = n != 0;

            switch (word)
            {
                case "plain":
                    // \plain resets the character properties of the current group to the defaults.
                    SetRtfFontDefault(rtf, rtf.group);
                    return 0;

                case "f":
                    SetRtfFont(rtf, n);
                    return 0;

                case "fs":
                    // Sizes are half points: \fs with no value, 0 or a negative value gives 24,
                    // that is 12 pt.
                    g.PointSize2 = (rtf.param.Length == 0 || n <= 0) ? 24 : n;
                    return 0;

                case "b":                   SetRtfStyle(ref g, tc.STYLE_BOLD, on); return 0;
                case "i":                   SetRtfStyle(ref g, tc.STYLE_ITALIC, on); return 0;
                case "strike": case "striked":  SetRtfStyle(ref g, tc.STYLE_STRIKE, on); return 0;
                case "v":                   SetRtfStyle(ref g, tc.STYLE_HIDDEN, on); return 0;
                case "scaps":               SetRtfStyle(ref g, tc.STYLE_SCAPS, on); return 0;
                case "protect":             SetRtfStyle(ref g, tc.STYLE_PROTECT, on); return 0;
                case "caps":                g.caps = on; return 0;

                // Every single-line underline kind is stored as plain underline, and double
                // underline is cleared.
                case "ul": case "uld": case "uldash": case "uldashd": case "uldashdd": case "ulhwave":
                case "ulldash": case "ulth": case "ulthd": case "ulthdash": case "ulthdashd": case "ulthdashdd":
                case "ulthldash": case "ululdbwave": case "ulw": case "ulwave":
                    SetRtfStyle(ref g, tc.STYLE_ULINED, false);
                    SetRtfStyle(ref g, tc.STYLE_ULINE, on);
                    return 0;

                // Double underline keeps both bits set.
                case "uldb":
                    SetRtfStyle(ref g, tc.STYLE_ULINE, on);
                    SetRtfStyle(ref g, tc.STYLE_ULINED, on);
                    return 0;

                case "ulnone":
                    SetRtfStyle(ref g, tc.STYLE_ULINE | tc.STYLE_ULINED, false);
                    return 0;

                case "sub":
                    // Subscript and superscript exclude each other: turning one on clears the
                    // other.
                    SetRtfStyle(ref g, tc.STYLE_SUPSCR, false);
                    SetRtfStyle(ref g, tc.STYLE_SUBSCR, on);
                    return 0;

                case "super":
                    SetRtfStyle(ref g, tc.STYLE_SUBSCR, false);
                    SetRtfStyle(ref g, tc.STYLE_SUPSCR, on);
                    return 0;

                case "nosupersub":
                    SetRtfStyle(ref g, tc.STYLE_SUBSCR | tc.STYLE_SUPSCR, false);
                    return 0;

                // colours: indexes into the colour table
                case "cf":                  g.TextColor = GetRtfColor(rtf, n, tc.CLR_AUTO); return 0;
                case "cb":
                case "highlight":           g.TextBkColor = GetRtfColor(rtf, n, tc.CLR_WHITE, true); return 0;
                case "ulc":                 g.UlineColor = GetRtfColor(rtf, n, tc.CLR_AUTO); return 0;
                case "chcbpat":             g.CharPatBC = GetRtfColor(rtf, n, tc.CLR_WHITE, true); return 0;
                case "chcfpat":             g.CharPatFC = GetRtfColor(rtf, n, Color.Black); return 0;
                case "chshdng":             g.CharBkPat = n; return 0;

                case "lang":                g.lang = n; return 0;

                // spacing (twips), scaling (percent), raised or lowered text (twips, up > 0)
                case "expnd":               g.expand = n * 5; return 0;
                // \expnd above counts quarter points, 5 twips each (\expnd4 = 20 twips = 1 pt);
                // \expndtw is already twips.
                case "expndtw":             g.expand = n; return 0;
                // 100 percent is stored as 0, no scaling.
                case "charscalex":          g.CharScaleX = (n == 100) ? 0 : n; return 0;
                case "up":                  g.offset = (rtf.param.Length == 0 ? 6 : n) * 10; return 0;
                case "dn":                  g.offset = -(rtf.param.Length == 0 ? 6 : n) * 10; return 0;

                case "cs":
                    if (True(g.gflags & tc.RGFLAGS_STYLEDEF))
                    {
                        g.CharStyId = n;            // the character style being defined
                        g.gflags |= 8;
                    }
                    else
                        InitGroupFromStyle(rtf, n, 1, true);
                    return 0;

                // revision marks
                case "revised":             g.revised = on; return 0;
                case "deleted":             g.deleted = on; return 0;
                // A reviewer number not in the reviewer table gives slot 0.
                case "revauth":             g.InsRev = GetRtfReviewer(n); return 0;
                case "revauthdel":          g.DelRev = GetRtfReviewer(n); return 0;
                case "revdttm":             g.InsTime = GetRtfRevTime(n); return 0;
                case "revdttmdel":          g.DelTime = GetRtfRevTime(n); return 0;
            }

            return -1;
        }

        //---------------------------------------------------------------------------
        // Helpers of the dispatcher
        //---------------------------------------------------------------------------

        /*****************************************************************************
            SkipRtfDest:
            Skip the rest of the current group. A style definition that is skipped
            defines no style.
        ******************************************************************************/
        internal int SkipRtfDest(tc.ClsRtf rtf)
        {
            int level = rtf.GroupLevel;

            // Only the style's own group (its parent is no style definition) drops the style: the
            // flag goes and the collected name in OutBuf is discarded, so no style is defined. A
            // group nested deeper in a definition is skipped without dropping it.
            if (level > 0 && True(rtf.group[level].gflags & tc.RGFLAGS_STYLEDEF)
                && False(rtf.group[level - 1].gflags & tc.RGFLAGS_STYLEDEF))
            {
                rtf.group[level].gflags &= ~tc.RGFLAGS_STYLEDEF;
                rtf.OutBuf = "";
                rtf.OutBufLen = 0;
            }

            return SkipRtfGroup(rtf);
        }

        /*****************************************************************************
            AddRtfChar:
            Add one character to the pending text (sent first when it is long).
        ******************************************************************************/
        internal bool AddRtfChar(tc.ClsRtf rtf, char c)
        {
            // The pending text is sent once it holds 80 characters, before the next one is added;
            // when that fails the character is not added.
            if (rtf.OutBufLen >= 80 && !FlushRtfText(rtf))
                return false;

            rtf.OutBuf += c;
            rtf.OutBufLen++;

            return true;
        }

        /*****************************************************************************
            AddRtfUnicode:
            \uN: add the character N (negative values count from 65536) and skip
            the \uc replacement characters that follow. In a group whose text is
            converted through a multi-byte code page the character is sent as a
            piece of its own, so that the conversion does not meet it (not in the
            list tables and style names, whose readers take the text from OutBuf).
        ******************************************************************************/
        internal bool AddRtfUnicode(tc.ClsRtf rtf, int value)
        {
            ref tc.StrRtfGroup g = ref rtf.group[rtf.GroupLevel];
            // Only in a multi-byte or Unicode-RTF group is the character sent alone; list texts
            // and style names are read from OutBuf and must stay in one piece.
            bool alone = (g.CharSet >= tc.RES_UNICODE || g.CharType == tc.TXUNI_RTFUNI)
                && False(g.gflags & (tc.RGFLAGS_LISTTABLE | tc.RGFLAGS_STYLEDEF));  // list texts and style names stay whole

            if (value < 0)
                value += 65536;

            if (alone && !FlushRtfText(rtf))
                return false;

            // A value of 0 adds no character but still starts the skip of the replacement
            // characters.
            if (value > 0 && value < 65536 && !AddRtfChar(rtf, (char)value))
                return false;

            // The second flush sends the character as a piece by itself.
            if (alone && !FlushRtfText(rtf))
                return false;

            rtf.group[rtf.GroupLevel].IgnoreCount = rtf.group[rtf.GroupLevel].UcIgnoreCount;

            return true;
        }

        /*****************************************************************************
            SendRtfBreak:
            A page, column or section break: the pending text, then the break
            character alone on its line.
        ******************************************************************************/
        internal bool SendRtfBreak(tc.ClsRtf rtf, char c)
        {
            if (!FlushRtfText(rtf))
                return false;

            // The break character is sent as a piece of its own after the text before it.
            rtf.OutBuf = new string(c, 1);
            rtf.OutBufLen = 1;

            return FlushRtfText(rtf);
        }

        /*****************************************************************************
            ResetRtfPara:
            \pard: the paragraph properties of the current group back to their
            defaults (SetRtfParaDefault), with no outline level and no bullet.
        ******************************************************************************/
        internal void ResetRtfPara(tc.ClsRtf rtf)
        {
            SetRtfParaDefault(rtf, rtf.group);
            rtf.group[rtf.GroupLevel].OutlineLevel = -1;
            // Bullet slot 0 is the no-bullet entry; \pn or \ls set another.
            rtf.group[rtf.GroupLevel].blt = e.TerBlt[0];   // no bullet or number until \pn or \ls
        }

        /*****************************************************************************
            SetRtfStyle:
            Turn character style bits on or off; StyleOff records the bits turned
            off explicitly.
        ******************************************************************************/
        internal void SetRtfStyle(ref tc.StrRtfGroup g, int bits, bool on)
        {
            // After a call each bit is in exactly one of style and StyleOff.
            if (on)
            {
                g.style |= bits;
                g.StyleOff &= ~bits;
            }
            else
            {
                g.style &= ~bits;
                g.StyleOff |= bits;
            }
        }

        /*****************************************************************************
            SetRtfBit:
            Turn flag bits on or off.
        ******************************************************************************/
        internal void SetRtfBit(ref int flags, int bits, bool on)
        {
            if (on)
                flags |= bits;
            else
                flags &= ~bits;
        }

        /*****************************************************************************
            SetRtfFont:
            \fN: the face, family and character set of font N of the font table
            (ids below RTF_FONTID index the table, others are searched for); an
            unknown font falls back to the default font.
        ******************************************************************************/
        internal void SetRtfFont(tc.ClsRtf rtf, int id)
        {
            tc.StrRtfGroup table = GetRtfGroup(rtf);
            int i = -1;

            if (table.font != null)
            {
                // Ids below RTF_FONTID index the table directly, and an index past the fonts read
                // finds nothing; other ids, negative ones included, are searched for from
                // RTF_FONTID up.
                if (id >= 0 && id < tc.RTF_FONTID)
                    i = (id < table.MaxRtfFonts) ? id : -1;
                else
                {
                    for (i = tc.RTF_FONTID; i < table.MaxRtfFonts; i++)
                    {
                        if (table.font[i].InUse && table.font[i].FontId == id)
                            break;
                    }
                    if (i >= table.MaxRtfFonts)
                        i = -1;
                }
            }

            // A font with no name clears only the face; the family and character set of the group
            // stay as they were.
            if (i >= 0 && table.font[i].InUse && table.font[i].name.Length > 0)
            {
                rtf.group[rtf.GroupLevel].TypeFace = table.font[i].name;
                rtf.group[rtf.GroupLevel].FontFamily = table.font[i].family;
                rtf.group[rtf.GroupLevel].CharSet = table.font[i].CharSet;
            }
            else
                rtf.group[rtf.GroupLevel].TypeFace = "";    // SendRtfText takes the default font
        }

        /*****************************************************************************
            GetRtfColor:
            Entry n of the colour table; the default when there is none. A
            background colour (background true) that is "automatic" is white.
        ******************************************************************************/
        internal Color GetRtfColor(tc.ClsRtf rtf, int n, Color def, bool background = false)
        {
            tc.StrRtfColor[] color = GetRtfGroup(rtf).color;
            Color c;

            if (color == null || n < 0 || n >= color.Length)
                return def;

            c = color[n].color;
            // Entry 0 read for a background is always white, whatever colour it holds.
            if (background && (n == 0 || IsSameColor(c, tc.CLR_AUTO)))
                return tc.CLR_WHITE;

            return c;
        }

        /*****************************************************************************
            SetRtfBorderKind:
            A border side word: the border words that follow describe this kind
            (0..3 paragraph top, bottom, left, right; 12 box; 18 between; 19 bar;
            14..17 page top, bottom, left, right). Paragraph sides and page sides are
            switched on here.
        ******************************************************************************/
        internal int SetRtfBorderKind(tc.ClsRtf rtf, int kind)
        {
            rtf.CurBorder = kind;

            // Only paragraph and page sides are switched on here; other kinds only become the
            // target of the words that follow.
            if (IsRtfParaBorder(kind))
                SetRtfParaBorders(ref rtf.group[rtf.GroupLevel], kind);
            else if (IsRtfPageBorder(kind))
                SetRtfSectBorders(ref rtf.group[rtf.GroupLevel], kind);

            return 0;
        }

        /*****************************************************************************
            UpdateRtfSectBorder:
            After a width or space word: a page border side takes the new values.
        ******************************************************************************/
        internal int UpdateRtfSectBorder(tc.ClsRtf rtf)
        {
            if (IsRtfPageBorder(rtf.CurBorder))
                SetRtfSectBorders(ref rtf.group[rtf.GroupLevel], rtf.CurBorder);

            return 0;
        }

        /*****************************************************************************
            SetRtfBorderStyle:
            A border style word for the current border kind: double and thick lines
            of paragraph borders, the line kind of page borders, a thin line on a
            cell side that has no width yet; \brdrnone removes the side.
        ******************************************************************************/
        internal void SetRtfBorderStyle(tc.ClsRtf rtf, string word)
        {
            ref tc.StrRtfGroup g = ref rtf.group[rtf.GroupLevel];
            int kind = rtf.CurBorder;
            int side;

            if (IsRtfParaBorder(kind))
            {
                if (word == "brdrnone" || word == "brdrnil")
                {
                    // Kind 12 removes all four sides at once; kind 18 removes the line between
                    // paragraphs.
                    side = (kind == 0) ? tc.PARA_BOX_TOP : (kind == 1) ? tc.PARA_BOX_BOT
                         : (kind == 2) ? tc.PARA_BOX_LEFT : (kind == 3) ? tc.PARA_BOX_RIGHT
                         : (kind == 12) ? PARA_BOX : tc.PARA_BOX_BETWEEN;
                    g.flags &= ~side;
                    // The width goes too, so a later style word on this side does not bring back
                    // the old width.
                    g.BorderWidth[kind] = 0;
                }
                else if (word == "brdrdb")
                    g.flags |= tc.PARA_BOX_DOUBLE;
                else if (word == "brdrth")
                    g.flags |= tc.PARA_BOX_THICK;
            }
            else if (kind >= 4 && kind <= 7)
            {
                // a cell side (\clbrdrt ...): a line until \brdrw gives its width
                if (word == "brdrnone" || word == "brdrnil")
                    g.BorderWidth[kind] = 0;
                else if (g.BorderWidth[kind] == 0)
                    g.BorderWidth[kind] = 10;
            }
            else if (IsRtfPageBorder(kind))
            {
                switch (word)
                {
                    // All page sides share one line kind: the last style word wins, and kinds not
                    // listed here give 0.
                    case "brdrdb":          rtf.sect.BorderType = 1; break;
                    case "brdrtriple":      rtf.sect.BorderType = 2; break;
                    case "brdrsh":          rtf.sect.BorderType = 3; break;
                    case "brdrthtnsg": case "brdrthtnmg": case "brdrthtnlg":
                        rtf.sect.BorderType = 4; break;
                    case "brdrtnthsg": case "brdrtnthmg": case "brdrtnthlg":
                        rtf.sect.BorderType = 6; break;
                    case "brdrtnthtnsg": case "brdrtnthtnmg": case "brdrtnthtnlg":
                        rtf.sect.BorderType = 7; break;
                    case "brdrnone": case "brdrnil":
                        // Page sides 14..17 are bits 0..3 of the section border: \pgbrdrr\brdrnone
                        // clears bit 3.
                        rtf.sect.border &= ~(1 << (kind - 14));
                        break;
                    default:                rtf.sect.BorderType = 0; break;
                }
            }
        }

        /*****************************************************************************
            IsRtfParaBorder:
            True for the border kinds of a paragraph.
        ******************************************************************************/
        internal bool IsRtfParaBorder(int kind)
        {
            return (kind >= 0 && kind <= 3) || kind == 12 || kind == 18;
        }

        /*****************************************************************************
            IsRtfPageBorder:
            True for the border kinds of a page.
        ******************************************************************************/
        internal bool IsRtfPageBorder(int kind)
        {
            return kind >= 14 && kind <= 17;
        }

        /*****************************************************************************
            AddRtfTab:
            \txN: a tab stop at N twips with the kind and leader read before it.
        ******************************************************************************/
        internal void AddRtfTab(tc.ClsRtf rtf, int pos)
        {
            ref tc.StrRtfGroup g = ref rtf.group[rtf.GroupLevel];

            if (g.tab == null)
                g.tab = new tc.StrTab();

            // A stop past the capacity of any of the three arrays is dropped, but the kind and
            // leader are still cleared.
            if (g.tab.count < g.tab.pos.Length && g.tab.count < g.tab.type.Length && g.tab.count < g.tab.flags.Length)
            {
                g.tab.pos[g.tab.count] = pos;
                g.tab.type[g.tab.count] = rtf.CurTabType;
                g.tab.flags[g.tab.count] = (byte)rtf.CurTabFlags;
                g.tab.count++;
            }

            rtf.CurTabType = rtf.CurTabFlags = 0;
        }

        /*****************************************************************************
            GetRtfDocSect:
            The document's page (paper, margins, orientation) that \sectd restores:
            the section the read started with until document words change it.
        ******************************************************************************/
        internal tc.StrSect GetRtfDocSect(tc.ClsRtf rtf)
        {
            // The document page is copied from the section of the first read that asks for it;
            // later changes to that section do not reach it.
            if (rtf.DocSect == null)
                rtf.DocSect = (rtf.sect != null) ? rtf.sect.Copy() : new tc.StrSect();

            return rtf.DocSect;
        }

        /*****************************************************************************
            SetRtfPageWord:
            Apply a paper, margin or orientation word (document or section form,
            twips) to a section. A landscape section keeps the long side across.
        ******************************************************************************/
        internal void SetRtfPageWord(tc.ClsRtf rtf, tc.StrSect sect, string word)
        {
            // Twips to inches, 1440 per inch: 720 is 0.5.
            float inches = rtf.IntParam / 1440f;
            float temp;

            if (sect == null)
                return;

            switch (word)
            {
                case "paperw": case "pgwsxn":
                    // A zero or negative paper size is ignored; margins take any value.
                    if (rtf.IntParam > 0)
                        sect.PprWidth = sect.PgWidth = inches;
                    break;
                case "paperh": case "pghsxn":
                    if (rtf.IntParam > 0)
                        sect.PprHeight = sect.PgHeight = inches;
                    break;
                case "margl": case "marglsxn":
                    sect.LeftMargin = inches;
                    break;
                case "margr": case "margrsxn":
                    sect.RightMargin = inches;
                    break;
                case "margt": case "margtsxn":
                    sect.TopMargin = inches;
                    break;
                case "margb": case "margbsxn":
                    sect.BotMargin = inches;
                    break;
                case "landscape": case "lndscpsxn":
                    sect.IsPortrait = false;
                    break;
            }

            // Landscape keeps the long side across, whatever order the words come in: 8.5 x 11
            // inches with \landscape becomes 11 x 8.5, and a height read later is swapped too.
            if (!sect.IsPortrait && sect.PprWidth < sect.PprHeight)
            {
                temp = sect.PprWidth;
                sect.PprWidth = sect.PprHeight;
                sect.PprHeight = temp;
                sect.PgWidth = sect.PprWidth;
                sect.PgHeight = sect.PprHeight;
            }

            // The paper kind is worked out again after every page word.
            SetRtfPaperSize(rtf, (int)InchesToTwips(sect.PprWidth), (int)InchesToTwips(sect.PprHeight), out sect.PprKind);
        }

        /*****************************************************************************
            GetRtfReviewer:
            The reviewer slot of RTF reviewer number n (\revauthN); 0 when unknown.
        ******************************************************************************/
        internal int GetRtfReviewer(int n)
        {
            int i;

            // Slot 0 is never searched, so 0 can stand for an unknown reviewer.
            for (i = 1; i < e.TotalReviewers; i++)
            {
                if (e.reviewer[i].RtfId == n)
                    return i;
            }

            return 0;
        }

        /*****************************************************************************
            GetRtfRevTime:
            The time of a revision written as an RTF DTTM value (minute, hour, day,
            month, year - 1900 in bit fields); now when the value is no date.
        ******************************************************************************/
        internal tc.StrTime GetRtfRevTime(int dttm)
        {
            tc.StrTime t = new tc.StrTime();
            // Bits 0-5 minute, 6-10 hour, 11-15 day, 16-19 month, 20-28 years after 1900; the bits
            // above 28 are not read.
            int minute = dttm & 0x3F;
            int hour = (dttm >> 6) & 0x1F;
            int day = (dttm >> 11) & 0x1F;
            int month = (dttm >> 16) & 0xF;
            int year = ((dttm >> 20) & 0x1FF) + 1900;

            // Every field is checked before the DateTime is built, so a bad value leaves the time
            // unset instead of throwing; the year is always 1900..2411.
            if (month >= 1 && month <= 12 && day >= 1 && day <= DateTime.DaysInMonth(year, month)
                && hour < 24 && minute < 60)
                t.time = new DateTime(year, month, day, hour, minute, 0);

            return t;
        }

        /*****************************************************************************
            RenumberRtfEndnoteMark:
            \ftnalt: the note just opened is an endnote, so the reference mark
            written before it (as a footnote number) takes the next endnote number.
        ******************************************************************************/
        internal void RenumberRtfEndnoteMark(tc.ClsRtf rtf)
        {
            int line = rtf.FtnMarkLine;
            int font, i, len;
            string str;
            ushort[] fmt;

            rtf.FtnMarkLine = -1;
            // Nothing is renumbered when the mark line is gone, out of range or empty, or when no
            // footnote number was counted; the line is forgotten in every case.
            if (line < 0 || line >= e.TotalLines || rtf.FtnNbr <= 0 || e.text[line].len == 0)
                return;

            // The footnote number goes back and the mark takes the next endnote number instead:
            // with EndStart 1 and no endnote yet it reads 1.
            rtf.FtnNbr--;
            rtf.EndNbr++;
            FmtRtfFootnoteNbr(rtf, out str, rtf.EndStart + rtf.EndNbr - 1, rtf.EndNumFmt);

            len = e.text[line].len;
            // All new characters take the format of the line's first character.
            font = GetCurCfmt(line, 0);
            LineAlloc(line, len, str.Length);
            for (i = 0; i < str.Length; i++)
                e.text[line].txt[i] = str[i];

            fmt = OpenCfmt(line);
            for (i = 0; i < str.Length; i++)
                fmt[i] = (ushort)font;
            CloseCfmt(line);
        }

        //---------------------------------------------------------------------------
        // Header and footer blocks
        //---------------------------------------------------------------------------

        /*****************************************************************************
            BeginRtfHdrFtr:
            \header, \footer ... : start a header/footer block. Its paragraphs get
            the paragraph flag (4096 header, 8192 footer); an opening delimiter line
            (the block's character alone) is sent now, the closing one when the
            group ends (EndRtfHdrFtr). skip: the document keeps its own block of
            this kind (pasting), so the group is skipped.
        ******************************************************************************/
        internal int BeginRtfHdrFtr(tc.ClsRtf rtf, char c, int flag, bool skip)
        {
            // A header inside a header, a header while the editor is already in one, or a header
            // group at level 0 or 1 is skipped as a whole.
            if (skip || rtf.HdrFtrLevel > 0 || e.RtfInHdrFtr != 0 || rtf.GroupLevel < 2)
                return SkipRtfDest(rtf);

            dm("BeginRtfHdrFtr");

            // The group level is kept so that the end of this group, and not of a group inside it,
            // closes the block.
            rtf.HdrFtrLevel = rtf.GroupLevel;
            rtf.HdrFtrChar = c;
            // The previous header/footer state is saved; EndRtfHdrFtr puts it back.
            rtf.HdrFtrSave = e.RtfInHdrFtr;
            e.RtfInHdrFtr = flag;

            ResetRtfPara(rtf);                          // flags = e.RtfInHdrFtr

            rtf.OutBuf = new string(c, 1);
            rtf.OutBufLen = 1;
            if (!FlushRtfText(rtf))
                return 3;

            // The delimiter line is the first line of the block that MoveRtfHdrFtrBlock moves.
            rtf.HdrFtrOpenLine = e.CurLine - 1;
            rtf.flags1 |= tc.RTF1_HDRFTR;

            return 0;
        }

        /*****************************************************************************
            EndRtfHdrFtr:
            End of the header/footer group: the block's last paragraph gets its
            paragraph end, the closing delimiter line is sent, and the block moves
            to the start of its section (after the blocks already there).
        ******************************************************************************/
        internal bool EndRtfHdrFtr(tc.ClsRtf rtf)
        {
            int level = rtf.GroupLevel;
            bool ok = true;

            dm("EndRtfHdrFtr");

            // The group's paragraph flags take the header or footer bit before the last paragraph
            // end is sent.
            rtf.group[level].flags |= e.RtfInHdrFtr;

            // A paragraph end is added only when the last line does not already have one, so the
            // block never ends in an open paragraph.
            if (False(rtf.flags1 & tc.PGF_RTF_LASTLINE_HASPARA))
            {
                rtf.OutBuf = new string(e.ParaChar, 1);
                rtf.OutBufLen = 1;
                ok = SendRtfText(rtf);
            }

            if (ok)
            {
                rtf.OutBuf = new string(rtf.HdrFtrChar, 1);
                rtf.OutBufLen = 1;
                ok = SendRtfText(rtf);
            }

            // The state is restored even when sending failed, so later text is not read as header
            // text.
            e.RtfInHdrFtr = rtf.HdrFtrSave;
            rtf.HdrFtrLevel = 0;

            // The block is moved only when both lines were sent.
            if (ok)
                MoveRtfHdrFtrBlock(rtf.HdrFtrOpenLine, e.CurLine - 1);

            return ok;
        }

        /*****************************************************************************
            MoveRtfHdrFtrBlock:
            Move the lines first..last (a header/footer block) up to the start of
            their section: after the section break before them, or after the
            header/footer lines already at the section's start.
        ******************************************************************************/
        internal void MoveRtfHdrFtrBlock(int first, int last)
        {
            int pos = first;
            int count = last - first + 1;
            tc.StrLine prev;
            tc.StrLine[] block;

            // An empty or out-of-range block is left where it is.
            if (first < 0 || last >= e.TotalLines || count <= 0)
                return;

            // Walk back from the block until a section break or a header/footer line is found; the
            // new block then goes after the blocks already there, keeping them in reading order.
            while (pos > 0)
            {
                prev = e.text[pos - 1];

                if (prev.len > 0 && prev.txt[prev.len - 1] == (char)tc.SECT_CHAR)
                    break;

                if (prev.pfmt >= 0 && prev.pfmt < e.TotalPfmts && True(e.PfmtId[prev.pfmt].flags & PAGE_HDR_FTR))
                    break;

                pos--;
            }

            // The block already starts its section: nothing to move.
            if (pos == first)
                return;

            block = new tc.StrLine[count];
            Array.Copy(e.text, first, block, 0, count);
            Array.Copy(e.text, pos, e.text, pos + count, first - pos);
            Array.Copy(block, 0, e.text, pos, count);
        }
    }
}
