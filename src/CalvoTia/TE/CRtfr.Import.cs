/*
 * Turns parsed RTF groups into lines of the editor's text array, then attaches to each line a font
 * slot, a paragraph format id, a frame id and line flags. ImportRtfTextLine and ImportRtfPicture
 * each take a new line from GetRtfInsertionLine, assign its frame through SetRtfParaFID before the
 * line is allocated, fill it, then call SetRtfParaId and advance e.CurLine by one. Text is first
 * converted to Unicode through RtfTextToUnicode according to the group's character set, and
 * GetRtfFontId finds or creates the matching font table entry. After writing a text line,
 * ImportRtfTextLine spreads paragraph formats, cell ids, parent cells and frame ids backward over
 * earlier lines, so lines must be imported in document order. The file also maps the RTF reviewer
 * table onto editor reviewers and sets section and document paper sizes.
 */
using System;
using System.Drawing;

namespace CalvoTia.TE
{
	/////////////////////////////////////////////////////////////////////////////
	internal partial class CRtfr: COp
	{   ///////////////////////////////////////////////////////////////////////////////
		//
		// Import RTF Support
		//
		///////////////////////////////////////////////////////////////////////////////
		// ============================================================================
		internal bool ImportRtfTextLine(ref tc.StrRtfGroup group, string text)
		{
			//
			int i2Bytes, id, i, i2, rtfFid;
			char[] p2Buf;
			char c;
			tc.ClsRtf rtf;
			int j;
			int fstP;
			bool TabNeeded = false;
			rtf = group.rtf;
			// fstP is the index of the new line; every later step writes e.text[fstP] and may read
			// or rewrite fstP-1 and earlier lines.
			if ((fstP = GetRtfInsertionLine(rtf)) == -1)
				return false;	// can't allocate
			// set FID before alloc
			SetRtfParaFID(fstP, ref group);
			// The footnote setup is given the line before the new one.
			if (True(group.style & tc.efFootnote))
				SetRtfFootnote(ref group, fstP - 1);
			// The caps flag uppercases rtf.OutBuf, not the text argument, and only when that
			// buffer is non-empty.
			if (True(group.gflags & tc.RFF_TEXTCAP) && rtf.OutBufLen > 0)
				rtf.OutBuf = rtf.OutBuf.ToUpper();
			i = text.Length;
			// There are three conversion paths: the whole string for RTF Unicode text, the string
			// minus a trailing control code for Unicode-or-higher charsets, or only the characters
			// at or above SPAN_8BIT for others. On any failed conversion the text is kept
			// unchanged.
			if (group.CharType == tc.TXUNI_RTFUNI)
			{
				if (RtfTextToUnicode(rtf, text, out string uni, ref group))
					text = uni;
			}
			else if (group.CharSet >= tc.RES_UNICODE)
			{
				if (i > 0)
				{
					// A trailing character below ASPACE is removed before conversion and appended
					// afterwards, so it never goes through the code page. For example, a
					// 3-character string whose last char is a control code converts its first 2
					// characters and then gets the code back. A lone control code leaves i at 0
					// and is passed through unconverted.
					c = text[i - 1];
					if ((int)c < tc.ASPACE)
						i --;
					if (i > 0)
					{
						if ((int)c < tc.ASPACE)
							text = text.Substring(0, i);		// strip 00 to 1F
						if (RtfTextToUnicode(rtf, text, out string uni, ref group))
							text = uni;
						if ((int)c < tc.ASPACE)
							text = text + new string(c, 1);
					}
				}
			}
			else
			{
				// j stops at the first character at or above SPAN_8BIT; if there is none (j == i)
				// the text is left as is.
				for (j=0; j<i; j ++)
				{
					if ((int)text[j] >= tc.SPAN_8BIT)
						break;
				}
				if (j < i)
				{
					// The prefix is kept, later low characters are appended as they are, and each
					// high character is converted on its own. For example, "A", one high char and
					// "B" become "A" plus its converted form plus "B".
					string tmp = text.Substring(0, j);
					for (; j<i; j ++)
					{
						if ((int)text[j] < tc.SPAN_8BIT)
							tmp += new string(text[j], 1);
						else
						{
							string tmp2 = new string(text[j], 1);
							if (RtfTextToUnicode(rtf, tmp2, out string uni, ref group))
								tmp2 = uni;
							tmp = tmp + tmp2;
						}
					}
					text = tmp;
				}
			}

			if (group.IgnoreCount > 0)
			{                                         // discard any extra bytes
				i = text.Length;
				// i2Bytes is the smaller of the skip count and the text length. With IgnoreCount 2
				// and "xyz" the result is "z" and the count is 0. With IgnoreCount 5 and "ab" the
				// text becomes empty and 3 remains to be skipped in the next call.
				i2Bytes = ((i > group.IgnoreCount) ? group.IgnoreCount : i);
				if (i2Bytes == i)
					text = "";
				else
					text = text.Substring(i2Bytes);
				group.IgnoreCount -= i2Bytes;
			}
			// Caps are applied after skipped characters have been removed.
			if (group.caps)
				text = text.ToUpper();
			// i is the final character count used to size the line.
			i = text.Length;
			/*
			* Hide the hanging text field on a special case..
			*/
			if ((i == 1) && ((int)text[0] == tc.TXO_ENDFIELD) && (0 == group.CharId))
			{
				// A lone TXO_ENDFIELD with CharId 0 is dropped when the previous line also ends in
				// TXO_ENDFIELD and that character's font has a CharId above 0. The line is then
				// allocated with zero characters.
				if (fstP > 0)
				{
					if (e.text[fstP - 1].len > 0)
					{
						int iPrevChars = e.text[fstP - 1].len;
						char[] pPrev = e.text[fstP - 1].txt;
						if ((int)pPrev[iPrevChars - 1] == tc.TXO_ENDFIELD)
						{
							ushort[] pPrevFmt = OpenCfmt(fstP - 1);
							// The previous line's last format entry is a font table index, whose
							// CharId decides the case.
							int PrevCharId = e.TerFont[(int)pPrevFmt[iPrevChars - 1]].CharId;
							if (PrevCharId > 0)	// hide end char also,when prev ends field
							{
								text = "";
								i = text.Length;
							}
						}
					}
				}
			}
			// The line keeps one font id in UniFmt and no per-character format array. Both are
			// cleared before LineAlloc sizes the line to i characters.
			e.text[fstP].fmt = null;
			e.text[fstP].UniFmt = 0;
			LineAlloc(fstP, 0, i);
			p2Buf = e.text[fstP].txt;
			if (i > 0)
				FarMove(text.ToCharArray(), p2Buf, i);
			// The field id comes from the text font. This happens before id may be replaced by a
			// picture-object font, so rtfFid always reflects the text attributes.
			id = GetRtfFontId(rtf, group);
			rtfFid = e.TerFont[id].FieldId;
			// An in-use picture-object font carried by the group becomes the line's font instead.
			if (group.PictId > 0 && e.TerFont[group.PictId].InUse && True(e.TerFont[group.PictId].style & tc.WF_PICT_OBJ))
				id = group.PictId;
			e.text[fstP].fmt = null;
			e.text[fstP].UniFmt = (ushort)id;
			e.text[fstP].y = 0;
			e.text[fstP].x = 0;
			// The line height is taken from the printer font of the chosen id.
			e.text[fstP].height = e.PrtFont[id].height;
			e.text[fstP].cid = e.RtfCurCellId; // all txt lines get the same cid
			// This runs before the tabw work below because SetRtfParaId resets tabw to null and
			// overwrites fid and pfmt.
			SetRtfParaId(fstP, ref group);
			if (text.Length == 1)
			{
				// A lone section character gets a tab record that points to the current WrapSect.
				// TabNeeded makes the section tag get added at the end of the method.
				if ((int)text[0] == tc.SECT_CHAR && AllocTabw(fstP))
				{
					e.text[fstP].tabw.type = tc.PM_USESECT;
					e.text[fstP].tabw.section = e.WrapSect;
					e.text[fstP].tabw.count = 0;
					TabNeeded = true;
				}
				// A section line inherits the paragraph format of the line before it.
				if ((int)text[0] == tc.SECT_CHAR && fstP > 0)
					e.text[fstP].pfmt = e.text[fstP - 1].pfmt;
				// Section and page break lines are never placed in a frame.
				if ((int)text[0] == tc.SECT_CHAR || (int)text[0] == tc.TXO_PAGE)
					e.text[fstP].fid = 0;
				// An end-of-row line whose frame differs from the previous line takes that line's
				// frame id as the current one. If that id is nonzero, the saved previous frame
				// info becomes current again.
				if ((int)text[0] == tc.TXO_ENDROW && fstP > 0 && e.text[fstP].fid != e.text[fstP - 1].fid)
				{
					e.text[fstP].fid = e.RtfParaFID = e.text[fstP - 1].fid;
					if (e.RtfParaFID > 0)
						e.RtfParaFrameInfo = e.PrevRtfParaFrameInfo;
				}
				// When this single-character line holds 17 or 16, the two previous lines hold one
				// character each, the older one is also 17 or 16 and the middle one is TXO_DELPAR,
				// then the middle line's character becomes a space after MoveLineData runs on it.
				if (((int)text[0] == 17 || (int)text[0] == 16))
				{
					if (fstP - 2 >= 0 && e.text[fstP - 2].len == 1 && e.text[fstP - 1].len == 1)
					{
						char prevChar = e.text[fstP - 2].txt[0];
						if ((int)prevChar == 17 || (int)prevChar == 16)
						{
							char[] plTxt = e.text[fstP - 1].txt;
							prevChar = plTxt[0];
							if ((int)prevChar == tc.TXO_DELPAR)
							{ //  tc.TXO_DELPAR  ==> ' '
								MoveLineData(fstP - 1, 0, 1, (char)tc.TXA_TEXTONLY);
								plTxt = e.text[fstP - 1].txt;
								plTxt[0] = ' ';
							}
						}
					}
				}
				// For a one-character line this runs here and again below with the same character.
				SetHdrFtrLineFlags(fstP, text[0]);
			}
			i = text.Length;
			// The paragraph-end marker for the last line is cleared on every call and set only
			// when the final character is ParaChar. Picture import also clears it.
			tc.ResetUintFlag(ref rtf.flags1, tc.PGF_RTF_LASTLINE_HASPARA); // reset
			if (i > 0)
			{
				c = text[i - 1];
				if ((int)c == e.ParaChar)
					rtf.flags1 |= tc.PGF_RTF_LASTLINE_HASPARA;
				// Row and cell ends are recorded in the tab record, which is allocated if missing.
				// If allocation fails, the marks are skipped.
				if ((int)c == tc.TXO_ENDROW || (int)c == e.CellChar)
				{
					if (e.text[fstP].tabw == null)
						AllocTabw(fstP);
					if (True(e.text[fstP].tabw))
					{
						if ((int)c == tc.TXO_ENDROW)
							e.text[fstP].tabw.type |= tc.PM_ENDROW;
						else if ((int)c == e.CellChar)
							e.text[fstP].tabw.type |= tc.PM_ENDCELL;
					}
				}
				SetHdrFtrLineFlags(fstP, c);
				if ((int)c == e.ParaChar || (int)c == e.CellChar)
					e.text[fstP].flags |= tc.TX_ENDPAR; // Update EndPar  flag also
				// Line flags follow the field id of the text font. PrevField keeps that id for the
				// next call.
				if (rtfFid == tc.TF_NOTE)
					e.text[fstP].flags |= tc.TX_NOTE; // Update footnote flag also
				if (rtfFid == tc.TF_PAGE_XY)
					e.text[fstP].flags |= 134217728;
				if (rtfFid == tc.TF_PAGE)
					e.text[fstP].flags |= 1073741824;
				if (rtfFid == tc.TF_FTNOTE_MRK)
					e.text[fstP].flags2 |= tc.TW_FOOTNOTEMARK; 
				rtf.PrevField = rtfFid;
				// Bit 2 marks break-type lines. The backward paragraph-format spread below stops
				// at lines that carry it.
				if ((int)c == tc.TXO_PAGE || (int)c == tc.SECT_CHAR || (int)c == tc.TXO_DELPAR || (int)c == tc.TXO_ENDROW || IsHdrFtrChar(c))
					e.text[fstP].flags |= 2;
				if ((int)c == tc.SECT_CHAR)
					e.text[fstP].flags |= tc.TX_ENDPAR;
				// A misc-field font marks the line and sets a bit in TerOpFlags. The footnote
				// style adds TX_NOTE only when the font is not a misc field.
				if (True(e.TerFont[id].style & tc.WF_RTF_MISC))
				{
					e.text[fstP].flags2 |= tc.TW_RTFMISCFIELD;
					e.TerOpFlags |= 1073741824;
				}
				else if (True(e.TerFont[id].style & tc.efFootnote))
					e.text[fstP].flags |= tc.TX_NOTE;
				// A footnote line that ends a paragraph copies the pfmt of the nearest earlier
				// paragraph-ending line. If none exists, it keeps its own.
				if (True(e.TerFont[id].style & tc.efFootnote) && True(e.text[fstP].flags & tc.TX_ENDPAR) && fstP > 0)
				{
					for (i2 = fstP - 1; i2 >= 0; --i2)
					{
						if (True(e.text[i2].flags & tc.TX_ENDPAR))
						{
							e.text[fstP].pfmt = e.text[i2].pfmt;
							break;
						}
					}
				}
				if (True(e.text[fstP].flags & tc.TX_ENDPAR))
				{
					for (i2 = fstP - 1; i2 >= 0 && False(e.text[i2].flags & (tc.TX_ENDPAR | 2)); --i2)
						e.text[i2].pfmt = e.text[fstP].pfmt;
				}
				// When a cell ends and that cell has a previous cell, earlier lines back to the
				// last cell end get this cell id if they had none. Their paragraph format also
				// gains PMF_PARTOFCELL. Lines that already have a cell id are left alone.
				if (fstP > 0 && (int)c == e.CellChar && e.text[fstP].cid > 0 && e.cell[e.text[fstP].cid].PrevCell > 0)
				{
					int cid = e.text[fstP].cid;
					for (i2 = fstP - 1; i2 >= 0; --i2)
					{
						if (True(e.text[i2].tabw) && True(e.text[i2].tabw.type & tc.PM_ENDCELL))
							break;
						if (0 == e.text[i2].cid)
						{
							e.text[i2].cid = cid;
							int pfmt = e.text[i2].pfmt;
							if (False(e.PfmtId[pfmt].pflags & tc.PMF_PARTOFCELL))
								e.text[i2].pfmt = SetParaParam(pfmt, tc.fLATE_PARTOFCELL, e.PfmtId[pfmt].pflags | tc.PMF_PARTOFCELL);
						}
					}
				}
				int ccid;
				int CellLevel;
				// For a cell end, earlier cell lines of another cell exactly one level deeper get
				// this cell as ParentCell. The scan stops at a line without a cell, or at a
				// different cell of the same or lower level. For example, at level 0 a level-1
				// cell is adopted, while another level-0 cell ends the scan.
				if (fstP > 0 && (int)c == e.CellChar && e.text[fstP].cid > 0)
				{
					ccid = e.text[fstP].cid;
					CellLevel = e.cell[ccid].level;
					for (i2 = fstP - 1; i2 >= 0 && e.text[i2].cid > 0; --i2)
					{
						int thisCellLevel, thisCellId;
						thisCellId = e.text[i2].cid;
						thisCellLevel = e.cell[thisCellId].level;
						if (thisCellId != ccid)
						{
							if (thisCellLevel <= CellLevel)
								break;
							else if (thisCellLevel == (CellLevel + 1) && CellLevel >= 0)
								e.cell[thisCellId].ParentCell = ccid;
						}
					}
				}
				// An end-of-row line takes the previous line's pfmt. The first loop walks back
				// through this row and rows linked by PrevRow until it finds a nonzero frame id.
				// The second loop walks the same chain and gives that frame id to every line in
				// it.
				if (fstP > 0 && (int)c == tc.TXO_ENDROW)
				{
					int fid = 0;
					e.text[fstP].pfmt = e.text[fstP - 1].pfmt;
					int row1 = e.cell[e.text[fstP].cid].row;
					for (i2 = fstP; i2 >= 0; --i2)
					{
						int cid;
						if ((cid = e.text[i2].cid) == 0)
							break;
						if (e.cell[cid].row != row1)
						{
							// The walk continues only into the row that this row names as its
							// PrevRow; any other row ends it.
							if (e.TableRow[row1].PrevRow != e.cell[cid].row)
								break;
							else
								row1 = e.cell[cid].row;
						}
						if ((fid = e.text[i2].fid) > 0)
							break;
					}
					if (fid > 0)
					{
						row1 = e.cell[e.text[fstP].cid].row;
						for (i2 = fstP; i2 >= 0; --i2)
						{
							int cid;
							if ((cid = e.text[i2].cid) == 0)
								break;
							if (e.cell[cid].row != row1)
							{
								if (e.TableRow[row1].PrevRow != e.cell[cid].row)
									break;
								else
									row1 = e.cell[cid].row;
							}
							e.text[i2].fid = fid;
						}
					}
				}
			}
			// A pending tag id is applied to the line's first character and then cleared.
			if (True(rtf.TagId))
				ApplyRtfTagId(rtf, fstP);
			string key;
			int sid;
			if (TabNeeded)
			{
				sid = e.WrapSect;
				// For example, WrapSect 3 gives the key "Section3".
				key = "Section" + sid.ToString();
				SetTag(fstP, 0, tc.TAG_SECT_PROP_EXT, key, null, e.WrapSect);
			}
			// Success always advances CurLine, so the next insertion goes to the following line.
			rtf.SomeTextRead = true;
			e.CurLine++;
			return true;
		}
		//////////////////////////////////////////////////////////////////////////////
		internal int GetRtfFontId(tc.ClsRtf rtf, tc.StrRtfGroup group)
		{
			//
			int FontNo;
			int iFontSize;
			int gStyle;
			string tf;
			string family;
			byte b;
			// When style bit 4096 is set without the footnote style and a valid restore font
			// exists, the group takes FNOTEALL bits from its own style and FNOTENONE bits from
			// that font. It also takes that font's colors, size and face. The restore font is then
			// cleared, so it applies once.
			if (True(group.style & 4096) && False(group.style & tc.efFootnote) && e.FootnoteRestFont > 0 && e.FootnoteRestFont < e.TotalFonts)
			{
				group.style = (group.style & FNOTEALL) | (e.TerFont[e.FootnoteRestFont].style & FNOTENONE);
				group.TextColor = e.TerFont[e.FootnoteRestFont].TextColor;
				group.TextBkColor = e.TerFont[e.FootnoteRestFont].TextBkColor;
				group.UlineColor = e.TerFont[e.FootnoteRestFont].UlineColor;
				// Dividing TwipsSize by 10 gives the value that the size step below multiplies
				// back, for example 240 to 24 and back to 240.
				group.PointSize2 = e.TerFont[e.FootnoteRestFont].TwipsSize / 10;
				group.TypeFace = e.TerFont[e.FootnoteRestFont].TypeFace;
				e.FootnoteRestFont = 0;
			}
			tf = group.TypeFace;
			// An empty typeface falls back to the editor's default face.
			if (tf.Length == 0)
				tf = e.TerArg.FontTypeFace;
			// if not defined, points are 12
			// use pt2  (group.PointSize * 10) has round off error
			iFontSize = (group.PointSize2 != 0) ? group.PointSize2 * 10 : 240;
			if (group.CharScaleX > 0)
				iFontSize = MulDiv(iFontSize, group.CharScaleX, 100);
			gStyle = group.style;
			int fieldSlot;
			// A field id set on the reader overrides the group's own field id.
			if (rtf.InitFieldId > 0)
				fieldSlot = rtf.InitFieldId;
			else
				fieldSlot = group.FieldId;
			// The document default language is stored as 0, so it matches fonts with no explicit
			// language.
			if (group.lang == e.DefLang)
				group.lang = 0;
			Color backClr;
			// A set pattern with a non-white pattern color replaces the text background color.
			if (group.CharBkPat != 0 && !IsSameColor(group.CharPatBC, tc.CLR_WHITE))
				backClr = group.CharPatBC; // use pattern back color
			else
				backClr = group.TextBkColor;
			// initialize undefined revisions.
			// not doing this causes undefined revs to be inherited when they shouldn't be!
			if (!group.revised)
			{
				group.InsRev = 0;
				group.InsTime = null;
			}
			if (!group.deleted)
			{
				group.DelRev = 0;
				group.DelTime = null;
			}
			// search for match
			for (FontNo = 0; FontNo < e.TotalFonts; FontNo ++)
			{
				// This is a linear search for the first in-use font whose attributes all match.
				// The face is compared ignoring case, and TempStyle must be 0. The charset is
				// compared only when the group is not RES_ANSI, so ANSI text can reuse a font of
				// any charset. With no match, FontNo ends equal to TotalFonts.
				if (!(e.TerFont[FontNo].InUse) //UnUsed
					|| e.TerFont[FontNo].TwipsSize != iFontSize
					|| e.TerFont[FontNo].style != gStyle
					|| e.TerFont[FontNo].TextColor != group.TextColor
					|| e.TerFont[FontNo].TextBkColor != backClr
					|| e.TerFont[FontNo].UlineColor != group.UlineColor
					|| (e.TerFont[FontNo].CharStyId != group.CharStyId)
					|| (e.TerFont[FontNo].ParaStyId != group.ParaStyId)
					|| e.TerFont[FontNo].expand != group.expand
					|| e.TerFont[FontNo].FieldId != fieldSlot
					|| (e.TerFont[FontNo].AuxId != group.AuxId)
					|| (e.TerFont[FontNo].CharId != group.CharId)
					|| (e.TerFont[FontNo].offset != group.offset)
					|| (e.TerFont[FontNo].TextAngle != group.TextAngle)
					|| e.TerFont[FontNo].TempStyle != 0
				// fields can have multiple codes
					|| ((fieldSlot > 0) && IsSameFieldCode(e.TerFont[FontNo].FieldCode, rtf.FieldCode) == false)
					|| (e.TerFont[FontNo].CharSet != group.CharSet
						&& group.CharSet != tc.RES_ANSI)
					|| strcmpi(e.TerFont[FontNo].TypeFace, tf) != 0
					|| e.TerFont[FontNo].InsRev != group.InsRev || !object.Equals(e.TerFont[FontNo].InsTime, group.InsTime)
					|| e.TerFont[FontNo].DelRev != group.DelRev || !object.Equals(e.TerFont[FontNo].DelTime, group.DelTime)
				)
					continue;
				break;
			}

			int savedFontId = FontNo;

			// With no match, the first unused slot is reused. Otherwise the table is appended to,
			// and at MAX_FONTS font 0 is returned instead.
			if (FontNo == e.TotalFonts)
			{
				for (FontNo = 0; FontNo < e.TotalFonts; FontNo ++)
				{
					if (False(e.TerFont[FontNo].InUse))
						break;
				}
				savedFontId = FontNo;
				// no open slots found - see if we can add
				if (FontNo == e.TotalFonts)
				{
					if (e.TotalFonts == MAX_FONTS)	// can't exceed this size
						savedFontId = 0;
					else
					{
						if (e.TotalFonts >= e.MaxFonts)		// expand font file if needed
						{
							// The table grows by about a third; for example, MaxFonts 30 gives 30
							// + 10 + 1 = 41. If that is not above TotalFonts, it grows to
							// TotalFonts + 1.
							int max = e.MaxFonts + (e.MaxFonts / 3) + 1;
							if (max <= e.TotalFonts)
								max = e.TotalFonts + 1;
							ExpandFontTable(max);
						}
						savedFontId = e.TotalFonts;
						e.TotalFonts ++;
					}
				}
				// A nonzero slot is filled with every attribute the search compares, plus lang and
				// font family.
				if (savedFontId != 0)
				{
					InitTerObject(savedFontId);
					e.TerFont[savedFontId].InUse = true;
					e.TerFont[savedFontId].TypeFace = tf;
					e.TerFont[savedFontId].TwipsSize = iFontSize;
					e.TerFont[savedFontId].TextColor = group.TextColor;
					e.TerFont[savedFontId].TextBkColor = backClr;
					e.TerFont[savedFontId].UlineColor = group.UlineColor;
					e.TerFont[savedFontId].style = gStyle;
					e.TerFont[savedFontId].FieldId = fieldSlot;
					e.TerFont[savedFontId].AuxId = group.AuxId;
					e.TerFont[savedFontId].CharId = group.CharId;
					e.TerFont[savedFontId].lang = group.lang;
					e.TerFont[savedFontId].offset = group.offset;
					e.TerFont[savedFontId].TextAngle = group.TextAngle;
					e.TerFont[savedFontId].CharStyId = group.CharStyId;
					e.TerFont[savedFontId].ParaStyId = group.ParaStyId;
					e.TerFont[savedFontId].expand = group.expand;
					e.TerFont[savedFontId].CharSet = (byte)group.CharSet;
					// A field code is stored only for field fonts that have a code.
					if (True(fieldSlot) && True(rtf.FieldCode))
						e.TerFont[savedFontId].FieldCode = rtf.FieldCode;
					else
						e.TerFont[savedFontId].FieldCode = null;
					family = group.FontFamily;
					// Family names are compared ignoring case; any other name gives FF_DONTCARE.
					if (strcmpi(family, "Roman") == 0)
						b = tc.FF_ROMAN;
					else if (strcmpi(family, "swiss") == 0)
						b = tc.FF_SWISS;
					else if (strcmpi(family, "modern") == 0)
						b = tc.FF_MODERN;
					else if (strcmpi(family, "script") == 0)
						b = tc.FF_SCRIPT;
					else if (strcmpi(family, "decor") == 0)
						b = tc.FF_DECORATIVE;
					else
						b = tc.FF_DONTCARE;
					e.TerFont[savedFontId].FontFamily = b;
					e.TerFont[savedFontId].InsRev = group.InsRev;
					// Revision times are stored through Copy() and not as the group's own objects.
					e.TerFont[savedFontId].InsTime = (group.InsTime == null) ? null : group.InsTime.Copy();
					e.TerFont[savedFontId].DelRev = group.DelRev;
					e.TerFont[savedFontId].DelTime = (group.DelTime == null) ? null : group.DelTime.Copy();
					// If CreateOneFont fails, 0 is returned instead of the new slot.
					if (!CreateOneFont(e.TerGr, savedFontId, true))
						savedFontId = 0;
				}
			}
			return savedFontId;
		}
		//////////////////////////////////////////////////////////////////////////////
		// ============================================================================ 
		internal bool ImportRtfPicture(ref tc.StrRtfGroup group, tc.StrRtfPict pic)
		{
			//
			int pFid;
			char[] p;
			ushort[] op;
			tc.ClsRtf rtf = group.rtf;
			int fstP;
			// An existing picture id is reused. Otherwise a new object slot is taken, and
			// animation groups are handled entirely by BuildRtfAnimSeq without adding a line.
			if (pic.PictId > 0)
				e.CurObject = pFid = pic.PictId;
			else
			{
				if ((pFid = FindOpenSlot()) == -1)
					return false;
				else
					 e.CurObject = pFid;
				if (True(group.gflags & tc.RFF_ANIMATION))
				{
					if (!BuildRtfAnimSeq(ref group, pic, pFid))
						return false;
					return true;
				}
			}
			// As in text import, the frame is set before LineAlloc.
			if ((fstP = GetRtfInsertionLine(rtf)) == -1)
				return false;	// can't allocate
			SetRtfParaFID(fstP, ref group);
			// A picture line holds one TXO_PICT character whose per-character format is the
			// picture id, written through OpenCfmt and CloseCfmt.
			LineAlloc(fstP, 0, 1);
			p = e.text[fstP].txt;
			p[0] = (char)tc.TXO_PICT;
			op = OpenCfmt(fstP);
			op[0] = (ushort)pFid;
			CloseCfmt(fstP);
			e.text[fstP].y = 0;
			e.text[fstP].x = 0;
			e.text[fstP].cid = e.RtfCurCellId;
			SetRtfParaId(fstP, ref group);
			// Picture data is built only for a new slot. The line height is read after that build.
			if (pic.PictId <= 0)
				BuildRtfPicture(ref group, pic, pFid);
			e.text[fstP].height = e.PrtFont[pFid].height;
			// A picture gets a frame when it is not already in a picture frame and its shape is
			// one of the two Word97 frame types, or when it is a metafile. The frame's line and
			// column are recorded on the reader.
			var inFrame = false;
			if (False(group.gflags & tc.RFF_PICTFRAME))
			{
				if (group.shape.type == tc.gsWord97FrmIBeam || group.shape.type == tc.gsWord97FrmInBeam)
					inFrame = true;
			}
			if (e.TerFont[pFid].PictType == tc.WMETAFILE)
				inFrame = true;
			if (inFrame)
			{
				BuildRtfPictFrame(ref group, pFid);
				rtf.PictFrameLine = fstP;
				rtf.PictFrameCol = 0;
			}
			if (True(rtf.TagId))
				ApplyRtfTagId(rtf, fstP);
			rtf.SomeTextRead = true;
			// Picture lines never carry the paragraph-end marker for the last line.
			tc.ResetUintFlag(ref rtf.flags1, tc.PGF_RTF_LASTLINE_HASPARA); // reset
			e.CurLine++;
			return true;
		}
		// ============================================================================
		internal bool ReadRtfReviewers(tc.ClsRtf rtf)
		{
			int i;
			int EndId, RtfId;
			int StartId = 0;
			int i2;
			string name = "";
			// StartId is the group level on entry; reading ends when the level drops below it.
			StartId = EndId = rtf.GroupLevel;
			// Each existing reviewer first maps to its own index, so unmatched reviewers keep an
			// identity mapping.
			for (i = 0; i < e.TotalReviewers; i ++)
				e.reviewer[i].RtfId = i;	// init re-ids
			RtfId = -1;
			while (true)
			{
				// If a word cannot be read, the method fails at once.
				if (!GetRtfWord(rtf))
					return false;
				if (rtf.GroupBegin)
				{
					EndId = rtf.GroupLevel;
					// Each opened subgroup is the next RTF reviewer index, starting at 0, and
					// starts a new name.
					RtfId++;
					name = "";
				}
				else
				{
					if (rtf.GroupEnd)
					{
						if (rtf.GroupLevel < StartId)
							break;
						// Closing the entry's group finishes one reviewer name; plain words inside
						// it are joined into name.
						if (rtf.GroupLevel < EndId)
						{   // done
							if (RtfId < 0)
								continue;
							// strip ending ';'
							i2 = name.Length;
							// For example, "Author;" becomes "Author", and "unknown" in any case
							// becomes an empty name.
							if (i2 > 0 && name[i2 - 1] == ';')
								name = name.Substring(0, i2 - 1);
							if (string.Compare(name, "unknown", true) == 0)
								name = "";
							// Names are matched ignoring case. A new name gets a slot from
							// trk.GetReviewerSlot, and its RtfId records the RTF index.
							for (i = 0; i < e.TotalReviewers; i ++)
							{
								if (string.Compare(e.reviewer[i].name, name, true) == 0)
									break;
							}
							if (i == e.TotalReviewers)
							{
								i = trk.GetReviewerSlot();
								e.reviewer[i].name = name;
							}
							e.reviewer[i].RtfId = RtfId;
							continue;
						}
					}
					if (!rtf.IsControlWord)
					{
						name += rtf.CurWord;
					}
				}
			}
			return true;
		}
		// ============================================================================ 
		internal bool RtfTextToUnicode(tc.ClsRtf rtf, string text, out string UniText, ref tc.StrRtfGroup pGroup)
		{
			//
			int i, p2Bytes;
			int CharSet;
			CharSet = pGroup.CharSet;
			UniText = "";
			p2Bytes = text.Length;
			// Each character must fit in one byte. Any character above 0xFF makes the method
			// return false with UniText empty.
			byte[] p2Temp = new byte[p2Bytes];
			for (i = 0; i < p2Bytes; i ++)
			{
				ushort c = text[i];
				if (c > 0xFF)
					return false;
				p2Temp[i] = (byte)c;
			}
			// The code page comes from the charset, with the Mac charset overriding it.
			IsMbcsCharSet(CharSet, out int CodePage);
			if (tc.RES_MAC == CharSet)
				CodePage = 10000; // Mac Roman code page
			return (True(MultiByteToWideChar(CodePage, p2Temp, out UniText)));
		}
		// ============================================================================ 
		internal bool ApplyRtfTagId(tc.ClsRtf rtf, int InsLine)
		{
			//
			if ((e.text[InsLine].len) == 0)
				return true;
			// This is reached only for a non-empty line. For an empty line TagId stays set and is
			// applied to a later line.
			ushort[] op = OpenCtid(InsLine);
			op[0] = (ushort)rtf.TagId;
			CloseCtid(InsLine);
			rtf.TagId = 0;
			return true;
		}
		// ============================================================================ //
		internal bool SetRtfParaFID(int line, ref tc.StrRtfGroup group)
		{
			//
			tc.ClsRtf rtf;
			tc.StrRtfParaFrameInfo newFrameInfo;
			int pi, hpage;
			int OffsetX = 0;
			bool RestoreXPosition = false;
			rtf = group.rtf;
			// Main text inside a header/footer field skips all frame work and only copies the
			// current frame id into the group.
			if (False(group.gflags2 & tc.RFF_2_MAIN_IN_HEADERFOOTER_FIELD))
			{
				// Wrap types become frame flags. Left or no wrapping, without PARA_FRAME_OBJECT,
				// turns the item into a picture frame with absolute x, and left wrapping with
				// ZOrder 0 changes ZOrder to -1.
				if (True(group.gflags & tc.RFF_PICTFRAME) || True(group.gflags & tc.RFF_SHAPE_DATA))
				{
					if (group.shape.WrapType == tc.PM_JUSTWRAPTEXT_FWRAPTYP)
						group.FrmFlags |= tc.PM_WRAPX;
					else if (group.shape.WrapType == tc.PM_LEFTWRAPTEXT_FWRAPTYP)
						group.FrmFlags |= tc.PM_WRAPLEFT;
					else
						tc.ResetUintFlag(ref group.FrmFlags, tc.PM_WRAPX | tc.PM_WRAPLEFT);	// for top wrap its not really set. user controlled.
					if (group.shape.WrapType == tc.PM_LEFTWRAPTEXT_FWRAPTYP || group.shape.WrapType == tc.PM_NONEWRAPTEXT_FWRAPTYP)
					{
						if (False(group.FrmFlags & PARA_FRAME_OBJECT))
						{
							group.gflags |= tc.RFF_FRAME;
							group.FrmFlags |= tc.PM_USEABSX;
							group.FrmFlags |= tc.PM_PICTFRAM;
							if (group.shape.WrapType == tc.PM_LEFTWRAPTEXT_FWRAPTYP && group.shape.ZOrder == 0)
								group.ParaFrameInfo.ZOrder = group.shape.ZOrder = -1;
						}
					}
					group.FrmFlags |= tc.PM_USEABSY;
					if (True(group.gflags & tc.RFF_SHAPE_DATA))
					{
						// Shape data replaces the frame info with the shape's geometry and also
						// writes the shape x into the HPageGroup group.
						group.ParaFrameInfo = default(tc.StrRtfParaFrameInfo);
						group.ParaFrameInfo.x = group.shape.x;
						hpage = group.HPageGroup;
						rtf.group[hpage].ParaFrameInfo.x = group.shape.x; // rel horiontal position to page
						group.ParaFrameInfo.y = group.shape.y;
						group.ParaFrameInfo.width = group.shape.width;
						group.ParaFrameInfo.height = group.shape.height;
						group.ParaFrameInfo.ZOrder = group.shape.ZOrder;
						group.ParaFrameInfo.DistFromText = group.shape.DistFromText;
					}
				}
				else if (True(group.FrmFlags & PARA_FRAME_OBJECT))
					group.FrmFlags |= tc.PM_WRAPLEFT;	// when PARA_FRAME_OBJECT used as shape, not textframer
				// An absolute-y frame that starts while no frame is current sets
				// PGF_RTF_USEOFSPRINTF.
				if (True(group.FrmFlags & tc.PM_USEABSY) && e.RtfParaFID == 0)
					rtf.flags |= tc.PGF_RTF_USEOFSPRINTF;
				/***********
				* Time to Locate the X and Y Positions for the Frame
				***/
				newFrameInfo = group.ParaFrameInfo;
				if (True(group.FrmFlags & tc.PM_USEABSY)
						&& False(group.gflags & tc.RFF_FRAME))
				{
					// This is the usable width in inches: paper width in portrait or paper height
					// otherwise, minus both margins. For example, 8.5 - 1 - 1 = 6.5 inches, which
					// is 9360 twips.
					float sectWidth = (rtf.sect.IsPortrait ? rtf.sect.PprWidth : rtf.sect.PprHeight) - rtf.sect.LeftMargin - rtf.sect.RightMargin;
					int orgFrameWidth = (int)InchesToTwips(sectWidth);
					// When bit 1 of FrmFlags is set, x becomes the HPageGroup x minus the left
					// margin, and the unadjusted x is kept for OrgX.
					if (True(group.FrmFlags & 1))
					{
						//
						// Mother's Position excluding border
						//
						pi = rtf.GroupLevel;
						hpage = rtf.group[pi].HPageGroup;
						OffsetX  = rtf.group[hpage].ParaFrameInfo.x; // rel horiontal position to page
						RestoreXPosition = true;
						newFrameInfo.x = rtf.group[hpage].ParaFrameInfo.x - (int)InchesToTwips(rtf.sect.LeftMargin);
					}
					// A zero width that is not a line gets an automatic width. For right or
					// inside-margin alignment this is the full usable width; otherwise it runs
					// from x to the paper's right edge. For example, 9360 + 1440 - 2000 = 8800
					// twips.
					if (newFrameInfo.width == 0 && False(group.FrmFlags & tc.PFLAGS_LINE))
					{
						if (True(group.FrmFlags & (tc.PM_ALIGNCRBX | tc.PM_INSIDEMARG)))
							newFrameInfo.width = orgFrameWidth;
						else
							newFrameInfo.width = orgFrameWidth + (int)InchesToTwips(rtf.sect.RightMargin) - (newFrameInfo.x);
						if (newFrameInfo.width < 360)	// 0.25 inches is min width
							newFrameInfo.width = 360;
						group.FrmFlags |= tc.PM_AUTOWIDTH;
					}
					// Right alignment puts x at usable width minus frame width, and inside-margin
					// alignment halves that. For example, 9360 - 3000 = 6360, halved to 3180.
					if (True(group.FrmFlags & (tc.PM_ALIGNCRBX | tc.PM_INSIDEMARG)))
					{
						newFrameInfo.x = orgFrameWidth - newFrameInfo.width;
						if (newFrameInfo.width <= 0)
							newFrameInfo.x = orgFrameWidth;
						if (True(group.FrmFlags & tc.PM_INSIDEMARG))
							newFrameInfo.x = newFrameInfo.x / 2;
					}
				}
				// The current frame info is replaced only when the geometry changed or a new table
				// row started. It is also replaced only when there is no initial frame id or this
				// is the reader's first line.
				if ((IsSameRtfParaFrame(newFrameInfo, e.RtfParaFrameInfo) == false) || (True(rtf.flags & tc.PGF_RTF_NEW_TABLE_ROW)))
				{
					if (rtf.InitialParaFID == 0 || line == rtf.FirstLine)
					{
						e.RtfParaFID = 0;
						rtf.InitialParaFID = 0;
						e.PrevRtfParaFrameInfo = e.RtfParaFrameInfo;
						e.RtfParaFrameInfo = newFrameInfo;
						rtf.flags = tc.ResetUintFlag(ref rtf.flags, tc.PGF_RTF_NEW_TABLE_ROW);
					}
				}
				// Without absolute y the line has no frame. With absolute y and no current frame,
				// a new frame slot is taken and filled from the current frame info.
				if (False(group.FrmFlags & tc.PM_USEABSY))	// new frame
					e.RtfParaFID = 0;
				if (False(e.RtfParaFID) && True(group.FrmFlags & tc.PM_USEABSY))
				{
					if ((e.RtfParaFID = GetParaFrameSlot()) > 0)
					{
						e.ParaFrame[e.RtfParaFID].InUse = true;
						e.ParaFrame[e.RtfParaFID].x = e.RtfParaFrameInfo.x;
						// OrgX keeps the page-relative offset when the bit-1 path ran.
						e.ParaFrame[e.RtfParaFID].OrgX = (RestoreXPosition) ? OffsetX : e.RtfParaFrameInfo.x;
						e.ParaFrame[e.RtfParaFID].GroupX = e.RtfParaFrameInfo.x;
						e.ParaFrame[e.RtfParaFID].ParaY = e.RtfParaFrameInfo.y;
						e.ParaFrame[e.RtfParaFID].GroupY  = e.RtfParaFrameInfo.y;
						e.ParaFrame[e.RtfParaFID].OrgY	= e.RtfParaFrameInfo.y;
						e.ParaFrame[e.RtfParaFID].width	= e.RtfParaFrameInfo.width;
						e.ParaFrame[e.RtfParaFID].height	= e.RtfParaFrameInfo.height;
						e.ParaFrame[e.RtfParaFID].MinHeight = e.RtfParaFrameInfo.height;
						e.ParaFrame[e.RtfParaFID].ZOrder = e.RtfParaFrameInfo.ZOrder;
						e.ParaFrame[e.RtfParaFID].DistFromText = e.RtfParaFrameInfo.DistFromText;
						e.ParaFrame[e.RtfParaFID].BackColor = Color.White; //default
						e.ParaFrame[e.RtfParaFID].flags	= group.FrmFlags;
						e.ParaFrame[e.RtfParaFID].TextLine = line;
						e.ParaFrame[e.RtfParaFID].LineColor = Color.Black; //default
						e.ParaFrame[e.RtfParaFID].TextAngle = group.TextAngle;
						// Frames and shapes use the text-box margin, with -1 meaning 0, but only
						// for absolute x. Other frames use the border margin.
						if (True(group.gflags & (tc.RFF_FRAME | tc.RFF_SHAPE_DATA)))
						{
							if (True(e.ParaFrame[e.RtfParaFID].flags & tc.PM_USEABSX))
								e.ParaFrame[e.RtfParaFID].margin = (group.TextBoxMargin == -1) ? 0 : group.TextBoxMargin;
							else
								e.ParaFrame[e.RtfParaFID].margin = 0;
						}
						else
							e.ParaFrame[e.RtfParaFID].margin = group.BorderMargin;
						// Shapes add their own frame flags, line, color and fill settings.
						if (True(group.gflags & tc.RFF_SHAPE_DATA))
						{
							e.ParaFrame[e.RtfParaFID].flags  |= group.shape.FrmFlags;
							e.ParaFrame[e.RtfParaFID].LineWdth = group.shape.LineWdth;
							e.ParaFrame[e.RtfParaFID].LineColor = group.shape.LineColor;
							e.ParaFrame[e.RtfParaFID].BackColor = group.shape.BackColor;
							e.ParaFrame[e.RtfParaFID].FillPattern = group.shape.FillPattern;
						}
					}
				}
			}
			group.ParaFID = e.RtfParaFID;
			//If there is a logical appearance of a frame in a cell, the
			//frame ID can't be applied
			if (e.RtfCurCellId > 0)
			{
				bool prevCellNoFrame = false;
				// Inside a cell, when the previous line is a cell line with no frame and the
				// current frame holds no picture, the frame id is dropped from both the group and
				// the reader state.
				if (e.CurLine > 0 && e.text[e.CurLine - 1].cid > 0 && e.text[e.CurLine - 1].fid == 0)
					prevCellNoFrame = true;
				if (prevCellNoFrame && (e.ParaFrame[e.RtfParaFID].pict == 0))
					e.RtfParaFID = group.ParaFID = 0;
			}
			return true;
		}
		// ============================================================================ //
		internal bool SetRtfParaId(int line, ref tc.StrRtfGroup group)
		{
			//
			int tabId;
			int bltid;
			int locFlags, BorderMargin, strID;
			tc.ClsRtf rtf = group.rtf;
			// The tab id is built from the group's tab stops.
			tabId = NewTabId(0, group.tab);
			// A list override sets bit 8 and a fresh bullet with NumberType 5. Its RTF list id is
			// turned into a hidden list once and cached in XlateLs.
			if (group.RtfLs > 0)
			{
				group.flags |= 8;
				group.blt = new tc.StrBlt().init();
				group.blt.NumberType = 5;
				if (rtf.XlateLs[group.RtfLs] == 0)
					rtf.XlateLs[group.RtfLs] = MakeRtfHiddenList(rtf);
			}
			// With RtfLs 0, entry 0 of XlateLs is used.
			group.blt.ls = rtf.XlateLs[group.RtfLs];
			group.blt.lvl = group.ListLvl;		// for word import of LFO's
			bltid = NewBltId(0, group.blt);
			// The tab record is cleared and the current frame id is applied to the line.
			e.text[line].tabw = null;
			e.text[line].fid = e.RtfParaFID;
			if (e.RtfParaFID == 0)
				rtf.TableInFrame = false;
			// The frame and cell part flags come from the line itself, so cid must already be set.
			locFlags = group.pflags;
			if (True(e.RtfParaFID))
				locFlags |= tc.PMF_PARTOFFRAME;
			if (True(e.text[line].cid))
				locFlags |= tc.PMF_PARTOFCELL;
			// A border margin of 0 becomes 20.
			BorderMargin = group.BorderMargin == 0 ? 20 : group.BorderMargin;
			strID = NewParaId2(0, new tc.StrPfmt()
			{
				LeftIndentTwips = group.LeftIndent,
				RightIndentTwips = group.RightIndent,
				FirstIndentTwips = group.FirstIndent,
				TabId = tabId,
				BltId = bltid,
				StyId = group.ParaStyId,
				shading = group.ParShading,
				pflags = locFlags,
				SpaceBefore = group.SpaceBefore,
				SpaceAfter = group.SpaceAfter,
				SpaceBetween = group.SpaceBetween,
				LineSpacing = group.LineSpacing,
				BkColor = group.ParaBkColor,
				BorderColor = group.ParaBorderColor,
				BorderSpace = BorderMargin,
				flow = group.flow,
				flags = group.flags,
			});
			// The paragraph format id returned for this combination is stored on the line.
			e.text[line].pfmt = strID;
			return true;
		}
		/// <summary>
		/// Frames are equal when x, y, width, height, ZOrder and DistFromText all match; other
		/// fields are not compared.
		/// </summary>
		private bool IsSameRtfParaFrame(tc.StrRtfParaFrameInfo frame1, tc.StrRtfParaFrameInfo frame2)
		{
			if (frame1.x != frame2.x)
				return false;
			if (frame1.y != frame2.y)
				return false;
			if (frame1.width != frame2.width)
				return false;
			if (frame1.height != frame2.height)
				return false;
			if (frame1.ZOrder != frame2.ZOrder)
				return false;
			if (frame1.DistFromText != frame2.DistFromText)
				return false;
			return true;
		}
		// ============================================================================ 
		internal bool SetRtfSectPaperSize(tc.ClsRtf rtf)
		{
			//
			return SetRtfPaperSize(rtf, (int)InchesToTwips(rtf.sect.PprWidth),
												  (int)InchesToTwips(rtf.sect.PprHeight),
												  out rtf.sect.PprKind);
		}
		// ============================================================================ 
		internal bool SetRtfDocPaperSize(tc.ClsRtf rtf)
		{
			//
			System.Drawing.Printing.PaperKind pp;
			// Document paper sizes are passed as they are, while section sizes are converted from
			// inches to twips first. The returned paper kind is stored on the editor.
			bool rt = SetRtfPaperSize(rtf, rtf.PaperWidth, rtf.PaperHeight, out pp);
			e.PprKind = pp;
			return rt;
		}
	}
}
