namespace CalvoTia.TE
{
    /// Constants of the op classes: paint and wrap requests, timers, messages, and the flags of fonts, paragraphs, lines and frames.
    internal partial class COp
    {
        // Paint requests (e.PaintFlag); partial paints are below PAINT_NON_SPECIAL.
        internal const int PAINT_MAY_NOT_HAVE_BK = 1;   // bit: the page break state may have changed
        internal const int PAINT_ONE_LINE = 2;          // only e.CurLine
        internal const int PAINT_W_PAGE_BREAK = 3;      // e.PaintBegLine .. e.PaintEndLine
        internal const int PAINT_NON_SPECIAL = 4;       // everything
        internal const int PAINT_W_PARTIALS = 5;        // from the row before the current one
        internal const int PAINT_ALL_NO_BK = 6;         // everything, rebuilding the background
        internal const int PAINT_FROM_BUFBM = 7;        // copy the back buffer only

        // Word wrap requests (e.WrapFlag).
        internal const int WRAP_NONE = 0;
        internal const int WRAP_PREV_P = 2;             // from the previous paragraph
        internal const int WRAP_WHOLE_DOC = 3;
        internal const int MAX_WRAP_CHARS = 1000;       // most characters WordWrap puts on one line
        internal const int WRAP_CONTENT_FLAGS = tc.TX_NOTE | 134217728 | 1073741824;    // line flags WordWrap sets from the text
        internal const int WRAP_CONTENT_FLAGS2 = tc.TW_FOOTNOTEMARK | tc.TW_RTFMISCFIELD; // flags2 WordWrap sets from the text

        // Timer ids; animated pictures use TIMER_ANIM + picture id.
        internal const int TIMER_HILIGHT = 1;
        internal const int TIMER_WHEEL_UP = 2;
        internal const int TIMER_WHEEL_DOWN = 3;
        internal const int TIMER_MOUSE_STOP = 4;
        /// <summary>
        /// Fixed timer ids stay below TIMER_ANIM, so they never meet an animation timer TIMER_ANIM
        /// + picture id for any picture id of 0 or more.
        /// </summary>
        internal const int TIMER_ANIM = 100;

        // Window messages and GDI values.
        internal const int WM_KEYDOWN = 0x100;
        internal const int WM_CHAR = 0x102;
        internal const int WM_HSCROLL = 0x114;
        internal const int WM_VSCROLL = 0x115;
        internal const int TRANSPARENT = 1;             // background modes (SetBkMode)
        /// <summary>
        /// OPAQUE is a SetBkMode value and ETO_OPAQUE an ExtTextOut option. Both are 2, but they
        /// belong to different calls.
        /// </summary>
        internal const int OPAQUE = 2;
        internal const int ETO_OPAQUE = 2;              // ExtTextOut options
        internal const int ETO_CLIPPED = 4;
        internal const int ETO_RTLREADING = 128;
        internal const int SRCCOPY = 0xCC0020;

        // Messages to the parent window.
        internal const int TER_UPDATE_STATUSBAR = 0x400 + 17;
        internal const int TER_HTML_SIZE = 0x400 + 18;

        // Commands (e.CommandId); 600 is page up.
        internal const int ID_PGDN = 601;
        internal const int ID_UP = 602;
        internal const int ID_DOWN = 603;

        // Editor flags (e.TerFlags .. e.TerFlags5, e.TerOpFlags).
        internal const int TER_DOUBLE_BUFFERED = 0x1000;
        internal const int TF_SCROLL_BARS_VIS = 0x2000;
        internal const int TF2_DONOT_REPAINT_ROWLINE = 0x800;
        internal const int TF4_SUSPEND_PAINT = 0x100;   // painting suspended
        internal const int TF5_DONOT_COUNT_PAINTS = 0x40;
        /// <summary>
        /// These flags live in different words. TER_DOUBLE_BUFFERED and OF_RTFORGR are both 0x1000,
        /// so each must be tested against its own field.
        /// </summary>
        internal const int OF_RTFORGR = 0x1000;         // repaint in progress
        internal const int OF_SCHGR = 0x2000;

        // Font styles (e.TerFont[].style, group.style).
        internal const int FNOTEALL = tc.efFootnote | tc.efEndnote;    // footnote bits
        /// <summary>
        /// Used as style &amp; FNOTENONE, which keeps every bit but the footnote and endnote bits.
        /// </summary>
        internal const int FNOTENONE = ~FNOTEALL;
        /// <summary>
        /// 65536 entries give ids 0 .. 65535. GetNewFont and ExpandFontTable never grow the table
        /// past this.
        /// </summary>
        internal const int MAX_FONTS = 0x10000;         // font ids are ushort

