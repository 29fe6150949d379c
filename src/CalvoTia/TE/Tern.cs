using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalvoTia.TE
{
    /// <summary>TE Edit Control: a rich-text edit control that reads RTF and paints it.</summary>
    public partial class Tern : UserControl
    {
        // The op objects that do the editor's work.
        internal CDraw draw;
        internal CRtfr rtf;
        internal CPrint prt;
        internal CTrack trk;

        /*****************************************************************************
            Tern:
            Create the control: its state and its op objects.
        ******************************************************************************/
        public Tern()
        {
            InitTerState();

            draw = new CDraw(this);
            rtf = new CRtfr(this);
            prt = new CPrint(this);
            trk = new CTrack(this);

            InitTer.AddEditor(this);
        }

        /*****************************************************************************
            Dispose:
            Release the control; InitTer forgets it.
        ******************************************************************************/
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                InitTer.RemoveEditor(this);

            base.Dispose(disposing);
        }

        //---------------------------------------------------------------------------
        // Public API: forwarders to the op objects.
        //---------------------------------------------------------------------------

        /*****************************************************************************
            TerInsertRtfFile:
            Read an RTF file into the document at a line and column.
        ******************************************************************************/
        public bool TerInsertRtfFile(string FileName, int line, int col, bool repaint)
        {
            return rtf.TerInsertRtfFile(FileName, line, col, repaint);
        }

        /*****************************************************************************
            InsertRtfBuf:
            Insert RTF text from a string at a line and column.
        ******************************************************************************/
        public bool InsertRtfBuf(string buf, int line, int col, bool repaint)
        {
            return rtf.InsertRtfBuf(buf, buf.Length, line, col, repaint);
        }

        /*****************************************************************************
            TerRepaint:
            Repaint the window, with its border, ruler and toolbars when asked.
        ******************************************************************************/
        public bool TerRepaint(bool ClearBackground)
        {
            return draw.TerRepaint(ClearBackground);
        }

        /*****************************************************************************
            TerQuickRepaint:
            Repaint the text area now.
        ******************************************************************************/
        public bool TerQuickRepaint()
        {
            return draw.TerQuickRepaint();
        }

        /*****************************************************************************
            TerGetSelection:
            The selected range; false when nothing is selected.
        ******************************************************************************/
        public bool TerGetSelection(out int BegLine, out int BegCol, out int EndLine, out int EndCol)
        {
            return draw.TerGetSelection(out BegLine, out BegCol, out EndLine, out EndCol);
        }

        /*****************************************************************************
            SelectTerText:
            Select a range (a negative column makes its line an absolute position).
        ******************************************************************************/
        public bool SelectTerText(int FirstLine, int FirstCol, int LastLine, int LastCol, bool repaint)
        {
            return draw.SelectTerText(FirstLine, FirstCol, LastLine, LastCol, repaint);
        }

        /*****************************************************************************
            DeselectTerText:
            Drop the selection.
        ******************************************************************************/
        public bool DeselectTerText(bool repaint)
        {
            return draw.DeselectTerText(repaint);
        }

        //---------------------------------------------------------------------------
        // Editor methods the op classes call as e.X.
        //---------------------------------------------------------------------------

        /*****************************************************************************
            TerCreateControl:
            Create the window of the control if it does not exist yet.
        ******************************************************************************/
        internal bool TerCreateControl()
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            TerFileToMem:
            Read a file into a character array; null when it cannot be read.
        ******************************************************************************/
        internal char[] TerFileToMem(string FileName, out int FileLen)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            TerRepaginate:
            Lay out the pages of the document again.
        ******************************************************************************/
        internal bool TerRepaginate(bool repaint)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            SetTerCharStyle:
            Set or clear a character style bit of the input font.
        ******************************************************************************/
        internal bool SetTerCharStyle(int style, bool set, bool repaint)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            TerLocateFieldChar:
            Find the next character of a field from a line and column.
        ******************************************************************************/
        internal bool TerLocateFieldChar(int FieldId, string FieldCode, bool CodeOnly, ref int line, ref int col, bool backward)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            TerEnableTracking:
            Switch change tracking on or off, with the reviewer's name and colours.
        ******************************************************************************/
        internal bool TerEnableTracking(bool enable, string reviewer, bool ShowMarks, int InsStyle, Color InsColor, int DelStyle, Color DelColor)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            SetTerDefaultFont:
            Set the document's default font (font 0).
        ******************************************************************************/
        internal bool SetTerDefaultFont(string TypeFace, int PointSize, int style, Color TextColor, bool repaint)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            TerPictLinkName:
            Set or clear the name of the file a picture is linked to.
        ******************************************************************************/
        internal bool TerPictLinkName(int pict, bool get, ref string LinkName)
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            TerInsertPictureFile:
            Load a picture file into a picture slot; the slot, or 0 or less on failure.
        ******************************************************************************/
        internal int TerInsertPictureFile(string FileName, bool embed, int align, bool repaint)
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            TerSetPictSize:
            Set the display width and height of a picture.
        ******************************************************************************/
        internal bool TerSetPictSize(int pict, int width, int height)
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            FirePostPaint:
            Tell the host that the control has painted.
        ******************************************************************************/
        internal void FirePostPaint(object sender, Graphics gr)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            SendMessageToParent:
            Tell the host about a change (status bar, HTML size).
        ******************************************************************************/
        internal int SendMessageToParent(int msg, int wParam, int lParam, bool post)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            TerPastePicture:
            Put a bitmap into a picture slot; the slot, or 0 on failure.
        ******************************************************************************/
        internal int TerPastePicture(string name, Bitmap bm, int line, int col, bool repaint)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            TerSetBkPictId:
            Make a picture slot the background picture.
        ******************************************************************************/
        internal bool TerSetBkPictId(int pict, int flags, bool repaint)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            TerAdjustHtmlTable:
            Fit the HTML tables to the window width.
        ******************************************************************************/
        internal bool TerAdjustHtmlTable()
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            InDesignMode:
            True while the control sits in a forms designer.
        ******************************************************************************/
        internal bool InDesignMode()
        {
            return DesignMode;
        }

        /*****************************************************************************
            TerSetFlags:
            Set or clear bits of TerFlags; returns the new flags.
        ******************************************************************************/
        internal int TerSetFlags(bool set, int flags)
        {
            if (set)
                TerFlags |= flags;
            else
                TerFlags &= ~flags;

            return TerFlags;
        }
    }
}
