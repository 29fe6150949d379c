using System;
using System.Drawing;

namespace CalvoTia.TE
{
    /// Print preview.
    internal partial class COp
    {
        /*****************************************************************************
            PaintPrintPreview:
            Paint the preview pages with their margins and lines.
        ******************************************************************************/
        internal bool PaintPrintPreview()
        {
            throw new NotImplementedException("#7");
        }

        /*****************************************************************************
            PrintOneLine:
            Print one wrapped line of text.
        ******************************************************************************/
        internal bool PrintOneLine(int line, Graphics gr, int x, int y, char[] text, ushort[] cfmt, int count, int height, int BaseHeight, ushort[] ctid, int pfmt, int FirstCol, int LastCol, int width, int frame, int LeftMarg, int PageX, ushort[] widths, bool last, int flags, int flags2)
        {
            throw new NotImplementedException("#7");
        }

        /*****************************************************************************
            PreviewPageVert:
            Move to a preview page for a position of the scroll thumb.
        ******************************************************************************/
        internal bool PreviewPageVert(int pos)
        {
            throw new NotImplementedException("#7");
        }
    }
}
