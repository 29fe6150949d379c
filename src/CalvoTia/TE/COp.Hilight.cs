using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalvoTia.TE
{
    /// Selection, drag objects, caret, cursor, scrolling and mouse-stop tips.
    internal partial class COp
    {
        // field id of a hyperlink (HYPERLINK field read from RTF)
        internal const int FIELD_HLINK = 14;

        //---------------------------------------------------------------------------
        // Selection
        //---------------------------------------------------------------------------

        /*****************************************************************************
            AdjustBlockForTable:
            Widen a selection to whole cells or rows where it crosses a table.
        ******************************************************************************/
        internal bool AdjustBlockForTable(bool repaint)
        {
            // Work on copies: the selection is written back only when widening changes it.
            int beg = e.HilightBegRow, BegCol = e.HilightBegCol, end = e.HilightEndRow, EndCol = e.HilightEndCol;
            int BegCell, EndCell, row;
            bool reversed;

            // HILIGHT_NORMAL is no selection; an end outside the text leaves the selection as it
            // is.
            if (e.HilightType == (int)HilightEnums.HILIGHT_NORMAL || beg < 0 || end < 0 || beg >= e.TotalLines || end >= e.TotalLines)
                return false;

            // in the order of the text
            reversed = end < beg || (end == beg && EndCol < BegCol);
            if (reversed)
            {
                // Text order for the widening; swapped back below so each widened end returns to
                // the field it came from.
                SwapInts(ref beg, ref end);
                SwapInts(ref BegCol, ref EndCol);
            }

            // both ends in one cell, or both outside tables: nothing to widen
            BegCell = CellAtLevel(e.text[beg].cid, 0);
            // Cells at level 0; 0 means outside any table, so equal values cover one cell as well
            // as two ends in plain text.
            EndCell = CellAtLevel(e.text[end].cid, 0);
            if (BegCell == EndCell)
                return false;

            // an end in a table row takes in the whole row
            if (BegCell > 0)
            {
                row = e.cell[BegCell].row;
                // Back to the first line of the row, however deep its lines sit in nested cells.
                while (beg > 0 && LineInTableRow(beg - 1, row))
                    beg--;
                BegCol = 0;
            }
            if (EndCell > 0)
            {
                row = e.cell[EndCell].row;
                // Forward through the row, then its row-end line; the break ends the walk on that
                // line.
                while (end < e.TotalLines - 1 && (LineInTableRow(end + 1, row) || IsRowEndLine(end + 1)))
                {
                    end++;
                    if (IsRowEndLine(end))
                        break;
                }
                // The column past the last character, so the row-end mark is inside the selection.
                EndCol = e.text[end].len;
            }

            if (reversed)
            {
                SwapInts(ref beg, ref end);
                SwapInts(ref BegCol, ref EndCol);
            }
            // Nothing widened: false, and no repaint is asked for.
            if (beg == e.HilightBegRow && BegCol == e.HilightBegCol && end == e.HilightEndRow && EndCol == e.HilightEndCol)
                return false;

            e.HilightBegRow = beg;
            e.HilightBegCol = BegCol;
            e.HilightEndRow = end;
            e.HilightEndCol = EndCol;
            if (repaint)
                e.PaintFlag = PAINT_NON_SPECIAL;
            return true;
        }

        /*****************************************************************************
            LineInTableRow:
            True when a line lies in a cell of a table row (at any depth).
        ******************************************************************************/
        internal bool LineInTableRow(int line, int row)
        {
            // The line must be in range; it is not checked here.
            int cid = CellAtLevel(e.text[line].cid, 0);
            return cid > 0 && e.cell[cid].row == row;
        }

        /*****************************************************************************
            IsRowEndLine:
            True for the line that ends a table row (only TXO_ENDROW on it).
        ******************************************************************************/
        internal bool IsRowEndLine(int line)
        {
            // The line must be in range. A row-end line holds exactly one character.
            return e.text[line].len == 1 && e.text[line].txt[0] == tc.TXO_ENDROW;
        }

        /*****************************************************************************
            HilightTableCol:
            Select a table column.
        ******************************************************************************/
        internal bool HilightTableCol(int line, bool repaint, bool extend)
        {
            int cid, first, last;

            // Only a line in a cell (cid above 0); the cid here is the line's own, not the level-0
            // one AdjustBlockForTable uses.
            if (line < 0 || line >= e.TotalLines || (cid = e.text[line].cid) <= 0)
                return false;

            // the lines of the cell under the mouse
            first = last = line;
            // The cell's lines are taken as one unbroken run around the line.
            while (first > 0 && e.text[first - 1].cid == cid)
                first--;
            while (last < e.TotalLines - 1 && e.text[last + 1].cid == cid)
                last++;

            // Extending keeps the begin of an existing selection and moves only its end to this
            // cell; otherwise the selection starts at the cell's first line.
            if (!extend || e.HilightType == (int)HilightEnums.HILIGHT_NORMAL)
            {
                e.HilightBegRow = first;
                e.HilightBegCol = 0;
            }
            e.HilightEndRow = last;
            // Column len: past the last character of the cell's last line.
            e.HilightEndCol = e.text[last].len;
            e.HilightType = (int)HilightEnums.HILIGHT_COL;
            if (repaint)
            {
                e.PaintFlag = PAINT_NON_SPECIAL;
                PaintTer();
            }
            return true;
        }

        /*****************************************************************************
            AllSelected:
            True when the whole document is selected.
        ******************************************************************************/
        internal bool AllSelected()
        {
            int beg = e.HilightBegRow, BegCol = e.HilightBegCol, end = e.HilightEndRow, EndCol = e.HilightEndCol, last;

            // No selection or no text: false.
            if (e.HilightType == (int)HilightEnums.HILIGHT_NORMAL || e.TotalLines <= 0)
                return false;
            if (end < beg || (end == beg && EndCol < BegCol))
            {
                SwapInts(ref beg, ref end);
                SwapInts(ref BegCol, ref EndCol);
            }
            // A line selection covers whole lines, so its begin column does not count.
            if (e.HilightType == (int)HilightEnums.HILIGHT_LINE)
                BegCol = 0;

            // from the first character to the last one (its paragraph mark may stay out)
            last = e.TotalLines - 1;
            // With a last line of length 5, an end column of 4 still counts as all.
            return beg == 0 && BegCol <= 0 && end >= last
                && (e.HilightType == (int)HilightEnums.HILIGHT_LINE || EndCol >= e.text[last].len - 1);
        }

        /*****************************************************************************
            ShowPictureDragObjects:
            Show the drag handles of a selected picture.
        ******************************************************************************/
        internal bool ShowPictureDragObjects(int font)
        {
            int line = e.HilightBegRow, col = e.HilightBegCol, x, x2, y, height, BaseHeight, before, after, i, j, top, bottom, size = 6;
            tc.StrDragObj obj;
            int[] hx = new int[3], hy = new int[3];

            dm("ShowPictureDragObjects");

            // The handles go on the selection's start in text order.
            if (e.HilightEndRow < line || (e.HilightEndRow == line && e.HilightEndCol < col))
            {
                line = e.HilightEndRow;
                col = e.HilightEndCol;
            }

            // the selection painted, then the handles of the picture on it
            PaintTer();
            // A bad font id, or in page mode a line in no painted frame: no handles.
            if (line < 0 || line >= e.TotalLines || font <= 0 || font >= e.TotalFonts || (e.TerArg.PageMode && GetFrame(line) < 0))
                return false;

            height = GetRowHeight(line);
            GetLineHeight(line, out BaseHeight, out tc.SkipInt);
            GetLineSpacing(line, height, out before, out after, true);
            x = ColToUnits(col, line, 0);
            x2 = ColToUnits(col, line, 2);
            // The baseline: the row's top, the space before it, and the smaller of the base height
            // and the row height.
            bottom = LineToUnits(line) + before + Math.Min(BaseHeight, height);
            // The picture stands on the baseline, at least one pixel tall.
            top = bottom - Math.Max(e.TerFont[font].BaseHeight, 1);
            if (e.TerFont[font].height > e.TerFont[font].BaseHeight)
                bottom = top + e.TerFont[font].height;

            // One picture's handles at a time: the old ones go first, and their slot may be the
            // next one taken.
            DeleteDragObjects(DRAG_PICTURE, DRAG_PICTURE);
            if ((i = GetDragObjectSlot()) < 0)
                return false;
            obj = e.DragObj[i];
            obj.InUse = true;
            obj.type = DRAG_PICTURE;
            obj.id1 = font;

            // eight handles: the corners and the middles of the sides
            hx[0] = x;
            // Left, middle and right; top, middle and bottom below.
            hx[1] = (x + x2) / 2;
            hx[2] = x2;
            hy[0] = top;
            hy[1] = (top + bottom) / 2;
            hy[2] = bottom;
            obj.HotRectCount = 0;
            for (j = 0; j < 3; j++)
            {
                for (y = 0; y < 3; y++)
                {
                    // The centre is skipped: 3 by 3 less one is eight handles.
                    if (j == 1 && y == 1)
                        continue;
                    if (obj.HotRectCount >= obj.HotRect.Length)
                        obj.HotRect = ReAlloc(obj.HotRect, obj.HotRect.Length * 2);
                    // Each handle is a size-by-size square centred on its point: size 6 reaches 3
                    // pixels each way.
                    SetRect(out obj.HotRect[obj.HotRectCount], hx[j] - size / 2, hy[y] - size / 2, hx[j] + size / 2, hy[y] + size / 2);
                    obj.HotRectCount++;
                }
            }
            // The picture's box, top-left then bottom-right.
            obj.ObjPointCount = 2;
            obj.ObjPoint[0] = new Point(x, top);
            obj.ObjPoint[1] = new Point(x2, bottom);

            // Cleared first so DrawDragPictRect draws rather than erases.
            e.PictureHilighted = false;
            DrawDragPictRect();
            return true;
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
            int i, count = e.DragObj.Length;

            for (i = 0; i < count; i++)
            {
                // Slots are made on first use.
                if (e.DragObj[i] == null)
                    e.DragObj[i] = new tc.StrDragObj();
                // The first slot not in use; the caller marks it InUse, and until then another
                // call returns the same slot.
                if (!e.DragObj[i].InUse)
                    break;
            }
            if (i == count)
            {
                // table full: twice the room
                e.DragObj = ReAlloc(e.DragObj, 2 * count);
                for (i = count; i < e.DragObj.Length; i++)
                    e.DragObj[i] = new tc.StrDragObj();
                // The first of the new slots is returned.
                i = count;
            }

            // These fields are reset; the HotRect and ObjPoint arrays are kept for reuse.
            e.DragObj[i].type = 0;
            e.DragObj[i].id1 = 0;
            e.DragObj[i].HotRectCount = 0;
            e.DragObj[i].ObjPointCount = 0;
            return i;
        }

        /*****************************************************************************
            DeleteDragObjects:
            Delete the drag objects of a range of types.
        ******************************************************************************/
        internal bool DeleteDragObjects(int FirstType, int LastType)
        {
            int i;

            for (i = 0; i < e.DragObj.Length; i++)
            {
                // The range is inclusive; the objects stay in the table, only freed.
                if (e.DragObj[i] != null && e.DragObj[i].InUse
                    && e.DragObj[i].type >= FirstType && e.DragObj[i].type <= LastType)
                    e.DragObj[i].InUse = false;
            }
            return true;
        }

        /*****************************************************************************
            CreateCellDragObj:
            Make the drag object of a cell or row border.
        ******************************************************************************/
        internal bool CreateCellDragObj(int type, int id, int x, int y1, int y2)
        {
            int i = GetDragObjectSlot();
            tc.StrDragObj obj;

            if (i < 0)
                return false;

            // a thin hot strip along the vertical border, document pixels
            obj = e.DragObj[i];
            obj.InUse = true;
            obj.type = type;
            obj.id1 = id;
            // HotRect needs at least one entry and ObjPoint two.
            obj.HotRectCount = 1;
            // Five pixels wide: x 100 gives 98 to 103.
            obj.HotRect[0].left = x - 2;
            obj.HotRect[0].right = x + 3;
            // Ordered so a border given bottom to top still makes a valid rectangle; ObjPoint
            // keeps the order given.
            obj.HotRect[0].top = Math.Min(y1, y2);
            obj.HotRect[0].bottom = Math.Max(y1, y2);
            obj.ObjPointCount = 2;
            obj.ObjPoint[0] = new Point(x, y1);
            obj.ObjPoint[1] = new Point(x, y2);
            return true;
        }

        /*****************************************************************************
            CreateRowDragObj:
            Make the drag object of a row's bottom border.
        ******************************************************************************/
        internal bool CreateRowDragObj(int type, int cell, int x1, int x2, int y)
        {
            int i = GetDragObjectSlot();
            tc.StrDragObj obj;

            if (i < 0)
                return false;

            // a thin hot strip along the horizontal border, document pixels
            obj = e.DragObj[i];
            obj.InUse = true;
            obj.type = type;
            obj.id1 = cell;
            obj.HotRectCount = 1;
            // Ordered the same way; ObjPoint keeps x1 then x2.
            obj.HotRect[0].left = Math.Min(x1, x2);
            obj.HotRect[0].right = Math.Max(x1, x2);
            // Five pixels high: y 100 gives 98 to 103.
            obj.HotRect[0].top = y - 2;
            obj.HotRect[0].bottom = y + 3;
            obj.ObjPointCount = 2;
            obj.ObjPoint[0] = new Point(x1, y);
            obj.ObjPoint[1] = new Point(x2, y);
            return true;
        }

        /*****************************************************************************
            DrawDragPictRect:
            Draw (or erase) the drag rectangle of a picture.
        ******************************************************************************/
        internal bool DrawDragPictRect()
        {
            // shown: the paint that follows repaints the picture, so the handles go with their objects
            if (e.PictureHilighted)
            {
                e.PictureHilighted = false;
                DeleteDragObjects(DRAG_PICTURE, DRAG_PICTURE);
                return true;
            }

            // not shown: draw the handles of the picture's drag object
            if (DrawDragHandles(DRAG_PICTURE, DRAG_PICTURE))
                e.PictureHilighted = true;
            return true;
        }

        /*****************************************************************************
            DrawDragFrameTabs:
            Draw (or erase) the drag tabs of a frame.
        ******************************************************************************/
        internal bool DrawDragFrameTabs()
        {
            // shown: the paint that follows repaints the frame, so the tabs go with their objects
            if (e.FrameTabsHilighted)
            {
                e.FrameTabsHilighted = false;
                DeleteDragObjects(DRAG_FRAME_TEXT, DRAG_FRAME_TEXT);
                DeleteDragObjects(DRAG_FRAME_CURSOR, DRAG_FRAME_CURSOR);
                return true;
            }

            // not shown: draw the tabs of the frame's drag objects
            if (DrawDragHandles(DRAG_FRAME_TEXT, DRAG_FRAME_TEXT))
                e.FrameTabsHilighted = true;
            return true;
        }

        /*****************************************************************************
            DrawDragHandles:
            Draw the hot rectangles of the drag objects of a range of types on the
            window as small black handles; false when there is none or no window.
        ******************************************************************************/
        internal bool DrawDragHandles(int FirstType, int LastType)
        {
            int i, j;
            bool drawn = false;
            tc.StrDragObj obj;

            // No graphics, no window or no handle: nothing drawn, false.
            if (e.TerGr == null || !e.UseWin || !e.IsHandleCreated)
                return false;

            for (i = 0; i < e.DragObj.Length; i++)
            {
                obj = e.DragObj[i];
                if (obj == null || !obj.InUse || obj.type < FirstType || obj.type > LastType)
                    continue;
                for (j = 0; j < obj.HotRectCount; j++)
                {
                    Rectangle rc = ToRectangle(obj.HotRect[j]);
                    // Drawn straight on the window; nothing records it, so the next paint covers
                    // it.
                    e.TerGr.FillRectangle(Brushes.Black, rc);
                    // One pixel less each way: DrawRectangle covers width plus one pixels, so the
                    // outline stays inside the filled square.
                    e.TerGr.DrawRectangle(Pens.White, rc.X, rc.Y, rc.Width - 1, rc.Height - 1);
                    drawn = true;
                }
            }
            return drawn;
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
            // Cast to short so points left of or above the window stay negative.
            int mx = (short)LOWORD(lParam), my = (short)HIWORD(lParam), x, y, line;
            char shoot = ' ';
            RECT win = e.TerWinRect;

            // outside the text area: the side it left, the point kept at its edge
            if (my < win.top)
            {
                shoot = 'T';
                my = win.top;
            }
            else if (my >= win.bottom)
            {
                shoot = 'B';
                // Right and bottom edges are exclusive, so the point is kept one pixel inside.
                my = win.bottom - 1;
            }
            if (mx < win.left)
            {
                // Left or right is recorded only when the point is not also above or below.
                if (shoot == ' ')
                    shoot = 'L';
                mx = win.left;
            }
            else if (mx >= win.right)
            {
                if (shoot == ' ')
                    shoot = 'R';
                mx = win.right - 1;
            }

            // the document point, its line among the rows painted, its column
            x = mx - win.left + e.TerWinOrgX;
            y = my - win.top + e.TerWinOrgY;
            line = PointLine(x, y);
            e.MouseLine = line;
            // The column comes from the line just found, at the clamped point.
            e.MouseCol = PointCol(line, x);
            e.MouseOverShoot = shoot;
            return true;
        }

        /*****************************************************************************
            PointLine:
            The line at a document point: the row painted there in the innermost
            frame that holds the point (its nearest row when the point is above or
            below them); in normal mode, or where no frame was painted, the line
            that the layout puts there.
        ******************************************************************************/
        internal int PointLine(int x, int y)
        {
            int i, r, rows, off, line, found = -1, level = -1, near;
            tc.StrFrame f;

            if (e.TotalLines <= 0)
                return 0;
            if (!e.TerArg.PageMode)
                return UnitsToLine(x, y);

            for (i = 0; i < e.TotalFrames; i++)
            {
                f = e.frame[i];
                // A frame at a lower level than the one already found is skipped; a later frame at
                // the same or a deeper level replaces the find.
                if (f == null || f.empty || f.ScrFirstLine < 0 || f.ScrLastLine < f.ScrFirstLine || f.level < level
                    || x < f.ScrX || x >= f.ScrX + f.ScrWidth || y < f.ScrY || y >= f.ScrY + f.ScrHeight)
                    continue;

                // the row of the frame at that height, else the nearest one
                rows = f.ScrLastLine - f.ScrFirstLine + 1;
                // RowOffset is where this frame's rows start in RowY and RowHeight.
                off = f.RowOffset;
                near = -1;
                for (r = 0; r < rows && off + r < e.RowY.Length; r++)
                {
                    line = f.ScrFirstLine + r;
                    // Rows with no height, and rows at another table level, are not candidates.
                    if (line >= e.TotalLines || e.RowHeight[off + r] <= 0 || TableLevel(line) != f.level)
                        continue;
                    // Rows at 100 and 120, 20 high: y 125 gives the second, y 90 the first, y 200
                    // the last.
                    if (near < 0 || e.RowY[off + r] <= y)
                        near = line;
                    if (y >= e.RowY[off + r] && y < e.RowY[off + r] + e.RowHeight[off + r])
                        break;
                }
                // A frame with no usable row leaves the earlier find in place.
                if (near >= 0)
                {
                    found = near;
                    level = f.level;
                }
            }
            // No frame held the point: the line the layout puts there.
            return (found >= 0) ? found : UnitsToLine(x, y);
        }

        /*****************************************************************************
            PointCol:
            The column of the character of a line under a document x (the last
            character when x is past them: the caret goes before a line's end mark).
        ******************************************************************************/
        internal int PointCol(int line, int x)
        {
            int col, len;

            if (line < 0 || line >= e.TotalLines)
                return 0;
            len = e.text[line].len;
            // An empty line, or x left of the first character: column 0.
            if (len <= 0 || x < ColToUnits(0, line, 0))
                return 0;
            for (col = 0; col < len; col++)
            {
                // The first character whose ColToUnits(..., 2) lies past x.
                if (x < ColToUnits(col, line, 2))
                    return col;
            }
            // Past them all: len - 1, never len.
            return len - 1;
        }

        /*****************************************************************************
            TerPosLine:
            Put the caret at the start of a line numbered from 1 and, in normal mode,
            bring that line into view; does not paint.
        ******************************************************************************/
        internal bool TerPosLine(int line)
        {
            dm("TerPosLine");

            if (e.TotalLines <= 0)
                return false;
            // Numbered from 1 and clamped: 0 or below gives the first line, past the end the last.
            e.CurLine = Math.Min(Math.Max(line - 1, 0), e.TotalLines - 1);
            e.CurCol = 0;

            // in view: normal mode from e.BeginLine (page mode: PaintFrames follows the caret)
            if (!e.TerArg.PageMode)
            {
                // A window height of 0 counts as 1, so the line still comes into view.
                if (e.CurLine < e.BeginLine || e.CurLine >= e.BeginLine + Math.Max(e.WinHeight, 1))
                    e.BeginLine = e.CurLine;
                e.CurRow = e.CurLine - e.BeginLine;
            }
            return true;
        }

        /*****************************************************************************
            InitCaret:
            Create the caret.
        ******************************************************************************/
        internal bool InitCaret()
        {
            // the caret: a bar two pixels wide (Mono reports no usable system width), as high as
            // the line it sits on (OurSetCaretPos)
            e.CaretWidth = 2;
            // Only flags; nothing is drawn until OurSetCaretPos.
            e.CaretCreated = true;
            e.CaretShown = false;
            return true;
        }

        /*****************************************************************************
            TerDestroyCaret:
            Destroy the caret.
        ******************************************************************************/
        internal bool TerDestroyCaret()
        {
            // the window is repainted after this (a new origin): the drawn bar goes with it
            e.CaretCreated = false;
            e.CaretShown = false;
            return true;
        }

        /*****************************************************************************
            DisengageCaret:
            Let go of the caret: the view no longer follows it (wheel auto-scroll,
            scroll bars) and it is not drawn.
        ******************************************************************************/
        internal bool DisengageCaret()
        {
            e.CaretEngaged = false;
            e.CaretShown = false;
            return true;
        }

        /*****************************************************************************
            OurSetCaretPos:
            Put the caret at the current line and column: a bar drawn on the window
            while the caret is engaged, not hidden (HideCaret) and nothing is selected.
        ******************************************************************************/
        internal bool OurSetCaretPos()
        {
            int line = e.CurLine, col = e.CurCol, x, y, height, before, after;
            Rectangle rc;

            // The caret is made on demand.
            if (!e.CaretCreated)
                InitCaret();

            // a bar drawn before and not painted over since: paint it over now
            if (e.CaretShown)
            {
                e.CaretShown = false;
                // Only a bar drawn since the last paint (PaintId unchanged) is invalidated;
                // CaretRect is in document units, hence the conversion.
                if (e.CaretPaintId == e.PaintId && e.IsHandleCreated)
                    e.Invalidate(new Rectangle(OurPointToClient(e.CaretRect.Location), e.CaretRect.Size));
            }

            // shown at the caret while the caret is engaged (placed by a click) and nothing is selected
            if (!e.CaretEnabled || !e.CaretEngaged || e.CaretHidden || Win32.CaretHidden(e.hTerWnd)
                || e.HilightType != (int)HilightEnums.HILIGHT_NORMAL || e.WheelShowing || e.InPrintPreview || !e.UseWin
                || e.TerGr == null || !e.IsHandleCreated || line < 0 || line >= e.TotalLines)
                return true;
            // In page mode the line must be in a painted frame. True is returned whether or not
            // the bar is drawn.
            if (e.TerArg.PageMode && GetFrame(line) < 0)
                return true;

            height = GetRowHeight(line);
            GetLineSpacing(line, height, out before, out after, true);
            x = ColToUnits(col, line, 0);
            y = LineToUnits(line) + before;
            // At least one pixel high.
            rc = new Rectangle(x, y, e.CaretWidth, Math.Max(height, 1));
            // Nothing is drawn when the bar lies wholly outside the area in view.
            if (rc.Bottom <= e.TerWinOrgY || rc.Top >= e.TerWinOrgY + e.TerWinHeight
                || rc.Right <= e.TerWinOrgX || rc.Left >= e.TerWinOrgX + e.TerWinWidth)
                return true;

            // White on a dark page, black on a light one.
            using (SolidBrush brush = new SolidBrush(PageColor().GetBrightness() < 0.5f ? Color.White : Color.Black))
                e.TerGr.FillRectangle(brush, rc);
            e.CaretRect = rc;
            e.CaretShown = true;
            // The paint the bar was drawn in, for the erase above.
            e.CaretPaintId = e.PaintId;
            return true;
        }

        /*****************************************************************************
            TerSetCursorShape:
            Set the mouse cursor for a window point.
        ******************************************************************************/
        internal bool TerSetCursorShape(int lParam, bool set)
        {
            int mx, my;
            Point pt;
            Cursor cur;

            if (!e.IsHandleCreated)
                return false;

            // While the wheel is showing, its cursor wins.
            if (e.WheelShowing && e.WheelCur != null)
                cur = e.WheelCur;
            else
            {
                // the point of the message, else where the mouse is now
                if (lParam != 0)
                {
                    // A message point, cast to short to keep negative values. Only then can the
                    // hand show, read from MouseLine and MouseCol, so TerMousePos must have run
                    // for this point.
                    mx = (short)LOWORD(lParam);
                    my = (short)HIWORD(lParam);
                }
                else
                {
                    // No point given: where the mouse is now, in client coordinates.
                    pt = e.PointToClient(Cursor.Position);
                    mx = pt.X;
                    my = pt.Y;
                }

                // text: an I-beam, a hand over a link; elsewhere the arrow
                if (!e.InTextArea(mx, my))
                    cur = Cursors.Default;
                else if (lParam != 0 && e.MouseOverShoot == ' ' && LinkTarget(e.MouseLine, e.MouseCol) != null)
                    cur = Cursors.Hand;
                else
                    cur = Cursors.IBeam;
            }
            // Forced when asked; otherwise set only on a change.
            if (set || e.Cursor != cur)
                e.Cursor = cur;
            return true;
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
            int total, shown, pos, thumb;
            ScrollBar bar;

            // No window, or print preview: nothing set, still true.
            if (!e.IsHandleCreated || e.InPrintPreview)
                return true;
            e.PagesShowing = e.TerArg.PageMode && e.TotalPages > 0;

            // vertical: 0..1000 as VerThumbPos reads it; lines in normal mode, pixels in page mode
            if (e.TerArg.ShowVerBar)
            {
                if (e.TerArg.PageMode)
                {
                    total = SumPageScrHeight(0, e.TotalPages);
                    shown = e.TerWinHeight;
                    pos = e.TerWinOrgY;
                }
                else
                {
                    total = e.TotalLines;
                    shown = Math.Max(e.WinHeight, 1);
                    pos = e.BeginLine;
                }
                // The share shown on the 1000 scale: 50 lines of 200 give 250; everything shown
                // gives 1000.
                thumb = (total > shown && total > 0) ? MulDiv(1000, shown, total) : 1000;
                // At least MinThumbHt, at most the whole bar.
                thumb = Math.Min(Math.Max(thumb, e.MinThumbHt), 1000);
                e.VerThumbSize = thumb;
                // Everything fits: position 0 and the bar disabled.
                if (thumb >= 1000)
                    e.VerScrollPos = 0;
                else if (e.TerArg.PageMode)
                    e.VerScrollPos = MulDiv(pos, 1000 - thumb, Math.Max(total - shown, 1));
                else
                    e.VerScrollPos = MulDiv(pos, 1000 - thumb, Math.Max(total, 1));
                e.VerScrollPos = Math.Min(Math.Max(e.VerScrollPos, 0), 1000 - thumb);

                bar = e.TerScrollBar(true);
                bar.Enabled = thumb < 1000;
                SetScrollBar(bar, thumb, e.VerScrollPos);
                ShowScrollBar(true, true);
            }
            else
                ShowScrollBar(true, false);

            // horizontal: 0..1000 over the width of the text
            if (e.TerArg.ShowHorBar)
            {
                total = HorScrollRange(out thumb);
                // The origin over the scrollable width, as in page mode above.
                pos = (thumb >= 1000) ? 0 : MulDiv(e.TerWinOrgX, 1000 - thumb, Math.Max(total - e.TerWinWidth, 1));
                bar = e.TerScrollBar(false);
                bar.Enabled = thumb < 1000;
                SetScrollBar(bar, thumb, pos);
                ShowScrollBar(false, true);
            }
            else
                ShowScrollBar(false, false);

            return true;
        }

        /*****************************************************************************
            HorScrollRange:
            The width the horizontal scroll bar spans (the text, at least to the right edge
            of the window) and its thumb on the 0..1000 scale.
        ******************************************************************************/
        int HorScrollRange(out int thumb)
        {
            // Normal mode spans only to the window's right edge, so the thumb fills the bar until
            // the view is scrolled right.
            int total = e.TerArg.PageMode ? PageTextWidth() : e.TerWinOrgX + e.TerWinWidth;

            // Never less than the right edge in view, so a view past the text stays reachable.
            total = Math.Max(total, e.TerWinOrgX + e.TerWinWidth);
            // A page 2000 wide in a window 500 wide gives 250.
            thumb = (total > e.TerWinWidth && total > 0) ? MulDiv(1000, e.TerWinWidth, total) : 1000;
            thumb = Math.Min(Math.Max(thumb, e.MinThumbHt), 1000);
            return total;
        }

        /*****************************************************************************
            SetScrollBar:
            Set a scroll bar's thumb size and position on the 0..1000 scale.
        ******************************************************************************/
        internal void SetScrollBar(ScrollBar bar, int thumb, int pos)
        {
            // Kept between 1 and 1000.
            thumb = Math.Min(Math.Max(thumb, 1), 1000);
            bar.Minimum = 0;
            // Maximum 999 with LargeChange thumb: the highest value a user can reach is 1000 -
            // thumb, the bound Value is clamped to below.
            bar.Maximum = 999;
            bar.LargeChange = thumb;
            // An arrow moves a tenth of the thumb, at least 1.
            bar.SmallChange = Math.Max(thumb / 10, 1);
            bar.Value = Math.Min(Math.Max(pos, 0), 1000 - thumb);
        }

        /*****************************************************************************
            ShowScrollBar:
            Show or hide the vertical or horizontal scroll bar; the text area changes
            with it, so the window is painted again at its new size.
        ******************************************************************************/
        internal void ShowScrollBar(bool vertical, bool show)
        {
            // No change: nothing set, no repaint.
            if ((vertical ? e.VerBarOn : e.HorBarOn) == show)
                return;
            if (vertical)
                e.VerBarOn = show;
            else
                e.HorBarOn = show;
            e.TerScrollBar(vertical).Visible = show;
            e.Invalidate();
        }

        /*****************************************************************************
            EnableVScrollBar:
            Show or hide the vertical scroll bar.
        ******************************************************************************/
        internal bool EnableVScrollBar(bool enable)
        {
            e.TerArg.ShowVerBar = enable;
            // SetScrollBars shows the bar as it sets it.
            if (enable)
                return SetScrollBars();
            // Turning off touches only the vertical bar.
            ShowScrollBar(true, false);
            return true;
        }

        /*****************************************************************************
            HorScrollCheck:
            Scroll across to keep the caret in view.
        ******************************************************************************/
        internal bool HorScrollCheck()
        {
            int x, width, OrgX;

            // only for a caret placed in the text, on a line shown in a frame
            if (!e.CaretEngaged || e.CurLine < 0 || e.CurLine >= e.TotalLines || e.TerWinWidth <= 0
                || GetFrame(e.CurLine) < 0)
                return true;

            x = ColToUnits(e.CurCol, e.CurLine, 0);
            width = e.TerWinWidth;
            OrgX = e.TerWinOrgX;
            // Left of view: the caret ends a quarter window in (width 400, x 100: origin 0). Right
            // of view, its width counted: three quarters in (x 1000: origin 700).
            if (x < OrgX)
                OrgX = Math.Max(x - width / 4, 0);
            else if (x + e.CaretWidth >= OrgX + width)
                OrgX = x - (3 * width) / 4;
            // The right-hand case goes below 0 when x is under three quarters of a window.
            if (OrgX < 0)
                OrgX = 0;

            if (OrgX != e.TerWinOrgX)
            {
                e.TerWinOrgX = OrgX;
                // The origin is applied; the paint is only flagged.
                e.draw.SetTerWindowOrg();
                e.PaintFlag = PAINT_NON_SPECIAL;
            }
            return true;
        }

        /*****************************************************************************
            ScrollText:
            Scroll the text while the mouse drags outside the window.
        ******************************************************************************/
        internal bool ScrollText()
        {
            int x, line, step, max;

            dm("ScrollText");

            if (e.TotalLines <= 0)
                return false;
            // The drag point's x in the document, kept inside the columns in view.
            x = ((short)LOWORD(e.HilightLParam)) - e.TerWinRect.left + e.TerWinOrgX;
            x = Math.Min(Math.Max(x, e.TerWinOrgX), e.TerWinOrgX + Math.Max(e.TerWinWidth - 1, 0));
            line = e.MouseLine;

            switch (e.MouseOverShoot)
            {
                case 'T':
                case 'B':
                    if (e.TerArg.PageMode)
                    {
                        // a line's height up or down; the caret goes to the line at that edge
                        step = Math.Max(e.TerTextMet.tmHeight + e.TerTextMet.tmExternalLeading, 1);
                        max = Math.Max(SumPageScrHeight(0, e.TotalPages) - e.TerWinHeight, 0);
                        // Limited to what is left: at origin 5, going up by 16 steps -5; at either
                        // end the step is 0 and nothing moves.
                        step = (e.MouseOverShoot == 'B') ? Math.Min(step, max - e.TerWinOrgY) : -Math.Min(step, e.TerWinOrgY);
                        if (step != 0)
                        {
                            e.TerWinOrgY += step;
                            e.draw.SetTerWindowOrg();
                        }
                        // The caret goes to the line at the edge scrolled to.
                        line = UnitsToLine(x, (e.MouseOverShoot == 'B') ? e.TerWinOrgY + e.TerWinHeight - 1 : e.TerWinOrgY);
                    }
                    else if (e.MouseOverShoot == 'B')
                    {
                        // the line below the last one in view comes in
                        line = Math.Min(Math.Max(e.frame[0].ScrLastLine, e.BeginLine) + 1, e.TotalLines - 1);
                        // Lines that take no room are passed over.
                        while (line < e.TotalLines - 1 && NonPageRowHeight(line) == 0)
                            line++;
                        if (line >= e.BeginLine + Math.Max(e.WinHeight, 1))
                            e.BeginLine = Math.Min(line - Math.Max(e.WinHeight, 1) + 1, e.TotalLines - 1);
                    }
                    else
                    {
                        // the line above the first one in view comes in
                        line = Math.Max(e.BeginLine - 1, 0);
                        while (line > 0 && NonPageRowHeight(line) == 0)
                            line--;
                        e.BeginLine = line;
                    }
                    e.CurLine = line;
                    e.CurCol = PointCol(line, x);
                    break;

                case 'L':
                    e.CurLine = line;
                    // One column left of the mouse column, not below 0.
                    e.CurCol = Math.Max(e.MouseCol - 1, 0);
                    break;

                case 'R':
                    e.CurLine = line;
                    // One column right, kept before the line's end mark.
                    e.CurCol = Math.Min(e.MouseCol + 1, Math.Max(e.text[line].len - 1, 0));
                    break;

                default:
                    // Inside the window: nothing moves.
                    return true;
            }
            // CurRow follows in both modes.
            e.CurRow = e.CurLine - e.BeginLine;
            return true;
        }

        /*****************************************************************************
            PgmPageVert:
            Move to a page for a position of the scroll thumb in page mode.
        ******************************************************************************/
        internal bool PgmPageVert(int pos)
        {
            // The thumb's travel on the 1000 scale.
            int range = 1000 - e.VerThumbSize, total;

            dm("PgmPageVert");

            // the thumb's place over the height of all pages, as DrawPageBox counts it
            total = SumPageScrHeight(0, e.TotalPages) - e.TerWinHeight;
            // A thumb filling the bar, or pages no taller than the window: the top.
            if (range <= 0 || total <= 0)
                return SetPageOrgY(0);
            // The inverse of the page-mode position in SetScrollBars: 4000 scrollable pixels,
            // range 800, pos 400 give origin 2000.
            return SetPageOrgY(MulDiv(total, Math.Min(Math.Max(pos, 0), range), range));
        }

        /*****************************************************************************
            SetPageOrgY:
            Page mode: show the pages from a height of the document (pixels, kept
            between the top and the bottom of the last page) and paint; the caret
            stays where it is, so the view no longer follows it.
        ******************************************************************************/
        internal bool SetPageOrgY(int y)
        {
            int max = Math.Max(SumPageScrHeight(0, e.TotalPages) - e.TerWinHeight, 0);

            // Max is 0 when the pages fit the window.
            y = Math.Min(Math.Max(y, 0), max);
            DisengageCaret();
            if (y != e.TerWinOrgY)
            {
                e.TerWinOrgY = y;
                e.draw.SetTerWindowOrg();
            }
            // Painted even when the origin does not change.
            e.PaintFlag = PAINT_NON_SPECIAL;
            PaintTer();
            return true;
        }

        /*****************************************************************************
            VerScrollLines:
            Scroll the text a number of lines down (count > 0) or up: normal mode from
            e.BeginLine, the caret kept in view; page mode by the height of a line.
        ******************************************************************************/
        internal bool VerScrollLines(int count)
        {
            int line, n, step;

            // No text, or a count of 0: false.
            if (e.TotalLines <= 0 || count == 0)
                return false;

            if (e.TerArg.PageMode)
            {
                step = Math.Max(e.TerTextMet.tmHeight + e.TerTextMet.tmExternalLeading, 1);
                // Count line heights: -3 lines of 16 pixels is 48 pixels up.
                return SetPageOrgY(e.TerWinOrgY + count * step);
            }

            // normal mode: the first line in view, over lines that take no room
            line = e.BeginLine;
            for (n = 0; n < Math.Abs(count); n++)
            {
                // Checked before the first step only: scrolling down stops when the last line is
                // already in view.
                if (count > 0 && e.frame[0].ScrLastLine >= e.TotalLines - 1 && n == 0)
                    break;                              // the last line is in view already
                // Each step lands on the next line that takes room, stopping at the first or last
                // line.
                do
                {
                    line += (count > 0) ? 1 : -1;
                }
                while (line > 0 && line < e.TotalLines - 1 && NonPageRowHeight(line) == 0);
                // At either end no more steps are taken.
                if (line <= 0 || line >= e.TotalLines - 1)
                    break;
            }
            line = Math.Min(Math.Max(line, 0), e.TotalLines - 1);
            if (line == e.BeginLine)
                return true;

            e.BeginLine = line;
            // The caret is kept in view: moved to the first or last row, column 0, when it falls
            // outside.
            if (e.CurLine < e.BeginLine)
            {
                e.CurLine = e.BeginLine;
                e.CurCol = 0;
            }
            else if (e.CurLine >= e.BeginLine + Math.Max(e.WinHeight, 1))
            {
                e.CurLine = Math.Min(e.BeginLine + Math.Max(e.WinHeight, 1) - 1, e.TotalLines - 1);
                e.CurCol = 0;
            }
            e.CurRow = e.CurLine - e.BeginLine;
            e.PaintFlag = PAINT_NON_SPECIAL;
            PaintTer();
            return true;
        }

        /*****************************************************************************
            VerScrollPage:
            Scroll the text a window down (dir > 0) or up.
        ******************************************************************************/
        internal bool VerScrollPage(int dir)
        {
            int step;

            if (e.TerArg.PageMode)
            {
                step = Math.Max(e.TerTextMet.tmHeight + e.TerTextMet.tmExternalLeading, 1);
                // A window less one line height, at least one line: 600 pixels with lines of 16
                // move 584.
                return SetPageOrgY(e.TerWinOrgY + dir * Math.Max(e.TerWinHeight - step, step));
            }
            // One line stays in view; at least one line moves.
            return VerScrollLines(dir * Math.Max(e.WinHeight - 1, 1));
        }

        /*****************************************************************************
            HorScrollTo:
            The horizontal scroll bar moved: the text area's left edge follows it
            (the arrows by an average character, the bar by most of a window, the
            thumb to its place over the width of the text).
        ******************************************************************************/
        internal bool HorScrollTo(ScrollEventType type, int pos)
        {
            // An arrow moves an average character width, at least 1.
            int x = e.TerWinOrgX, total, thumb, step = Math.Max(e.TerTextMet.tmAveCharWidth, 1);

            total = HorScrollRange(out thumb);
            switch (type)
            {
                case ScrollEventType.SmallDecrement:
                    x -= step;
                    break;
                case ScrollEventType.SmallIncrement:
                    x += step;
                    break;
                case ScrollEventType.LargeDecrement:
                    // Three quarters of a window per click on the bar.
                    x -= (3 * e.TerWinWidth) / 4;
                    break;
                case ScrollEventType.LargeIncrement:
                    x += (3 * e.TerWinWidth) / 4;
                    break;
                case ScrollEventType.ThumbTrack:
                case ScrollEventType.ThumbPosition:
                    // The inverse of SetScrollBars: total 2000, window 500, thumb 250, pos 375
                    // give 375 * 1500 / 750 = 750.
                    x = (thumb < 1000) ? MulDiv(pos, total - e.TerWinWidth, 1000 - thumb) : 0;
                    break;
                case ScrollEventType.First:
                    x = 0;
                    break;
                case ScrollEventType.Last:
                    // The text's right edge at the window's right edge.
                    x = total - e.TerWinWidth;
                    break;
                default:
                    // Other events change nothing, and the caret stays engaged.
                    return true;
            }
            // Kept between 0 and the width beyond the window.
            x = Math.Min(Math.Max(x, 0), Math.Max(total - e.TerWinWidth, 0));

            // the caret stays where it is: the view no longer follows it
            DisengageCaret();
            if (x != e.TerWinOrgX)
            {
                e.TerWinOrgX = x;
                e.draw.SetTerWindowOrg();
                e.PaintFlag = PAINT_NON_SPECIAL;
                PaintTer();
            }
            return true;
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
            int font, rev;
            bool deleted;
            tc.StrTime time;
            string name;

            comment = "";
            // Hidden tracking marks, or a position off the text: empty comment, false.
            if (!e.ShowTrackMarks || line < 0 || line >= e.TotalLines || col < 0 || col >= e.text[line].len)
                return false;

            font = GetCurCfmt(line, col);
            if (font < 0 || font >= e.TotalFonts)
                return false;
            // A deletion wins over an insertion on the same character.
            deleted = e.TerFont[font].DelRev > 0;
            rev = deleted ? e.TerFont[font].DelRev : e.TerFont[font].InsRev;
            if (rev <= 0)
                return false;

            // who (the reviewer), then what and when
            name = (rev < e.TotalReviewers && rev < e.reviewer.Length) ? e.reviewer[rev].name : null;
            if (string.IsNullOrEmpty(name))
                name = "?";
            time = deleted ? e.TerFont[font].DelTime : e.TerFont[font].InsTime;
            comment = name + "\n" + (deleted ? "Deleted" : "Inserted");
            // A MinValue time is left out; otherwise the short date and time of the current
            // culture.
            if (time != null && time.time != DateTime.MinValue)
                comment += ": " + time.time.ToString("g");
            return true;
        }

        /*****************************************************************************
            InvokeTextLink:
            The link at a line and column (followed when 'run': a bookmark in the document, or a
            web or mail address); false when there is none or it is not followed.
        ******************************************************************************/
        internal bool InvokeTextLink(bool run, int line, int col)
        {
            string target = LinkTarget(line, col);
            Uri uri;
            int tag;

            if (target == null)
                return false;

            if (!run)
            {
                // the tip that MouseStopAction shows: the target, then how to follow it
                if (e.LinkHint == null)
                    e.LinkHint = e.MsgString[221] ?? "";
                // The hint is read once into LinkHint, as message 221 is overwritten here on each
                // call; each tip is one target plus the hint, or the target alone.
                e.MsgString[221] = (e.LinkHint.Length > 0) ? target + "\n" + e.LinkHint : target;
                return true;
            }

            // a place in this document ("#name"): the caret goes to the bookmark of that name
            if (target.StartsWith("#", StringComparison.Ordinal))
            {
                // Every character's tag chain is searched; the first match in text order wins.
                for (line = 0; line < e.TotalLines; line++)
                {
                    for (col = 0; e.text[line].ctid != null && col < e.text[line].len; col++)
                    {
                        for (tag = e.text[line].ctid[col]; tag > 0 && tag < e.CharTag.Length; tag = e.CharTag[tag].next)
                        {
                            // Type 1 tags whose name strcmpi matches the text after '#'.
                            if (e.CharTag[tag].InUse && e.CharTag[tag].type == 1 && strcmpi(e.CharTag[tag].name ?? "", target.Substring(1)) == 0)
                            {
                                // TerPosLine counts from 1 and sets column 0, so the column is set
                                // after it.
                                TerPosLine(line + 1);
                                e.CurCol = col;
                                return PaintTer();
                            }
                        }
                    }
                }
                // No such bookmark: false, caret unchanged.
                return false;
            }

            // follow it: a web or mail address, with the program the system opens such
            // addresses with; a file or program that the document names is not run
            if (!Uri.TryCreate(target, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp
                && uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeMailto))
                return false;
            try
            {
                System.Diagnostics.Process.Start(uri.AbsoluteUri);
            }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception || ex is InvalidOperationException
                || ex is System.IO.FileNotFoundException)
            {
                // A failure to start is reported, and PrintError's result returned.
                return PrintError(0, ex.Message);
            }
            return true;
        }

        /*****************************************************************************
            LinkTarget:
            The target of the hyperlink field at a line and column (its URL or file,
            "#name" for a place in the document); null when there is no link there.
        ******************************************************************************/
        internal string LinkTarget(int line, int col)
        {
            int font, i;
            string code, target, mark = null;

            if (line < 0 || line >= e.TotalLines || col < 0 || col >= e.text[line].len)
                return null;
            font = GetCurCfmt(line, col);
            // FIELD_HLINK marks the character's format as a hyperlink field.
            if (font < 0 || font >= e.TotalFonts || e.TerFont[font].FieldId != FIELD_HLINK)
                return null;

            // HYPERLINK ["]target["] [\l "bookmark"] [\o "tip"] ...
            code = (e.TerFont[font].FieldCode ?? "").Trim();
            if (code.StartsWith("HYPERLINK", StringComparison.OrdinalIgnoreCase))
                code = code.Substring(9).Trim();
            i = code.IndexOf("\\l", StringComparison.Ordinal);
            if (i >= 0)
            {
                // The bookmark is the quoted text after \l; the target is what comes before it.
                mark = ExtractQuotedText(code.Substring(i + 2)).Trim();
                code = code.Substring(0, i).Trim();
            }
            if (code.StartsWith("\"", StringComparison.Ordinal))
                target = ExtractQuotedText(code);
            else
            {
                i = code.IndexOf(' ');
                // Unquoted: up to the first space, where switches follow.
                target = (i >= 0) ? code.Substring(0, i) : code;
            }
            if (target.IndexOf('\\') >= 0)
                StripSlashes(target, out target);
            target = target.Trim();
            if (!string.IsNullOrEmpty(mark))
                target += "#" + mark;
            // An empty target is no link.
            return (target.Length > 0) ? target : null;
        }
    }
}
