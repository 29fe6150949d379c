/*
 * Applies RTF reading state to the editor's font, paragraph and table model. The font and
 * paragraph default setters reset the current group entry, and IsRtfPlainFont checks a group
 * against those same defaults. For tables, SetRtfRowDefault opens or reuses the current row.
 * CreateRtfCell then adds or reuses one cell per boundary value in rtf.IntParam, and CopyRtfRow
 * clones the current row's cells into a following row. All of them share e.RtfCurRowId,
 * e.RtfCurCellId and e.RtfLastCellX. SendRtfText flushes buffered text to ImportRtfData, and
 * SkipRtfGroup consumes words until the current group closes.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;

namespace CalvoTia.TE
{
    partial class CRtfr : COp
    {
        /// <summary>
        /// Matches the RTF page size in twips against common paper sizes, in either orientation,
        /// with a tolerance of 9 twips per side. For example, 12245 x 15838 gives Letter. Positive
        /// sizes that match nothing give Custom. A zero or negative size leaves PprKind at 0. The
        /// method returns true in every case.
        /// </summary>
        internal bool SetRtfPaperSize(tc.ClsRtf rtf, int width, int height, out PaperKind PprKind)
        {
            PprKind = 0;
            if (Math.Abs(width - 12240) < 10 && Math.Abs(height - 15840) < 10)
                PprKind = PaperKind.Letter;                                                   // 8.5 x 11 in
            else if (Math.Abs(width - 15840) < 10 && Math.Abs(height - 12240) < 10)
                PprKind = PaperKind.Letter;
            else if (Math.Abs(width - 12240) < 10 && Math.Abs(height - 20160) < 10)
                PprKind = PaperKind.Legal;                                                    // 8.5 x 14 in
            else if (Math.Abs(width - 20160) < 10 && Math.Abs(height - 12240) < 10)
                PprKind = PaperKind.Legal;
            else if (Math.Abs(width - 11909) < 10 && Math.Abs(height - 16834) < 10)
                PprKind = PaperKind.A4;                                                       // 210 x 297 mm
            else if (Math.Abs(width - 16834) < 10 && Math.Abs(height - 11909) < 10)
                PprKind = PaperKind.A4;
            else if (Math.Abs(width - 24480) < 10 && Math.Abs(height - 15840) < 10)
                PprKind = PaperKind.Tabloid;                                                  // 11 x 17 in
            else if (Math.Abs(width - 15840) < 10 && Math.Abs(height - 24480) < 10)
                PprKind = PaperKind.Tabloid;
            else if (Math.Abs(width - 5940) < 10 && Math.Abs(height - 13680) < 10)
                PprKind = PaperKind.Number10Envelope;                                         // 4 1/8 x 9.5 in
            else if (Math.Abs(width - 13680) < 10 && Math.Abs(height - 5940) < 10)
                PprKind = PaperKind.Number10Envelope;
            else if (width > 0 && height > 0)
            {
                PprKind = PaperKind.Custom;
                // Only the Custom case sets this flag; the named sizes are reported through
                // PprKind alone.
                rtf.ApplyPaperSize = true;   // apply paper size after reading file
            }
            return true;
        }

        /// <summary>
        /// Resets the character properties of the group at rtf.GroupLevel to the state that
        /// IsRtfPlainFont tests for, so a freshly reset group counts as plain.
        /// </summary>
        internal bool SetRtfFontDefault(tc.ClsRtf rtf, tc.StrRtfGroup[] group)
        {
            int CurGroup = rtf.GroupLevel;

            group[CurGroup].TypeFace = "";
            group[CurGroup].PointSize2 = 0;
            // The default text color comes from font 0. When e.RtfInput is below 2 and that color
            // is black, it is stored as CLR_AUTO instead.
            group[CurGroup].TextColor = e.TerFont[0].TextColor;
            if(e.RtfInput < 2 && group[CurGroup].TextColor == Color.Black)
                group[CurGroup].TextColor = tc.CLR_AUTO;
            group[CurGroup].TextBkColor = tc.CLR_WHITE;
            group[CurGroup].UlineColor = tc.CLR_AUTO;
            // Only the FNOTEALL bits of style survive the reset, so note state carries across the
            // reset.
            group[CurGroup].style = group[CurGroup].style & FNOTEALL;
            group[CurGroup].StyleOff = 0;
            group[CurGroup].CharStyId = 1;
            group[CurGroup].CharSet = 1;  // 1 = DEFAULT
            group[CurGroup].AuxId = 0;
            group[CurGroup].lang = rtf.lang;
            group[CurGroup].offset = 0;
            group[CurGroup].expand = 0;
            group[CurGroup].CharScaleX = 0;
            group[CurGroup].caps = false;
            tc.ResetUintFlag(ref group[CurGroup].gflags, 4096);
            group[CurGroup].CharBkPat = 0;
            // The pattern colors copy the text and background colors just set. IsRtfPlainFont
            // requires exactly this equality.
            group[CurGroup].CharPatFC = group[CurGroup].TextColor;
            group[CurGroup].CharPatBC = group[CurGroup].TextBkColor;

            // Revision marks are cleared unless e.RtfInput is 2 or more and change tracking is on.
            if (e.RtfInput < 2 | !e.TrackChanges)
            {
                group[CurGroup].revised = false;
                group[CurGroup].deleted = false;
            }
            return true;
        }

        /// <summary>
        /// Returns false as soon as any tested property differs from the values SetRtfFontDefault
        /// writes. The text color passes either as font 0's color or as CLR_AUTO, which covers both
        /// outcomes of that reset.
        /// </summary>
        internal bool IsRtfPlainFont(tc.ClsRtf rtf, ref tc.StrRtfGroup group)
        {
            if (group.TypeFace.Length > 0) return false;
            if (group.PointSize2 != 0) return false;
            if (group.TextColor != e.TerFont[0].TextColor && group.TextColor != tc.CLR_AUTO) return false;
            if (group.TextBkColor != tc.CLR_WHITE) return false;
            if (group.UlineColor != tc.CLR_AUTO) return false;
            if (True(group.style & FNOTENONE)) return false;
            if (group.CharStyId != 1) return false;
            if (group.CharSet != 1) return false;
            if (group.AuxId != 0) return false;
            if (group.lang != rtf.lang) return false;
            if (group.offset != 0) return false;
            if (group.CharBkPat != 0) return false;
            if (group.CharPatFC != group.TextColor) return false;
            if (group.CharPatBC != group.TextBkColor) return false;
            return true;
        }

        /// <summary>
        /// Resets the paragraph properties of the group at rtf.GroupLevel. Inside a note (any
        /// FNOTEALL bit set), InTable, ParaStyId, level and the frame fields are kept, so note
        /// paragraphs keep those settings.
        /// </summary>
        internal bool SetRtfParaDefault(tc.ClsRtf rtf, tc.StrRtfGroup[] group)
        {
            int CurGroup = rtf.GroupLevel;

            int i;
            bool InNote = True(group[CurGroup].style & FNOTEALL);

            // table stuff
            if (rtf.InitialCell == 0 && !InNote)
                group[CurGroup].InTable = false;
            // When the paragraph is not in a table, the cell flow is reset. This also happens when
            // InTable was kept from an earlier paragraph.
            if (!group[CurGroup].InTable)
                rtf.CellFlow = 0;

            // text stuff
            group[CurGroup].LeftIndent = 0;
            group[CurGroup].RightIndent = 0;
            group[CurGroup].FirstIndent = 0;
            // Everything in flags except the header/footer value is discarded here.
            group[CurGroup].flags = e.RtfInHdrFtr;  // only bit that should persist between paragraphs.
            group[CurGroup].ParaBorderColor = tc.CLR_AUTO;
            group[CurGroup].flow = 0;
            group[CurGroup].tab.count = 0;
            group[CurGroup].BorderMargin = 0;
            group[CurGroup].ParShading = 0;
            group[CurGroup].CellShading = 0;
            group[CurGroup].CellPatBC = tc.CLR_WHITE;
            group[CurGroup].CellPatFC = Color.Black;
            group[CurGroup].CellColSpan = 1;
            group[CurGroup].SpaceBefore = 0;
            group[CurGroup].SpaceAfter = 0;
            group[CurGroup].SpaceBetween = 0;
            group[CurGroup].LineSpacing = 0;
            group[CurGroup].ParaBkColor = tc.CLR_WHITE;
            group[CurGroup].RtfLs = 0; // reset the list override per paragraph
            group[CurGroup].ListLvl = 0;
            if (!InNote)
                group[CurGroup].ParaStyId = 0;
            // level is reset to e.RtfInitLevel only when bit 128 of rtf.flags1 is clear and the
            // paragraph is outside a note.
            if (False(rtf.flags1 & 128) & !InNote)
                group[CurGroup].level = e.RtfInitLevel;

            group[CurGroup].pflags &= ~PFLAG_STYLES;
            if (rtf.SetWidowOrphan)
                group[CurGroup].pflags |= tc.PMF_WIDOW;

            // Frame data is kept while an initial frame id is set, or while the group is reading a
            // shape or textbox.
            if (rtf.InitialParaFID == 0 && False(group[CurGroup].gflags & (tc.RGFLAGS_SHAPE | tc.RGFLAGS_TEXTBOX)) && !InNote)
            {
                group[CurGroup].ParaFrameInfo = new tc.StrRtfParaFrameInfo();
                group[CurGroup].FrmFlags = 0;
                group[CurGroup].TextBoxMargin = 0;
                group[CurGroup].ParaFID = 0;
                group[CurGroup].TextAngle = 0;
                tc.ResetUintFlag(ref group[CurGroup].gflags, 192);
            }

            // Clears all 19 border slots, including slots 4 to 7, which CreateRtfCell later reads
            // as the cell's borders.
            for (i = 0; i < 19; i++)
            {
                group[CurGroup].BorderWidth[i] = 0;
                group[CurGroup].BorderColor[i] = tc.CLR_AUTO;
            }
            return true;
        }

        /// <summary>
        /// Starts a new row by cloning the current row. If no row exists yet, it calls
        /// SetRtfRowDefault instead. The method is a no-op once bit 8 or 16 of rtf.flags is set;
        /// this method and CreateRtfCell set those bits when a row or cell slot cannot be
        /// allocated.
        /// </summary>
        internal bool CopyRtfRow(tc.ClsRtf rtf, tc.StrRtfGroup[] group, int CurGroup)
        {
            if (True(rtf.flags & 24)) return true;

            // first row
            if (e.RtfCurRowId <= 0)
                return SetRtfRowDefault(rtf, group, CurGroup);

            int NewRowId = e.TableRow[e.RtfCurRowId].NextRow;

            // reset table stuff
            if (rtf.PastingColumn && NewRowId <= 0 && rtf.InitTblCol >= 0)
            {
                rtf.SuspendReading = true;
                return true;
            }

            if (NewRowId <= 0)
            {
                // Without a following row, a new slot is allocated. On failure, bit 8 is set,
                // which stops all later table calls in this class.
                if ((NewRowId = GetTableRowSlot()) < 0)
                {
                    PrintError(112, "CopyRtfRow");
                    rtf.flags |= 8;
                    return true;
                }
            }

            int PrevRowId = e.RtfCurRowId;
            e.RtfCurRowId = NewRowId;


            // copy row defaults
            int CellId, PrevId, i, j, z, k;
            // Pasting mode applies when a column is being pasted, a column start is known, and the
            // target row carries flag 16384 (pasting a column). In that mode the existing row
            // keeps its cells and links, and copies are inserted into it.
            bool PastingCell = rtf.PastingColumn && rtf.InitTblCol >= 0 && True(e.TableRow[e.RtfCurRowId].flags & 16384);

            if (!PastingCell)
            {
                e.TableRow[NewRowId] = e.TableRow[PrevRowId].Copy();
                e.TableAux[NewRowId] = e.TableAux[PrevRowId];
                e.TableRow[PrevRowId].NextRow = NewRowId;
                e.TableRow[NewRowId].PrevRow = PrevRowId;
                e.TableRow[NewRowId].NextRow = -1;
                // The clone inherits every row property, then selected flag bits are cleared or
                // set so it starts as a new row.
                tc.ResetUintFlag(ref e.TableRow[NewRowId].flags, 49152);
                tc.ResetUintFlag(ref e.TableAux[NewRowId].flags, 16);
                e.TableAux[NewRowId].flags |= 36;
            }

            // place row defaults
            CellId = e.TableRow[PrevRowId].FirstCell;
            // Cells flagged 1024 are skipped to find the first source cell. If every cell is
            // flagged, the row's first cell is used.
            while (CellId > 0 && True(e.cell[CellId].flags & 1024))
                CellId = e.cell[CellId].NextCell;
            if (CellId <= 0)
                CellId = e.TableRow[PrevRowId].FirstCell;
            PrevId = -1;
            if (PastingCell)
            {
                if (rtf.InitTblCol == 0)
                    PrevId = -1;
                else
                {
                    // Walks InitTblCol columns into the target row, counting each cell's ColSpan.
                    // For example, with InitTblCol 3 and a first cell spanning 2, i goes 3 to 1
                    // after one step, and PrevId becomes the second cell.
                    i = rtf.InitTblCol;
                    PrevId = e.TableRow[NewRowId].FirstCell;
                    while (i > 1 && e.cell[PrevId].NextCell > 0)
                    {
                        i -= e.cell[PrevId].ColSpan;
                        PrevId = e.cell[PrevId].NextCell;
                    }
                }
            }
            else
                e.TableRow[NewRowId].FirstCell = e.TableRow[NewRowId].LastCell = -1;

            e.RtfCurCellId = e.RtfLastCellX = 0;
            // Copies each source cell up to the first one flagged 1024. Each copy is linked in
            // with the previous copy as PrevId, so the copies keep their source order.
            while (CellId > 0 && False(e.cell[CellId].flags & 1024))
            {
                // A failed cell allocation sets bit 16, which makes later table calls return at
                // once.
                if ((i = GetCellSlot(false)) <= 0)
                {
                    PrintError(101, "CopyRtfRow");
                    rtf.flags |= 16;
                    return true;
                }
                CopyCell(CellId, i);
                e.cell[i].row = NewRowId;
                // Copies start with no spans. Horizontal merges are rebuilt from each source
                // cell's flag 4.
                e.cell[i].RowSpan = e.cell[i].ColSpan = 1;
                tc.ResetUintFlag(ref e.CellAux[i].flags, tc.CELL_LASTCELL);
                if (e.cell[i].level > 0)
                    tc.ResetUintFlag(ref e.cell[i].flags, 4);
                InsertCell(i, PrevId, NewRowId, 'A');
                PrevId = i;
                if (e.RtfCurCellId == 0)
                    e.RtfCurCellId = i;     // not necessarily first
                e.RtfLastCellX = i;
                // A source cell with flag 4 is folded into its left neighbour j in the previous
                // row. j is relinked, gains its width and one column of span, and takes its right
                // border (border bit 8, slot 3). The copy made above is not affected.
                if (True(e.cell[CellId].flags & 4))
                {
                    j = e.cell[CellId].PrevCell;
                    z = e.cell[CellId].NextCell;
                    if (j > 0)
                    {
                        e.cell[j].NextCell = z;
                        e.cell[j].width += e.cell[CellId].width;
                        e.cell[j].ColSpan++;
                        tc.ResetUintFlag(ref e.cell[j].border, 8);
                        e.cell[j].border |= e.cell[CellId].border & 8;
                        e.cell[j].BorderWidth[3] = e.cell[CellId].BorderWidth[3];
                        e.cell[j].BorderColor[3] = e.cell[CellId].BorderColor[3];
                    }
                    if (z > 0)
                        e.cell[z].PrevCell = j;
                    if (e.TableRow[PrevRowId].LastCell == CellId)
                        e.TableRow[PrevRowId].LastCell = j;
                    // The trailing cell character is removed from each line of j, and lines of the
                    // folded cell move to j. This makes their text continue in one cell before the
                    // folded cell is deleted.
                    for (k = 0; k < e.TotalLines; k++)
                    {
                        if (e.text[k].cid == j && e.text[k].len > 0)
                        {
                            if (e.text[k].txt[e.text[k].len - 1] == e.CellChar)
                            {
                                TransferTags(k, e.text[k].len - 1);
                                LineAlloc(k, e.text[k].len, e.text[k].len - 1);
                            }
                        }
                        if (e.text[k].cid == CellId)
                            e.text[k].cid = j;
                    }
                    DelCell(CellId);
                    // Continues with the cell that followed the folded one, because its links were
                    // removed by DelCell.
                    CellId = z;
                }
                else
                    CellId = e.cell[CellId].NextCell;
            }
            // While pasting into a marked row, remembers the cell to insert after. Otherwise
            // InitTblCol is set to -1, which ends column pasting for later rows.
            if (rtf.PastingColumn && rtf.InitTblCol >= 0 && True(e.TableRow[PrevRowId].flags & 16384))
            {
                if (e.RtfCurCellId > 0 && e.cell[e.RtfCurCellId].PrevCell > 0)
                    rtf.InsertAftCell = e.cell[e.RtfCurCellId].PrevCell;
                else rtf.InsertAftCell = e.TableRow[PrevRowId].LastCell;
            }
            else rtf.InitTblCol = -1;
            // Zeroing PrevCellX makes the first CreateRtfCell in pasting mode measure its width
            // from 0.
            rtf.PrevCellX = 0;
            return true;
        }

        /// <summary>
        /// Prepares the current row to receive cell definitions and marks it with TableAux flag 1.
        /// A second call on a row that already has flag 1 only sets flag 2 and resets the cell
        /// properties of the group. CreateRtfCell then reuses the row's existing cells instead of
        /// allocating new ones.
        /// </summary>
        internal bool SetRtfRowDefault(tc.ClsRtf rtf, tc.StrRtfGroup[] group, int CurGroup)
        {
            if (True(rtf.flags & 24)) return true;

            int i, CurRowId, PrevRowId, NextRowId, CellId, z, k;
            bool PastingRow;

            // First, if we are on first cell and pasting a column.
            if (rtf.InitialCell > 0 && !rtf.PastingColumn)
            {
                z = e.cell[rtf.InitialCell].level;
                k = e.RtfCurCellId > 0 ? e.cell[e.RtfCurCellId].level : 0;
                if (z == k) e.RtfCurCellId = e.RtfCurRowId = 0;     // for text after table
                if (z == k) group[CurGroup].InTable = false;
            }

            // delete open row
            if (rtf.OpenRowId > 0)
                DeleteRtfRow(rtf, rtf.OpenRowId);
            rtf.OpenRowId = 0;

            // first row
            if (True(e.TableAux[e.RtfCurRowId].flags & 1))
            {
                // RtfLastCellX becomes the cell before the first cell not flagged 1024, or 0.
                // CreateRtfCell then continues from that position.
                CellId = e.TableRow[e.RtfCurRowId].FirstCell;
                while (CellId > 0 && True(e.cell[CellId].flags & 1024)) CellId = e.cell[CellId].NextCell;
                if (CellId <= 0 || e.cell[CellId].PrevCell <= 0) e.RtfLastCellX = 0;
                else e.RtfLastCellX = e.cell[CellId].PrevCell;
                for (i = 0; i < 19; i++)
                {
                    group[CurGroup].BorderWidth[i] = 0;
                    group[CurGroup].BorderColor[i] = tc.CLR_AUTO;
                }
                group[CurGroup].CellShading = 0;
                group[CurGroup].CellPatBC = tc.CLR_WHITE;
                group[CurGroup].CellPatFC = Color.Black;
                group[CurGroup].CellColSpan = 1;
                group[CurGroup].TextAngle = 0;
                e.TableAux[e.RtfCurRowId].flags |= 2;
                return true;
            }

            // otherwise
            CurRowId = e.RtfCurRowId;
            if (CurRowId > 0)
            {
                // A row with TableAux flag 16 keeps its cells for reuse. Otherwise every cell not
                // flagged 1024 is removed.
                if (True(e.TableAux[CurRowId].flags & 16))
                    e.TableAux[CurRowId].flags |= 2;
                else
                {
                    CellId = e.TableRow[CurRowId].FirstCell;
                    while (CellId > 0)
                    {
                        if (False(e.cell[CellId].flags & 1024))
                            RemoveCell(CellId);
                        CellId = e.cell[CellId].NextCell;
                    }
                }
                // A row left with no cells is reinitialised in place. Only its PrevRow and NextRow
                // links are kept, and it is marked in use.
                if (e.TableRow[CurRowId].FirstCell <= 0)
                {
                    PrevRowId = e.TableRow[CurRowId].PrevRow;
                    NextRowId = e.TableRow[CurRowId].NextRow;
                    e.TableRow[CurRowId] = new tc.StrTableRow();
                    e.TableRow[CurRowId].init();
                    e.TableAux[CurRowId] = new tc.StrTableAux();
                    e.TableRow[CurRowId].InUse = true;
                    e.TableRow[CurRowId].PrevRow = PrevRowId;
                    e.TableRow[CurRowId].NextRow = NextRowId;
                    tc.ResetUintFlag(ref e.TableRow[CurRowId].flags, 16384);
                    e.TableRow[CurRowId].CellMargin = 0;
                }
            }
            else if ((CurRowId = GetTableRowSlot()) > 0)
            {
                e.TableRow[CurRowId].InUse = true;
                PrevRowId = e.RtfCurRowId;
                e.RtfCurRowId = CurRowId;
                if (PrevRowId > 0)
                {
                    e.TableRow[PrevRowId].NextRow = CurRowId;
                    e.TableRow[CurRowId].PrevRow = PrevRowId;
                }
                else e.TableRow[CurRowId].PrevRow = -1;
                e.TableRow[CurRowId].FirstCell = -1;
                e.TableRow[CurRowId].NextRow = -1;
                e.TableRow[CurRowId].CellMargin = 0;
                // Bit 64 of rtf.flags1 is applied once, as row flag 32768, and then cleared.
                if (True(rtf.flags1 & 64))
                {
                    e.TableRow[CurRowId].flags |= 32768;
                    tc.ResetUintFlag(ref rtf.flags1, 64);
                }
            }

            PastingRow = rtf.PastingColumn && rtf.InitTblCol >= 0 && True(e.TableRow[CurRowId].flags & 16384);
            if (False(e.TableAux[CurRowId].flags & 16))
                e.RtfCurCellId = 0;
            e.RtfLastCellX = 0;
            // Same column walk as in CopyRtfRow, counting ColSpan, so that new cells are
            // positioned after the InitTblCol-th column.
            if (PastingRow)
            {
                i = rtf.InitTblCol;
                if (i > 0)
                {
                    e.RtfLastCellX = e.TableRow[CurRowId].FirstCell;
                    while (i > 1 && e.cell[e.RtfLastCellX].NextCell > 0)
                    {
                        i -= e.cell[e.RtfLastCellX].ColSpan;
                        e.RtfLastCellX = e.cell[e.RtfLastCellX].NextCell;
                    }
                }
            }
            for (i = 0; i < 19; i++)
            {
                group[CurGroup].BorderWidth[i] = 0;
                group[CurGroup].BorderColor[i] = tc.CLR_AUTO;
            }
            group[CurGroup].CellShading = 0;
            group[CurGroup].CellPatBC = tc.CLR_WHITE;
            group[CurGroup].CellPatFC = Color.Black;
            group[CurGroup].CellColSpan = 1;
            group[CurGroup].TextAngle = 0;
            // Flag 1 makes the next call on this row take the reuse branch above.
            e.TableAux[e.RtfCurRowId].flags |= 1;
            rtf.TableRead = true;
            return true;
        }

        /// <summary>
        /// Defines one cell at the boundary given in rtf.IntParam. The cell takes its borders,
        /// shading, span, angle and flag bits from the group, and those group values are reset so
        /// the next cell starts clean.
        /// </summary>
        internal bool CreateRtfCell(tc.ClsRtf rtf, tc.StrRtfGroup[] group, int CurGroup)
        {
            int CurRowId, CellId, margin, shading, i, z;
            Color fore, back;
            bool notnew = false;

            if (True(rtf.flags & 24)) return true;
            if (e.RtfCurRowId == 0)
            {
                // Without a current row, the saved open-row state is restored. If there is none,
                // the method reports error 6.
                if (rtf.OpenRowId > 0)
                {
                    e.RtfCurRowId = rtf.OpenRowId;
                    e.RtfCurCellId = rtf.OpenCellId;
                    e.RtfLastCellX = rtf.OpenLastCellX;
                }
                else return PrintError(6, null);
            }

            // get a cell slot
            CellId = -1;
            // When the row is marked for reuse with flag 2, the next existing cell after
            // RtfLastCellX is taken. A cell flagged 1024 ends the reuse, and a new slot is
            // allocated instead.
            if (True(e.TableAux[e.RtfCurRowId].flags & 2))
            {
                if (e.RtfLastCellX == 0)
                    CellId = e.TableRow[e.RtfCurRowId].FirstCell;
                else
                {
                    CellId = e.cell[e.RtfLastCellX].NextCell;
                    if (CellId > 0 && True(e.cell[CellId].flags & 1024)) CellId = -1;
                }
            }
            if (CellId <= 0)
            {
                if ((CellId = GetCellSlot(false)) <= 0)
                {
                    PrintError(101, null);
                    rtf.flags |= 16;
                    return true;
                }
                notnew = true;
                e.cell[CellId].InUse = true;
                e.cell[CellId].row = e.RtfCurRowId;
                e.cell[CellId].FirstLine = e.cell[CellId].LastLine = -1;
                // A new cell's nesting level is one less than the current table level. Its parent
                // cell is the current cell of the enclosing level, and that parent's row gets flag
                // 8.
                e.cell[CellId].level = rtf.CurTblLevel - 1;
                e.cell[CellId].ParentCell = rtf.TblLevel[rtf.CurTblLevel - 1].CurCellId;
                if (e.HtmlMode)
                    e.cell[CellId].flags |= 256;
                if (e.cell[CellId].ParentCell > 0)
                {
                    z = e.cell[e.cell[CellId].ParentCell].row;
                    e.TableRow[z].flags |= 8;
                }
                e.cell[CellId].PrevCell = e.cell[CellId].NextCell = -1;
            }

            // cell margin
            if (True(group[CurGroup].gflags & tc.RGFLAGS_CELLPAD))
            {
                margin = group[CurGroup].CellMargin;
                e.cell[CellId].flags |= 32768;
            }
            else margin = e.TableRow[e.RtfCurRowId].CellMargin;
            // The margin is at least as wide as the group's border slots 6 and 7. Those slots
            // become the cell's side 2 (bit 4) and side 3 (bit 8) below.
            margin = Math.Max(margin, group[CurGroup].BorderWidth[6]);
            margin = Math.Max(margin, group[CurGroup].BorderWidth[7]);
            e.cell[CellId].margin = margin;

            // cell borders
            e.cell[CellId].border = 0;
            if (True(group[CurGroup].BorderWidth[4]))
                e.cell[CellId].border |= 1;
            if (True(group[CurGroup].BorderWidth[5]))
                e.cell[CellId].border |= 2;
            if (True(group[CurGroup].BorderWidth[6]))
                e.cell[CellId].border |= 4;
            if (True(group[CurGroup].BorderWidth[7]))
                e.cell[CellId].border |= 8;
            if (True(e.cell[CellId].border & 1))
                e.cell[CellId].BorderWidth[0] = group[CurGroup].BorderWidth[4];
            if (True(e.cell[CellId].border & 2))
                e.cell[CellId].BorderWidth[1] = group[CurGroup].BorderWidth[5];
            if (True(e.cell[CellId].border & 4))
                e.cell[CellId].BorderWidth[2] = group[CurGroup].BorderWidth[6];
            if (True(e.cell[CellId].border & 8))
                e.cell[CellId].BorderWidth[3] = group[CurGroup].BorderWidth[7];
            e.cell[CellId].BorderColor[0] = group[CurGroup].BorderColor[4];
            e.cell[CellId].BorderColor[1] = group[CurGroup].BorderColor[5];
            e.cell[CellId].BorderColor[2] = group[CurGroup].BorderColor[6];
            e.cell[CellId].BorderColor[3] = group[CurGroup].BorderColor[7];
            for (i = 0; i < 4; i++)
            {
                group[CurGroup].BorderWidth[4 + i] = 0;
                group[CurGroup].BorderColor[4 + i] = tc.CLR_AUTO;
            }

            // cell shading and angle
            e.cell[CellId].shading = group[CurGroup].CellShading;
            e.cell[CellId].BackColor = group[CurGroup].CellPatBC;
            // When shading is set and the pattern foreground is not black, the shading is merged
            // into BackColor with GetShadedColor and the shading value is zeroed. Otherwise the
            // raw shading and pattern background are stored.
            if (group[CurGroup].CellShading > 0 && group[CurGroup].CellPatFC != Color.Black)
            {
                shading = group[CurGroup].CellShading;
                fore = group[CurGroup].CellPatFC;
                back = group[CurGroup].CellPatBC;
                e.cell[CellId].BackColor = GetShadedColor(fore, back, shading);
                e.cell[CellId].shading = 0;
            }
            if (group[CurGroup].CellColSpan > 0)
                e.cell[CellId].ColSpan = group[CurGroup].CellColSpan;
            e.cell[CellId].TextAngle = group[CurGroup].TextAngle;
            group[CurGroup].CellShading = 0;
            group[CurGroup].CellPatBC = tc.CLR_WHITE;
            group[CurGroup].CellPatFC = Color.Black;
            group[CurGroup].CellColSpan = 1;
            group[CurGroup].TextAngle = 0;

            // General
            group[CurGroup].CellMargin = 0;
            tc.ResetUintFlag(ref group[CurGroup].gflags, tc.RGFLAGS_CELLPAD);
            // The cell's bits under mask are replaced by the group's bits under mask, and those
            // bits are then cleared in the group.
            int mask = 94208;
            e.cell[CellId].flags = tc.ResetUintFlag(ref e.cell[CellId].flags, mask);
            e.cell[CellId].flags |= group[CurGroup].CellFlags & mask;
            group[CurGroup].CellFlags = tc.ResetUintFlag(ref group[CurGroup].CellFlags, mask);

            // linkage
            CurRowId = e.RtfCurRowId;
            if (e.RtfCurCellId == 0)
                e.RtfCurCellId = CellId; // not necessarily first
            // Only newly allocated cells are linked in, after RtfLastCellX. Reused cells already
            // sit in the row.
            if (notnew)
                InsertCell(CellId, e.RtfLastCellX, CurRowId, 'A');

            // bounds
            int PrevCellX;
            // The cell starts at the right edge of the previous cell, or at the row indent for the
            // first cell. rtf.IntParam is its right boundary. For example, a previous cell at x 0
            // with width 1440 and a boundary of 2880 give x 1440 and width 1440, plus AddedIndent.
            if (e.RtfLastCellX > 0) PrevCellX = e.cell[e.RtfLastCellX].x + e.cell[e.RtfLastCellX].width;
            else PrevCellX = e.TableRow[CurRowId].indent;
            e.cell[CellId].x = PrevCellX;
            z = rtf.IntParam;
            // When pasting a column, the width is measured from the previous boundary read
            // (rtf.PrevCellX) rather than from the cell's computed position.
            if (True(e.TableRow[CurRowId].flags & 16384))	// pasting a column
                e.cell[CellId].width = z - rtf.PrevCellX;
            else e.cell[CellId].width = z - PrevCellX + e.TableRow[CurRowId].AddedIndent;
            e.cell[CellId].FixWidth = e.cell[CellId].width;
            rtf.PrevCellX = z;
            e.RtfLastCellX = CellId;

            // flags
            if (True(rtf.flags & 1))
            {
                e.cell[CellId].flags |= 4;
                rtf.flags = tc.ResetUintFlag(ref rtf.flags, 1);
            }
            else tc.ResetUintFlag(ref e.cell[CellId].flags, 4);
            if (True(rtf.flags1 & 4096))
            {
                e.cell[CellId].flags |= 16;
                rtf.flags1 = tc.ResetUintFlag(ref rtf.flags1, 4096);
            }
            else tc.ResetUintFlag(ref e.cell[CellId].flags, 16);

            return true;
        }

        /// <summary>
        /// Flushes rtf.OutBuf into the document through ImportRtfData and then empties it. Text at
        /// group level 0 and field instructions are discarded. Text inside a style definition is
        /// left in the buffer. Textbox text is appended to the picture's form.
        /// </summary>
        internal bool SendRtfText(tc.ClsRtf rtf)
        {
            bool ret;

            tc.StrRtfGroup group = rtf.group[rtf.GroupLevel];
            if (rtf.OutBufLen == 0) return true;

            // ignore text outside base group
            if (rtf.GroupLevel == 0)
            {
                rtf.OutBufLen = 0;
                rtf.OutBuf = "";
                return true;
            }

            // ignore field instruction but process field result text
            if (rtf.InitFieldId > 0 && rtf.group[rtf.GroupLevel].FieldId == 6)
            {
                rtf.OutBufLen = 0;
                rtf.OutBuf = "";
                return true;
            }

            // keep the text of a style definition: it is the style's name
            if (True(rtf.group[rtf.GroupLevel].gflags & tc.RGFLAGS_STYLEDEF))
                return true;

            // save the text in the picture wrapper if our textbox control
            if (True(group.gflags & 32768) && rtf.pict >= 0 && rtf.pict < e.TotalFonts
                && e.TerFont[rtf.pict].InUse && True(e.TerFont[rtf.pict].style & tc.WF_PICT_OBJ))
            {
                tc.ClsForm form = e.TerFont[rtf.pict].form;
                form.InitText += rtf.OutBuf;
                rtf.OutBufLen = 0;
                rtf.OutBuf = "";
                return true;
            }

            // default font
            if (rtf.group[rtf.GroupLevel].TypeFace.Length == 0)
                GetRtfDefaultFont(rtf);

            // send it
            if (rtf.OutBufLen == 1 && rtf.OutBuf[0] == tc.SECT_CHAR)
                ret = ImportRtfData(7, ref rtf.group[rtf.GroupLevel], rtf, tc.SkipRtfPict, tc.SkipRtfObject);
            else ret = ImportRtfData(4, ref rtf.group[rtf.GroupLevel], rtf.OutBuf, tc.SkipRtfPict, tc.SkipRtfObject);
            // The last character sent is kept in rtf.PrevChar after the buffer is cleared.
            if (rtf.OutBufLen > 0) rtf.PrevChar = rtf.OutBuf[rtf.OutBufLen - 1];
            rtf.OutBuf = "";
            rtf.OutBufLen = 0;
            rtf.flags |= 32;
            rtf.flags1 |= 2;
            return ret;
        }

        /// <summary>
        /// Fills the current group's typeface, family and character set from the font table of
        /// GetRtfGroup. The DefFont id is resolved to a table index once, and that index is cached.
        /// </summary>
        internal bool GetRtfDefaultFont(tc.ClsRtf rtf)
        {
            tc.StrRtfGroup table = GetRtfGroup(rtf);
            int i, j, l = rtf.group[rtf.GroupLevel].DefFont;

            if (False(table.gflags2 & 2))
            {
                // Ids below RTF_FONTID are used directly as indices. Others are looked up by
                // FontId from RTF_FONTID upward. If nothing matches, j ends at MaxRtfFonts, which
                // the bounds check below rejects without changing the font.
                if (l >= 0 && l < tc.RTF_FONTID) j = l;
                else
                {
                    for (j = tc.RTF_FONTID; j < table.MaxRtfFonts; j++)
                        if (table.font[j].InUse && table.font[j].FontId == l) break;
                }
                // Stores the resolved index and flag bit 2 in every group from the group's
                // RtfGroup level up to the current level.
                for (i = rtf.group[rtf.GroupLevel].RtfGroup; i <= rtf.GroupLevel; i++)
                {
                    rtf.group[i].DefFont = j;
                    rtf.group[i].gflags2 |= 2;
                }
            }

            j = rtf.group[rtf.GroupLevel].DefFont;
            if (j < 0 || j >= table.MaxRtfFonts) return true;
            rtf.group[rtf.GroupLevel].TypeFace = table.font[j].name;
            rtf.group[rtf.GroupLevel].FontFamily = table.font[j].family;
            rtf.group[rtf.GroupLevel].CharSet = table.font[j].CharSet;
            return true;
        }

        /// <summary>
        /// Reads words until a group end leaves the level below the one where the call started. For
        /// example, starting at level 3, a nested close back to level 3 does not stop the loop, but
        /// a close down to 2 does. At least one word is always read. The method returns 1 if
        /// GetRtfWord fails and 0 otherwise.
        /// </summary>
        internal int SkipRtfGroup(tc.ClsRtf rtf)
        {
            int stopper = 0;

            stopper = rtf.GroupLevel;
            do
            {
                if (!GetRtfWord(rtf))
                    return 1;
            }
            while (!rtf.GroupEnd || rtf.GroupLevel >= stopper);

            return 0;
        }
    }
}
