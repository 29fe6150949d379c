using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace CalvoTia.TE
{
    /// Record types of the editor state (the elements of Tern's arrays and its composite fields).
    internal static partial class tc
    {
        // ---------------------------------------------------------------- text lines

        /// One text line of the document: e.text[line].
        internal class StrLine
        {
            internal char[] txt;            // characters of the line (len used)
            internal int len;               // number of characters in the line
            internal ushort[] fmt;          // per-character font ids, null when the whole line uses UniFmt
            internal ushort UniFmt;         // font id of every character when fmt is null
            internal ushort[] ctid;         // per-character CharTag ids, null when the line has none
            internal int pfmt;              // paragraph format id (index into PfmtId)
            internal int cid;               // table cell id, 0 = not in a table
            internal int fid;               // paragraph frame id, 0 = not in a frame
            internal StrTabw tabw;          // auxiliary line information, null when none
            internal int flags;             // line flags (LFLAG_*)
            internal int flags2;            // more line flags (RTL, footnote mark, header/footer ...)
            internal int x;                 // x offset of the line's text, layout units
            internal int y;                 // y offset of the line, layout units
            internal int height;            // height of the line, layout units
            internal int page;              // page that holds the line

            /*****************************************************************************
                StrLine:
                An empty line.
            ******************************************************************************/
            internal StrLine()
            {
                // txt is an empty array rather than null, so a new line with len 0 can be read
                // without a null check. fmt, ctid and tabw stay null, which means one font
                // (UniFmt), no character tags and no auxiliary information.
                txt = new char[0];
            }
        }

        /// Auxiliary information of a text line: e.text[line].tabw.
        internal class StrTabw
        {
            internal int type;              // PM_* bits: section line, end of cell/row, frame space (1024) ...
            internal int section;           // section of a section-break line
            internal int count;             // number of entries used
            internal byte[] CharFlags;      // per-character table border flags (1 left, 2 right)
            internal int CharFlagsLen;      // number of entries in CharFlags
            internal string ListText;       // list number text shown before the line
            internal int ListFontId;        // font of the list number text
            internal int FrameCharPos;      // column of the frame-space character
            internal int FrameX;            // x of the frame space, layout units
            internal int FrameWidth;        // width of the frame space, layout units
            internal int FrameScrWidth;     // width of the frame space as painted, pixels

            /*****************************************************************************
                StrTabw:
                Empty line information.
            ******************************************************************************/
            internal StrTabw()
            {
                // A line without a list number holds an empty string here, not null.
                ListText = "";
                // -1 marks a line without a frame-space character, because 0 would be a column of
                // the line.
                FrameCharPos = -1;
            }
        }

        /// One undo record: a range of the text and what was done to it (SaveUndo): e.undo[].
        internal class StrUndo
        {
            internal char type;             // 'I' inserted
            internal int BegLine;           // first character of the range
            internal int BegCol;
            internal int EndLine;           // last character of the range (inclusive)
            internal int EndCol;
            internal int BegPos;            // the same range as absolute character positions
            internal int EndPos;
        }

        /// One segment of a line in logical order: e.pScrSeg[].
        internal struct StrLineSeg
        {
            /// <summary>
            /// StrLineSeg is a struct, so reading an element of e.pScrSeg into a local gives a
            /// copy, and changes to that copy do not reach the array.
            /// </summary>
            internal int col;               // first column of the segment
            internal int count;             // number of characters
            internal bool rtl;              // the segment runs right to left
        }

        // ---------------------------------------------------------------- fonts and pictures

        /// One entry of the font table (fonts, pictures and objects): e.TerFont[], e.PrtFont[].
        internal class StrFont
        {
            internal bool InUse;
            internal Graphics gr;           // the Graphics the font was made for
            internal Font font;             // the font object
            internal Font hFont;            // the font selected by OurSetFont (same font)
            internal string TypeFace;
            internal int FontFamily;
            internal byte CharSet;
            internal int TwipsSize;         // size in twips
            internal int style;             // style bits (bold, italic, underline, picture 128, protect 512 ...)
            internal int flags;
            internal int TempStyle;
            internal Color TextColor;
            internal Color TextBkColor;
            internal Color UlineColor;
            internal int height;            // cell height, pixels (printer font: printer units)
            internal int BaseHeight;        // ascent, pixels
            internal int BaseHeightAdj;     // baseline adjustment, pixels
            internal int[] CharWidth;       // width of each character code; [24] holds a picture's width
            internal Dictionary<char, int> WideCharWidth;  // widths of the characters from 256 on measured so far (CreateOneFont)
            internal int offset;            // super/subscript offset, twips
            internal int expand;            // character spacing, twips
            internal int TextAngle;         // rotation in degrees
            internal bool rtl;              // right-to-left font
            internal int lang;
            internal int CharStyId;         // character style
            internal int ParaStyId;         // paragraph style
            internal int CharId;
            internal int AuxId;
            internal int FieldId;           // field type, 0 = none
            internal string FieldCode;      // field instruction
            internal int InsRev;            // inserting reviewer, 0 = none
            internal int DelRev;            // deleting reviewer, 0 = none
            internal StrTime InsTime;       // time of insertion, null = none
            internal StrTime DelTime;       // time of deletion, null = none

            // pictures and objects (style & 128)
            internal int PictType;
            internal Guid ImageType;        // ImageFormat.Guid of the picture
            internal int ObjectType;
            internal int FrameType;         // 0 inline, else the picture sits in a paragraph frame
            internal int ParaFID;           // paragraph frame of the picture
            internal int PictAlign;
            internal int PictWidth;         // display size, twips
            internal int PictHeight;
            internal int OrigPictWidth;     // original size, twips
            internal int OrigPictHeight;
            internal int bmWidth;           // bitmap/metafile size, pixels
            internal int bmHeight;
            internal int CropLeft;          // cropping, twips
            internal int CropRight;
            internal int CropTop;
            internal int CropBot;
            internal int PictX;             // last painted position, window pixels
            internal int PictY;
            internal int DispFrame;         // frame the picture was last painted in
            internal Image image;
            internal IntPtr hMeta;          // metafile handle (Win32.SetMetaFileBitsEx)
            internal byte[] PictData;       // raw picture data
            internal string LinkFile;       // file a linked picture comes from, null = embedded
            internal byte[] ObjData;        // data of an embedded or linked object (\objdata), null = none
            internal ClsForm form;          // form field / control description
            internal Control ctl;           // the control of a form field or object
            internal StrAnim anim;          // animation sequence, null = not animated

            /*****************************************************************************
                StrFont:
                An unused font-table entry with room for the character widths, in the default
                colours (automatic text and underline on white: a picture slot is painted on them).
            ******************************************************************************/
            internal StrFont()
            {
                TypeFace = "";
                // Widths of character codes 0–255 are kept in this array. WideCharWidth is not
                // created here and starts as null.
                CharWidth = new int[256];
                TextColor = CLR_AUTO;
                TextBkColor = CLR_WHITE;
                UlineColor = CLR_AUTO;
            }

            /*****************************************************************************
                Copy:
                A shallow copy of the entry (it shares the font object and the width cache).
            ******************************************************************************/
            internal StrFont Copy()
            {
                // MemberwiseClone copies references, so the copy and the original share CharWidth,
                // WideCharWidth, the Font and Graphics objects, the image, the picture and object
                // data, the animation and the revision times. Writing a width into the copy's
                // CharWidth changes the original's as well. Give the copy its own array before
                // changing one in place.
                return (StrFont)MemberwiseClone();
            }
        }

        /// Animation state of an animated picture: e.TerFont[pict].anim.
        internal class StrAnim
        {
            internal int CurAnim;           // picture shown now
            internal int NextAnim;          // picture that follows this one
            internal int TimerId;           // running timer, 0 = none
            internal int delay;             // display time of this picture, milliseconds
        }

        /// Date and time of a revision (\revdttm): StrRtfGroup.InsTime/DelTime, e.TerFont[].InsTime, e.TrackTime.
        internal class StrTime
        {
            internal DateTime time;

            /*****************************************************************************
                StrTime:
                A revision time, now.
            ******************************************************************************/
            internal StrTime()
            {
                // A new StrTime holds the local time at which it was created.
                time = DateTime.Now;
            }

            /*****************************************************************************
                Copy:
                A copy of the revision time.
            ******************************************************************************/
            internal StrTime Copy()
            {
                StrTime t = new StrTime();
                // The constructor first stored the current time. This assignment replaces it, so
                // the copy carries the source's time and compares equal to it.
                t.time = time;
                return t;
            }

            /*****************************************************************************
                Equals:
                Two revision times are equal when they hold the same time.
            ******************************************************************************/
            public override bool Equals(object obj)
            {
                StrTime t = obj as StrTime;
                // Anything that is not a StrTime, including null, compares unequal. DateTime
                // equality compares the tick counts.
                return t != null && t.time == time;
            }

            /*****************************************************************************
                GetHashCode:
                Hash code of the revision time.
            ******************************************************************************/
            public override int GetHashCode()
            {
                // The hash is taken from the same DateTime that Equals compares, so equal revision
                // times give equal hash codes.
                return time.GetHashCode();
            }
        }

        /// Text metrics of the window font: e.TerTextMet.
        internal struct StrTextMet
        {
            internal int tmHeight;
            internal int tmExternalLeading;
            internal int tmAveCharWidth;
        }

        // ---------------------------------------------------------------- paragraphs, styles, tabs, lists

        /// One paragraph format: e.PfmtId[].
        internal class StrPfmt
        {
            internal int LeftIndentTwips;
            internal int RightIndentTwips;
            internal int FirstIndentTwips;
            internal int LeftIndent;        // the indents in screen pixels
            internal int RightIndent;
            internal int FirstIndent;
            internal int TabId;
            internal int BltId;
            internal int StyId;
            internal int shading;
            internal int flags;             // alignment, borders, PAGE_HDR_FTR ...
            internal int pflags;            // PMF_* bits
            internal int SpaceBefore;       // twips
            internal int SpaceAfter;
            internal int SpaceBetween;
            internal int LineSpacing;
            internal Color BkColor;
            internal Color BorderColor;
            internal int BorderSpace;       // twips
            internal int flow;              // text flow (RTL)

            /*****************************************************************************
                Copy:
                A copy of the paragraph format.
            ******************************************************************************/
            internal StrPfmt Copy()
            {
                // Every field is a value type (Color is a struct), so MemberwiseClone already
                // gives a copy that shares nothing with this format.
                return (StrPfmt)MemberwiseClone();
            }
        }

        /// One style sheet entry: e.StyleId[].
        internal class StrStyleId
        {
            internal bool InUse;
            internal int type;              // 1 character style, 2 paragraph style
            internal string name;
            internal int next;              // style of the next paragraph
            internal int RtfIndex;          // index in the RTF file, -1 = none
            internal int flags;
            internal string TypeFace;
            internal int FontFamily;
            internal int TwipsSize;
            internal int style;
            internal Color TextColor;
            internal Color TextBkColor;
            internal Color UlineColor;
            internal int expand;
            internal int offset;
            internal int LeftIndentTwips;
            internal int RightIndentTwips;
            internal int FirstIndentTwips;
            internal int ParaFlags;
            internal int pflags;
            internal int shading;
            internal int SpaceBefore;
            internal int SpaceAfter;
            internal int SpaceBetween;
            internal int LineSpacing;
            internal Color ParaBkColor;
            internal Color ParaBorderColor;
            internal int OutlineLevel;
            internal int TabId;
            internal int BltId;

            /*****************************************************************************
                StrStyleId:
                An unused style entry.
            ******************************************************************************/
            internal StrStyleId()
            {
                name = "";
                TypeFace = "";
                // Set explicitly because the field's zero default would not mean "no index".
                RtfIndex = -1;
            }
        }

        /// One tab table: e.TerTab[] (and StrRtfGroup.tab).
        internal class StrTab
        {
            internal int count;             // number of tab stops
            internal int[] pos;             // positions, twips
            internal int[] type;            // TabType values
            internal byte[] flags;          // leader of each stop

            /*****************************************************************************
                StrTab:
                An empty tab table with room for its stops.
            ******************************************************************************/
            internal StrTab()
            {
                // A table holds at most 32 stops. The arrays do not grow here, so count must not
                // go above 32.
                pos = new int[32];
                type = new int[32];
                flags = new byte[32];
            }

            /*****************************************************************************
                Copy:
                A copy of the tab table with its own arrays.
            ******************************************************************************/
            internal StrTab Copy()
            {
                // new StrTab() allocates 32-entry arrays that the clones below then replace. The
                // copy therefore keeps this table's array lengths and contents, and adding or
                // moving stops in one table does not affect the other.
                StrTab t = new StrTab();
                t.count = count;
                t.pos = (int[])pos.Clone();
                t.type = (int[])type.Clone();
                t.flags = (byte[])flags.Clone();
                return t;
            }
        }

        /// One bullet/numbering entry: e.TerBlt[] (and StrRtfGroup.blt).
        internal struct StrBlt
        {
            internal bool IsBullet;
            internal int NumberType;        // 0 decimal, 1/2 alpha, 3/4 roman, 5 list ...
            internal int level;
            internal int start;
            internal string BefText;        // text before the number
            internal char AftChar;          // character after the number
            internal char BulletChar;
            internal int font;              // bullet font: 1 Symbol, 2 Wingdings
            internal int flags;
            internal int ls;                // list override
            internal int lvl;               // list level

            /*****************************************************************************
                init:
                A bullet entry with its defaults.
            ******************************************************************************/
            internal StrBlt init()
            {
                // init ignores the value it is called on and returns a fresh entry, so its result
                // has to be stored (b = b.init()); calling it on its own changes nothing. BefText
                // is set to "" because a default struct holds null there.
                StrBlt b = new StrBlt();
                b.BefText = "";
                b.start = 1;
                return b;
            }
        }

        /// One list level: StrList.level[], StrListOr.level[].
        internal struct StrListLevel
        {
            internal int start;
            internal int NumType;           // \levelnfc
            internal int CharAft;           // \levelfollow
            internal int MinIndent;
            internal int flags;
            internal char[] text;           // \leveltext: length, then text with level placeholders
            internal int FontId;
            internal int FontStylesOff;

            /*****************************************************************************
                init:
                A list level with its defaults and room for its text.
            ******************************************************************************/
            internal StrListLevel init()
            {
                // This returns a new level and leaves the one it is called on unchanged, so the
                // caller must store the result. A default StrListLevel has a null text and a start
                // of 0; init gives a start of 1 and a 50-character text array.
                StrListLevel l = new StrListLevel();
                l.start = 1;
                l.text = new char[50];
                return l;
            }

            /*****************************************************************************
                Copy:
                A copy of the list level with its own text array.
            ******************************************************************************/
            internal StrListLevel Copy()
            {
                // Assigning this copies the struct by value, but the copy would still share the
                // text array with this level, so text is cloned. A null text stays null.
                StrListLevel l = this;
                if (text != null)
                    l.text = (char[])text.Clone();
                return l;
            }
        }

        /// One list definition: e.list[].
        internal class StrList
        {
            internal bool InUse;
            internal int id;
            internal int TmplId;
            internal int flags;
            internal string name;
            internal int FontId;
            internal int LevelCount;
            internal StrListLevel[] level;

            /*****************************************************************************
                StrList:
                An unused list.
            ******************************************************************************/
            internal StrList()
            {
                // An unused list has an empty name rather than null, and its level array is not
                // created here.
                name = "";
            }
        }

        /// One list override: e.ListOr[].
        internal class StrListOr
        {
            internal bool InUse;
            internal int ListIdx;           // the list it overrides
            internal int RtfLs;             // \ls number in the RTF file
            internal int LevelCount;
            internal StrListLevel[] level;
        }

        /// One character tag (bookmarks, tags): e.CharTag[].
        internal struct StrCharTag
        {
            internal bool InUse;
            internal int type;
            internal string name;
            internal int next;              // next tag on the same character, 0 = none
            internal int AuxInt;
            internal string AuxText;
        }

        /// One reviewer of tracked changes: e.reviewer[].
        internal struct StrReviewer
        {
            internal string name;
            internal int RtfId;
            internal Color InsColor;
            internal Color DelColor;
        }

        // ---------------------------------------------------------------- tables

        /// One table row: e.TableRow[].
        internal class StrTableRow
        {
            internal bool InUse;
            internal int FirstCell;
            internal int LastCell;
            internal int PrevRow;
            internal int NextRow;
            internal int flags;
            internal int indent;            // twips
            internal int AddedIndent;
            internal int CellMargin;
            internal int MinHeight;         // \trrh, twips: at least (> 0) or exactly (< 0) this height; 0 = automatic
            internal int align;             // \trqc / \trqr: tc.PARA_CENTER / tc.PARA_RIGHT; 0 = left

            /*****************************************************************************
                StrTableRow:
                An unused row.
            ******************************************************************************/
            internal StrTableRow()
            {
                // The constructor goes through init, so a new row and a reset row start from the
                // same values.
                init();
            }

            /*****************************************************************************
                init:
                Reset the row to an unused row without cells; returns the row.
            ******************************************************************************/
            internal StrTableRow init()
            {
                InUse = false;
                // -1 in a link means there is no such cell or row, so an unused row is not linked
                // into any table. init returns this so that a reset can be used directly where a
                // row is expected.
                FirstCell = LastCell = -1;
                PrevRow = NextRow = -1;
                flags = indent = AddedIndent = CellMargin = MinHeight = align = 0;
                return this;
            }

            /*****************************************************************************
                Copy:
                A copy of the row.
            ******************************************************************************/
            internal StrTableRow Copy()
            {
                // All fields are value types, so the copy shares nothing with this row. Its
                // FirstCell, LastCell, PrevRow and NextRow still hold the same indices, though, so
                // copying a row does not duplicate its cells or its place in the table.
                return (StrTableRow)MemberwiseClone();
            }
        }

        /// Layout information of a table row: e.TableAux[].
        internal struct StrTableAux
        {
            internal int flags;
            internal int FirstPage;
            internal int LastPage;
            internal int FrmBegX;           // layout units
            internal int FrmEndX;
        }

        /// One table cell: e.cell[].
        internal class StrCell
        {
            internal bool InUse;
            internal int row;
            internal int PrevCell;
            internal int NextCell;
            internal int ParentCell;
            internal int level;             // table nesting level
            internal int x;                 // twips
            internal int width;
            internal int FixWidth;
            internal int margin;
            internal int ColSpan;
            internal int RowSpan;
            internal int flags;
            internal int border;            // 1 top, 2 bottom, 4 left, 8 right
            internal int[] BorderWidth;     // twips: top, bottom, left, right
            internal Color[] BorderColor;
            internal int shading;
            internal Color BackColor;
            internal int TextAngle;
            internal int FirstLine;
            internal int LastLine;

            /*****************************************************************************
                StrCell:
                An unused cell.
            ******************************************************************************/
            internal StrCell()
            {
                BorderWidth = new int[4];
                BorderColor = new Color[4];
                ColSpan = RowSpan = 1;
                // -1 at both ends means the cell holds no text lines yet. A span of 1 means the
                // cell covers only its own column and row.
                FirstLine = LastLine = -1;
                // A new cell has a white background. Its borders are 0 wide and use the default
                // Color until they are set.
                BackColor = CLR_WHITE;
            }

            /*****************************************************************************
                Copy:
                A copy of the cell with its own border arrays.
            ******************************************************************************/
            internal StrCell Copy()
            {
                // MemberwiseClone alone would leave the two cells sharing their border arrays, so
                // editing one cell's borders would also change the other's. Both arrays are
                // cloned. Color is a struct, so cloning the array copies the colours themselves.
                StrCell c = (StrCell)MemberwiseClone();
                c.BorderWidth = (int[])BorderWidth.Clone();
                c.BorderColor = (Color[])BorderColor.Clone();
                return c;
            }
        }

        /// Layout information of a table cell: e.CellAux[].
        internal struct StrCellAux
        {
            internal int flags;
        }

        // ---------------------------------------------------------------- frames, pages, sections

        /// One screen frame (a drawable area of the page): e.frame[].
        internal class StrFrame
        {
            internal int x;                 // box, document pixels
            internal int y;
            internal int width;
            internal int height;
            internal int SpaceTop;          // inner margins, pixels
            internal int SpaceBot;
            internal int SpaceLeft;
            internal int SpaceRight;
            internal int PageFirstLine;     // inclusive line range
            internal int PageLastLine;
            internal int ScrFirstLine;      // lines painted in the visible part
            internal int ScrLastLine;
            internal int ScrX;              // visible part, document pixels
            internal int ScrY;
            internal int ScrWidth;
            internal int ScrHeight;
            internal int RowOffset;         // first index in RowX/RowY/RowHeight
            internal int level;             // table nesting level of the text
            internal int flags;
            internal bool empty;            // no text lines
            internal int border;            // 1 top, 2 bottom, 4 left, 8 right
            internal int[] BorderWidth;     // twips
            internal Color[] BorderColor;
            internal int LeftBorderWdth;    // layout units
            internal int ParaFrameId;
            internal int CellId;
            internal int RowId;
            internal int sect;
            internal int page;              // page the frame belongs to (RefreshFrames)
            internal int shading;
            internal Color BackColor;
            internal int BoxFrame;
            internal int DispFrame;         // frame to draw in this slot

            /*****************************************************************************
                StrFrame:
                An empty frame.
            ******************************************************************************/
            internal StrFrame()
            {
                BorderWidth = new int[4];
                BorderColor = new Color[4];
                // PageFirstLine stays 0, so together with PageLastLine = -1 the inclusive page
                // range 0..-1 holds no line. The screen range -1..-1 means no line has been
                // painted yet.
                PageLastLine = ScrFirstLine = ScrLastLine = -1;
                BackColor = CLR_WHITE;
            }
        }

        /// One paragraph frame (text box, positioned picture, drawing object): e.ParaFrame[].
        internal class StrParaFrame
        {
            internal bool InUse;
            internal int flags;
            internal int x;                 // twips
            internal int y;
            internal int width;
            internal int height;
            internal int MinHeight;
            internal int ParaY;
            internal int OrgX;
            internal int OrgY;
            internal int GroupX;
            internal int GroupY;
            internal int margin;
            internal int DistFromText;
            internal int ZOrder;
            internal int ShapeType;
            internal int LineType;
            internal int LineWdth;          // twips
            internal Color LineColor;
            internal Color BackColor;
            internal int FillPattern;
            internal int FillPict;
            internal int pict;              // picture of a picture frame
            internal int TextAngle;
            internal int TextLine;

            /*****************************************************************************
                StrParaFrame:
                An unused paragraph frame.
            ******************************************************************************/
            internal StrParaFrame()
            {
                // A new paragraph frame has a black outline on white. Its size, position and
                // picture fields all start at 0.
                LineColor = Color.Black;
                BackColor = CLR_WHITE;
            }
        }

        /// Header or footer line range of a section: StrSect.hdr/ftr/fhdr/fftr.
        internal struct StrHdrFtr
        {
            /// <summary>
            /// StrHdrFtr is a struct: reading s.hdr into a local gives a copy, and changes to that
            /// local do not reach the section.
            /// </summary>
            internal int FirstLine;
            internal int LastLine;
        }

        /// One section: e.TerSect[].
        internal class StrSect
        {
            internal bool InUse;
            internal int flags;
            internal bool IsPortrait;
            internal PaperKind PprKind;
            internal float PprWidth;        // paper, inches
            internal float PprHeight;
            internal float PgWidth;         // page as laid out (orientation applied), inches
            internal float PgHeight;
            internal float LeftMargin;      // inches
            internal float RightMargin;
            internal float TopMargin;       // inches (\margt, \margtsxn)
            internal float BotMargin;       // inches (\margb, \margbsxn)
            internal float HdrMargin;       // header distance from the page top, inches (\headery)
            internal float FtrMargin;       // footer distance from the page bottom, inches (\footery)
            internal int columns;           // text columns (\cols), at least 1
            internal float ColumnSpace;     // space between columns, inches (\colsx)
            internal int BreakType;         // break that starts the section: SECT_BRK_* (\sbknone, \sbkcol, \sbkpage, \sbkeven, \sbkodd)
            internal bool TitlePage;        // the first page uses the first-page header/footer (\titlepg)
            internal bool RestartPageNo;    // page numbers restart at FirstPageNo (\pgnrestart)
            internal int FirstPageNo;       // first page number when restarting (\pgnstarts)
            internal int FirstLine;         // lines of the section (RecreateSections), inclusive
            internal int LastLine;
            internal int TextWidth;         // text width of a column, pixels (SetSectPageSize)
            internal int TextHeight;        // text height of a page, pixels (SetSectPageSize)
            internal int LineStep;          // line numbering step
            internal int border;            // page border sides
            internal int BorderType;
            internal int[] BorderWidth;     // twips
            internal int[] BorderSpace;     // twips
            internal Color BorderColor;
            internal StrHdrFtr hdr;         // header, footer, first-page header and footer
            internal StrHdrFtr ftr;
            internal StrHdrFtr fhdr;
            internal StrHdrFtr fftr;

            /*****************************************************************************
                StrSect:
                A section with the default page: letter, portrait, one-inch margins.
            ******************************************************************************/
            internal StrSect()
            {
                // A new section is in use from the start, unlike the other records here, which
                // begin with InUse false.
                InUse = true;
                IsPortrait = true;
                PprKind = PaperKind.Letter;
                PprWidth = PgWidth = 8.5f;
                PprHeight = PgHeight = 11f;
                LeftMargin = RightMargin = 1f;
                TopMargin = BotMargin = 1f;
                HdrMargin = FtrMargin = 0.5f;
                // columns starts at 1, the least value the field allows.
                columns = 1;
                ColumnSpace = 0.5f;
                FirstPageNo = 1;
                // With FirstLine left at 0, the inclusive range 0..-1 holds no line until the
                // section is given its lines.
                LastLine = -1;
                // Both values follow from the default page: (8.5 − 1 − 1) × 96 = 624 pixels wide
                // and (11 − 1 − 1) × 96 = 864 pixels high. They no longer match if the default
                // size or margins above change.
                TextWidth = 624;            // 6.5 inches at 96 pixels per inch until SetSectPageSize
                TextHeight = 864;           // 9 inches
                LineStep = 1;
                BorderWidth = new int[4];
                BorderSpace = new int[4];
                BorderColor = Color.Black;
                // -1 at both ends marks a header or footer that the section does not have. hdr,
                // ftr, fhdr and fftr are struct fields, so these assignments write into the
                // section itself.
                hdr.FirstLine = hdr.LastLine = -1;
                ftr.FirstLine = ftr.LastLine = -1;
                fhdr.FirstLine = fhdr.LastLine = -1;
                fftr.FirstLine = fftr.LastLine = -1;
            }

            /*****************************************************************************
                Copy:
                A copy of the section with its own arrays.
            ******************************************************************************/
            internal StrSect Copy()
            {
                // The two int arrays are cloned so the copy's page border can change without
                // touching this section. BorderColor and the four header/footer ranges are
                // structs, so they are copied by value with the rest.
                StrSect s = (StrSect)MemberwiseClone();
                s.BorderWidth = (int[])BorderWidth.Clone();
                s.BorderSpace = (int[])BorderSpace.Clone();
                return s;
            }
        }

        /// One page: e.PageInfo[].
        internal struct StrPageInfo
        {
            internal int FirstLine;         // inclusive line range
            internal int LastLine;
            internal int DispNbr;           // displayed page number
        }

        // ---------------------------------------------------------------- screen bookkeeping

        /// One hilighted rectangle to draw after painting: e.HlSeg[].
        internal struct StrHlSeg
        {
            internal int x;                 // document pixels
            internal int y;
            internal int width;
            internal int height;
        }

        /// One picture whose drawing is postponed: e.PendPict[].
        internal struct StrPendPict
        {
            internal int pict;
            internal int x;
            internal int y;
            internal int width;
            internal int height;
            internal int count;
            internal int LineNo;
        }

        /// One child control placed on the screen: e.ScrCtl[].
        internal class StrScrCtl
        {
            internal bool InUse;
            internal int pict;
            internal Control ctl;
            internal int LineNo;
            internal int PaintId;
            internal int x;                 // client pixels
            internal int y;
            internal int width;
            internal int height;
        }

        /// One drag object (ruler markers, frame and cell handles): e.DragObj[].
        internal class StrDragObj
        {
            internal bool InUse;
            internal int type;              // DragObjectType value
            internal int id1;
            internal int HotRectCount;
            internal COp.RECT[] HotRect;    // document pixels
            internal int ObjPointCount;
            internal Point[] ObjPoint;

            /*****************************************************************************
                StrDragObj:
                An unused drag object with room for its rectangles and points.
            ******************************************************************************/
            internal StrDragObj()
            {
                // There is room for at most 4 hot rectangles and 8 points. The arrays do not grow
                // here, so HotRectCount and ObjPointCount must stay within these lengths.
                HotRect = new COp.RECT[4];
                ObjPoint = new Point[8];
            }
        }

        /// A Graphics whose HDC is open: e.OpGr[].
        internal struct StrOpGr
        {
            internal Graphics gr;
            internal IntPtr hDC;
        }

        // ---------------------------------------------------------------- control arguments

        /// Creation arguments of the control: e.TerArg.
        internal class StrTerArg
        {
            internal bool WordWrap;
            internal bool PageMode;
            internal bool PrintView;
            internal bool FittedView;
            internal bool ruler;
            internal bool ShowStatus;
            internal bool ShowVerBar;
            internal bool ShowHorBar;
            internal bool BorderMargin;
            internal bool ReadOnly;
            internal string FontTypeFace;
            internal int PointSize;
            internal int modified;

            /*****************************************************************************
                StrTerArg:
                The default arguments: word wrap, page mode, ruler and status line on.
            ******************************************************************************/
            internal StrTerArg()
            {
                // FittedView, ReadOnly, ShowHorBar and BorderMargin keep their false default, and
                // modified starts at 0.
                WordWrap = true;
                PageMode = true;
                PrintView = true;
                ruler = true;
                ShowStatus = true;
                ShowVerBar = true;
                FontTypeFace = "Arial";
                PointSize = 10;
            }
        }
    }
}
