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

            // the default font with the metrics of the font table; the empty line takes its height
            draw.CreateOneFont(null, 0, true);
            text[0].height = PrtFont[0].height;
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
            Create the window of the control if it does not exist yet, also when the control is not
            on a form (not visible); hTerWnd is its handle.
        ******************************************************************************/
        internal bool TerCreateControl()
        {
            if (!IsHandleCreated)
            {
                CreateControl();
                if (!IsHandleCreated)
                    CreateHandle();
            }

            hTerWnd = Handle;
            return true;
        }

        /*****************************************************************************
            TerFileToMem:
            Read a file into a character array, one character per byte (Latin-1, so that 8-bit bytes
            and \'hh escapes of RTF stay byte values); null when it cannot be read.
        ******************************************************************************/
        internal char[] TerFileToMem(string FileName, out int FileLen)
        {
            byte[] bytes;
            char[] buf;
            int i;

            FileLen = 0;
            try
            {
                bytes = System.IO.File.ReadAllBytes(FileName);
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException
                || ex is ArgumentException || ex is NotSupportedException || ex is System.Security.SecurityException)
            {
                return null;
            }

            buf = new char[bytes.Length];
            for (i = 0; i < bytes.Length; i++)
                buf[i] = (char)bytes[i];

            FileLen = buf.Length;
            return buf;
        }

        /*****************************************************************************
            SetTerCharStyle:
            Set or clear character style bits of the input font (the font of the next typed character:
            e.InputFontId, or the font at the cursor when there is none); the selection is not changed.
        ******************************************************************************/
        internal bool SetTerCharStyle(int style, bool set, bool repaint)
        {
            int font = InputFontId;
            tc.StrFont f;
            int NewStyle;

            if (font < 0 || font >= TotalFonts)
                font = draw.GetCurCfmt(CurLine, CurCol);

            f = TerFont[font];
            NewStyle = set ? (f.style | style) : (f.style & ~style);
            InputFontId = draw.GetNewFont(TerGr, font, f.TypeFace, f.TwipsSize, NewStyle, f.TextColor, f.TextBkColor,
                f.UlineColor, f.FieldId, f.AuxId, 0, f.CharStyId, f.ParaStyId, f.expand, f.TempStyle, f.lang,
                f.FieldCode, f.offset, 0, 0, f.TextAngle);

            if (repaint)
                TerRepaint(false);

            return true;
        }

        /*****************************************************************************
            TerLocateFieldChar:
            Find, from a line and column (that position included), the next character of a field (font FieldId,
            and FieldCode when given); with FirstChar false go on to the last character of that run.
            Searches backward when asked. False, with the position unchanged, when there is none.
        ******************************************************************************/
        internal bool TerLocateFieldChar(int FieldId, string FieldCode, bool FirstChar, ref int line, ref int col, bool backward)
        {
            int l = line, c = col;
            int step = backward ? -1 : 1;

            if (l < 0 || l >= TotalLines)
                return false;
            if (c < 0)
                c = 0;

            // the first matching character in the search direction
            while (!IsFieldChar(l, c, FieldId, FieldCode))
            {
                if (!StepTextPos(ref l, ref c, step))
                    return false;
            }

            // the end of its run (its start when searching backward)
            if (!FirstChar)
            {
                int l2 = l, c2 = c;
                while (StepTextPos(ref l2, ref c2, step) && IsFieldChar(l2, c2, FieldId, FieldCode))
                {
                    l = l2;
                    c = c2;
                }
            }

            line = l;
            col = c;
            return true;
        }

        /*****************************************************************************
            IsFieldChar:
            True when the character at a line and column has a font of this field id (and field code).
        ******************************************************************************/
        private bool IsFieldChar(int line, int col, int FieldId, string FieldCode)
        {
            if (col >= text[line].len)
                return false;

            int font = draw.GetCurCfmt(line, col);
            return TerFont[font].FieldId == FieldId
                && (FieldCode == null || draw.IsSameFieldCode(TerFont[font].FieldCode, FieldCode));
        }

        /*****************************************************************************
            StepTextPos:
            Move a position one character forward (step 1) or backward (step -1); false at the document's end.
        ******************************************************************************/
        private bool StepTextPos(ref int line, ref int col, int step)
        {
            if (step > 0)
                return draw.NextTextPos(ref line, ref col) && col < text[line].len;

            if (col > 0)
            {
                col = Math.Min(col, text[line].len) - 1;
                return true;
            }
            for (int l = line - 1; l >= 0; l--)
            {
                if (text[l].len > 0)
                {
                    line = l;
                    col = text[l].len - 1;
                    return true;
                }
            }
            return false;
        }

        /*****************************************************************************
            TerEnableTracking:
            Switch change tracking on or off. On: the reviewer (by name; "" = the user's login name) becomes
            e.TrackRev and its colours are set unless CLR_AUTO; the marking styles (InsStyle, DelStyle) are not used.
        ******************************************************************************/
        internal bool TerEnableTracking(bool enable, string reviewer, bool ShowMarks, int InsStyle, Color InsColor, int DelStyle, Color DelColor)
        {
            string name = reviewer;
            int i;

            TrackChanges = false;
            if (!enable)
                return true;

            if (string.IsNullOrEmpty(name))
                name = Environment.UserName;

            for (i = 1; i < TotalReviewers; i++)
            {
                if (string.Compare(this.reviewer[i].name, name, true) == 0)
                    break;
            }
            if (i == TotalReviewers)
            {
                i = trk.GetReviewerSlot();
                if (i < 0)
                    return false;
                this.reviewer[i].name = name;
            }

            if (!draw.IsSameColor(InsColor, tc.CLR_AUTO))
                this.reviewer[i].InsColor = InsColor;
            if (!draw.IsSameColor(DelColor, tc.CLR_AUTO))
                this.reviewer[i].DelColor = DelColor;

            TrackRev = i;
            TrackTime = new tc.StrTime();
            ShowTrackMarks = ShowMarks;
            TrackChanges = true;
            return true;
        }

        /*****************************************************************************
            SetTerDefaultFont:
            Set the document's default font (font 0): face ("" keeps it), size in points (0 keeps it),
            style bits and text colour; its fonts and metrics are made again.
        ******************************************************************************/
        internal bool SetTerDefaultFont(string TypeFace, int PointSize, int style, Color TextColor, bool repaint)
        {
            tc.StrFont f = TerFont[0];

            f.InUse = true;
            if (!string.IsNullOrEmpty(TypeFace))
                f.TypeFace = TypeFace;
            if (PointSize > 0)
                f.TwipsSize = PointSize * 20;
            f.style = style;
            f.TextColor = TextColor;

            if (!draw.CreateOneFont(TerGr, 0, true))
                return false;

            TerTextMet.tmHeight = TerFont[0].height;

            if (repaint)
                TerRepaint(false);

            return true;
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
