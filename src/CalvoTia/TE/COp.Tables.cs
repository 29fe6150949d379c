using System;

namespace CalvoTia.TE
{
    /// Tables: rows, cells and their levels.
    internal partial class COp
    {
        /*****************************************************************************
            GetTableRowSlot:
            A free slot in the table-row table; less than 0 when none can be had.
        ******************************************************************************/
        internal int GetTableRowSlot()
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            GetCellSlot:
            A free slot in the cell table; 0 or less when none can be had.
        ******************************************************************************/
        internal int GetCellSlot(bool init)
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            CopyCell:
            Copy a cell record to another slot.
        ******************************************************************************/
        internal bool CopyCell(int from, int to)
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            DelCell:
            Free a cell slot.
        ******************************************************************************/
        internal bool DelCell(int cell)
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            InsertCell:
            Link a cell into a row after another cell ('A').
        ******************************************************************************/
        internal bool InsertCell(int cell, int PrevCell, int row, char where)
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            RemoveCell:
            Unlink a cell from its row.
        ******************************************************************************/
        internal bool RemoveCell(int cell)
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            GetCellColumn:
            The column of a cell in its row.
        ******************************************************************************/
        internal int GetCellColumn(int cell, bool count)
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            LevelCell:
            The enclosing cell of a cell at a nesting level.
        ******************************************************************************/
        internal int LevelCell(int level, int cell)
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            RepairTable:
            Check the table structure and mend it.
        ******************************************************************************/
        internal bool RepairTable()
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            TableLevel:
            The table nesting level of a line (0 outside tables).
        ******************************************************************************/
        internal int TableLevel(int line)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            InSameTable:
            True when two cells belong to the same table.
        ******************************************************************************/
        internal bool InSameTable(int cell1, int cell2)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            IsFirstTableRow:
            True for the first row of a table.
        ******************************************************************************/
        internal bool IsFirstTableRow(int row)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            IsLastTableRow:
            True for the last row of a table.
        ******************************************************************************/
        internal bool IsLastTableRow(int row)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            IsPartRow:
            True when a row continues from the previous page (or onto the next).
        ******************************************************************************/
        internal bool IsPartRow(bool PrevPage, int row, int page)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            GetBorderCell:
            The cell whose border is drawn for a cell on a page.
        ******************************************************************************/
        internal int GetBorderCell(int cell, int page, bool check)
        {
            throw new NotImplementedException("#5");
        }
    }
}
