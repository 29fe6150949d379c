using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace CalvoTia.TE
{
    /// The editor state that the op classes read as e.X.
    public partial class Tern : UserControl
    {
        // ---------------------------------------------------------------- arguments and flags
        internal tc.StrTerArg TerArg = new tc.StrTerArg();
        internal int TerFlags;                  // TER_DOUBLE_BUFFERED clear: paint straight into the window
        internal int TerFlags2;
        internal int TerFlags3;
        internal int TerFlags4;
        internal int TerFlags5;
        internal int TerFlags6;
        internal int TerOpFlags;                // flags of the operation in progress
        internal int TerOpFlags2;
        internal int MessageId;                 // window message being handled
        internal int CommandId;                 // command being handled
        internal bool BatchMode;
        internal bool HtmlMode;
        internal int LinkStyle;                 // style bits of hyperlink text in HTML mode
        internal bool InDialogBox;
        internal bool InDragDrop;
        internal bool InsertMode = true;
        internal bool ModifyProtectColor;
        internal bool ShowParaMark;
        internal int FileFormat;
        internal int DefLang = 1033;
        internal int DefInpLang = 1033;

        // ---------------------------------------------------------------- document and directories
        internal string DocName = "";           // file name of the document
        internal string UserDir = "";           // directory for linked files
        internal string LinkPictDir = "";       // directory of linked pictures

        // ---------------------------------------------------------------- window and Graphics
        internal IntPtr hTerWnd;                // window handle (set when the handle is created)
        internal bool UseWin = true;            // the control paints into its window
        internal Graphics TerGr;                // Graphics of the window
        internal Graphics BufGr;                // Graphics of the back buffer, null when not double buffered
        internal Bitmap BufBM;
        internal Bitmap OrigBufBM;
        internal Bitmap ScrollBM;
        internal IntPtr hMemDC;
        internal IntPtr hBufDC;
        internal IntPtr hBufBM;
        internal IntPtr hOldBufBM;
        internal bool CloseDC;
        internal tc.StrOpGr[] OpGr = new tc.StrOpGr[10];   // Graphics with an open HDC
        internal int TotalOpGrs;
        internal Region CurClipRgn;
        internal Control TerTlb;                // toolbar, null when none
        internal PvTlbControl PvTlb;            // print-preview toolbar, null when not previewing
        internal Brush ToolbarBrush;
        internal bool ToolBarFillStyles;
        internal int ToolBarHeight;
        internal bool FirstPalette;
        internal bool MovingControl;

        // ---------------------------------------------------------------- geometry (pixels unless noted)
        internal COp.RECT TerRect;              // client area
        internal COp.RECT TerWinRect;           // text area
        internal COp.RECT RulerRect;
        internal COp.RECT ClipRect;             // area to repaint
        internal COp.RECT DirtyRect;            // area drawn in the back buffer, left == -1: none
        internal COp.RECT PageBoxRect;          // page number box while dragging the thumb
        internal int TerWinOrgX;                // document point at the top left of the text area
        internal int TerWinOrgY;
        internal int TerWinWidth;
        internal int TerWinHeight;
        internal int WinWidth = 1;              // text area in average characters / lines
        internal int WinHeight = 1;
        internal int WinYOffset;
        internal int WinYOffsetLine = -1;
        internal int BorderMarg;                // twips around the text area
        internal int LeftBorderWidth;           // layout units
        internal int CurTextHeight;
        internal int MinThumbHt;
        internal int VerThumbSize;
        internal int VerScrollPos;
        internal int ScrResX = 96;              // screen pixels per inch
        internal int ScrResY = 96;
        internal int OrigScrResX = 96;          // unzoomed
        internal int OrigScrResY = 96;
        internal int UnitResX = 96;             // layout units per inch
        internal int UnitResY = 96;
        internal int ImgDenX = 96;              // image density of the picture being read
        internal int ImgDenY = 96;
        internal int ZoomPercent = 100;
        internal int PageX;                     // printer page offsets
        internal int PrtLeftMarg;

        // ---------------------------------------------------------------- rows of the painted frames
        internal int MaxLinesPerWin = 200;
        internal int[] RowX = new int[200];
        internal int[] RowY = new int[200];
        internal int[] RowHeight = new int[200];

        // ---------------------------------------------------------------- text store and cursor
        internal tc.StrLine[] text = new tc.StrLine[500];
        /// <summary>
        /// The document always starts with one line, since InitTerState fills text[0] with the
        /// paragraph mark.
        /// </summary>
        internal int TotalLines = 1;
        internal int CurLine;
        internal int CurCol;
        internal int CurRow;                    // CurLine - BeginLine
        internal int BeginLine;                 // first line in the window
        internal int CurLineY;                  // top of the current line in the window
        internal int RepageBeginLine;
        internal char ParaChar = (char)10;      // paragraph end
        internal char CellChar = (char)7;       // cell end
        internal string BreakChars = "\x0C\x14\x0E"; // hard breaks that end a line and are not text: page (12), section (20), column (14)
        internal int CursDirection;
        internal int UndoRef;
        internal bool InUndo;
        internal char CurUndoType = ' ';
        internal tc.StrUndo[] undo = new tc.StrUndo[20];   // undo records (SaveUndo)
        internal int TotalUndos;
        private bool inRtfRead;

        /// True while RTF is read; the reading editor is also InitTer's (InitTer.FreeLine reaches it so).
        internal bool InRtfRead
        {
            get { return inRtfRead; }
            set
            {
                inRtfRead = value;
                // Only the editor still registered clears the reference. Ending one read therefore
                // does not drop another editor that began reading later.
                if (value)
                    InitTer.reader = this;
                else if (InitTer.reader == this)
                    InitTer.reader = null;
            }
        }

        // ---------------------------------------------------------------- word wrap
        internal int WrapFlag = COp.WRAP_PREV_P;
        internal bool WrapPending;
        internal int WrapAddLines = 50;
        internal int WrapSect;                  // section of the text being wrapped or imported
        internal char[] wrap = new char[1001];  // wrapped text of a footnote
        internal ushort[] WrapCfmt = new ushort[1001];
        internal ushort[] WrapCharWidth = new ushort[1001];
        internal ushort[] TempCfmt;             // per-column font ids of the line being painted
        internal ushort[] pLineCharWidth;       // per-column pixel widths of the line being painted
        internal bool ExpandLineFmt;

        // ---------------------------------------------------------------- fonts
        internal tc.StrFont[] TerFont = new tc.StrFont[100];
        internal tc.StrFont[] PrtFont = new tc.StrFont[100];
        /// <summary>
        /// Slot 0 is the default font made by InitTerState, so fonts and pictures are handed out
        /// from 1 and the picture calls reject slot 0.
        /// </summary>
        internal int TotalFonts = 1;
        /// <summary>
        /// Kept equal to the length of TerFont and PrtFont.
        /// </summary>
        internal int MaxFonts = 100;
        internal int CurFmtId;                  // font selected by SetFont
        internal int InputFontId = -1;          // font for the next typed character, -1 = none
        internal int OverhangFont = -1;
        internal int FootnoteRestFont;
        internal string FootnoteRest = "";
        private Font CurTextFont;
        internal Font TerCurFont                // font used by TextOut/ExtTextOut: setting it selects it into the window's Graphics
        {
            get { return CurTextFont; }
            set
            {
                CurTextFont = value;
                // Until the window's Graphics and draw exist the font is only stored. InitTerState
                // sets it this way before any window is created.
                if (TerGr != null && draw != null)
                    draw.OurSetFont(TerGr, value);
            }
        }
        internal Font hTerCurFont;
        internal Font RulerFont = new Font("Arial", 7f);
        internal Font RulerFontBold = new Font("Arial", 7f, FontStyle.Bold);
        internal Font hRulerFont;
        internal int RulerFontHeight;
        internal Font StatusFont = new Font("Arial", 8f);
        internal Font hStatusFont;
        internal int StatusFontHeight;
        internal int StatusLineWidth = 1;
        internal tc.StrTextMet TerTextMet;      // metrics of the window font
        internal bool FontsReleased;

        // ---------------------------------------------------------------- paragraphs, styles, tabs, lists
        internal tc.StrPfmt[] PfmtId = new tc.StrPfmt[100];
        /// <summary>
        /// PfmtId[0] is the default paragraph format; InitTerState gives it its colours.
        /// </summary>
        internal int TotalPfmts = 1;
        internal int CurPfmt;
        internal tc.StrStyleId[] StyleId = new tc.StrStyleId[50];
        internal int TotalSID = 2;              // 0 normal paragraph style, 1 default character style
        internal int CurSID = -1;
        internal bool EditingParaStyle;
        internal tc.StrTab[] TerTab = new tc.StrTab[50];
        internal int TotalTabs = 1;             // 0 = no tab stops
        internal int DefTabWidth = 720;         // twips
        internal int TabFlags;
        internal bool TabAlign;
        internal int NextTab;
        internal tc.StrBlt[] TerBlt = new tc.StrBlt[50];
        internal int TotalBlts = 1;             // 0 = no bullet or number
        internal tc.StrList[] list = new tc.StrList[20];
        internal int TotalLists = 1;
        internal tc.StrListOr[] ListOr = new tc.StrListOr[20];
        internal int TotalListOr = 1;
        internal tc.StrCharTag[] CharTag = new tc.StrCharTag[50];
        internal int TotalCharTags = 1;         // CharTag slots handed out so far (0 = no tag)

        // ---------------------------------------------------------------- tracked changes
        internal tc.StrReviewer[] reviewer = new tc.StrReviewer[10];
        /// <summary>
        /// Reviewer 0 is set up by InitTerState with no name.
        /// </summary>
        internal int TotalReviewers = 1;
        internal bool TrackChanges;
        internal int TrackRev;
        internal tc.StrTime TrackTime;
        internal bool ShowTrackMarks = true;    // tracked changes are shown (TerEnableTracking)

        // ---------------------------------------------------------------- tables
        internal tc.StrTableRow[] TableRow = new tc.StrTableRow[50];
        internal tc.StrTableAux[] TableAux = new tc.StrTableAux[50];
        internal int TotalTableRows = 1;
        internal tc.StrCell[] cell = new tc.StrCell[100];
        internal tc.StrCellAux[] CellAux = new tc.StrCellAux[100];
        internal int TotalCells = 1;
        internal bool FullCellHilight;
        internal bool TblSelCursShowing;

        // ---------------------------------------------------------------- frames
        internal tc.StrFrame[] frame = new tc.StrFrame[100];
        internal int TotalFrames = 1;
        internal int CurFrame;
        internal bool FramesSorted = true;
        internal int FirstFramePage;
        internal int LastFramePage;
        internal int FirstPage2Frame = 9999;
        internal bool FrameRefreshEnabled = true;
        internal int FrameShading;
        internal Color FrameBkColor = tc.CLR_WHITE;
        internal int PaintFrameFlags;
        internal bool HasOverlayingFrames;
        internal bool ContainsParaFrames;
        internal tc.StrParaFrame[] ParaFrame = new tc.StrParaFrame[50];
        internal int TotalParaFrames = 1;
        internal int WmParaFID;                 // frame of the watermark picture
        internal ImageAttributes WmImageAttr;

        // ---------------------------------------------------------------- pages and sections
        internal tc.StrPageInfo[] PageInfo = new tc.StrPageInfo[100];
        /// <summary>
        /// PageInfo[0] is the one page of the empty document, shown as page 1.
        /// </summary>
        internal int TotalPages = 1;
        internal int CurPage;
        internal int PrtCurPage = -1;
        internal int TotalPreviewPages = 1;
        internal int CurPreviewPage;            // first page shown in print preview
        internal bool PagesShowing;
        internal int BoxPage = -1;
        internal bool PageBoxShowing;
        internal bool PageBreakShowing;
        internal bool ShowPageBreak;
        internal bool ShowPageBorder = true;
        internal bool BorderShowing;
        internal bool ViewPageHdrFtr;
        internal bool EditPageHdrFtr;
        internal bool PosPageHdrFtr;
        internal bool repaginating;
        internal int SectLine;
        internal tc.StrSect[] TerSect = new tc.StrSect[10];
        /// <summary>
        /// Only section 0 is in use at the start; InitTerState marks the others free.
        /// </summary>
        internal int TotalSects = 1;
        /// <summary>
        /// Kept equal to the length of TerSect.
        /// </summary>
        internal int MaxSects = 10;
        internal bool IsPortrait = true;
        internal PaperKind PprKind = PaperKind.Letter;

        // ---------------------------------------------------------------- RTF reading
        internal int RtfInput;                  // 0 file, 1 buffer, 2 insert, 5 append
        internal int RtfParaFID;
        internal int RtfCurRowId;
        internal int RtfCurCellId;
        internal int RtfLastCellX;
        internal int RtfInitCellId;
        internal int RtfInitLevel;
        internal int RtfInHdrFtr;
        internal bool RtfInEquation;
        internal tc.StrRtfParaFrameInfo RtfParaFrameInfo = new tc.StrRtfParaFrameInfo();
        internal tc.StrRtfParaFrameInfo PrevRtfParaFrameInfo = new tc.StrRtfParaFrameInfo();
        internal int FirstFreeCellId;
        internal int MaxRtfColors = 100;
        internal int ClipTblLevel;
        internal bool ClipEmbTable;
        internal int CurObject;

        // ---------------------------------------------------------------- painting
        internal bool PaintEnabled = true;
        internal int PaintFlag = COp.PAINT_NON_SPECIAL;
        internal int PaintId;
        internal int RepaintNo;
        internal int PaintBegLine;
        internal int PaintEndLine;
        internal bool InPainting;
        internal bool OnWmPaint;
        internal bool RepaintRuler = true;
        internal bool RulerPending;
        internal int RulerLineX;
        internal int RulerSection = -1;
        internal bool RedrawBorder = true;
        internal bool DrawBknd;
        internal bool SpellPending;
        internal bool UseTextMap;
        internal bool InDrawEval;
        internal int EvalTimerCount;
        internal bool EvalPosted;               // the evaluation notice is on its way (first paint)
        internal bool InPrinting;
        internal bool InPrintPreview;
        internal int BkPictId;                  // background picture, 0 = none
        internal int BkPictFlag;                // 1 one picture, 2 tiled
        internal Bitmap BkPictBM;
        internal Graphics BkPictGr;
        internal Bitmap InitBkBM;               // background picture to install at the first paint
        internal IntPtr hBkPictDC;
        internal IntPtr hBkPictBM;
        internal IntPtr hPrevBkPictBM;

        // ---------------------------------------------------------------- colours
        internal Color CurForeColor = Color.Black;
        internal Color CurBackColor = tc.CLR_WHITE;
        internal Color PageBkColor = tc.CLR_WHITE;
        internal Color TextDefColor = Color.Black;
        internal Color TextDefBkColor = tc.CLR_WHITE;
        internal Color TextBorderColor = Color.Gray;
        internal Color StatusColor = Color.Black;
        internal Color StatusBkColor = SystemColors.Control;

        // ---------------------------------------------------------------- the row being painted
        internal int NextX;                     // pen position, pixels
        internal int ExtraSpaceScrX;
        internal int ScrFrameAngle;             // text angle of the current frame
        internal int ScrYOffset;
        internal int SpaceBef;                  // spacing of the row, pixels
        internal int SpaceAft;
        internal int ParaSpcBef;
        internal int ParaSpcAft;
        internal int TextBorder;                // paragraph border bits of the row
        internal int BoxLeft;
        internal int BoxRight;
        internal Color ParaBoxColor = Color.Black;
        internal int ParaBoxSpace;              // twips
        internal int ParaShading;               // 0..10000
        internal Color ParaBackColor = tc.CLR_WHITE;
        internal bool transparent;
        internal bool EnableTransparent;
        internal bool ParaFrameSpace;
        internal bool CharBoxLeft;
        internal bool CharBoxRight;
        internal bool ScrRtl;                   // the row runs right to left
        internal tc.StrLineSeg[] pScrSeg;       // RTL segments of the row
        internal int TotalScrSeg;
        internal int CurScrSeg;
        internal int BorderSpill;               // borders drawn outside the text area

        // ---------------------------------------------------------------- screen bookkeeping
        internal tc.StrHlSeg[] HlSeg = new tc.StrHlSeg[10];
        internal int TotalHlSegs;
        /// <summary>
        /// Kept equal to the length of HlSeg.
        /// </summary>
        internal int MaxHlSegs = 10;
        internal tc.StrPendPict[] PendPict = new tc.StrPendPict[10];
        internal int TotalPendPicts;
        /// <summary>
        /// Kept equal to the length of PendPict.
        /// </summary>
        internal int MaxPendPicts = 10;
        internal tc.StrScrCtl[] ScrCtl = new tc.StrScrCtl[10];
        internal int TotalScrCtls;
        /// <summary>
        /// Kept equal to the length of ScrCtl.
        /// </summary>
        internal int MaxScrCtls = 10;
        internal tc.StrDragObj[] DragObj = new tc.StrDragObj[50];

        // ---------------------------------------------------------------- status line
        internal int StatusBarHeight;
        internal int StatusRowPos;
        internal int StatusLinePos;
        internal int StatusColPos;
        internal string TempString = "";
        /// <summary>
        /// Holds indices 0 to 221. The highest text InitTerState sets is at 221.
        /// </summary>
        internal string[] MsgString = new string[222];
        internal string DlgText1 = "";
        internal int DlgInt1;

        // ---------------------------------------------------------------- selection and mouse
        internal int HilightType;               // HilightEnums: 0 none, 1 whole lines, 2 character range
        internal int HilightBegRow;
        internal int HilightBegCol;
        internal int HilightEndRow;
        internal int HilightEndCol;
        internal bool StretchHilight;
        internal bool HilightTimerOn;
        internal bool HilightWithColCursor;
        internal bool HilightAtCurPos;
        internal bool DblClickHilight;
        internal int DblClickEndRow;
        internal int DblClickEndCol;
        internal bool PictureClicked;
        internal bool PictureHilighted;
        internal bool FrameClicked;
        internal bool FrameTabsHilighted;
        internal int MouseX;                    // client pixels of the last mouse event
        internal int MouseY;
        internal int MouseLine;
        internal int MouseCol;
        internal char MouseOverShoot = ' ';     // ' ' inside the window, else the side left
        internal bool VerySmallMovement;

        // ---------------------------------------------------------------- mouse-stop tips
        internal bool MouseStopTimerOn;
        internal bool MouseStopDone;
        internal bool MouseStopMsgOn;
        internal int MouseStopLine;
        internal int MouseStopCol;
        internal int MouseStopX;
        internal int MouseStopY;

        // ---------------------------------------------------------------- wheel auto-scroll
        internal bool WheelShowing;
        internal bool WheelTimerUpOn;
        internal bool WheelTimerDownOn;
        internal int WheelX;
        internal int WheelY;
        internal Cursor WheelCur;

        // ---------------------------------------------------------------- caret
        internal bool CaretEnabled = true;
        internal bool CaretHidden;
        internal bool CaretEngaged;
        internal int PrevCursLine;
        internal int PrevCursCol;
        internal int PrevCursLineY;
        internal int PrevCursPage;

        /*****************************************************************************
            InitTerState:
            Fill the state arrays with their elements and set up the empty document.
        ******************************************************************************/
        internal void InitTerState()
        {
            int i;

            // The arrays are created with null entries. Every element of each listed array gets
            // its object here before anything reads it.
            for (i = 0; i < text.Length; i++) text[i] = new tc.StrLine();
            for (i = 0; i < TerFont.Length; i++) TerFont[i] = new tc.StrFont();
            for (i = 0; i < PrtFont.Length; i++) PrtFont[i] = new tc.StrFont();
            for (i = 0; i < PfmtId.Length; i++) PfmtId[i] = new tc.StrPfmt();
            for (i = 0; i < StyleId.Length; i++) StyleId[i] = new tc.StrStyleId();
            for (i = 0; i < TerTab.Length; i++) TerTab[i] = new tc.StrTab();
            for (i = 0; i < TerBlt.Length; i++) TerBlt[i] = TerBlt[i].init();
            for (i = 0; i < list.Length; i++) list[i] = new tc.StrList();
            for (i = 0; i < ListOr.Length; i++) ListOr[i] = new tc.StrListOr();
            for (i = 0; i < TableRow.Length; i++) TableRow[i] = new tc.StrTableRow();
            for (i = 0; i < cell.Length; i++) cell[i] = new tc.StrCell();
            for (i = 0; i < frame.Length; i++) frame[i] = new tc.StrFrame();
            for (i = 0; i < ParaFrame.Length; i++) ParaFrame[i] = new tc.StrParaFrame();
            for (i = 0; i < TerSect.Length; i++) TerSect[i] = new tc.StrSect();
            // Section 0 stays the document's only section, matching TotalSects 1.
            for (i = 1; i < TerSect.Length; i++) TerSect[i].InUse = false;
            for (i = 0; i < ScrCtl.Length; i++) ScrCtl[i] = new tc.StrScrCtl();
            for (i = 0; i < DragObj.Length; i++) DragObj[i] = new tc.StrDragObj();
            // Every message starts empty, so an index without its own text gives "" rather than
            // null.
            for (i = 0; i < MsgString.Length; i++) MsgString[i] = "";

            // messages shown by the painter
            MsgString[88] = "The document has too many lines.";
            MsgString[145] = "Page Break";
            MsgString[203] = "Page ";
            MsgString[206] = "INS";
            MsgString[207] = "OVR";
            MsgString[208] = "Page: ";
            MsgString[209] = "Line: ";
            MsgString[210] = "Row: ";
            MsgString[211] = "Col: ";
            MsgString[218] = "Printing Page: ";
            MsgString[221] = "Ctrl+Click to follow the link";

            // messages of the RTF reader (PrintError codes)
            MsgString[6] = "A table cell has no row.";
            MsgString[28] = "The file cannot be opened.";
            MsgString[39] = "The RTF data ends inside a group or cannot be read.";
            MsgString[86] = "No room for another text line.";
            MsgString[101] = "The table has too many cells.";
            MsgString[102] = "The RTF reader's push-back buffer is full.";
            MsgString[108] = "No room for another style.";
            MsgString[112] = "The table has too many rows.";
            MsgString[124] = "The RTF data is not valid.";
            MsgString[128] = "The document has too many sections.";

            // the default font (0)
            TerFont[0].InUse = true;
            TerFont[0].TypeFace = TerArg.FontTypeFace;
            // Twips are 20 per point: 12 points become 240.
            TerFont[0].TwipsSize = TerArg.PointSize * 20;
            TerFont[0].TextColor = Color.Black;
            TerFont[0].TextBkColor = tc.CLR_WHITE;
            TerFont[0].UlineColor = tc.CLR_AUTO;
            // font and hFont are one object. Setting TerCurFont here only stores it while there is
            // no window Graphics yet.
            TerFont[0].font = TerFont[0].hFont = new Font(TerArg.FontTypeFace, TerArg.PointSize);
            TerFont[0].height = TerFont[0].font.Height;
            TerCurFont = hTerCurFont = TerFont[0].font;

            // the window and ruler/status fonts and their metrics
            TerTextMet.tmHeight = TerFont[0].height;
            TerTextMet.tmExternalLeading = 0;
            // A 1 by 1 bitmap supplies a Graphics to measure with before any window exists. The
            // using blocks dispose both.
            using (Bitmap bm = new Bitmap(1, 1))
            using (Graphics gr = Graphics.FromImage(bm))
            {
                string abc = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
                SizeF size = gr.MeasureString(abc, TerFont[0].font, PointF.Empty, StringFormat.GenericTypographic);
                // The 52 letters give an average width. A measured 338 pixels is 6.5, which
                // Math.Round takes to 6, the even neighbour. Math.Max keeps the width at 1 or more
                // even for a tiny font.
                TerTextMet.tmAveCharWidth = Math.Max(1, (int)Math.Round(size.Width / abc.Length));
            }
            // The ruler and status handles are the same Font objects as RulerFont and StatusFont.
            hRulerFont = RulerFont;
            RulerFontHeight = RulerFont.Height;
            hStatusFont = StatusFont;
            StatusFontHeight = StatusFont.Height;

            // the default paragraph, tab table, bullet, styles and section
            StyleId[0].InUse = true;
            StyleId[0].type = 2;
            StyleId[0].name = "Normal";
            StyleId[0].TypeFace = TerArg.FontTypeFace;
            StyleId[0].TwipsSize = TerArg.PointSize * 20;
            StyleId[0].TextColor = tc.CLR_AUTO;
            StyleId[0].TextBkColor = tc.CLR_WHITE;
            StyleId[0].ParaBkColor = tc.CLR_WHITE;
            StyleId[1].InUse = true;
            StyleId[1].type = 1;
            StyleId[1].name = "Default Paragraph Font";
            StyleId[1].TextColor = tc.CLR_AUTO;
            StyleId[1].TextBkColor = tc.CLR_WHITE;
            StyleId[1].ParaBkColor = tc.CLR_WHITE;
            PfmtId[0].BkColor = tc.CLR_WHITE;
            PfmtId[0].BorderColor = tc.CLR_AUTO;

            // the empty document: one line holding the paragraph mark, one section, one page, one frame
            text[0].txt = new char[] { ParaChar };
            text[0].len = 1;
            text[0].flags = 2 | tc.TX_ENDPAR;
            PageInfo[0].FirstLine = 0;
            PageInfo[0].LastLine = 0;
            PageInfo[0].DispNbr = 1;
            frame[0].PageFirstLine = 0;
            frame[0].PageLastLine = 0;
            reviewer[0].name = "";
            reviewer[0].InsColor = Color.Red;
            reviewer[0].DelColor = Color.Red;

            // Without this, left would be 0 and count as a drawn area. -1 starts the back buffer
            // with nothing drawn.
            DirtyRect.left = -1;
        }
    }
}
