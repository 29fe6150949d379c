using System;

namespace CalvoTia.TE
{
    /// The control's layout calls: pagination of the document.
    public partial class Tern
    {
        /*****************************************************************************
            TerRepaginate:
            Lay out the pages of the document again (wrap, then paginate), and repaint when asked.
        ******************************************************************************/
        internal bool TerRepaginate(bool repaint)
        {
            draw.dm("TerRepaginate");

            if (!draw.Repaginate(false, false, 0, true))
                return false;

            if (repaint)
                draw.PaintTer();

            return true;
        }
    }
}
