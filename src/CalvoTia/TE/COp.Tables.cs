using System;

namespace CalvoTia.TE
{
    /// Tables: rows, cells and their levels.
    internal partial class COp
    {
        //---------------------------------------------------------------------------
        // Slots
        //---------------------------------------------------------------------------

        /*****************************************************************************
            GetTableRowSlot:
            A free slot in the table-row table, reset to an unused row without cells
            (its TableAux cleared); the tables grow when full. Less than 0 when none can be had.
        ******************************************************************************/
        internal int GetTableRowSlot()
        {
            int row, size, i;

            for (row = 1; row < e.TotalTableRows; row++)
            {
                if (!e.TableRow[row].InUse)
                    break;
            }

            if (row == e.TotalTableRows)
            {
                if (e.TotalTableRows >= e.TableRow.Length || e.TotalTableRows >= e.TableAux.Length)
                {
                    // The tables grow by half plus 10; for example, 20 rows become 40. Slot 0 is
                    // never handed out, because 0 or less means "no row" in the links.
                    size = e.TotalTableRows + e.TotalTableRows / 2 + 10;
                    e.TableRow = ReAlloc(e.TableRow, size);
                    e.TableAux = ReAlloc(e.TableAux, size);
                    // Every entry left null after growing gets a record, so reads of InUse on
                    // unused slots do not meet null.
                    for (i = 0; i < size; i++)
                    {
                        if (e.TableRow[i] == null)
                            e.TableRow[i] = new tc.StrTableRow();
                    }
                }
                e.TotalTableRows++;
            }

            e.TableRow[row] = new tc.StrTableRow();
            e.TableAux[row] = new tc.StrTableAux();
            return row;
        }

        /*****************************************************************************
            GetCellSlot:
            A free slot in the cell table, reset to an unused cell (its CellAux cleared);
            init also marks it in use. The search starts at e.FirstFreeCellId (reset for each
            RTF read, lowered by DelCell); the tables grow when full. 0 or less when none can be had.
        ******************************************************************************/
        internal int GetCellSlot(bool init)
        {
            int cell, size, i;

            // Slots below FirstFreeCellId are taken to be in use. Only DelCell lowers it again, so
            // a slot taken with init false is not handed out again until it is freed.
            for (cell = Math.Max(1, e.FirstFreeCellId); cell < e.TotalCells; cell++)
            {
                if (!e.cell[cell].InUse)
                    break;
            }

            if (cell == e.TotalCells)
            {
                if (e.TotalCells >= e.cell.Length || e.TotalCells >= e.CellAux.Length)
                {
                    size = e.TotalCells + e.TotalCells / 2 + 10;
                    e.cell = ReAlloc(e.cell, size);
                    e.CellAux = ReAlloc(e.CellAux, size);
                    for (i = 0; i < size; i++)
                    {
                        if (e.cell[i] == null)
                            e.cell[i] = new tc.StrCell();
                    }
                }
                e.TotalCells++;
            }

            e.cell[cell] = new tc.StrCell();
            e.CellAux[cell] = new tc.StrCellAux();
            e.cell[cell].InUse = init;
            // This is set even when init is false, so the next call does not return the same slot.
            e.FirstFreeCellId = cell + 1;
            return cell;
        }

        /*****************************************************************************
            CopyCell:
            Copy a cell record (with its CellAux) to another slot.
        ******************************************************************************/
        internal bool CopyCell(int from, int to)
        {
            if (from <= 0 || from >= e.TotalCells || to <= 0 || to >= e.TotalCells)
                return false;

            // Both slots must be from 1 to TotalCells - 1; the target slot's record is replaced,
            // not merged.
            e.cell[to] = e.cell[from].Copy();
            e.CellAux[to] = e.CellAux[from];
            return true;
        }

