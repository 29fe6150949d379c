using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalvoTia.TE
{
    /// Printing and print preview of the editor (the object behind e.prt).
    internal partial class CPrint : COp
    {
        internal CPrint(Tern Tern) : base(Tern)
        {
        }

        /*****************************************************************************
            PvTlbPvPagesClick:
            The preview toolbar's button: switch between one and two pages, the
            button naming the other choice, and show them.
        ******************************************************************************/
        internal void PvTlbPvPagesClick(object sender, EventArgs args)
        {
            dm("PvTlbPvPagesClick");

            e.TotalPreviewPages = (e.TotalPreviewPages == 1) ? 2 : 1;
            if (e.PvTlb != null)
                e.PvTlb.PvPages.Text = (e.TotalPreviewPages == 1) ? "Two Page" : "One Page";
            e.TerRepaint(false);
        }
    }
}
