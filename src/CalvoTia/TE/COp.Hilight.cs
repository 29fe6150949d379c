using System;

namespace CalvoTia.TE
{
    /// Selection, drag objects, caret, cursor, scrolling and mouse-stop tips.
    internal partial class COp
    {
        //---------------------------------------------------------------------------
        // Selection
        //---------------------------------------------------------------------------

        /*****************************************************************************
            AdjustBlockForTable:
            Widen a selection to whole cells or rows where it crosses a table.
        ******************************************************************************/
        internal bool AdjustBlockForTable(bool repaint)
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            HilightTableCol:
            Select a table column.
        ******************************************************************************/
        internal bool HilightTableCol(int line, bool repaint, bool extend)
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            AllSelected:
            True when the whole document is selected.
        ******************************************************************************/
        internal bool AllSelected()
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            ShowPictureDragObjects:
            Show the drag handles of a selected picture.
        ******************************************************************************/
        internal bool ShowPictureDragObjects(int font)
        {
            throw new NotImplementedException("#6");
        }

        //---------------------------------------------------------------------------
        // Drag objects
        //---------------------------------------------------------------------------

        /*****************************************************************************
            GetDragObjectSlot:
            A free slot in the drag-object table; -1 when none.
        ******************************************************************************/
        internal int GetDragObjectSlot()
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            DeleteDragObjects:
            Delete the drag objects of a range of types.
        ******************************************************************************/
        internal bool DeleteDragObjects(int FirstType, int LastType)
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            CreateCellDragObj:
            Make the drag object of a cell or row border.
        ******************************************************************************/
        internal bool CreateCellDragObj(int type, int id, int x, int y1, int y2)
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            CreateRowDragObj:
            Make the drag object of a row's bottom border.
        ******************************************************************************/
        internal bool CreateRowDragObj(int type, int cell, int x1, int x2, int y)
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            DrawDragPictRect:
            Draw (or erase) the drag rectangle of a picture.
        ******************************************************************************/
        internal bool DrawDragPictRect()
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            DrawDragFrameTabs:
            Draw (or erase) the drag tabs of a frame.
        ******************************************************************************/
        internal bool DrawDragFrameTabs()
        {
            throw new NotImplementedException("#6");
        }

        //---------------------------------------------------------------------------
        // Mouse, caret and cursor
        //---------------------------------------------------------------------------

        /*****************************************************************************
            TerMousePos:
            The line and column under a window point (MouseLine, MouseCol, MouseOverShoot).
        ******************************************************************************/
        internal bool TerMousePos(int lParam, bool screen)
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            TerPosLine:
            Bring a line into view with the caret on it.
        ******************************************************************************/
        internal bool TerPosLine(int line)
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            InitCaret:
            Create the caret.
        ******************************************************************************/
        internal bool InitCaret()
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            TerDestroyCaret:
            Destroy the caret.
        ******************************************************************************/
        internal bool TerDestroyCaret()
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            DisengageCaret:
            Let go of the caret while the mouse drags.
        ******************************************************************************/
        internal bool DisengageCaret()
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            OurSetCaretPos:
            Put the caret at the current line and column.
        ******************************************************************************/
        internal bool OurSetCaretPos()
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            TerSetCursorShape:
            Set the mouse cursor for a window point.
        ******************************************************************************/
        internal bool TerSetCursorShape(int lParam, bool set)
        {
            throw new NotImplementedException("#6");
        }

        //---------------------------------------------------------------------------
        // Scrolling
        //---------------------------------------------------------------------------

        /*****************************************************************************
            SetScrollBars:
            Set the ranges and positions of the scroll bars.
        ******************************************************************************/
        internal bool SetScrollBars()
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            EnableVScrollBar:
            Show or hide the vertical scroll bar.
        ******************************************************************************/
        internal bool EnableVScrollBar(bool enable)
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            HorScrollCheck:
            Scroll across to keep the caret in view.
        ******************************************************************************/
        internal bool HorScrollCheck()
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            ScrollText:
            Scroll the text while the mouse drags outside the window.
        ******************************************************************************/
        internal bool ScrollText()
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            PgmPageVert:
            Move to a page for a position of the scroll thumb in page mode.
        ******************************************************************************/
        internal bool PgmPageVert(int pos)
        {
            throw new NotImplementedException("#6");
        }

        //---------------------------------------------------------------------------
        // Mouse-stop tips
        //---------------------------------------------------------------------------

        /*****************************************************************************
            TrackingComment:
            Who changed the text at a line and column, and when.
        ******************************************************************************/
        internal bool TrackingComment(int line, int col, out string comment)
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            InvokeTextLink:
            The link at a line and column (followed when 'run').
        ******************************************************************************/
        internal bool InvokeTextLink(bool run, int line, int col)
        {
            throw new NotImplementedException("#6");
        }
    }
}