        /*****************************************************************************
            DelCell:
            Free a cell slot (its links stay for a caller walking the row).
        ******************************************************************************/
        internal bool DelCell(int cell)
        {
            if (cell <= 0 || cell >= e.TotalCells)
                return false;

            e.cell[cell].InUse = false;
            // The links stay so that a caller walking the row can still step on, but the slot
            // becomes free for GetCellSlot.
            e.CellAux[cell] = new tc.StrCellAux();
            if (cell < e.FirstFreeCellId)
                e.FirstFreeCellId = cell;
            return true;
        }

        //---------------------------------------------------------------------------
        // Cell links
        //---------------------------------------------------------------------------

        /*****************************************************************************
            InsertCell:
            Link a cell into a row after PrevCell ('A'; PrevCell 0 or less: as the first cell)
            or before it ('B'; PrevCell 0 or less: as the last cell); the cell takes the row.
        ******************************************************************************/
        internal bool InsertCell(int cell, int PrevCell, int row, char where)
        {
            int next;

            if (cell <= 0 || cell >= e.TotalCells || row <= 0 || row >= e.TotalTableRows)
                return false;

            // 'B' is turned into 'A' after the cell before PrevCell. With PrevCell 0 or less it
            // becomes 'A' after the row's last cell, so the cell goes last; any other letter acts
            // as 'A'.
            if (where == 'B')
                PrevCell = (PrevCell > 0) ? e.cell[PrevCell].PrevCell : e.TableRow[row].LastCell;

            if (PrevCell > 0)
            {
                next = e.cell[PrevCell].NextCell;
                e.cell[PrevCell].NextCell = cell;
            }
            else
            {
                next = e.TableRow[row].FirstCell;
                e.TableRow[row].FirstCell = cell;
            }

            e.cell[cell].row = row;
            // Missing links are stored as -1; readers treat 0 and -1 alike.
            e.cell[cell].PrevCell = (PrevCell > 0) ? PrevCell : -1;
            e.cell[cell].NextCell = (next > 0) ? next : -1;
            if (next > 0)
                e.cell[next].PrevCell = cell;
            else
                e.TableRow[row].LastCell = cell;

            return true;
        }

        /*****************************************************************************
            RemoveCell:
            Unlink a cell from its row and free it; the cell keeps its own links, so that a
            caller walking the row can step to its NextCell.
        ******************************************************************************/
        internal bool RemoveCell(int cell)
        {
            int row, prev, next;

            if (cell <= 0 || cell >= e.TotalCells)
                return false;

            row = e.cell[cell].row;
            prev = e.cell[cell].PrevCell;
            next = e.cell[cell].NextCell;

            // The row's FirstCell/LastCell change only when they point at this cell, so removing a
            // cell that was already out of the chain leaves the row alone.
            if (prev > 0)
                e.cell[prev].NextCell = (next > 0) ? next : -1;
            else if (row > 0 && row < e.TotalTableRows && e.TableRow[row].FirstCell == cell)
                e.TableRow[row].FirstCell = (next > 0) ? next : -1;

            if (next > 0)
                e.cell[next].PrevCell = (prev > 0) ? prev : -1;
            else if (row > 0 && row < e.TotalTableRows && e.TableRow[row].LastCell == cell)
                e.TableRow[row].LastCell = (prev > 0) ? prev : -1;

            return DelCell(cell);
        }

        /*****************************************************************************
            GetCellColumn:
            The column of a cell in its row, from 0; count: spanned columns count (ColSpan).
        ******************************************************************************/
        internal int GetCellColumn(int cell, bool count)
        {
            int col = 0, step = 0;

            if (cell <= 0 || cell >= e.TotalCells)
                return 0;

            // The step limit ends the walk if the PrevCell links form a loop. A ColSpan of 0 or
            // less counts as 1. For example, earlier cells with ColSpan 2 and 1 give column 3 with
            // count and 2 without it.
            for (cell = e.cell[cell].PrevCell; cell > 0 && step < e.TotalCells; cell = e.cell[cell].PrevCell, step++)
                col += count ? Math.Max(1, e.cell[cell].ColSpan) : 1;

            return col;
        }

