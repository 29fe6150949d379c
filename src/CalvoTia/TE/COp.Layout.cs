using System;
using System.Drawing;

namespace CalvoTia.TE
{
    /// Layout of the view: rows, line heights, spacing and their painter.
    internal partial class COp
    {
        /*****************************************************************************
            PaintRows:
            Paint the rows of the current frame and note their positions and heights.
        ******************************************************************************/
        internal bool PaintRows(Graphics gr, int FirstRow, int LastRow)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            ExpandRowArrays:
            Grow the row arrays (RowX, RowY, RowHeight).
        ******************************************************************************/
        internal bool ExpandRowArrays(int NewMax)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            ScrLineHeight:
            The screen height of a line (with its spacing when asked).
        ******************************************************************************/
        internal int ScrLineHeight(int line, bool spacing)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            GetRowHeight:
            The height of a line when it was last painted.
        ******************************************************************************/
        internal int GetRowHeight(int line)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            GetLineHeight:
            The height of a line from its fonts.
        ******************************************************************************/
        internal int GetLineHeight(int line, out int BaseHeight, out int ExtLead)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            GetLineSpacing:
            The space before and after a line.
        ******************************************************************************/
        internal bool GetLineSpacing(int line, int height, out int before, out int after, bool screen)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            GetTextHeight:
            The height of a run of text in its fonts, with its base height and width.
        ******************************************************************************/
        internal int GetTextHeight(char[] text, ushort[] cfmt, int count, bool screen, out int BaseHeight, out int width)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            UnitsToLine:
            The line at a point of the document.
        ******************************************************************************/
        internal int UnitsToLine(int x, int y)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            ColToUnits:
            The x of a column's left edge (mode 0) or right edge (mode 2).
        ******************************************************************************/
        internal int ColToUnits(int col, int line, int mode)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            LineToUnits:
            The y of a line in the window (-1: below the last row).
        ******************************************************************************/
        internal int LineToUnits(int line)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            TerWrapWidth:
            The width of a line's text area.
        ******************************************************************************/
        internal int TerWrapWidth(int line, int frame)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            AdjustHiddenPos:
            Move the caret off hidden text.
        ******************************************************************************/
        internal bool AdjustHiddenPos()
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            AdjustHtmlRulerWidth:
            Fit the ruler to the window in HTML mode.
        ******************************************************************************/
        internal bool AdjustHtmlRulerWidth()
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            AdjustHtmlPictWidth:
            Fit the pictures to the window in HTML mode.
        ******************************************************************************/
        internal bool AdjustHtmlPictWidth()
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            IsDynField:
            True for a field whose result is computed when painted.
        ******************************************************************************/
        internal bool IsDynField(int FieldId)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            ExtractFootnote:
            Wrap the footnote text of a line (and draw it); its height.
        ******************************************************************************/
        internal int ExtractFootnote(Graphics gr, int x, int y, int line, int sect, bool screen, bool draw)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            PaintTer:
            Paint the editor (the painter's PaintTer).
        ******************************************************************************/
        internal bool PaintTer()
        {
            return e.draw.PaintTer();
        }
    }
}
