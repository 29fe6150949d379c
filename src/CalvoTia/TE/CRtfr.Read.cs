/*
 * Reads rich text into the editor, either from a file or from a string, and turns it into lines,
 * character and paragraph formats, table rows and cells, and sections. InsertRtfBuf places the
 * caret, splits the current line if needed, calls RtfRead, then rewraps or merges the new lines
 * and records one undo entry for the inserted range. RtfRead sets up a parser object and a
 * 50-entry group stack, then loops over words: control words go to ProcessRtfControl, and plain
 * text collects in an output buffer through CopyToOutBuf, which flushes through SendRtfText.
 * ImportRtfData is called with action 1 before the loop to set the starting context and with
 * action 2 after it to finish the document. Most state is shared through the editor object e,
 * chiefly CurLine, CurCol, RtfInput, InRtfRead and PaintEnabled.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace CalvoTia.TE {
    internal partial class CRtfr:COp {
        /// <summary>
        /// Keeps the editor in e as well as passing it to the base class; every method here works
        /// on the document through e.
        /// </summary>
        internal CRtfr(Tern Tern) :
            base(Tern) {
            e = Tern;
        }

//***************************************************************************
//* RtfCmp:
//*
//* Compare two RTF strings.
//***************************************************************************
        internal int RtfCmp(string x, string y) {
            // Tells only equal from unequal: any difference gives 1 and equal strings give 0, so
            // the result carries no ordering.
            if (!x.Equals(y))
                return 1;
            return 0;
        }

        /*---------------------------------------------------------------------*/
        /*  InsertRtfBuf                                                       */
        /*---------------------------------------------------------------------*/
        public bool InsertRtfBuf(string buf, int BufLen, int line, int col, bool repaint) {
            // Painting is turned off around the line split and restored right after, so the split
            // does not redraw half-finished text.
            bool OldPaintEnabled;
            bool LineSplit = false;
            bool status = false;
            int FirstLine, BegPos, EndPos;
            int UndoBegLine, UndoBegCol, UndoEndLine, UndoEndCol;
            // Input mode 2 is the default for inserting into an existing document; mode 5 is
            // chosen below when line is -2, and RtfRead stores the mode in e.RtfInput for
            // ImportRtfData to branch on.
            int RtfInput = 2;
            bool PreInsertCheck = false;

            if (!e.IsHandleCreated)
                e.TerCreateControl();

            // A negative line means insert at the caret; -2 also switches to mode 5, whose start
            // position is taken at the document's end.
            if (line < 0) {
                if (line == -2)
                    RtfInput = 5;
                line = e.CurLine;
                col = e.CurCol;
            }
            else {
                // A negative col means line holds an absolute character position, which is turned
                // into a row and column first.
                if (col < 0)
                    AbsToRowCol(line, out line, out col);
                // A line past the end is clamped to the last line's end; with word wrap one
                // character is stepped back. Example: last line of length 10 with word wrap gives
                // col 9; an empty last line gives col 0.
                if (line >= e.TotalLines) {
                    line = e.TotalLines - 1;
                    if ((col = e.text[line].len) > 0)
                        if (e.TerArg.WordWrap)
                            --col;
                    if (col < 0)
                        col = 0;
                }
                if (line < 0)
                    line = 0;
                if (col > e.text[line].len)
                    col = e.text[line].len;
                if (col < 0)
                    col = 0;
            }

            // With bit 64 of TerOpFlags2 set and a table level on the clipboard, a position on a
            // character with field id 7 is moved on past the matching field characters 7 and 6
            // before inserting.
            if (True(e.TerOpFlags2 & 64) && e.ClipTblLevel > 0) {
                int cfmt = GetCurCfmt(line, col);

                if (e.TerFont[cfmt].FieldId == 7 &&
                    e.TerLocateFieldChar(7, null, false, ref line, ref col, false) &&
                    e.TerLocateFieldChar(6, null, false, ref line, ref col, false))
                    NextTextPos(ref line, ref col);
            }

            e.CurLine = line;
            e.CurCol = col;

            // Notes whether a mode-2 insertion begins inside a table cell; the check near the end
            // uses this to trim the undo range.
            if (RtfInput == 2 && True(e.text[e.CurLine].cid))
                PreInsertCheck = true;

            // BegPos is an absolute position, so it stays valid while the line split and rewrap
            // renumber lines; it is turned back into row and column once they are done.
            if (RtfInput == 5)
                BegPos = RowColToAbs(e.TotalLines - 1, e.text[e.TotalLines - 1].len - 1);
            else
                BegPos = RowColToAbs(e.CurLine, e.CurCol);

            // A split is made only when the caret is mid-line, so the RTF text starts on a line of
            // its own; if the split fails, nothing is read and false is returned.
            if (e.CurCol > 0) {
                OldPaintEnabled = e.PaintEnabled;
                e.PaintEnabled = false;

                status = TerSplitLine(0, e.TabAlign, true);
                
                e.PaintEnabled = OldPaintEnabled;
                
                LineSplit = true;

                if (!status)
                    return false;
            }

            // Outside bit 64 of TerOpFlags2 and outside undo, the clipboard table settings are
            // reset here; ImportRtfData action 1 reads ClipEmbTable and ClipTblLevel to decide how
            // a pasted table joins the current one.
            if (False(e.TerOpFlags2 & 64) && !e.InUndo) {
                e.ClipEmbTable = True(e.TerFlags3 & 8192);

                e.ClipTblLevel = 0;
            }

            // FirstLine marks where reading starts; after RtfRead, e.CurLine marks where the
            // inserted text ends.
            FirstLine = e.CurLine;

            status = RtfRead(RtfInput, null, buf, BufLen);

            // After a split, one line is stepped back so that the rewrap or merge also covers the
            // line that was split.
            if (FirstLine > 0) {
                if (LineSplit)
                    --FirstLine;
            }

            // Rewraps every line from FirstLine through the new caret line, inclusive.
            if (e.TerArg.WordWrap)
                WordWrap(FirstLine, e.CurLine - FirstLine + 1);

            // Without word wrap, the short pieces made while reading are joined into longer lines.
            if ((!e.TerArg.WordWrap) && e.CurLine > FirstLine)
                MergeRtfLinePieces(FirstLine, e.CurLine);

            AbsToRowCol(BegPos, out UndoBegLine, out UndoBegCol);

            EndPos = RowColToAbs(e.CurLine, e.CurCol);
            // If the insert ends at the start of a line in a different cell than the line before,
            // and that line is in a cell and passes LineInfo test 48, the end is pulled back one
            // character.
            if (PreInsertCheck && e.CurCol == 0 && e.CurLine > 0 &&
                e.text[e.CurLine].cid != e.text[e.CurLine - 1].cid &&
                e.text[e.CurLine - 1].cid > 0 && LineInfo(e.CurLine - 1, 48)) {
                --EndPos;
            }

            // EndPos points just past the inserted text, so EndPos - 1 is its last character.
            // Example: BegPos 100 and EndPos 110 give an undo range of 100 to 109.
            AbsToRowCol(EndPos - 1, out UndoEndLine, out UndoEndCol);

            // The undo entry of type 'I' is saved only when reading succeeded.
            if (status)
                SaveUndo(UndoBegLine, UndoBegCol, UndoEndLine, UndoEndCol, 'I');

            if (repaint)
                PaintTer();

            return status;
        }
        
	/*---------------------------------------------------------------------*/
	/*  RtfRead			                                       */
	/*---------------------------------------------------------------------*/
        internal bool RtfRead(int input, string InFile, string StrBuf, int BufLen) {
	    // Input 0 reads from the file InFile; any other input reads BufLen characters of StrBuf.
	    FileStream fd = null;
	    tc.ClsRtf rtf = null;
	    tc.StrRtfGroup[] group = null;
	    bool status = true;
	    int i, SectId;
	    bool OldPaintEnabled;

            Cursor OldCursor = null;

            dm("RtfRead");

            // The mode is stored on the editor so ImportRtfData and later steps can tell a full
            // load, modes 0 and 1, from an insertion.
            e.RtfInput = input;
            e.FootnoteRest = "";
            e.FootnoteRestFont = 0;

            // The path is trimmed; an empty path returns false, and an IOException on open is
            // reported as error 28.
            if (input == 0) {
                InFile = InFile.Trim();
                if (InFile.Length == 0)
                    return false;
                if (!File.Exists(InFile))
                    fd = null;
                try {
                    fd = new FileStream(InFile, FileMode.Open, FileAccess.Read);
                }
                catch (IOException) {
                    return PrintError(28, "RtfRead");
                }
            }

            // Before parsing, every row in use gets flag 16384 and aux flag 55 cleared, and every
            // cell in use gets flag 1024 and its last-cell flag cleared.
            for (i = 0; i < e.TotalTableRows; i++) {
                if (e.TableRow[i].InUse)
                    e.TableRow[i].flags |= 16384;
                tc.ResetUintFlag(ref e.TableAux[i].flags, 55);
            }

            for (i = 0; i < e.TotalCells; i++) {
                if (e.cell[i].InUse) {
                    e.cell[i].flags |= 1024;
                    tc.ResetUintFlag(ref e.CellAux[i].flags, tc.CELL_LASTCELL);
                }
            }

            // Reviewer RTF ids restart as plain indexes into the reviewer table.
            for (i = 0; i < e.TotalReviewers; i++)
                e.reviewer[i].RtfId = i;
            
	    rtf = new tc.ClsRtf();
            rtf.InitArray();

            // The paper size of the section holding the caret is passed to the parser in twips.
            SectId = GetSection(e.CurLine);
            rtf.PaperWidth = (int) InchesToTwips(e.TerSect[SectId].PgWidth);
            rtf.PaperHeight = (int) InchesToTwips(e.TerSect[SectId].PgHeight);

	    rtf.InitTblCol = -1;            
	    rtf.CurTabType = 0;
	    rtf.lang = e.DefLang;

	    // A document of one line with at most one character counts as empty; action 1 uses this
	    // when deciding the section and header flags.
	    if (e.TotalLines == 1 && e.text[0].len <= 1)
		rtf.EmptyDoc = true;

	    if (input == 0)
		rtf.iFile = fd;
	    else {
		rtf.buf = StrBuf.ToCharArray();
		rtf.BufLen = BufLen;
		rtf.iFile = null;
	    }

            // The group stack has 50 entries and is indexed by rtf.GroupLevel; each brace in the
            // RTF moves to a different entry.
            group = rtf.group = new tc.StrRtfGroup[50];
            for (i = 0; i < 50; i++) {
                group[i] = new tc.StrRtfGroup();
                group[i].init();
            }

	    group[0].rtf = rtf;
	    // Defaults of the root group, such as white backgrounds, automatic border colors, one
	    // character to skip after a Unicode escape, and no outline level.
	    group[0].CharStyId = 1;
	    group[0].CharSet = 1;
	    group[0].CellPatBC = tc.CLR_WHITE;
	    group[0].ParaBkColor = tc.CLR_WHITE;
	    group[0].CharPatBC = tc.CLR_WHITE;
	    group[0].shape.WrapType = 1;
	    group[0].shape.WrapSide = 0;
	    group[0].shape.type = -1;
	    group[0].UcIgnoreCount = 1;
	    group[0].TextBoxMargin = -1;
	    group[0].OutlineLevel = -1;
            group[0].ParaBorderColor = tc.CLR_AUTO;
            // All 19 border colors of the root group start as automatic.
            for (i = 0; i < 19; i++)
                group[0].BorderColor[i] = tc.CLR_AUTO;

	    group[0].blt = e.TerBlt[0];

            e.RtfCurRowId = e.RtfCurCellId = e.RtfLastCellX = e.RtfParaFID = 0;

            e.RtfInEquation = false;

            e.RtfParaFrameInfo = new tc.StrRtfParaFrameInfo();
            e.FirstFreeCellId = 0;

	    // Painting stays off for the whole read and is restored at the end; status stays false
	    // unless the RTF header is accepted.
	    OldPaintEnabled = e.PaintEnabled;
	    e.PaintEnabled = false;
	    status = false;

            // Parsing begins only if the input starts with an opening brace followed by the
            // control word rtf in any case; otherwise status stays false, action 2 is skipped and
            // InRtfRead is cleared.
            if (GetRtfWord(rtf) && rtf.GroupBegin && GetRtfWord(rtf) && rtf.IsControlWord)
            {
                rtf.CurWord = rtf.CurWord.ToUpper();
                if (strcmpi("RTF", rtf.CurWord) == 0)
                {

                    InitRtfGroup(rtf, rtf.GroupLevel);

                    // The wait cursor is shown unless bit 512 of TerFlags is set; OldCursor stays
                    // null in that case, so it is not restored later.
                    if (False(e.TerFlags & 512))
                    {
                        OldCursor = e.Cursor;
                        e.Cursor = Cursors.WaitCursor;
                    }

                    // Action 1 prepares the editor and the current group; the shown code of that
                    // action always ends by returning true.
                    if (ImportRtfData(1, ref group[rtf.GroupLevel], null, tc.SkipRtfPict, tc.SkipRtfObject))
                    {

                        // The parser works on a copy of the starting section, set by action 1;
                        // action 2 or action 7 writes it back.
                        rtf.sect = e.TerSect[rtf.InitSect].Copy();
                        if (True(e.TerFlags3 & 32768))
                            rtf.sect.IsPortrait = true;
                        // Groups below the current level take the header, frame and table level
                        // settings that action 1 put into the current group.
                        for (i = 0; i < rtf.GroupLevel; i++)
                        {
                            group[i].flags = group[rtf.GroupLevel].flags;
                            group[i].FrmFlags = group[rtf.GroupLevel].FrmFlags;
                            group[i].level = group[rtf.GroupLevel].level;
                            group[i].ParaFrameInfo = group[rtf.GroupLevel].ParaFrameInfo;
                        }




                        rtf.InitialCell = e.RtfCurCellId;
                        rtf.InitialParaFID = e.RtfParaFID;

                        // Status is set true before the loop, so running out of input ends the
                        // read as a success.
                        status = true;    /* don't print error on eof */
                        for (; ; )
                        {
                            if (!GetRtfWord(rtf))
                                break;

                            if (rtf.IsControlWord)
                            {
                                bool StopReading = false;
                                // Result 1 reports error 39 and result 2 reports error 124, each
                                // with the parser position and current word; 3 stops quietly.
                                // Status stays true in all three cases, so action 2 still runs.
                                switch (ProcessRtfControl(rtf))
                                {
                                    case 1:
                                        PrintError(39, "pos: " + rtf.FilePos +
                                         ", control: " + rtf.IsControlWord +
                                         ", beg group: " + rtf.GroupBegin +
                                         ", end group: " + rtf.GroupEnd +
                                         ", word: " + rtf.CurWord +
                                         ", word len: " + rtf.WordLen +
                                         ", param: " + rtf.IntParam);
                                        StopReading = true;
                                        break;
                                    case 2:
                                        PrintError(124, "pos: " + rtf.FilePos +
                                                        ", control: " + rtf.IsControlWord +
                                                        ", beg group: " + rtf.GroupBegin +
                                                        ", end group: " + rtf.GroupEnd +
                                                        ", word: " + rtf.CurWord +
                                                        ", word len: " + rtf.WordLen +
                                                        ", param: " + rtf.IntParam);
                                        StopReading = true;
                                        break;
                                    case 3:
                                        StopReading = true;
                                        break;
                                }
                                if (StopReading || rtf.SuspendReading)
                                    break;
                                continue;
                            }

                            // Plain text is added to the output buffer; a failed flush ends the
                            // loop.
                            if (rtf.WordLen > 0) {
                                if (!CopyToOutBuf(rtf))
                                    break;
                            }
                        }
                    }
                }
            }

            // Flushes text still in the output buffer, whatever ended the loop.
            SendRtfText(rtf);

            // A table row still open at the end is removed with its cells.
            if (rtf.OpenRowId > 0)
                DeleteRtfRow(rtf, rtf.OpenRowId);

            if (status)
                ImportRtfData(2, ref group[0], rtf, tc.SkipRtfPict, tc.SkipRtfObject);
            else
                e.InRtfRead = false;

            if (OldCursor != null) { e.Cursor = OldCursor; }

            if (fd != null)
                fd.Close();

            // After a file load with bit 2 of TerFlags5 set, the parent window's title becomes the
            // file name.
            if (e.RtfInput == 0 && True(e.TerFlags5 & 2) && e.Parent != null)
            {
                e.Parent.Text = InFile;
            }

	    e.PaintEnabled = OldPaintEnabled;

	    return status;
	}

        //***************************************************************************
	//* CopyToOutBuf
	//*
	//* Copy the current word to the output buffer.
	//*
	//* PARAM: rtf (R/W) - The rich text format decoding structure.
	//***************************************************************************
	internal bool CopyToOutBuf(tc.ClsRtf rtf) {
	    // Appends one text word to rtf.OutBuf, flushing the buffer first when it would grow past
	    // 80 characters.
	    tc.StrRtfGroup[] group = rtf.group;

            // Characters still to be skipped in this group are cut from the front of the word.
            // Example: IgnoreCount 1 and word "abc" leave "bc" and count 0; IgnoreCount 5 and
            // "abc" leave an empty word and count 2.
            if (group[rtf.GroupLevel].IgnoreCount > 0) {
                int temp = (group[rtf.GroupLevel].IgnoreCount > rtf.WordLen) ? rtf.WordLen : group[rtf.GroupLevel].IgnoreCount;
                rtf.CurWord = rtf.CurWord.Substring(temp);
                rtf.WordLen = rtf.CurWord.Length;
                group[rtf.GroupLevel].IgnoreCount -= temp;
            }

	    if (rtf.WordLen > 0) {
		// Example: OutBufLen 75 and WordLen 10 give 85, so the buffer is flushed before appending;
		// a single word over 80 characters is still appended whole after the flush.
		if ((rtf.OutBufLen + rtf.WordLen > 80) && !SendRtfText(rtf))
		    return false;

                rtf.OutBuf += rtf.CurWord;

                rtf.OutBufLen += rtf.WordLen;
	    }

	    return true;
	}

        //***************************************************************************
	//* MergeRtfLinePieces
	//*
	//* This function merges a bunch of lines into one <= 1000 character line.
	//* Called after reading RTF info.
	//***************************************************************************
	internal bool MergeRtfLinePieces(int FirstLine, int LastLine) {
	    // Joins runs of lines from FirstLine to LastLine into lines under 1000 characters,
	    // dropping the paragraph or break character that ends each run, then resets their
	    // paragraph formats and finds the caret again from its character count.
	    int line, first_line = 0, n;
            int BufLen = 0, TotalChars;
	    char[] InBuf = new char[1], c;
            ushort[] CfmtBuf = new ushort[1], InCbuf;
	    char ch;
	    bool IsBreak;

            TotalChars = 0;

	    // Counts characters before the caret, less one for each line from FirstLine on whose last
	    // counted character is the paragraph mark, since those marks are removed below; the caret
	    // is placed from this count at the end.
	    for (line = 0; line <= e.CurLine; line++) {
	      	n = (line < e.CurLine) ? e.text[line].len : e.CurCol;

	        TotalChars += n;

                if (n > 0 && line >= FirstLine) {
                    if (e.text[line].txt[n - 1] == e.ParaChar)
                        --TotalChars;
                }
            }

	    BufLen = 0;
            line = FirstLine;
	    for (; line <= LastLine; line++) {
		if (BufLen == 0)
		    first_line = line;

		n = e.text[line].len;

                c = e.text[line].txt;
                if (n > 0)
                    ch = c[n - 1];
                else
                    ch = '\0';
		
		// A line ending in a paragraph or break character is resized to n - 1 characters and ends
		// the current run.
		IsBreak = (ch == e.ParaChar || lstrchr(e.BreakChars, ch));
		if (IsBreak) {
		    LineAlloc(line, n, n - 1);
		    n = e.text[line].len;
		}

		// A line of 1000 or more characters that would start a run is left as it is.
		if (BufLen == 0 && n >= 1000)
		    continue;

		int temp_line = -1;
		// If this line would bring the run to 1000 characters, line is stepped back so the run
		// ends at the previous line, and the loop's increment revisits this line as the start of
		// the next run.
		if (BufLen > 0 && BufLen + n >= 1000) {
		    temp_line = line = line - 1;
		}
                    
		if (temp_line == -1) {
		    c = e.text[line].txt;
                    InCbuf = OpenCfmt(line);

                    // The text and format buffers grow to hold the run so far plus this line.
                    InBuf = ReAlloc(InBuf, BufLen + n);
                    CfmtBuf = ReAlloc(CfmtBuf, BufLen + n);

		    for (int i = 0; i < n; i++) {
		        InBuf[BufLen + i] = c[i];
			CfmtBuf[BufLen + i] = InCbuf[i];
		    }

		    CloseCfmt(line);

		    BufLen += n;
		    // A run also ends at LastLine.
		    if (IsBreak || line == LastLine)
			temp_line = line;
		}

		if (temp_line != -1) {
		    if (temp_line < first_line)
			temp_line = first_line;
		    
		    if (temp_line > first_line) {
			LineAlloc(first_line, e.text[first_line].len, BufLen);

                        c = e.text[first_line].txt;
                        InCbuf = OpenCfmt(first_line);
			int i;
			for (i = 0; i < BufLen; i++) {
			    c[i] = InBuf[i];
			    InCbuf[i] = CfmtBuf[i];
			}
                        
                        CloseCfmt(first_line);

			n = temp_line - first_line;
                        MoveLineArrays(first_line + 1, n, 'D');
			line -= n;
			LastLine -= n;
		    }
		    
		    BufLen = 0;
		}
	    }

	    // Every line in the range gets paragraph format 0, the formats count is set to 1, and any
	    // tab width data is freed.
	    line = FirstLine;
            for (; line <= LastLine; line++) {
                e.text[line].pfmt = 0;
                e.TotalPfmts = 1;

                if (True(e.text[line].tabw))
                    FreeTabw(line);
            }

	    e.CurLine = 0;
	    e.CurCol = 0;

	    while (TotalChars >= 0) {
		if (TotalChars >= e.text[e.CurLine].len) {
		    TotalChars -= e.text[e.CurLine].len;
		}
		else {
		    e.CurCol = TotalChars;
		    break;
		}

                if (e.CurLine >= e.TotalLines - 1) {
                    e.CurCol = e.text[e.TotalLines - 1].len;
                    break;
                }

                e.CurLine++;
            }

	    if (e.CurCol < 0)
		e.CurCol = 0;

	    return true;
	}

    /*---------------------------------------------------------------------*/
    /*  HideHiddenParaMarkers                                              */
    /*---------------------------------------------------------------------*/
	internal bool HideHiddenParaMarkers() {
	    // Hides paragraph marks whose character style is hidden by replacing each with character 5
	    // tagged "HPARA" and giving the following paragraph the hidden paragraph's format and
	    // style. end_of_section is true again after each paragraph mark or break character, and is
	    // cleared by the next line IsHiddenLine does not report hidden; only then is a hidden mark
	    // converted.
	    int line, len, cfmt, pfmt;
	    bool end_of_section = true;

	    // The last line is never examined, so line + 1 below is always a valid index.
	    for (line = 0; line < e.TotalLines - 1; line++) {
                if ((len = e.text[line].len) == 0)
                    continue;

		if (end_of_section) {
		    if (!IsHiddenLine(line))
			end_of_section = false;
		}

		char ch;
		char[] c = e.text[line].txt;

		ch = c[len - 1];
		// Lines not ending in a paragraph mark are skipped; a break character ends the section, so
		// the next paragraph is checked afresh.
		if (ch != e.ParaChar) {
		    if (IsBreakChar(ch))
			end_of_section = true;
		    continue;
		}

		cfmt = GetCurCfmt(line, len - 1);
                if (!end_of_section && True(e.TerFont[cfmt].style & tc.STYLE_HIDDEN)) {
		    bool hide_para_marker = true;
		    // A mark is converted only when the next line is in the same cell and frame, does not
		    // start with a header or footer character and does not end in character 0x14.
		    if (e.text[line].cid == e.text[line + 1].cid && e.text[line].fid == e.text[line + 1].fid) {
			if (e.text[line + 1].len > 0) {
                            if (IsHdrFtrChar(e.text[line + 1].txt[0]))
				hide_para_marker = false;
			    if (e.text[line + 1].txt[e.text[line + 1].len - 1] == '\u0014')
				hide_para_marker = false;
			}
                        
			if (hide_para_marker) {
			    c[len - 1] = '\x005';
			    // The tag stores the next line's paragraph format with the replaced mark.
			    SetTag(line, len - 1, 5, "HPARA", null, e.text[line + 1].pfmt);

			    pfmt = e.text[line].pfmt;
			    tc.ResetUintFlag(ref e.text[line].flags, 1);
			    tc.ResetUintFlag(ref e.text[line + 1].flags, 4);

			    // The following lines, up to and including one ending in a break character, get
			    // the hidden paragraph's format and style; the outer loop then goes on after that
			    // line.
			    line++;
			    for (; line < e.TotalLines; line++) {
				len = e.text[line].len;
				if (len > 0) {
				    e.text[line].pfmt = pfmt;
				    ChangeLineTextStyle(line, e.PfmtId[pfmt].StyId);
                                    ch = e.text[line].txt[len - 1];
				    if (IsBreakChar(ch))
					break;
				}
			    }
			}
		    }
		}

		end_of_section = true;
	    }

	    return true;
	}

	//***************************************************************************
        //* ImportRtfData
        //***************************************************************************
        internal bool ImportRtfData(int action, ref tc.StrRtfGroup CurGroup, object data, tc.StrRtfPict pic, tc.StrRtfObject obj) {
	    // Dispatches on action: 1 starts a read, 2 finishes it, 7 adds a section and then writes
	    // the buffered text, 4 writes a text line, RTF_READPICT reads a picture and 8 an object.
	    // Actions other than 1 and 2 first pass table settings through SetRtfTableInfo; other
	    // values return true.
	    char ch;
	    tc.ClsRtf rtf;
	    int i, CfmtId, n;
            bool AllPages;
            bool repaginate = false;

	    if (action != 1 && action != 2)
		SetRtfTableInfo(ref CurGroup);

	    switch (action) {
	        case 1:                    

		    e.InRtfRead = true;

		    // Action 1 records the first line read and fills the group's font and color defaults
		    // from the editor's defaults.
		    rtf = CurGroup.rtf;
		    rtf.FirstLine = e.CurLine;

		    CurGroup.TypeFace = e.TerArg.FontTypeFace;
		    CurGroup.FontFamily = "nil";
		    CurGroup.PointSize2 = 2 * e.TerArg.PointSize;
		    CurGroup.TextColor = e.TerFont[0].TextColor;
		    CurGroup.TextBkColor = tc.CLR_WHITE;
		    CurGroup.UlineColor = tc.CLR_AUTO;

		    e.RtfLastCellX = e.RtfCurRowId = e.RtfCurCellId = e.RtfInitCellId = 0;
		    rtf.OpenLastCellX = rtf.OpenRowId = rtf.OpenCellId = 0;
                    e.RtfInitLevel = 0;
		    rtf.EmbedTable = true;

		    // Modes 0 and 1 replace the whole document, so all lines are freed and black text is
		    // read as automatic color.
		    if (e.RtfInput == 0 || e.RtfInput == 1) {                      
                        
			for (i = 0; i < e.TotalLines; i++)
			    InitTer.FreeLine(i);
			e.TotalLines = 0;

			e.FileFormat = 2;
			if (CurGroup.TextColor == Color.Black)
			    CurGroup.TextColor = tc.CLR_AUTO;

			e.RtfInHdrFtr = 0;
			rtf.InitSect = 0;
		    }
		    else {
			// For an insertion, the new text takes its header or footer state, cell, table level,
			// frame, section, field and paragraph style from the line at the caret.
			e.RtfInHdrFtr = e.PfmtId[e.text[e.CurLine].pfmt].flags & PAGE_HDR_FTR;
			rtf.flags1 |= 64;
                        
			CurGroup.flags |= e.RtfInHdrFtr;

			e.RtfInitCellId = e.text[e.CurLine].cid;
                        e.RtfCurCellId = e.text[e.CurLine].cid;
                        
			// if pasting in undo, delete table info
			if (e.InUndo && e.CurUndoType == 'T')
                            e.RtfCurCellId = 0;

                        if (e.RtfCurCellId > 0) {                            
                            e.RtfCurRowId = e.cell[e.RtfCurCellId].row;
                            CurGroup.InTable = true;
                            rtf.flags |= 4;
                            rtf.InitTblCol = GetCellColumn(e.RtfCurCellId, true);

                            // if this is a table paste, import upto the current parent table
                            // level ignoring the extraneous \itbl at the end
                            if (!e.ClipEmbTable) {
                                // When the clipboard level matches the current cell's level plus
                                // one, or is not set, the pasted table is not embedded but joined
                                // to the current one as a column paste.
                                if (e.ClipTblLevel <= 0 || e.cell[e.RtfCurCellId].level == e.ClipTblLevel - 1) {
                                    rtf.EmbedTable = false;
                                    if (e.cell[e.RtfCurCellId].PrevCell > 0 || False(e.TerFlags & 536870912))
                                        rtf.PastingColumn = true;
                                }
                            }

                            if (e.ClipTblLevel < 0)
                                e.ClipTblLevel = 1;
                        
                            if (!LineInfo(e.CurLine, 32))
                                rtf.InsertBefCell = e.RtfCurCellId;
                        
                            // The table level is one more than the cell's level. Example: a cell
                            // at level 0 gives level 1, and entry 0 of TblLevel gets that cell's
                            // parent cell.
                            e.RtfInitLevel = e.cell[e.RtfCurCellId].level + 1;

                            CurGroup.level = rtf.CurTblLevel = e.RtfInitLevel;

                            SaveRtfLevelInfo(rtf, rtf.CurTblLevel);

                            if (rtf.CurTblLevel > 0)
                                rtf.TblLevel[rtf.CurTblLevel - 1].CurCellId = e.cell[e.RtfCurCellId].ParentCell;
                        }

			                    // Position and size of the frame holding the caret are copied so
			                    // the new text goes into that frame.
			                    e.RtfParaFID = e.text[e.CurLine].fid;
			    if (e.RtfParaFID > 0) {
				e.RtfParaFrameInfo.x = e.ParaFrame[e.RtfParaFID].x;
				e.RtfParaFrameInfo.y = e.ParaFrame[e.RtfParaFID].ParaY;
				e.RtfParaFrameInfo.width = e.ParaFrame[e.RtfParaFID].width;
				e.RtfParaFrameInfo.height = e.ParaFrame[e.RtfParaFID].MinHeight;
				e.RtfParaFrameInfo.DistFromText = e.ParaFrame[e.RtfParaFID].DistFromText;
				e.RtfParaFrameInfo.ZOrder = e.ParaFrame[e.RtfParaFID].ZOrder;
				CurGroup.ParaFrameInfo = e.RtfParaFrameInfo;
				CurGroup.FrmFlags = CurGroup.FrmFlags | tc.PM_USEABSY;
				rtf.flags1 |= 16384;
			    }

                        rtf.InitSect = GetSection(e.CurLine);
			e.IsPortrait = e.TerSect[rtf.InitSect].IsPortrait;
			// Read as (not empty and bit 32768 of TerFlags3 clear) or headers exist in the
			// starting section; then flags 3200 and 24 are set.
			if (!rtf.EmptyDoc && False(e.TerFlags3 & 32768) || RtfHdrFtrExists(rtf.InitSect)) {
			    rtf.flags |= 3200;
			    rtf.flags1 |= 24;
			}

                        CfmtId = GetCurCfmt(e.CurLine, e.CurCol);
			ch = GetCurChar(e.CurLine, e.CurCol);

			// The field id is kept when the caret sits in field 7, or in field 6 on any character
			// other than '{'.
			if (e.TerFont[CfmtId].FieldId == 6 && ch != '{'
			    || e.TerFont[CfmtId].FieldId == 7)
			    rtf.InitFieldId = e.TerFont[CfmtId].FieldId;

			CurGroup.ParaStyId = e.PfmtId[e.text[e.CurLine].pfmt].StyId;
                        
                        // With change tracking on, the inserted text is marked as an insertion by
                        // the current reviser.
                        if (e.TrackChanges) {
                            CurGroup.revised = true;
                            CurGroup.InsRev = e.TrackRev;
                            CurGroup.InsTime = e.TrackTime;
                        }
		    }

                    e.RepageBeginLine = e.CurLine;
		    
		    break;

		case 2:
                    dm("RTF_END");
		    rtf = (tc.ClsRtf) data;

		    // Rows flagged with aux flag 4 during the read are deleted.
		    for (i = 0; i < e.TotalTableRows; i++)
                        if (e.TableRow[i].InUse && True(e.TableAux[i].flags & 4))
			        DeleteRtfRow(rtf, i);
		    
		    if (e.TotalLines == 0) {
                        e.TotalLines = 1;

                        InitLine(0);
		    }
		    
		    if (!e.TerArg.WordWrap && e.RtfInput < 2)
			MergeRtfLinePieces(0, e.TotalLines - 1);

		    if (True(e.TerFlags4 & 4) && e.RtfInput < 2)
			HideHiddenParaMarkers();

		    // The section is written back; for landscape the paper width and height swap. Example:
		    // 8.5 by 11 becomes 11 by 8.5.
		    if ((e.RtfInput < 2 || True(e.TerFlags3 & 32768)))
		    {
                        e.TerSect[rtf.InitSect] = rtf.sect.Copy();
			if (!e.TerSect[rtf.InitSect].IsPortrait) {
			    float temp = e.TerSect[rtf.InitSect].PprWidth;
			    e.TerSect[rtf.InitSect].PprWidth = e.TerSect[rtf.InitSect].PprHeight;
			    e.TerSect[rtf.InitSect].PprHeight = temp;
			}
		    }

		    FixNegativeIndents(rtf);

		    if (e.TotalSects > 1)
                        RecreateSections();
                        
		    SetSectPageSize();

		    if (e.TerArg.PrintView)
			RepairTable();

		    if (e.RtfInput == 0 || e.RtfInput == 1) {
                        e.IsPortrait = e.TerSect[0].IsPortrait;
			e.CurLine = e.CurRow = e.CurCol = 0;
                        e.RepageBeginLine = 0;

                        if (e.TotalParaFrames == 1) {
                            e.WrapAddLines = 50;
                        }

			if (e.TerArg.PageMode) {
			    // Repagination covers all pages in batch mode or under 5000 lines with at most 500
			    // frames, when a field 9 font or a bullet with ls above 0 is in use, or with bit
			    // 16384 of TerFlags5. Otherwise it is limited to 30, or to 2 above 500 frames.
			    n = (e.TotalParaFrames > 500) ? 2 : 30;

			    AllPages = (e.BatchMode || e.TotalLines < 5000)
				&& e.TotalParaFrames <= 500;

                            if (!AllPages)
                            {
				    for (i = 0; i < e.TotalFonts; i++)
				    {
					    if (e.TerFont[i].InUse && e.TerFont[i].FieldId == 9)
					    {
						AllPages = true;
						break;
					    }
				    }
			    }

			    if (!AllPages)
			    {
				    for (i = 0; i < e.TotalPfmts; i++)
				    {
					    if (e.TerBlt[e.PfmtId[i].BltId].ls > 0)
					    {
						AllPages = true;
						break;
					    }
				    }
			    }

			    if (True(e.TerFlags5 & 16384))
				AllPages = true;

                            if (AllPages)
                            {
                                Repaginate(false, false, 0, true);
                            }
                            else
                            {
                                Repaginate(false, false, n, true);
                            }
			} else if (e.TerArg.WordWrap)
			    WordWrap(0, e.TotalLines);

		        // Any frame after index 0 in use that is not a picture frame calls for a full
		        // repagination later.
		        if (e.TerArg.PageMode) {
			    for (i = 1; i < e.TotalParaFrames; i++) {
			        if (e.ParaFrame[i].InUse && False(e.ParaFrame[i].flags & tc.PM_PICTFRAM)) {
				    repaginate = true;
				    break;
			        }
                            }
		        }
		    }

		    else {
                        e.CurCol = 0;
                    }

		    if (e.TerArg.WordWrap)
			ReposPageHdrFtr(false);

		    // After reading headers or footers in page mode, the header and footer view is turned
		    // on unless bit 262144 of TerFlags2 is set.
		    if ((True(rtf.flags & 4096) || True(rtf.flags1 & tc.RTF1_HDRFTR)) && !e.ViewPageHdrFtr && e.TerArg.PageMode &&
			False(e.TerFlags2 & 262144)) {
			bool old_paint_enabled = e.PaintEnabled;
			e.PaintEnabled = false;
                        ToggleViewHdrFtr();
			e.PaintEnabled = old_paint_enabled;
		    }

		    if (e.RtfInput == 0 || e.RtfInput == 1) {
			if (repaginate)
			    e.TerRepaginate(true);

			// The caret moves to the first header paragraph line without LINE_HDR, or to a later
			// one whose previous line has flag 131072; the scan stops at the first line outside
			// headers and footers.
			if (e.ViewPageHdrFtr && e.TerArg.PageMode) {
			    bool save = false;
			    for (i = 0; i < e.TotalLines; i++) {
				if (True(e.PfmtId[e.text[i].pfmt].flags & tc.PARA_HDR)
				    && False(e.text[i].flags & tc.LINE_HDR)) {

				    if (!save)
					e.CurLine = i;
				    save = true;

				    if (i > 0 && True(e.text[i - 1].flags & 131072)) {
					e.CurLine = i;
					break;
				    }
				}

				if (False(e.PfmtId[e.text[i].pfmt].flags & PAGE_HDR_FTR))
				    break;
			    }
			}

			// A freshly loaded document starts unmodified.
			e.TerArg.modified = 0;
		    }

		    if (e.RtfInput < 2 && rtf.EnableTracking)
                        e.TerEnableTracking(true, "", true, 0, tc.CLR_AUTO, 0, tc.CLR_AUTO);

                    e.ToolBarFillStyles = true;
                    UpdateToolBar(false);

		    RequestPagination(true);

		    e.InRtfRead = false;

                    dm("RTF_END - exit");
		    break;

		case 7:
                    rtf = (tc.ClsRtf) data;
		    // Reuses the first unused section slot, or adds one at the end, growing the array;
		    // error 128 if still full.
		    for (i = 0; i < e.TotalSects; i++)
                        if (!e.TerSect[i].InUse)
                            break;

                    if (i == e.TotalSects) {
			if (e.TotalSects >= e.MaxSects) {
                            ExpandSectArray(-1);
			    if (e.TotalSects >= e.MaxSects)
				return PrintError(128, null);
			}

                        e.TotalSects++;
                    }
                        
		    e.TerSect[i] = rtf.sect.Copy();
		    if (!e.TerSect[i].IsPortrait) {
			float temp = e.TerSect[i].PprWidth;
			e.TerSect[i].PprWidth = e.TerSect[i].PprHeight;
			e.TerSect[i].PprHeight = temp;
		    }

                    e.WrapSect = i;
		    // The new section is copied in with landscape sizes swapped, made the wrap section,
		    // and the buffered text is written to the current group.
		    return ImportRtfTextLine(ref rtf.group[rtf.GroupLevel], rtf.OutBuf);

		case 4:
		    return ImportRtfTextLine(ref CurGroup, (string) data);

		case tc.RTF_READPICT:
		    return ImportRtfPicture(ref CurGroup, pic);

		case 8:
		    return ImportRtfObject(obj);
	    }

	    return true;
	}

	//***************************************************************************
        //* DeleteRtfRow
        //***************************************************************************
        internal bool DeleteRtfRow(tc.ClsRtf rtf, int row) {
            // Unlinks the row from its previous row and marks the row and each cell in its chain
            // unused; a cell id of 0 or less ends the chain.
            int row_prev = e.TableRow[row].PrevRow;
            int cell = e.TableRow[row].FirstCell;

            if (row_prev > 0)
                e.TableRow[row_prev].NextRow = -1;

            e.TableRow[row].InUse = false;
            while (cell > 0) {
                e.cell[cell].InUse = false;
                cell = e.cell[cell].NextCell;
            }

            return true;
        }

    } // end CRTFR
} // namespace