        /*****************************************************************************
            LevelCell:
            The cell at a nesting level that holds a cell (the cell itself at its own level, its
            parent cells above it); 0 when the cell is not in a table at that level. A negative
            id (-e.text[line].cid) counts as its absolute value.
        ******************************************************************************/
        internal int LevelCell(int level, int cell)
        {
            // A line's cid can be stored negated; the cell is the same.
            if (cell < 0)
                cell = -cell;

            cell = CellAtLevel(cell, level);
            // CellAtLevel's result is used only when it really sits at the level asked for.
            if (cell <= 0 || cell >= e.TotalCells || e.cell[cell].level != level)
                return 0;

            return cell;
        }

        //---------------------------------------------------------------------------
        // Repair
        //---------------------------------------------------------------------------

        /*****************************************************************************
            RepairTable:
            Check the table structure after reading and mend it: lines whose cell is unused
            leave the table; a nested cell takes its level from its parent cells (a cell whose
            parent is unusable becomes a top-level cell); cells without lines (row definitions
            with more \cellx than the row had cells) and rows without cells are freed; each row
            keeps its cells in order, linked both ways, with FirstCell/LastCell, and each cell
            starts where the one before it ends; rows are linked (PrevRow/NextRow) in text order
            per nesting level; a vertical merge gives its first cell a RowSpan over the
            continuation cells below it (flag 16, \clvmrg), and a continuation cell with nothing
            to continue becomes a plain cell. Each cell gets its FirstLine/LastLine.
        ******************************************************************************/
        internal bool RepairTable()
        {
            int line, cid, cell, row, prev, next, level, step, i, span, MaxLevel;
            int[] LineCount, LastRow;
            bool[] used, RowSeen, merged;

            dm("RepairTable");

            // lines and the cells they are in
            LineCount = new int[e.TotalCells];
            for (cell = 1; cell < e.TotalCells; cell++)
                e.cell[cell].FirstLine = e.cell[cell].LastLine = -1;

            for (line = 0; line < e.TotalLines; line++)
            {
                cid = e.text[line].cid;
                if (cid == 0)
                    continue;
                // A negative cid or a cid of an unused cell takes the line out of any table.
                if (cid < 0 || cid >= e.TotalCells || !e.cell[cid].InUse)
                {
                    e.text[line].cid = 0;
                    continue;
                }
                LineCount[cid]++;
                if (e.cell[cid].FirstLine < 0)
                    e.cell[cid].FirstLine = line;
                e.cell[cid].LastLine = line;
            }

            // levels from the parent cells
            MaxLevel = 0;
            for (cell = 1; cell < e.TotalCells; cell++)
            {
                if (!e.cell[cell].InUse)
                    continue;

                level = 0;
                // The level counts the ancestors on the ParentCell chain, so a top-level cell gets
                // 0 and a cell inside one nested cell gets 1. A chain that reaches an invalid or
                // unused cell, or returns to this cell, gives -1. A chain caught in a loop of
                // other cells runs past TotalCells. Both cases are reset below to a top-level
                // cell, so every chain left after this pass ends at 0.
                for (i = e.cell[cell].ParentCell; i != 0 && level <= e.TotalCells; i = e.cell[i].ParentCell)
                {
                    if (i < 0 || i >= e.TotalCells || !e.cell[i].InUse || i == cell)
                    {
                        level = -1;
                        break;
                    }
                    level++;
                }
                if (level < 0 || level > e.TotalCells)
                {
                    e.cell[cell].ParentCell = 0;
                    level = 0;
                }
                e.cell[cell].level = level;
                MaxLevel = Math.Max(MaxLevel, level);
            }

            // cells in use: those with lines and the parents of those
            used = new bool[e.TotalCells];
            for (cell = 1; cell < e.TotalCells; cell++)
            {
                if (!e.cell[cell].InUse || LineCount[cell] == 0)
                    continue;
                // The walk stops at an ancestor already marked, because its own ancestors were
                // marked with it.
                for (i = cell, step = 0; i > 0 && !used[i] && step <= e.TotalCells; i = e.cell[i].ParentCell, step++)
                    used[i] = true;
            }

            // each row's cells in order; cells without lines and rows without cells are freed
            for (cell = 1; cell < e.TotalCells; cell++)
            {
                row = e.cell[cell].row;
                // A cell with lines but no valid row cannot be placed in a table. Its lines leave
                // the table and the cell is freed together with the cells that have no lines.
                if (used[cell] && (row <= 0 || row >= e.TotalTableRows || !e.TableRow[row].InUse))
                {
                    for (line = e.cell[cell].FirstLine; line >= 0 && line <= e.cell[cell].LastLine; line++)
                    {
                        if (e.text[line].cid == cell)
                            e.text[line].cid = 0;
                    }
                    used[cell] = false;
                }
                if (e.cell[cell].InUse && !used[cell])
                    DelCell(cell);
            }

            merged = new bool[e.TotalCells];    // cells already placed in their row
            for (row = 1; row < e.TotalTableRows; row++)
            {
                if (!e.TableRow[row].InUse)
                    continue;

                prev = -1;
                // The existing NextCell chain gives the order. Cells that were freed, already
                // placed (which also ends a loop in the chain) or belong to another row are left
                // out, and the rest are linked again both ways.
                for (cell = e.TableRow[row].FirstCell, step = 0; cell > 0 && cell < e.TotalCells && step < e.TotalCells; cell = next, step++)
                {
                    next = e.cell[cell].NextCell;
                    if (!used[cell] || merged[cell] || e.cell[cell].row != row)
                        continue;
                    merged[cell] = true;
                    e.cell[cell].PrevCell = prev;
                    if (prev > 0)
                        e.cell[prev].NextCell = cell;
                    else
                        e.TableRow[row].FirstCell = cell;
                    prev = cell;
                }
                if (prev > 0)
                    e.cell[prev].NextCell = -1;
                else
                    e.TableRow[row].FirstCell = -1;
                e.TableRow[row].LastCell = prev;
            }

            for (cell = 1; cell < e.TotalCells; cell++)
            {
                if (used[cell] && !merged[cell])    // a cell lost from its row's chain: by its x
                {
                    row = e.cell[cell].row;
                    // A lost cell goes after the last cell whose x is not greater than its own.
                    // For example, with cells at x 0, 1000 and 2000, a cell at 1500 is placed
                    // after the one at 1000.
                    for (prev = e.TableRow[row].LastCell; prev > 0 && e.cell[prev].x > e.cell[cell].x; prev = e.cell[prev].PrevCell)
                        ;
                    InsertCell(cell, prev, row, 'A');
                    merged[cell] = true;
                }
            }

            for (row = 1; row < e.TotalTableRows; row++)
            {
                if (!e.TableRow[row].InUse)
                    continue;
                if (e.TableRow[row].FirstCell <= 0)
                {
                    e.TableRow[row].InUse = false;
                    continue;
                }
                e.TableRow[row].PrevRow = e.TableRow[row].NextRow = -1;

                // each cell starts where the one before it ends
                prev = -1;
                for (cell = e.TableRow[row].FirstCell; cell > 0; cell = e.cell[cell].NextCell)
                {
                    // A cell with no width gets 15, so the x of each cell after it still moves
                    // forward.
                    if (e.cell[cell].width <= 0)
                        e.cell[cell].width = e.cell[cell].FixWidth = 15;
                    // The first cell keeps its x. For example, a first cell at x 100 with width
                    // 500 puts the next cell at 600.
                    if (prev > 0)
                        e.cell[cell].x = e.cell[prev].x + e.cell[prev].width;
                    prev = cell;
                }
            }

            // rows of one table follow each other in the text; a line outside a level ends its table
            LastRow = new int[MaxLevel + 1];
            RowSeen = new bool[e.TotalTableRows];
            for (line = 0; line < e.TotalLines; line++)
            {
                cid = e.text[line].cid;
                level = (cid > 0) ? e.cell[cid].level : -1;
                // Levels deeper than this line's cell are closed. A line outside any table has
                // level -1 and closes all of them, so the next row at any level starts a new
                // table.
                for (i = level + 1; i < LastRow.Length; i++)
                    LastRow[i] = 0;

                // The walk goes from the line's cell up through its parents, so a line in a nested
                // cell also extends the chain of the rows that hold it.
                for (cell = cid; cell > 0 && e.cell[cell].InUse; cell = e.cell[cell].ParentCell)
                {
                    level = e.cell[cell].level;
                    row = e.cell[cell].row;
                    if (row == LastRow[level])
                        continue;
                    // RowSeen keeps a row from being linked a second time when the text comes back
                    // to it after another row. Without it, PrevRow/NextRow could form a loop.
                    if (LastRow[level] > 0 && !RowSeen[row])
                    {
                        e.TableRow[LastRow[level]].NextRow = row;
                        e.TableRow[row].PrevRow = LastRow[level];
                    }
                    RowSeen[row] = true;
                    LastRow[level] = row;
                }
            }

            // vertical merges
            merged = new bool[e.TotalCells];    // continuation cells with a cell above them
            for (row = 1; row < e.TotalTableRows; row++)
            {
                if (!e.TableRow[row].InUse)
                    continue;
                for (cell = e.TableRow[row].FirstCell; cell > 0; cell = e.cell[cell].NextCell)
                {
                    e.cell[cell].RowSpan = 1;
                    if (True(e.cell[cell].flags & 16))
                        continue;
                    span = 1;
                    // Only rows that follow directly can continue the merge; the first row without
                    // a flagged cell under this one ends it. For example, a cell with two flagged
                    // cells below it gets RowSpan 3, and the flagged cells keep RowSpan 1.
                    for (next = e.TableRow[row].NextRow, step = 0; next > 0 && step < e.TotalTableRows; next = e.TableRow[next].NextRow, step++)
                    {
                        for (i = e.TableRow[next].FirstCell; i > 0; i = e.cell[i].NextCell)
                        {
                            // A cell counts as being under this one when its x differs by 20 or
                            // less; only the first such cell in the row is tested.
                            if (Math.Abs(e.cell[i].x - e.cell[cell].x) <= 20)
                                break;
                        }
                        if (i <= 0 || False(e.cell[i].flags & 16))
                            break;
                        merged[i] = true;
                        span++;
                    }
                    e.cell[cell].RowSpan = span;
                }
            }

            for (cell = 1; cell < e.TotalCells; cell++)
            {
                if (e.cell[cell].InUse && True(e.cell[cell].flags & 16) && !merged[cell])
                    tc.ResetUintFlag(ref e.cell[cell].flags, 16);
            }

            return true;
        }

