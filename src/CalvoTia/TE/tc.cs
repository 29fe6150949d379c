using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CalvoTia.TE
{
    /// Constants and structures of the editor: the constants read as tc.X and the RTF reader's structures.
    /// (The record types of the editor state are in tc.Records.cs.)
    internal static partial class tc
    {
        // ---------------------------------------------------------------- licence state (demo mode; nothing changes these)

        internal static readonly bool eval = true;          // no licence key: the control runs in demo mode
        internal static readonly bool expired = false;      // the evaluation never expires
        internal static readonly bool disable = false;      // the control is never disabled
        internal static readonly int EvalDaysUsed = 0;      // no evaluation period is counted
        internal static readonly int EvalDaysRemaining = 0;

        // ---------------------------------------------------------------- colours

        internal static readonly Color CLR_AUTO = Color.FromArgb(1, 1, 1);           // "automatic" colour (differs from black)
        internal static readonly Color CLR_WHITE = Color.FromArgb(255, 255, 255);
        internal static readonly Color CLR_BLACK = Color.FromArgb(0, 0, 0);
        /// <summary>
        /// Xor-ing with this flips the top bit of green and blue: white 255,255,255 becomes
        /// 255,127,127, and xor-ing again restores it.
        /// </summary>
        internal static readonly Color PROTECT_COLOR = Color.FromArgb(0, 128, 128);  // xor mask of protected text

        // ---------------------------------------------------------------- environment

        internal static readonly bool OSCanRotate = true;   // GDI+ rotates text and drawings through transforms
        /// <summary>
        /// Any call may write here, so its value means nothing once the call returns, and all
        /// callers share the one field.
        /// </summary>
        internal static int SkipInt;                        // target of out arguments that nobody reads

        // Cursors of the wheel auto-scroll (middle button).
        internal static Cursor WheelFullCur { get { return Cursors.NoMove2D; } }
        internal static Cursor WheelUpCur { get { return Cursors.PanNorth; } }
        internal static Cursor WheelDownCur { get { return Cursors.PanSouth; } }

        // ---------------------------------------------------------------- characters of the text store

        internal const int TXO_PAGE = 12;           // page break
        internal const int TXO_ENDROW = 18;         // end of table row
        internal const int TXO_DELPAR = 22;         // deleted paragraph marker
        internal const int TXO_PICT = 31;           // placeholder character of a picture or object
        /// <summary>
        /// '}' is 125; the store keeps the end of a field as the brace character itself.
        /// </summary>
        internal const int TXO_ENDFIELD = '}';      // end of field code
        internal const int HDR_CHAR = 1;            // header block delimiter line
        internal const int FTR_CHAR = 2;            // footer block delimiter line
        internal const int FHDR_CHAR = 3;           // first-page header block delimiter line
        internal const int FFTR_CHAR = 15;          // first-page footer block delimiter line
        internal const int SECT_CHAR = 20;          // section break, alone on its line
        internal const int COL_CHAR = 14;           // column break, alone on its line
        internal const int SECT_BRK_PAGE = 0;       // StrSect.BreakType: the section starts a new page (\sbkpage, default)
        internal const int SECT_BRK_NONE = 1;       // continuous (\sbknone)
        internal const int SECT_BRK_COL = 2;        // new column (\sbkcol)
        internal const int SECT_BRK_EVEN = 3;       // next even page (\sbkeven)
        internal const int SECT_BRK_ODD = 4;        // next odd page (\sbkodd)
        /// <summary>
        /// 'T' is 84.
        /// </summary>
        internal const int TXA_TEXTONLY = 'T';      // MoveLineData action: the characters only
        internal const int ASPACE = 0x20;           // first printable character
        internal const int SPAN_8BIT = 0x80;        // first character that needs the group's charset

        // ---------------------------------------------------------------- line flags (e.text[].flags, flags2)

        internal const int LINE_HDR = 0x40;         // header delimiter line
        internal const int LINE_FTR = 0x80;         // footer delimiter line
        internal const int TX_ENDPAR = 2048;        // the line ends a paragraph or cell
        internal const int TX_NOTE = 65536;         // the line holds a footnote
        internal const int TW_FOOTNOTEMARK = 1;     // flags2: footnote mark field
        internal const int TW_RTFMISCFIELD = 2;     // flags2: miscellaneous RTF field

        // ---------------------------------------------------------------- font styles (e.TerFont[].style, group.style)

        internal const int STYLE_ULINE = 1;         // underline (drawn at the base line)
        internal const int STYLE_BOLD = 2;
        internal const int STYLE_ITALIC = 4;
        internal const int STYLE_STRIKE = 8;        // strike through (\strike)
        internal const int STYLE_SUBSCR = 16;       // subscript (\sub)
        internal const int STYLE_SUPSCR = 32;       // superscript (\super)
        internal const int STYLE_HIDDEN = 64;       // hidden text (\v)
        internal const int STYLE_ULINED = 256;      // double underline (\uldb): a second line under STYLE_ULINE's
        internal const int STYLE_PROTECT = 512;     // protected text (\protect)
        internal const int STYLE_SCAPS = 0x2000;    // small capitals (\scaps)
        internal const int WF_PICT_OBJ = 128;       // picture or object
        internal const int efFootnote = 0x400;      // footnote
        /// <summary>
        /// Both bits together are 0xC00.
        /// </summary>
        internal const int efEndnote = 0x800;       // endnote (with efFootnote: FNOTEALL)
        internal const int WF_RTF_MISC = 0x20000;   // miscellaneous RTF field text

        // Font families (LOGFONT lfPitchAndFamily).
        internal const int FF_DONTCARE = 0x00;
        internal const int FF_ROMAN = 0x10;
        internal const int FF_SWISS = 0x20;
        internal const int FF_MODERN = 0x30;
        internal const int FF_SCRIPT = 0x40;
        internal const int FF_DECORATIVE = 0x50;

        // Character sets.
        internal const int RES_ANSI = 0;
        internal const int RES_MAC = 77;
        internal const int RES_UNICODE = 128;       // from here on the text is converted through the charset's code page

        // Field ids (e.TerFont[].FieldId).
        internal const int TF_PAGE = 1;             // PAGE
        internal const int TF_PAGE_XY = 5;          // NUMPAGES
        internal const int TF_NOTE = 13;            // footnote
        internal const int TF_FTNOTE_MRK = 15;      // footnote mark

        // ---------------------------------------------------------------- paragraphs, bullets, tags

        internal const int PMF_PARTOFFRAME = 0x100; // pflags: paragraph in a paragraph frame
        internal const int PMF_PARTOFCELL = 0x200;  // pflags: paragraph in a table cell
        internal const int PMF_KEEP = 1;            // pflags: keep the paragraph on one page (\keep)
        internal const int PMF_KEEPNEXT = 2;        // pflags: keep with the next paragraph (\keepn)
        internal const int PMF_PAGEBB = 4;          // pflags: page break before (\pagebb)
        internal const int PMF_WIDOW = 32;          // pflags: widow/orphan control (\widctlpar)
        internal const int PARA_CENTER = 1;         // paragraph flags: alignment (none of the three = left)
        internal const int PARA_RIGHT = 2;
        internal const int PARA_JUSTIFY = 4;
        /// <summary>
        /// This equals 7; clearing these three bits, as in ResetUintFlag(ref f, PARA_ALIGN), sets
        /// the paragraph back to left.
        /// </summary>
        internal const int PARA_ALIGN = PARA_CENTER | PARA_RIGHT | PARA_JUSTIFY;
        /// <summary>
        /// All four sides together are 16|32|64|128 = 240 (0xF0).
        /// </summary>
        internal const int PARA_BOX_TOP = 16;       // paragraph flags: border sides (SetRtfParaBorders; all four = PARA_BOX)
        internal const int PARA_BOX_BOT = 32;
        internal const int PARA_BOX_LEFT = 64;
        internal const int PARA_BOX_RIGHT = 128;
        internal const int PARA_BOX_DOUBLE = 256;   // double border lines (\brdrdb)
        internal const int PARA_BOX_THICK = 512;    // thick border lines (\brdrth)
        internal const int PARA_HDR = 4096;         // paragraph of a header block (PAGE_HDR_FTR)
        internal const int PARA_FTR = 8192;         // paragraph of a footer block
        internal const int PARA_BOX_BETWEEN = 65536;    // border between paragraphs (\brdrbtw)
        /// <summary>
        /// The leaders are numbers, not bits: 3 equals TAB_LEADER_DOT | TAB_LEADER_HYPH, so compare
        /// the value instead of masking it.
        /// </summary>
        internal const int TAB_LEADER_DOT = 1;      // StrTab.flags: leader of a tab stop (\tldot ...)
        internal const int TAB_LEADER_HYPH = 2;
        internal const int TAB_LEADER_ULINE = 3;
        internal const int TAB_LEADER_THICK = 4;
        internal const int TAB_LEADER_EQUAL = 5;
        internal const int fLATE_PARTOFCELL = 1;    // SetParaParam: set the pflags
        internal const int PM_USESECT = 16;         // tabw.type: section break line
        internal const int PM_ENDROW = 32;          // tabw.type: end of row
        internal const int PM_ENDCELL = 64;         // tabw.type: end of cell
        internal const int PM_FRAMESPACE = 1024;    // tabw.type: the line makes room for a paragraph frame
        internal const int TAG_SECT_PROP_EXT = 6;   // CharTag type: extra section properties

        // Bullet numbering (StrBlt.NumberType), bullet fonts (StrBlt.font), flags.
        internal const int TBLT_ARABIC = 0;
        internal const int TBLT_LOWERLETTER = 1;
        internal const int TBLT_UPPERLETTER = 2;
        internal const int TBLT_LOWERROMAN = 3;
        internal const int TBLT_UPPERROMAN = 4;
        internal const int TBLT_NONE = 6;
        internal const int NORMAL_FONT = 0;
        internal const int GREEK_FONT = 1;          // Symbol
        internal const int WING_FONT = 2;           // Wingdings
        internal const int TBLTFLAGS_CONTINUE = 1;
        /// <summary>
        /// This holds at most 31 characters plus the terminator.
        /// </summary>
        internal const int ARRAYLEN_BEFAFT = 32;    // room for the text before a number, with its terminator

        // ---------------------------------------------------------------- tables, frames, pictures

        internal const int CELL_LASTCELL = 8;       // CellAux flags: the cell's \cell was read (the reader clears bit 8 of reused cells)
        internal const int CELL_VALIGN_CENTER = 4096;   // cell flags: text centred vertically (\clvertalc)
        internal const int CELL_VALIGN_BOTTOM = 8192;   // cell flags: text at the bottom (\clvertalb)

        // Paragraph frame flags (group.FrmFlags, shape.FrmFlags, e.ParaFrame[].flags).
        internal const int PM_USEABSY = 2;          // positioned frame
        internal const int PM_ALIGNCRBX = 4;        // aligned right
        internal const int PM_INSIDEMARG = 8;       // centred
        internal const int PM_USEABSX = 128;        // horizontal position given
        internal const int PFLAGS_LINE = 256;       // line object
        internal const int PM_WRAPX = 4096;         // text wraps around the frame
        internal const int PM_WRAPLEFT = 8192;      // text only above and below
        internal const int PM_PICTFRAM = 16384;     // picture frame
        internal const int PM_AUTOWIDTH = 32768;    // width taken from the page
        /// <summary>
        /// 1 &lt;&lt; 23 is 0x800000 (8388608).
        /// </summary>
        internal const int FRM_DRAWINGTYPES = 1 << 23;  // the shape is filled with a picture
        internal const int PM_LEFTWRAPTEXT_FWRAPTYP = 1;    // \shpwr: above and below
        internal const int PM_JUSTWRAPTEXT_FWRAPTYP = 2;    // \shpwr: around
        internal const int PM_NONEWRAPTEXT_FWRAPTYP = 3;    // \shpwr: none
        internal const int LINE_UPHAND = 1;         // ParaFrame.LineType: line rising to the right
        internal const int LINE_DOWNHAND = 2;       // ParaFrame.LineType: line falling to the right
        internal const int gsWord97FrmIBeam = 75;   // shape type: picture frame
        internal const int gsWord97FrmInBeam = 201; // shape type: host control

        // Picture types (StrRtfPict.type, e.TerFont[].PictType).
        internal const int WMETAFILE = 1;
        internal const int SSFORM = 2;              // control
        internal const int DIBITMAP = 3;
        internal const int WBITMAP = 4;
        internal const int EMFBLIP = 5;
        internal const int JPEGBLIP = 7;
        internal const int PNGBLIP = 8;

        // ---------------------------------------------------------------- RTF reader

        internal const int RTF_FONTID = 500;        // RTF font ids below this index the font table directly
        internal const int RTF_READPICT = 6;        // ImportRtfData action: a picture
        internal const int TXUNI_RTFUNI = 1;        // group.CharType: RTF unicode text

        // rtf.flags
        internal const int RTF_INHEADERTBL = 0x10000;
        internal const int RTF_INPICT = 0x20000;
        internal const int PGF_RTF_NEW_TABLE_ROW = 0x40000;
        internal const int PGF_RTF_USEOFSPRINTF = 0x80000;

        // rtf.flags1
        internal const int PGF_RTF_LASTLINE_HASPARA = 0x10000;
        internal const int RTF1_EMBEDDEDGROUP = 0x20000;
        internal const int RTF1_PNG = 0x40000;
        internal const int RTF1_HDRFTR = 0x8000;    // a header or footer block was read

        // group.gflags, gflags2
        internal const int RGFLAGS_INTEXT = 1024;
        internal const int RFF_FRAME = 0x200000;
        internal const int RFF_PICTFRAME = 0x400000;
        internal const int RFF_SHAPE_DATA = 0x800000;
        internal const int RFF_TEXTCAP = 0x4000000;
        internal const int RFF_ANIMATION = 0x40000000;
        internal const int RGFLAGS2_DECIMALREAD = 4;
        internal const int RFF_2_MAIN_IN_HEADERFOOTER_FIELD = 8;
        internal const int RGFLAGS_STYLESHEET = 16;     // the \stylesheet group
        internal const int RGFLAGS_STYLEDEF = 32;       // a style definition inside the stylesheet (name in OutBuf)
        internal const int RGFLAGS_LISTTABLE = 16777216;    // inside \listtable or \listoverridetable
        internal const int RGFLAGS_SHAPE = 0x02000000;      // inside \shp: \pard keeps the frame (SetRtfParaDefault)
        /// <summary>
        /// This has the same value as RGFLAGS2_DECIMALREAD. This one belongs to gflags, that one to
        /// gflags2, so testing the wrong word gives a false answer.
        /// </summary>
        internal const int RGFLAGS_TEXTBOX = 4;             // inside a drawing object's text box (\dptxbxtext): the same
        internal const int RGFLAGS_SHPGRP = 0x20000000;     // inside \shpgrp (ReadRtfShape keeps the group's colours)
        internal const int RGFLAGS_CELLPAD = 1048576;       // the cell has its own padding (\clpad..; CreateRtfCell)

        // group.flags (paragraph flags)
        internal const int RGFLAGS_RTFBULLET = 8;

        // Arguments of ImportRtfData that carry nothing.
        internal static readonly StrRtfPict SkipRtfPict = null;
        /// <summary>
        /// This is a struct, so every use hands over a copy. A static readonly field cannot be
        /// passed by ref either, so nothing the callee writes reaches this field.
        /// </summary>
        internal static readonly StrRtfObject SkipRtfObject = default(StrRtfObject);

        /*****************************************************************************
            ResetUintFlag:
            Clear the mask bits in flags and return the new value.
        ******************************************************************************/
        internal static int ResetUintFlag(ref int flags, int mask)
        {
            // The result is also stored through ref. For example, flags 0x30 with mask 0x10 leaves
            // 0x20 in both; a mask of 0 leaves flags as they were.
            flags &= ~mask;
            return flags;
        }

        // ---------------------------------------------------------------- RTF reader structures

        /// State of one RTF read: the input, the current word and the group stack.
        internal class ClsRtf
        {
            // input
            internal Stream iFile;                  // file input, null when reading a string
            internal char[] text;                   // block read from the file
            internal int TextIndex, TextLen;
            internal char[] buf;                    // string input
            internal int BufIndex, BufLen;
            internal bool eof;
            internal int FilePos;                   // characters read so far
            internal char[] stack;                  // pushed-back characters
            internal int StackLen;
            internal char CurChar;
            internal char PrevChar;                 // last character sent as text

            // current word
            internal string CurWord;
            internal int WordLen;
            internal bool IsControlWord, GroupBegin, GroupEnd;
            internal int IntParam;                  // parameter of a control word (1 when none)
            internal string param;                  // parameter as written
            internal bool IgnoreText;               // \* seen
            internal bool IgnoreCrLfInControlWord;

            // groups
            internal StrRtfGroup[] group;
            internal int GroupLevel;
            internal int ShpGroup;                  // level of the current \shp / \shpgrp

            // text waiting to be sent
            internal string OutBuf;
            internal int OutBufLen;

            // reading state
            internal int flags, flags1, flags2;
            internal int lang;
            internal bool EmptyDoc;
            internal bool SuspendReading;
            internal bool SomeTextRead;
            internal int FirstLine;                 // first line of the inserted text
            internal int InsLine;                   // last insertion line
            internal StrSect sect;                  // section being read
            internal int InitSect;
            /// <summary>
            /// 1440 twips make an inch, so US Letter is 12240 x 15840.
            /// </summary>
            internal int PaperWidth, PaperHeight;   // twips
            internal bool ApplyPaperSize;
            internal bool SetWidowOrphan;
            internal bool EnableTracking;
            internal int CurTabType;

            // fields, tags, pictures, frames
            internal string FieldCode;              // field instruction, null when none
            internal int InitFieldId;
            internal int PrevField;
            internal int TagId;
            internal int pict;                      // picture of a text input form field, -1 when none
            internal int FirstAnimPict;
            internal int PictFID;
            internal int PictFrameLine, PictFrameCol;
            internal int InitialParaFID;
            internal bool TableInFrame;

            // tables
            internal int CurTblLevel;
            internal StrRtfTblLevel[] TblLevel;
            internal int OpenRowId, OpenCellId, OpenLastCellX;
            internal int InitTblCol;
            internal bool PastingColumn;
            internal bool EmbedTable;
            internal bool TableRead;
            internal int InitialCell;
            internal int InsertBefCell, InsertAftCell;
            internal int PrevCellX;
            internal int CellFlow;

            // lists
            internal int[] XlateLs;                 // RTF \ls number -> list override slot

            // words that act on later words, header/footer block, footnote numbers (ProcessRtfControl)
            internal int CurBorder;                 // border kind the border words apply to (0..3 paragraph sides, 12 box ...)
            internal int CurTabFlags;               // leader of the next \tx
            internal StrSect DocSect;               // the document's page (\paperw, \margl ...), which \sectd restores
            /// <summary>
            /// Because 0 means none, a block is recognised only when its group sits at level 1 or
            /// deeper.
            /// </summary>
            internal int HdrFtrLevel;               // group level of the header/footer block being read, 0 = none
            internal char HdrFtrChar;               // its delimiter character (HDR_CHAR ...)
            internal int HdrFtrOpenLine;            // its opening delimiter line
            internal int HdrFtrSave;                // e.RtfInHdrFtr before the block
            internal int FtnNbr, EndNbr;            // footnotes and endnotes numbered so far
            /// <summary>
            /// These initializers run only when the ClsRtf is created; InitArray resets neither
            /// them nor FtnNbr and EndNbr. Endnotes start in format 3 (roman) and footnotes in 0
            /// (arabic).
            /// </summary>
            internal int FtnStart = 1, EndStart = 1;    // first numbers (\ftnstart, \aftnstart)
            internal int FtnNumFmt, EndNumFmt = 3;  // FmtRtfFootnoteNbr formats: 0 arabic, 1 alpha, 2 ALPHA, 3 roman, 4 ROMAN
            internal int FtnMarkLine = -1;          // line of the last footnote reference mark

            /*****************************************************************************
                InitArray:
                Allocate the buffers and tables of a new RTF read.
            ******************************************************************************/
            internal void InitArray()
            {
                // The arrays stay null until this runs. text and stack hold 1000 characters each,
                // so StackLen cannot go past 1000.
                stack = new char[1000];
                text = new char[1000];
                // Tables nest at most 100 levels deep, so CurTblLevel must stay below 100.
                TblLevel = new StrRtfTblLevel[100];
                // RTF \ls numbers index this directly, so they must stay below 2000.
                XlateLs = new int[2000];
                OutBuf = "";
                OutBufLen = 0;
                CurWord = "";
                param = "";
                pict = -1;
            }
        }

        /// Table state of one nesting level while reading RTF: ClsRtf.TblLevel[].
        internal struct StrRtfTblLevel
        {
            internal int CurRowId, CurCellId, LastCellX;
            internal int OpenRowId, OpenCellId, OpenLastCellX;
            internal int InitTblCol;
            internal bool PastingColumn;
        }

        /// Properties of the shape read in a group (\shp): StrRtfGroup.shape.
        internal struct StrRtfShape
        {
            internal int type;                      // shape type, -1 = none
            internal int x, y, width, height;       // twips
            internal int FrmFlags;                  // paragraph frame flags
            internal int WrapType, WrapSide;        // \shpwr, \shpwrk
            internal int ZOrder;
            internal int align;
            internal int LineWdth;                  // twips
            internal Color LineColor;
            internal Color BackColor;
            internal int DistFromText;              // twips
            internal int FillPattern;
            internal int FillPict;                  // picture that fills the shape
        }

        /// Position and size of a shape group (\shpgrp): StrRtfGroup.ShpGrp.
        internal struct StrShpGrp
        {
            internal int left, top, width, height;                          // twips
            internal int GroupLeft, GroupTop, GroupWidth, GroupHeight;      // the group's own coordinates
        }

        /// Paragraph frame being read: StrRtfGroup.ParaFrameInfo, e.RtfParaFrameInfo.
        internal struct StrRtfParaFrameInfo
        {
            internal int x, y, width, height;       // twips
            internal int ZOrder;
            internal int DistFromText;
        }

        /// One entry of the RTF font table.
        internal class StrRtfFont
        {
            internal bool InUse;
            internal int FontId;                    // RTF font number
            internal int CharSet;
            internal string family;
            internal string name;
            internal string name2;                  // alternative name (\falt)

            /*****************************************************************************
                init:
                Reset the entry and return it.
            ******************************************************************************/
            internal StrRtfFont init()
            {
                // Strings go back to "" rather than null. Returning this lets new
                // StrRtfFont().init() allocate and reset in one expression.
                InUse = false;
                FontId = 0;
                CharSet = 1;
                family = "";
                name = "";
                name2 = "";
                return this;
            }
        }

        /// One entry of the RTF colour table.
        internal struct StrRtfColor
        {
            internal Color color;
        }

        /// An embedded object read from RTF (\object).
        internal struct StrRtfObject
        {
            internal int ObjectType;
            internal int ObjectSize;
            internal int ObjectAspect;
            internal bool ObjectUpdate;
            internal int pict;
            internal byte[] data;
        }

        /// A picture read from RTF (\pict, form fields, linked pictures).
        internal class StrRtfPict
        {
            internal int type;                      // picture type (WMETAFILE ...), -1 = none
            internal int PictType;
            internal Guid ImageType;
            internal int PictId;                    // existing picture, 0 = none
            internal int FormId;                    // form field kind, -1 = none
            internal ClsForm form;
            internal int width, height;             // twips
            internal int OrigWidth, OrigHeight;     // twips
            internal int CropLeft, CropRight, CropTop, CropBot;
            /// <summary>
            /// A value of 50 halves the picture's size and 200 doubles it.
            /// </summary>
            internal int ScaleX, ScaleY;            // percent, 0 = none
            internal int BitsPerPixel, planes, WidthBytes;
            internal int align;
            internal byte[] data;
            internal int DataSize;
            internal Image image;
            internal IntPtr hMeta;
        }

        /// Description of a form field or control.
        internal class ClsForm
        {
            internal string CtlClass = "";
            internal string name = "";
            internal string InitText = "";
            internal int InitNum;
            internal int MaxLen;
            internal int FontId;
            internal Color TextBkColor;
            internal int flags;
        }

        /// Properties of one RTF group level: ClsRtf.group[].
        internal struct StrRtfGroup
        {
            internal ClsRtf rtf;
            /// <summary>
            /// The tables below are array references. A level copied from another points at the
            /// same arrays, so a change made through one level is seen by the other.
            /// </summary>
            internal int RtfGroup;                  // level that owns the font/colour/style tables
            internal int level;                     // table nesting level
            internal int flags;                     // paragraph flags
            internal int pflags;
            internal int gflags, gflags2;

            // tables of the owning level
            internal StrRtfFont[] font;
            internal int MaxRtfFonts;
            internal StrRtfColor[] color;
            internal int[] RtfSID;                  // RTF style number -> style id
            internal int MaxRtfSID;
            internal int DefFont;

            // character formatting
            internal string TypeFace;
            internal string FontFamily;
            internal int CharSet;
            internal int CharType;
            /// <summary>
            /// For example, 24 half points is 12 pt.
            /// </summary>
            internal int PointSize2;                // half points
            internal int style;
            internal int StyleOff;
            internal Color TextColor, TextBkColor, UlineColor;
            internal int CharBkPat;
            internal Color CharPatFC, CharPatBC;
            internal int CharScaleX;
            internal int expand, offset;
            internal bool caps;
            internal int lang;
            internal int CharStyId, ParaStyId, NextStyId;
            internal int AuxId, CharId;
            internal int TextAngle;
            internal int IgnoreCount, UcIgnoreCount;
            internal char EndnoteMarker;

            // revisions
            internal bool revised, deleted;
            internal int InsRev, DelRev;
            internal StrTime InsTime, DelTime;

            // paragraph formatting
            internal int LeftIndent, RightIndent, FirstIndent;
            internal int SpaceBefore, SpaceAfter, SpaceBetween, LineSpacing;
            internal int ParShading;
            internal Color ParaBkColor, ParaBorderColor;
            internal int BorderMargin;
            internal int[] BorderWidth;             // by RTF border kind
            internal Color[] BorderColor;
            internal int[] BorderSpace;
            internal int flow;
            internal int OutlineLevel;
            internal StrTab tab;
            internal StrBlt blt;
            internal int RtfLs, ListLvl;

            // tables
            internal bool InTable;
            internal int CellShading;
            internal Color CellPatFC, CellPatBC;
            internal int CellColSpan;
            internal int CellMargin;
            internal int CellFlags;

            // frames, shapes, pictures, fields
            internal StrRtfParaFrameInfo ParaFrameInfo;
            internal int ParaFID;
            internal int FrmFlags;
            internal int TextBoxMargin;
            internal int HPageGroup;
            internal StrRtfShape shape;
            internal StrShpGrp ShpGrp;
            internal int PictId;
            internal int LinkPictWidth, LinkPictHeight;
            internal int FieldId;
            internal int FieldGroup;

            /*****************************************************************************
                init:
                Fill the group with its defaults (in place).
            ******************************************************************************/
            internal void init()
            {
                // Assigning this wipes every field, the array references included, before the
                // defaults below go in. Because this is a struct method, it fills only the
                // variable it is called on. Called on group[i] it fills that element; called on a
                // copy or on a readonly field, it fills a copy that is then lost.
                this = new StrRtfGroup();
                TypeFace = "";
                FontFamily = "";
                // This is 1, as in StrRtfFont.init, not RES_ANSI (0).
                CharSet = 1;
                CharStyId = 1;
                TextColor = Color.Black;
                TextBkColor = CLR_WHITE;
                UlineColor = CLR_AUTO;
                CharPatFC = Color.Black;
                CharPatBC = CLR_WHITE;
                ParaBkColor = CLR_WHITE;
                ParaBorderColor = CLR_AUTO;
                CellPatFC = Color.Black;
                CellPatBC = CLR_WHITE;
                CellColSpan = 1;
                UcIgnoreCount = 1;
                // The default is -1 so that it stays apart from outline level 0.
                OutlineLevel = -1;
                // Each init gives the level fresh arrays of 20 border kinds. Copying a group
                // struct to another level copies only the array references, so both levels write
                // into the same arrays until one of them runs init.
                BorderWidth = new int[20];
                BorderColor = new Color[20];
                BorderSpace = new int[20];
                // default(Color) is Color.Empty, not black, so every border kind is set to the
                // automatic colour explicitly.
                for (int i = 0; i < BorderColor.Length; i++)
                    BorderColor[i] = CLR_AUTO;
                tab = new StrTab();
                blt = new StrBlt().init();
                // The type is -1 because 0 would be read as a shape type.
                shape.type = -1;
                shape.WrapType = 1;
                shape.LineColor = Color.Black;
                shape.BackColor = Color.White;
            }
        }
    }
}
