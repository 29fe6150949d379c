using System;

namespace CalvoTia.TE
{
    /// The text store: line storage, per-character formats and tags, positions, line information.
    internal partial class COp
    {
        //---------------------------------------------------------------------------
        // Line storage
        //---------------------------------------------------------------------------

        /*****************************************************************************
            LineAlloc:
            Resize a line's character and format storage to a new length, keeping the leading characters.
        ******************************************************************************/
        internal bool LineAlloc(int line, int OldLen, int NewLen)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            InitLine:
            Make a line slot an empty line.
        ******************************************************************************/
        internal bool InitLine(int line)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            CheckLineLimit:
            Make room for a number of lines in the text store; false when it cannot be had.
        ******************************************************************************/
        internal bool CheckLineLimit(int count)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            MoveLineArrays:
            Insert empty lines before a line ('B') or delete lines from it ('D').
        ******************************************************************************/
        internal bool MoveLineArrays(int line, int count, char direction)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            MoveLineData:
            Delete characters from a line at a column, with their formatting ('D') or the text only.
        ******************************************************************************/
        internal bool MoveLineData(int line, int col, int count, char mode)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            AllocTabw:
            Give a line its auxiliary information record (text[line].tabw).
        ******************************************************************************/
        internal bool AllocTabw(int line)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            FreeTabw:
            Drop a line's auxiliary information record.
        ******************************************************************************/
        internal bool FreeTabw(int line)
        {
            throw new NotImplementedException("#3");
        }

        //---------------------------------------------------------------------------
        // Per-character formats and tags
        //---------------------------------------------------------------------------

        /*****************************************************************************
            OpenCfmt:
            The per-character font ids of a line, expanded for reading and writing.
        ******************************************************************************/
        internal ushort[] OpenCfmt(int line)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            CloseCfmt:
            Store the per-character font ids of a line back (compacted when all are the same).
        ******************************************************************************/
        internal bool CloseCfmt(int line)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            OpenCtid:
            The per-character tag ids of a line, made when the line has none.
        ******************************************************************************/
        internal ushort[] OpenCtid(int line)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            CloseCtid:
            Store the per-character tag ids of a line back (dropped when none is set).
        ******************************************************************************/
        internal bool CloseCtid(int line)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            GetCurCfmt:
            The font id of the character at a line and column.
        ******************************************************************************/
        internal int GetCurCfmt(int line, int col)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            GetCurChar:
            The character at a line and column.
        ******************************************************************************/
        internal char GetCurChar(int line, int col)
        {
            throw new NotImplementedException("#3");
        }

        //---------------------------------------------------------------------------
        // Positions
        //---------------------------------------------------------------------------

        /*****************************************************************************
            RowColToAbs:
            The absolute character position of a line and column.
        ******************************************************************************/
        internal int RowColToAbs(int line, int col)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            AbsToRowCol:
            The line and column of an absolute character position.
        ******************************************************************************/
        internal bool AbsToRowCol(int pos, out int line, out int col)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            NextTextPos:
            Advance a position by one character.
        ******************************************************************************/
        internal bool NextTextPos(ref int line, ref int col)
        {
            throw new NotImplementedException("#3");
        }

        //---------------------------------------------------------------------------
        // Line information
        //---------------------------------------------------------------------------

        /*****************************************************************************
            LineInfo:
            Test line-type information bits of a line (cell end, row end, page break ...).
        ******************************************************************************/
        internal bool LineInfo(int line, int mask)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            IsHiddenLine:
            True when a line holds hidden text only.
        ******************************************************************************/
        internal bool IsHiddenLine(int line)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            IsBreakChar:
            True for a character that breaks a line (paragraph, page, section, cell and row ends).
        ******************************************************************************/
        internal bool IsBreakChar(char c)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            IsHdrFtrChar:
            True for a header or footer delimiter character.
        ******************************************************************************/
        internal bool IsHdrFtrChar(char c)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            SetHdrFtrLineFlags:
            Set the header/footer flags of a line from its delimiter character.
        ******************************************************************************/
        internal bool SetHdrFtrLineFlags(int line, char c)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            TerSplitLine:
            Split the current line at the current column.
        ******************************************************************************/
        internal bool TerSplitLine(int type, bool TabAlign, bool repaint)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            ChangeLineTextStyle:
            Apply a paragraph style's character formatting to a line.
        ******************************************************************************/
        internal bool ChangeLineTextStyle(int line, int StyId)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            SaveUndo:
            Record a range as an undo step ('I' insert).
        ******************************************************************************/
        internal bool SaveUndo(int BegLine, int BegCol, int EndLine, int EndCol, char type)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            IsLineVisible:
            True when a line is in the window.
        ******************************************************************************/
        internal bool IsLineVisible(int line)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            LineEndsInBreak:
            True when a line ends in a break character.
        ******************************************************************************/
        internal bool LineEndsInBreak(int line)
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            WordBeingEdited:
            True while the word at the caret is being typed.
        ******************************************************************************/
        internal bool WordBeingEdited()
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            LineTextAngle:
            The text angle (degrees) of a line: that of its table cell or its paragraph frame, else 0.
        ******************************************************************************/
        internal int LineTextAngle(int line)
        {
            if (line < 0 || line >= e.TotalLines)
                return 0;

            int cid = e.text[line].cid;
            int fid = e.text[line].fid;
            if (cid > 0 && cid < e.cell.Length && e.cell[cid] != null)
                return e.cell[cid].TextAngle;
            if (fid > 0 && fid < e.ParaFrame.Length && e.ParaFrame[fid] != null)
                return e.ParaFrame[fid].TextAngle;
            return 0;
        }
    }
}
