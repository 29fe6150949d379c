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
            The preview toolbar's button: switch between one and two pages.
        ******************************************************************************/
        internal void PvTlbPvPagesClick(object sender, EventArgs args)
        {
            throw new NotImplementedException("#7");
        }
    }
}