        //---------------------------------------------------------------------------
        // Painting and layout queries
        //---------------------------------------------------------------------------

        /*****************************************************************************
            TableLevel:
            The level of a line's text for the painted frames: its table nesting
            level (0 outside tables, 1 in a top-level table's cell, 2 in a nested
            one ...), plus LEVEL_PARA_FRAME for a line of a paragraph frame and
            LEVEL_HDR_FTR for a line of a header or footer block. A frame shows the
            lines of its level only (the others in its line range take no room).
        ******************************************************************************/
        internal int TableLevel(int line)
        {
            tc.StrLine t;
            int level = 0;

            if (line < 0 || line >= e.TotalLines)
                return 0;
            t = e.text[line];
            if (t.cid > 0 && t.cid < e.TotalCells && e.cell[t.cid].InUse)
                level = Math.Max(e.cell[t.cid].level, 0) + 1;

            // A header or footer line takes LEVEL_HDR_FTR even when it also has a paragraph frame.
            if (IsHdrFtrLine(line))
                level += LEVEL_HDR_FTR;
            else if (t.fid > 0 && t.fid < e.TotalParaFrames && e.ParaFrame[t.fid].InUse)
                level += LEVEL_PARA_FRAME;
            return level;
        }

        /*****************************************************************************
            InSameTable:
            True when two cells belong to the same table (their top-level rows are
            linked to the same first row).
        ******************************************************************************/
        internal bool InSameTable(int cell1, int cell2)
        {
            if (cell1 <= 0 || cell2 <= 0 || cell1 >= e.TotalCells || cell2 >= e.TotalCells)
                return false;
            if (cell1 == cell2)
                return true;
            return TableFirstRow(CellAtLevel(cell1, 0)) == TableFirstRow(CellAtLevel(cell2, 0));
        }

