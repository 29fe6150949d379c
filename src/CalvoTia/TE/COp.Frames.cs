using System;
using System.Drawing;

namespace CalvoTia.TE
{
    /// Frames: the painted frames of the view and the paragraph frames, rotation and right-to-left mirroring.
    internal partial class COp
    {
        //---------------------------------------------------------------------------
        // Paragraph frames
        //---------------------------------------------------------------------------

        /*****************************************************************************
            GetParaFrameSlot:
            A free slot in the paragraph-frame table (from 1; fid 0 is "no frame"), reset to an
            unused frame; the table grows when full. Less than 0 when none can be had.
        ******************************************************************************/
        internal int GetParaFrameSlot()
        {
            int fid, size, i;

            for (fid = 1; fid < e.TotalParaFrames; fid++)
            {
                if (!e.ParaFrame[fid].InUse)
                    break;
            }

            if (fid == e.TotalParaFrames)
            {
                if (e.TotalParaFrames >= e.ParaFrame.Length)
                {
                    size = e.TotalParaFrames + e.TotalParaFrames / 2 + 10;
                    e.ParaFrame = ReAlloc(e.ParaFrame, size);
                    for (i = 0; i < size; i++)
                    {
                        if (e.ParaFrame[i] == null)
                            e.ParaFrame[i] = new tc.StrParaFrame();
                    }
                }
                e.TotalParaFrames++;
            }

            e.ParaFrame[fid] = new tc.StrParaFrame();
            return fid;
        }

        /*****************************************************************************
            LinePointsToRect:
            Set a line object's frame rectangle (x, ParaY, width, height in twips) from the line's
            two end points, and its direction: LINE_DOWNHAND when it falls to the right (or is
            level or upright), LINE_UPHAND when it rises to the right.
        ******************************************************************************/
        internal bool LinePointsToRect(int fid, int left, int top, int right, int bottom)
        {
            if (fid <= 0 || fid >= e.TotalParaFrames)
                return false;

            e.ParaFrame[fid].x = Math.Min(left, right);
            e.ParaFrame[fid].ParaY = Math.Min(top, bottom);
            e.ParaFrame[fid].width = Math.Abs(right - left);
            e.ParaFrame[fid].height = Math.Abs(bottom - top);

            if ((right - left < 0) != (bottom - top < 0) && right != left && bottom != top)
                e.ParaFrame[fid].LineType = tc.LINE_UPHAND;
            else
                e.ParaFrame[fid].LineType = tc.LINE_DOWNHAND;

            return true;
        }

        //---------------------------------------------------------------------------
        // Painted frames
        //---------------------------------------------------------------------------

        /*****************************************************************************
            RefreshFrames:
            Build e.frame[] for the page or pages in view (full is false while scrolling or paging).
        ******************************************************************************/
        internal bool RefreshFrames(bool full)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            GetFrame:
            The painted frame that holds a line; -1 when none.
        ******************************************************************************/
        internal int GetFrame(int line)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            GetFrameSpace:
            The space a paragraph frame takes out of a rectangle of text.
        ******************************************************************************/
        internal bool GetFrameSpace(int frame, RECT rect, out int left, out int right, out int count)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            GetLinePoints:
            The end points of a line object's frame.
        ******************************************************************************/
        internal bool GetLinePoints(int frame, out int x1, out int y1, out int x2, out int y2)
        {
            throw new NotImplementedException("#5");
        }

        //---------------------------------------------------------------------------
        // Rotation and right-to-left
        //---------------------------------------------------------------------------

        /*****************************************************************************
            FrameRotateX:
            The x of a point in a rotated-text frame.
        ******************************************************************************/
        internal int FrameRotateX(int x, int y, int frame)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            FrameRotateY:
            The y of a point in a rotated-text frame.
        ******************************************************************************/
        internal int FrameRotateY(int x, int y, int frame)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            FrameRotateRect:
            A rectangle in a rotated-text frame.
        ******************************************************************************/
        internal bool FrameRotateRect(ref RECT rect, int frame)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            FrameRotateDC:
            Set a Graphics up to draw rotated text in a frame.
        ******************************************************************************/
        internal bool FrameRotateDC(Graphics gr, int frame)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            FrameNoRotateDC:
            Undo FrameRotateDC.
        ******************************************************************************/
        internal bool FrameNoRotateDC(Graphics gr)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            RtlX:
            The x of a run mirrored in a right-to-left frame (and segment).
        ******************************************************************************/
        internal int RtlX(int x, int width, int frame, tc.StrLineSeg seg)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            RtlX:
            The x of a run mirrored in a right-to-left frame (RtlX without a segment).
        ******************************************************************************/
        internal int RtlX(int x, int width, int frame)
        {
            return RtlX(x, width, frame, default(tc.StrLineSeg));
        }

        /*****************************************************************************
            RtlRect:
            A rectangle mirrored in a right-to-left frame and segment.
        ******************************************************************************/
        internal bool RtlRect(ref RECT rect, int frame, tc.StrLineSeg seg)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            GetLineSeg2:
            The left-to-right and right-to-left segments of a line of text.
        ******************************************************************************/
        internal tc.StrLineSeg[] GetLineSeg2(int line, ushort[] widths, out int count, int len, int x, char[] text, ushort[] cfmt)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            GetCharSeg:
            The segment that holds a column.
        ******************************************************************************/
        internal int GetCharSeg(int line, int col, int TotalSegs, tc.StrLineSeg[] segs)
        {
            throw new NotImplementedException("#5");
        }
    }
}
