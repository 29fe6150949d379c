using System;
using System.Drawing;

namespace CalvoTia.TE
{
    /// GDI-style drawing helpers on a Graphics (text colour, back colour, back mode, font, text output, primitives) and RECT conversions.
    internal partial class COp
    {
        //---------------------------------------------------------------------------
        // RECT conversions
        //---------------------------------------------------------------------------

        /*****************************************************************************
            SetRect:
            Fill a RECT from its four sides.
        ******************************************************************************/
        internal void SetRect(out RECT rect, int left, int top, int right, int bottom)
        {
            rect.left = left;
            rect.top = top;
            rect.right = right;
            rect.bottom = bottom;
        }

        /*****************************************************************************
            ToRect:
            The RECT of a Rectangle (right and bottom exclusive).
        ******************************************************************************/
        internal RECT ToRect(Rectangle rectangle)
        {
            RECT rect;
            SetRect(out rect, rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom);
            return rect;
        }

        /*****************************************************************************
            ToRectangle:
            The Rectangle of a RECT (right and bottom exclusive).
        ******************************************************************************/
        internal Rectangle ToRectangle(RECT rect)
        {
            return Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom);
        }

        /*****************************************************************************
            FromRect:
            The Rectangle of a RECT (as ToRectangle).
        ******************************************************************************/
        internal Rectangle FromRect(RECT rect)
        {
            return ToRectangle(rect);
        }

        //---------------------------------------------------------------------------
        // Device context state
        //---------------------------------------------------------------------------

        /*****************************************************************************
            SetTextColor:
            Set the text colour of a Graphics; returns the previous one.
        ******************************************************************************/
        internal Color SetTextColor(Graphics gr, Color color)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            SetBkColor:
            Set the back colour of a Graphics (opaque text, ETO_OPAQUE fills); returns the previous one.
        ******************************************************************************/
        internal Color SetBkColor(Graphics gr, Color color)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            SetBkMode:
            Set the back mode of a Graphics (1 transparent, 2 opaque); returns the previous one.
        ******************************************************************************/
        internal int SetBkMode(Graphics gr, int mode)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            OurSetFont:
            Select the font that text output on a Graphics uses; returns the previous one.
        ******************************************************************************/
        internal Font OurSetFont(Graphics gr, Font font)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            GetOpDC:
            The device context of a Graphics held open in e.OpGr[] for GDI drawing.
        ******************************************************************************/
        internal IntPtr GetOpDC(Graphics gr)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            ReleaseOpDC:
            Release the device context that GetOpDC opened for a Graphics.
        ******************************************************************************/
        internal bool ReleaseOpDC(Graphics gr, bool all)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            ReleaseOpDC:
            Release the device context of a Graphics (ReleaseOpDC with all false).
        ******************************************************************************/
        internal bool ReleaseOpDC(Graphics gr)
        {
            return ReleaseOpDC(gr, false);
        }

        /*****************************************************************************
            OpDCIsOpen:
            True while GetOpDC holds a device context of a Graphics.
        ******************************************************************************/
        internal bool OpDCIsOpen(Graphics gr)
        {
            throw new NotImplementedException("#5");
        }

        //---------------------------------------------------------------------------
        // Text output and measurement
        //---------------------------------------------------------------------------

        /*****************************************************************************
            ExtTextOut:
            Draw text with the current font and colours, filling (ETO_OPAQUE) or clipping (ETO_CLIPPED) to a rectangle.
        ******************************************************************************/
        internal int ExtTextOut(Graphics gr, int x, int y, int options, RECT rect, char[] text, int count, int[] dx)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            ExtTextOut:
            Draw text without a rectangle (ExtTextOut with an empty rectangle).
        ******************************************************************************/
        internal int ExtTextOut(Graphics gr, int x, int y, int options, char[] text, int count, int[] dx)
        {
            return ExtTextOut(gr, x, y, options, new RECT(), text, count, dx);
        }

        /*****************************************************************************
            TextOut:
            Draw the first characters of a string with the current font and colours.
        ******************************************************************************/
        internal bool TextOut(Graphics gr, int x, int y, string text, int count)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            TerTextOut:
            Draw a run of document text (or, with no text, erase its rectangle) with the current font, colours and decorations.
        ******************************************************************************/
        internal bool TerTextOut(Graphics gr, int x, int y, RECT rect, char[] text, int count, ushort[] widths, int BaseHeight)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            TerTextOut:
            Draw a run of document text (TerTextOut with base height 0).
        ******************************************************************************/
        internal bool TerTextOut(Graphics gr, int x, int y, RECT rect, char[] text, int count, ushort[] widths)
        {
            return TerTextOut(gr, x, y, rect, text, count, widths, 0);
        }

        /*****************************************************************************
            GetTextExtentPoint:
            The width and height of the first characters of a string in a font.
        ******************************************************************************/
        internal bool GetTextExtentPoint(Graphics gr, Font font, string text, int count, out SIZE size)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            TerTextExtentX:
            The width of the first characters of a string in the selected font.
        ******************************************************************************/
        internal int TerTextExtentX(Graphics gr, string text, int count)
        {
            throw new NotImplementedException("#5");
        }

        //---------------------------------------------------------------------------
        // Drawing primitives
        //---------------------------------------------------------------------------

        /*****************************************************************************
            SetPixel:
            Set one pixel.
        ******************************************************************************/
        internal bool SetPixel(Graphics gr, int x, int y, Color color)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            Polygon:
            Fill a polygon with a colour.
        ******************************************************************************/
        internal bool Polygon(Graphics gr, Color BrushColor, Point[] points)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            Ellipse:
            Draw an ellipse in a rectangle, filled or outlined.
        ******************************************************************************/
        internal bool Ellipse(Graphics gr, bool fill, Color BrushColor, Pen pen, RECT rect)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            FillRect:
            Fill a rectangle with a colour.
        ******************************************************************************/
        internal bool FillRect(Graphics gr, Color BrushColor, ref RECT rect)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            BitBlt:
            Copy a block of a bitmap to a Graphics.
        ******************************************************************************/
        internal bool BitBlt(Graphics gr, int DestX, int DestY, int width, int height, Graphics SrcGr, Bitmap SrcBM, int SrcX, int SrcY, int rop)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            BitBlt:
            Copy a block of a device context (the background picture's) to a Graphics.
        ******************************************************************************/
        internal bool BitBlt(Graphics gr, int DestX, int DestY, int width, int height, IntPtr hSrcDC, int SrcX, int SrcY, int rop)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            DrawHlSegs:
            Draw the hilighted segments of e.HlSeg[].
        ******************************************************************************/
        internal bool DrawHlSegs(Graphics gr)
        {
            throw new NotImplementedException("#5");
        }
    }
}