        /*****************************************************************************
            TableFirstRow:
            The first row of the table of a cell (following PrevRow); 0 for none.
        ******************************************************************************/
        internal int TableFirstRow(int cell)
        {
            int row, step;

            if (cell <= 0 || cell >= e.TotalCells)
                return 0;
            row = e.cell[cell].row;
            // The step limit ends the walk if the PrevRow links form a loop.
            for (step = 0; row > 0 && row < e.TotalTableRows && e.TableRow[row].PrevRow > 0 && step < e.TotalTableRows; step++)
                row = e.TableRow[row].PrevRow;
            return (row > 0 && row < e.TotalTableRows) ? row : 0;
        }

        /*****************************************************************************
            IsFirstTableRow:
            True for the first row of a table.
        ******************************************************************************/
        internal bool IsFirstTableRow(int row)
        {
            if (row <= 0 || row >= e.TotalTableRows)
                return false;
            // A link of 0 or -1 means there is no row before this one.
            return e.TableRow[row].PrevRow <= 0;
        }

        /*****************************************************************************
            IsLastTableRow:
            True for the last row of a table.
        ******************************************************************************/
        internal bool IsLastTableRow(int row)
        {
            if (row <= 0 || row >= e.TotalTableRows)
                return false;
            return e.TableRow[row].NextRow <= 0;
        }

