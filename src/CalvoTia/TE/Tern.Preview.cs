using System.Windows.Forms;

namespace CalvoTia.TE
{
    /// Print preview: entering and leaving it.
    public partial class Tern : UserControl
    {
        /*****************************************************************************
            TerPrintPreview:
            Enter (true) or leave (false) print preview. Entering shows the preview
            toolbar and one page, the page of the caret; leaving removes the toolbar
            and shows the document as before.
        ******************************************************************************/
        public bool TerPrintPreview(bool enter)
        {
            if (enter == InPrintPreview)
                return true;

            if (enter)
            {
                TotalPreviewPages = 1;
                CurPreviewPage = draw.GetCurPage(CurLine);
                PvTlb = new PvTlbControl(this);
                ToolBarHeight = PvTlb.PvPages.Bottom + PvTlb.PvPages.Top;  // the button, as much room below as above
                Controls.Add(PvTlb);
                InPrintPreview = true;
            }
            else
            {
                InPrintPreview = false;
                Controls.Remove(PvTlb);
                PvTlb.Dispose();
                PvTlb = null;
                ToolBarHeight = 0;
            }

            return TerRepaint(true);
        }
    }
}