        // Paragraph flags (e.PfmtId[].flags, group.flags, e.TextBorder) and pflags.
        internal const int PARA_BOX = tc.PARA_BOX_TOP | tc.PARA_BOX_BOT | tc.PARA_BOX_LEFT | tc.PARA_BOX_RIGHT;    // borders on all four sides
        internal const int PAGE_HDR_FTR = tc.PARA_HDR | tc.PARA_FTR;    // header, footer paragraph
        /// <summary>
        /// The low eight bits of pflags.
        /// </summary>
        internal const int PFLAG_STYLES = 0xFF;         // pflags carried by styles

        // Line flags (e.text[].flags) and line information (LineInfo).
        internal const int LFLAG_HDRS_FTRS = tc.LINE_HDR | tc.LINE_FTR;
        internal const int LI_PGBREAK = 0x40;           // the line ends with a page, section or column break (IsBreakChar)
        /// <summary>
        /// Each LI_ value is a single bit, so one LineInfo can carry several of them, such as a
        /// cell end and a row end.
        /// </summary>
        internal const int LI_PARA = 0x1;               // LineInfo: the line ends a paragraph (e.ParaChar)
        internal const int LI_LINEBREAK = 0x2;          // LineInfo: the line ends with a \line break (char 11)
        internal const int LI_PAGE = 0x4;               // LineInfo: the line ends with a page break (tc.TXO_PAGE)
        internal const int LI_SECT = 0x8;               // LineInfo: the line ends with a section break (char 20)
        internal const int LI_CELL = 0x10;              // LineInfo: the line ends a table cell (e.CellChar)
        internal const int LI_ROW = 0x20;               // LineInfo: the line ends a table row (tc.TXO_ENDROW)
        internal const int LI_HDRFTR = 0x80;            // LineInfo: a header/footer delimiter line
        internal const int LI_COLBREAK = 0x100;         // LineInfo: the line ends with a column break (char 14)
        internal const int LI_PICT = 0x400;             // LineInfo: the line holds a picture or object

        // Frame flags (e.frame[].flags) and paragraph frame flags (e.ParaFrame[].flags, group.FrmFlags).
        internal const int FRAME_BORDER = FRAME_BORDER_RIGHT | FRAME_BORDER_LEFT | FRAME_BORDER_BOT | FRAME_BORDER_TOP | FRAME_BORDER_THICK;    // border sides, thick border
        internal const int FF_FLTANCHOR = 0x40000;      // anchor of a floating frame
        /// <summary>
        /// 256 | 512 = 768, so a test with &amp; is true when either bit is set.
        /// </summary>
        internal const int PARA_FRAME_OBJECT = 256 | 512;   // line or box drawing object
        internal const int PARA_FRAME_BEHIND_TEXT = 1 << 27;    // frame behind the text
        internal const int FRAME_TO_RIGHT = 1;          // frame flags RefreshFrames sets: stretched to the window's right edge
        internal const int FRAME_PAGE_END = 2;          // ends a page (the page-break mark is drawn at its bottom)
        internal const int FRAME_DRAW_OBJECT = 8;       // line or box drawing object
        internal const int FRAME_PICT = 2048;           // picture frame
        internal const int FRAME_HDR_FTR = 4096;        // header or footer area (no line numbers)
        internal const int FRAME_FOOTNOTES = 8192;      // footnote area of a page
        internal const int FRAME_WATERMARK = 2097152;   // watermark picture
        internal const int FRAME_BORDER_ONLY = 0x400000;    // only the borders of a box drawn after its content
        internal const int FRAME_PAGE_BORDER = 65536;   // the section's page border (DrawPageBorderBox), no rows
        internal const int FRAME_BORDER_RIGHT = 0x20;   // page edges DrawPageBorder draws (FRAME_BORDER)
        internal const int FRAME_BORDER_LEFT = 0x40;
        internal const int FRAME_BORDER_BOT = 0x80;
        internal const int FRAME_BORDER_TOP = 0x100;
        internal const int FRAME_BORDER_THICK = 0x10000;    // thick border lines
        /// <summary>
        /// The two bases keep the TableLevel ranges apart only while table levels stay under 100. A
        /// paragraph-frame line at table level 2 gets 102, and a header line at table level 1 gets
        /// 201.
        /// </summary>
        internal const int LEVEL_PARA_FRAME = 100;      // TableLevel of paragraph-frame lines (plus their table level)
        internal const int LEVEL_HDR_FTR = 200;         // TableLevel of header and footer lines (plus their table level)

        // Drag objects (e.DragObj[].type).
        internal const int DRAG_FRAME_TEXT = 1;
        internal const int DRAG_PICTURE = 2;
        internal const int DRAG_FRAME_CURSOR = 3;

        // Background picture (e.BkPictFlag).
        internal const int TiledBkPict = 2;
    }
}