        /*****************************************************************************
            IsPartRow:
            True when a row shown on a page continues from the previous page
            (PrevPage) or onto the next one. A row stays on one page (PaginateLines),
            so only a row whose TableAux pages say otherwise does.
        ******************************************************************************/
        internal bool IsPartRow(bool PrevPage, int row, int page)
        {
            if (row <= 0 || row >= e.TotalTableRows || row >= e.TableAux.Length)
                return false;
            // For example, a row with FirstPage 3 and LastPage 4 continues from the previous page
            // on page 4, and continues onto the next page on page 3.
            if (PrevPage)
                return e.TableAux[row].FirstPage < page && e.TableAux[row].LastPage >= page;
            return e.TableAux[row].LastPage > page && e.TableAux[row].FirstPage <= page;
        }

        /*****************************************************************************
            GetBorderCell:
            The cell that shares a cell's bottom border: the cell of the next row
            under the cell's left part, when that row is on the page (check: and
            it has a top border); 0 when none.
        ******************************************************************************/
        internal int GetBorderCell(int cell, int page, bool check)
        {
            int row, next, c, x, step = 0;

            if (cell <= 0 || cell >= e.TotalCells)
                return 0;
            row = e.cell[cell].row;
            // A merged cell's bottom border lies under the last row it spans, so the search moves
            // RowSpan - 1 rows down first.
            for (c = Math.Max(e.cell[cell].RowSpan, 1); c > 1 && row > 0 && row < e.TotalTableRows; c--)
                row = e.TableRow[row].NextRow;
            if (row <= 0 || row >= e.TotalTableRows)
                return 0;
            next = e.TableRow[row].NextRow;
            // The page test applies only to rows that have a TableAux entry.
            if (next <= 0 || next >= e.TotalTableRows || (next < e.TableAux.Length && e.TableAux[next].FirstPage != page))
                return 0;

            // The probe point is 20 right of the cell's left edge, so a cell below that starts up
            // to 20 further right still counts. The same tolerance is used for vertical merges.
            x = e.cell[cell].x + 20;
            for (c = e.TableRow[next].FirstCell; c > 0 && c < e.TotalCells && step < e.TotalCells; c = e.cell[c].NextCell, step++)
            {
                if (e.cell[c].x <= x && e.cell[c].x + e.cell[c].width > x)
                    return (!check || True(e.cell[c].border & 1)) ? c : 0;
            }
            return 0;
        }
    }
}
