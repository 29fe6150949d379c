using System;
using System.Drawing;

namespace CalvoTia.TE
{
    /// The control words of tables, pictures, objects, shapes, frames, drawing objects,
    /// fields, bookmarks, tags and form fields.
    internal partial class CRtfr : COp
    {
        /*****************************************************************************
            RtfObjectWord:
            The words of tables, frames, pictures, objects, shapes, drawing objects,
            fields, form fields, bookmarks and tags. -1 when the word is none of them.
        ******************************************************************************/
        internal int RtfObjectWord(tc.ClsRtf rtf, string word)
        {
            // Returns 0 when the word is taken and -1 when it is no object word. Otherwise it
            // passes on the readers' own codes: 1 when the input ends, 3 when adding text fails.
            int ret;

            // Table words are tried first, then frame words. A word reaches the switch only when
            // both return -1.
            if ((ret = RtfTableWord(rtf, word)) >= 0)
                return ret;

            if ((ret = RtfFrameWord(rtf, word)) >= 0)
                return ret;

            switch (word)
            {
                // ---- pictures: ReadRtfPicture reads the picture words and the data
                case "pict":
                    // RTF_INPICT is set only while ReadRtfPicture runs, and it is cleared whatever
                    // that returns.
                    rtf.flags |= tc.RTF_INPICT;
                    ret = ReadRtfPicture(rtf);
                    rtf.flags = tc.ResetUintFlag(ref rtf.flags, tc.RTF_INPICT);
                    return ret;

                case "shppict":             // the Word 97 picture: its \pict is read
                    return 0;

                case "bin":                 // binary data outside a picture: left out
                    return SkipRtfBin(rtf, rtf.IntParam);

                // ---- objects: ReadRtfObject reads \objdata and the \result picture
                case "object":
                    return ReadRtfObject(rtf);

                case "result":              // a result outside an object: read as text
                    return 0;

                case "objdata":
                case "objclass":
                case "objname":
                    return SkipRtfDest(rtf);

                // ---- shapes: ReadRtfShape / ReadRtfShpGrp read the shape instructions
                case "shp":
                    // The group of \shp is noted so that \shpinst can tell a single shape from a
                    // shape group.
                    rtf.ShpGroup = rtf.GroupLevel;
                    rtf.group[rtf.GroupLevel].gflags |= tc.RGFLAGS_SHAPE;
                    return 0;

                case "shpgrp":
                    rtf.ShpGroup = rtf.GroupLevel;
                    rtf.group[rtf.GroupLevel].gflags |= tc.RGFLAGS_SHPGRP;
                    return 0;

                case "shpinst":
                    // The instructions belong to a shape group when the level noted by the last
                    // \shp or \shpgrp is at or above this one and carries the group flag but not
                    // the shape flag. Otherwise they are a single shape's.
                    if (rtf.ShpGroup > 0 && rtf.ShpGroup <= rtf.GroupLevel
                        && True(rtf.group[rtf.ShpGroup].gflags & tc.RGFLAGS_SHPGRP)
                        && False(rtf.group[rtf.ShpGroup].gflags & tc.RGFLAGS_SHAPE))
                        return ReadRtfShpGrp(rtf);
                    return ReadRtfShape(rtf);

                case "shptxt":              // text of a shape that ReadRtfShape did not take: read as text
                    return 0;

                case "shprslt":             // what other readers show instead of the shape
                case "sp":
                case "sn":
                case "sv":
                    return SkipRtfDest(rtf);

                case "shpleft": case "shptop": case "shpright": case "shpbottom":
                case "shpbxpage": case "shpbxmargin": case "shpbxcolumn": case "shpbxignore":
                case "shpbypage": case "shpbymargin": case "shpbypara": case "shpbyignore":
                case "shpwr": case "shpwrk": case "shpfblwtxt": case "shpz":
                case "shplockanchor": case "shplid": case "shpfhdr":
                    return 0;               // shape words outside \shpinst

                // ---- drawing objects (Word 6)
                case "do":
                    return ReadRtfDrawObject(rtf);

                // ---- fields, form fields, bookmarks, tags
                case "field":
                    return ReadRtfField(rtf);

                case "fldinst":             // an instruction outside ReadRtfField: not shown
                    return SkipRtfDest(rtf);

                case "fldrslt":
                    return 0;

                case "formfield":
                    return ReadRtfFormField(rtf);

                case "bkmkstart":
                    return ReadRtfBookmark(rtf);

                case "bkmkend":
                    return SkipRtfDest(rtf);

                case "sstag":
                    return ReadRtfTag(rtf);
            }

            return -1;
        }

        //---------------------------------------------------------------------------
        // Tables
        //---------------------------------------------------------------------------

        /*****************************************************************************
            RtfTableWord:
            Table words: the row definition (\trowd and the row words), the cell
            definitions (\clbrdr.. \clcbpat \clshdng \clvertal.. \clmrg \clvmrg
            \clpad.. \cltx.. \cellx), the paragraph's table level (\intbl \itap),
            cell and row ends. -1 when the word is none of them.
        ******************************************************************************/
        internal int RtfTableWord(tc.ClsRtf rtf, string word)
        {
            ref tc.StrRtfGroup g = ref rtf.group[rtf.GroupLevel];
            int n = rtf.IntParam;
            int row = e.RtfCurRowId;

            switch (word)
            {
                // ---- rows
                case "trowd":
                    return BeginRtfRow(rtf);

                case "trleft":
                    // Row 0 means no row is being defined, so row words before any \trowd are
                    // dropped.
                    if (row > 0)
                        e.TableRow[row].indent = n;
                    return 0;

                case "trgaph":
                    if (row > 0)
                        e.TableRow[row].CellMargin = Math.Max(0, n);
                    return 0;

                case "trrh":
                    if (row > 0)
                        e.TableRow[row].MinHeight = n;
                    return 0;

                case "trql":
                    if (row > 0)
                        e.TableRow[row].align = 0;
                    return 0;

                case "trqc":
                    if (row > 0)
                        e.TableRow[row].align = tc.PARA_CENTER;
                    return 0;

                case "trqr":
                    if (row > 0)
                        e.TableRow[row].align = tc.PARA_RIGHT;
                    return 0;

                // row borders: the cells carry their own (\clbrdr..); the border words
                // that follow a row side are taken by kinds no cell or paragraph reads
                case "trbrdrt":             rtf.CurBorder = 8; return 0;
                case "trbrdrb":             rtf.CurBorder = 9; return 0;
                case "trbrdrl":             rtf.CurBorder = 10; return 0;
                case "trbrdrr":             rtf.CurBorder = 11; return 0;
                case "trbrdrh":
                case "trbrdrv":             rtf.CurBorder = 13; return 0;

                case "rtlrow":              rtf.CellFlow = 1; return 0;
                case "ltrrow":              rtf.CellFlow = 0; return 0;

                // ---- cells, before their \cellx
                case "clbrdrt":             rtf.CurBorder = 4; return 0;
                case "clbrdrb":             rtf.CurBorder = 5; return 0;
                case "clbrdrl":             rtf.CurBorder = 6; return 0;
                case "clbrdrr":             rtf.CurBorder = 7; return 0;

                case "brdrtbl":             // no border (table style): the side has none
                    // CurBorder may be below 0 or past the group's border kinds; then nothing
                    // changes.
                    if (rtf.CurBorder >= 0 && rtf.CurBorder < g.BorderWidth.Length)
                        g.BorderWidth[rtf.CurBorder] = 0;
                    return 0;

                case "clcbpat":             g.CellPatBC = GetRtfColor(rtf, n, tc.CLR_WHITE, true); return 0;
                case "clcfpat":             g.CellPatFC = GetRtfColor(rtf, n, Color.Black); return 0;
                // \clshdng12000 gives 10000, and a negative value gives 0.
                case "clshdng":             g.CellShading = Math.Max(0, Math.Min(10000, n)); return 0;

                case "clvertalt":
                    // Top alignment is neither flag. These words never set center and bottom
                    // together.
                    g.CellFlags &= ~(tc.CELL_VALIGN_CENTER | tc.CELL_VALIGN_BOTTOM);
                    return 0;

                case "clvertalc":
                    g.CellFlags = (g.CellFlags & ~tc.CELL_VALIGN_BOTTOM) | tc.CELL_VALIGN_CENTER;
                    return 0;

                case "clvertalb":
                    g.CellFlags = (g.CellFlags & ~tc.CELL_VALIGN_CENTER) | tc.CELL_VALIGN_BOTTOM;
                    return 0;

                case "clmgf":               // the first cell of a merge: nothing to note
                case "clvmgf":
                    return 0;

                case "clmrg":               // merged into the cell before it (CopyRtfRow joins them at \row)
                    rtf.flags |= 1;
                    return 0;

                case "clvmrg":              // continues the cell above it (RepairTable gives the RowSpan)
                    rtf.flags1 |= 4096;
                    return 0;

                case "clpadt":              // the cell's own left padding (Word writes \clpadt for the left side)
                case "clpadr":              // and right padding: the cell keeps one margin for both sides
                    // The first padding word in the group sets the margin, and a negative one
                    // gives 0. Later ones keep the larger value, so \clpadt100\clpadr50 gives 100.
                    g.CellMargin = True(g.gflags & tc.RGFLAGS_CELLPAD) ? Math.Max(g.CellMargin, n) : Math.Max(0, n);
                    g.gflags |= tc.RGFLAGS_CELLPAD;
                    return 0;

                case "clpadl":              // top (as Word writes it) and bottom padding: the cell has no room for them
                case "clpadb":
                case "clpadfl": case "clpadft": case "clpadfr": case "clpadfb":
                    return 0;

                case "cltxbtlr":            g.TextAngle = 90; return 0;
                case "cltxtbrl":            g.TextAngle = 270; return 0;
                case "cltxlrtb":            g.TextAngle = 0; return 0;

                case "cellx":
                    // A \cellx with no \trowd at the table level starts a row first, so the cell
                    // has a row and a parent level to go in.
                    if (rtf.CurTblLevel < RtfTableInitLevel(rtf) && BeginRtfRow(rtf) != 0)
                        return 3;
                    return CreateRtfCell(rtf, rtf.group, rtf.GroupLevel) ? 0 : 3;

                // ---- the table level of the paragraph
                case "intbl":
                    g.InTable = true;
                    // Math.Max keeps a deeper level that \itap already set.
                    g.level = Math.Max(g.level, RtfTableInitLevel(rtf));
                    return 0;

                case "itap":
                    // \itap1 is the top table level, so with RtfTableInitLevel 1, \itap3 gives
                    // level 3. \itap0 drops back to the initial level, outside any table.
                    g.level = (n > 0) ? RtfTableInitLevel(rtf) + n - 1 : e.RtfInitLevel;
                    g.InTable = n > 0;
                    return 0;

                case "nesttableprops":      // the row definition of a nested row: its words are read
                    return 0;

                // ---- cell and row ends
                case "cell":
                case "nestcell":
                    if (!AddRtfChar(rtf, e.CellChar) || !FlushRtfText(rtf))
                        return 3;
                    if (e.RtfCurCellId > 0)
                        e.CellAux[e.RtfCurCellId].flags |= tc.CELL_LASTCELL;
                    return 0;

                case "row":
                case "nestrow":
                    // A \row with no table and no row being defined only ends the paragraph.
                    if (!g.InTable && e.RtfCurRowId <= 0)
                        return AddRtfChar(rtf, e.ParaChar) && FlushRtfText(rtf) ? 0 : 3;   // a row end outside a table
                    if (!AddRtfChar(rtf, (char)tc.TXO_ENDROW) || !FlushRtfText(rtf))
                        return 3;
                    // The row definition is copied so the next \trowd can start from it.
                    CopyRtfRow(rtf, rtf.group, rtf.GroupLevel);
                    return 0;
            }

            return -1;
        }

        /*****************************************************************************
            RtfTableInitLevel:
            The table level of a top-level table of the RTF being read: 1, or one more
            than the cell the RTF is pasted into (0 more when the pasted rows join
            that cell's table).
        ******************************************************************************/
        internal int RtfTableInitLevel(tc.ClsRtf rtf)
        {
            // With RtfInitLevel 2 the level is 3 when EmbedTable is set, and 2 when it is clear.
            return e.RtfInitLevel + (rtf.EmbedTable ? 1 : 0);
        }

        /*****************************************************************************
            BeginRtfRow:
            \trowd: a row definition starts. Outside a table the group enters the
            table level first (CreateRtfCell reads the level's parent cell); the
            row takes the defaults (a new row, or the row copied at the last \row
            whose cells the \cellx words now define again).
        ******************************************************************************/
        internal int BeginRtfRow(tc.ClsRtf rtf)
        {
            ref tc.StrRtfGroup g = ref rtf.group[rtf.GroupLevel];
            int level = RtfTableInitLevel(rtf);
            int row;

            // Only a group still outside the table level enters it; a \trowd inside the table
            // keeps its level.
            if (rtf.CurTblLevel < level)
            {
                g.InTable = true;
                g.level = Math.Max(g.level, level);
                if (!SetRtfTblLevel(rtf, rtf.GroupLevel, g.level, rtf.CurTblLevel))
                    return 3;
            }

            rtf.flags |= tc.PGF_RTF_NEW_TABLE_ROW;
            if (!SetRtfRowDefault(rtf, rtf.group, rtf.GroupLevel))
                return 3;

            // the row words that follow define the row again
            if ((row = e.RtfCurRowId) > 0)
            {
                // A row copied at the last \row would keep its old indent, margin, height and
                // alignment, since a \trowd may be followed by none of the row words.
                e.TableRow[row].indent = 0;
                e.TableRow[row].CellMargin = 0;
                e.TableRow[row].MinHeight = 0;
                e.TableRow[row].align = 0;
            }
            rtf.CellFlow = 0;
            // Cell positions start again from the left, and cells run left to right until \rtlrow.
            rtf.PrevCellX = 0;

            return 0;
        }

        //---------------------------------------------------------------------------
        // Paragraph frames
        //---------------------------------------------------------------------------

        /*****************************************************************************
            RtfFrameWord:
            Positioned paragraphs (frames): position, size, reference and distance
            from the text. The frame starts once a vertical position is given
            (PM_USEABSY). -1 when the word is none of them.
        ******************************************************************************/
        internal int RtfFrameWord(tc.ClsRtf rtf, string word)
        {
            ref tc.StrRtfGroup g = ref rtf.group[rtf.GroupLevel];
            int n = rtf.IntParam;

            switch (word)
            {
                // horizontal position (twips from the margin, or from the page with \phpg)
                case "posx":
                case "posnegx":
                    g.ParaFrameInfo.x = n;
                    // PM_INSIDEMARG carries the center alignment and PM_ALIGNCRBX the right one.
                    // An absolute or left position clears both.
                    g.FrmFlags = (g.FrmFlags & ~(tc.PM_ALIGNCRBX | tc.PM_INSIDEMARG)) | tc.PM_USEABSX;
                    return 0;

                case "posxl":
                case "posxi":
                    g.ParaFrameInfo.x = 0;
                    g.FrmFlags = (g.FrmFlags & ~(tc.PM_ALIGNCRBX | tc.PM_INSIDEMARG)) | tc.PM_USEABSX;
                    return 0;

                case "posxc":
                    g.FrmFlags = (g.FrmFlags & ~tc.PM_ALIGNCRBX) | tc.PM_INSIDEMARG | tc.PM_USEABSX;
                    return 0;

                case "posxr":
                case "posxo":
                    g.FrmFlags = (g.FrmFlags & ~tc.PM_INSIDEMARG) | tc.PM_ALIGNCRBX | tc.PM_USEABSX;
                    return 0;

                // vertical position: the paragraph becomes a frame
                case "posy":
                case "posnegy":
                    g.ParaFrameInfo.y = n;
                    // Horizontal words alone make no frame; a vertical one is needed.
                    g.FrmFlags |= tc.PM_USEABSY;
                    return 0;

                case "posyt":
                case "posyil":
                case "posyin":
                case "posyc":
                case "posyb":
                case "posyout":
                    // Every named vertical alignment is taken as position 0.
                    g.ParaFrameInfo.y = 0;
                    g.FrmFlags |= tc.PM_USEABSY;
                    return 0;

                // size (a negative height is exact: the frame keeps the size)
                case "absw":
                    g.ParaFrameInfo.width = Math.Abs(n);
                    return 0;

                case "absh":
                    g.ParaFrameInfo.height = Math.Abs(n);
                    return 0;

                // reference: horizontal to the page (1) or the margin; vertical to the page (32), the margin (64) or the paragraph
                case "phpg":
                    g.FrmFlags |= 1;
                    g.HPageGroup = rtf.GroupLevel;          // SetRtfParaFID takes the page position from here
                    return 0;

                case "phmrg":
                case "phcol":
                    g.FrmFlags &= ~1;
                    return 0;

                case "pvpg":
                    // These words never set the page bit (32) and the margin bit (64) together.
                    g.FrmFlags = (g.FrmFlags & ~64) | 32;
                    return 0;

                case "pvmrg":
                    g.FrmFlags = (g.FrmFlags & ~32) | 64;
                    return 0;

                case "pvpara":
                    g.FrmFlags &= ~(32 | 64);
                    return 0;

                case "dxfrtext":
                case "dfrmtxtx":
                    g.ParaFrameInfo.DistFromText = Math.Max(0, n);
                    return 0;

                case "dfrmtxty":
                    return 0;

                case "nowrap":              // no text beside the frame
                    g.FrmFlags |= tc.PM_WRAPLEFT;
                    return 0;

                case "wraparound":
                case "wrapdefault":
                    g.FrmFlags &= ~tc.PM_WRAPLEFT;
                    return 0;

                case "abslock":
                case "overlay":
                case "frmtxlrtb":
                case "frmtxtbrl":
                case "frmtxbtlr":
                    return 0;
            }

            return -1;
        }

        //---------------------------------------------------------------------------
        // Drawing objects (\do)
        //---------------------------------------------------------------------------

        /*****************************************************************************
            ReadRtfDrawObject:
            A Word 6 drawing object ({\*\do ...}): a text box, a rectangle, an
            ellipse or a line, with its position and size (\dpx \dpy \dpxsize
            \dpysize, twips), reference (\dobx.. \doby..), line and fill. A text
            box's text (\dptxbxtext) goes into a paragraph frame, which takes the
            object's position and size when the group ends (they come after the
            text); a rectangle or line without text becomes a drawing frame.
        ******************************************************************************/
        internal int ReadRtfDrawObject(tc.ClsRtf rtf)
        {
            int level = rtf.GroupLevel;
            int x = 0, y = 0, width = 0, height = 0, LineWidth = 15, ZOrder = 0;
            int FrmFlags = tc.PM_USEABSX | tc.PM_USEABSY;
            int kind = 0;                               // 0 none, 1 text box, 2 rectangle, 3 line
            int fid = 0, SaveFID, ret, i;
            int[] line = new int[4];                    // \dpptx/\dppty of a line: x1, y1, x2, y2
            int points = 0;
            int lr = 0, lg = 0, lb = 0, fr = 255, fg = 255, fb = 255;
            bool hollow = false, filled = false;

            dm("ReadRtfDrawObject");

            while (true)
            {
                if (!GetRtfWord(rtf))
                    return 1;

                if (rtf.GroupBegin)
                    continue;

                if (rtf.GroupEnd)
                {
                    // level is the group of \do itself. The loop ends only when that group closes,
                    // and inner groups just go on.
                    if (rtf.GroupLevel < level)
                        break;
                    continue;
                }

                if (!rtf.IsControlWord)
                    continue;

                switch (rtf.CurWord)
                {
                    case "dpx":         x = rtf.IntParam; break;
                    case "dpy":         y = rtf.IntParam; break;
                    case "dpxsize":     width = rtf.IntParam; break;
                    case "dpysize":     height = rtf.IntParam; break;

                    case "dobxpage":    FrmFlags |= 1; break;
                    case "dobxmargin":
                    case "dobxcolumn":  FrmFlags &= ~1; break;
                    case "dobypage":    FrmFlags = (FrmFlags & ~64) | 32; break;
                    case "dobymargin":  FrmFlags = (FrmFlags & ~32) | 64; break;
                    case "dobypara":    FrmFlags &= ~(32 | 64); break;
                    case "dodhgt":      ZOrder = rtf.IntParam; break;

                    case "dptxbx":      kind = 1; break;
                    case "dprect":
                    case "dproundr":
                    // \dptxbx always makes a text box. Of the other shape words, the first one to
                    // come decides the kind.
                    case "dpellipse":   if (kind == 0) kind = 2; break;
                    case "dpline":      if (kind == 0) kind = 3; break;

                    case "dpptx":
                    case "dppty":
                        // Only the first four point values are kept. A line with fewer than four
                        // keeps the object's own position and size.
                        if (points < 4)
                            line[points++] = rtf.IntParam;
                        break;

                    case "dplinew":     LineWidth = rtf.IntParam; break;
                    case "dplinecor":   lr = rtf.IntParam; break;
                    case "dplinecog":   lg = rtf.IntParam; break;
                    case "dplinecob":   lb = rtf.IntParam; break;
                    case "dplinehollow": hollow = true; break;
                    case "dpfillbgcr":  fr = rtf.IntParam; filled = true; break;
                    case "dpfillbgcg":  fg = rtf.IntParam; filled = true; break;
                    case "dpfillbgcb":  fb = rtf.IntParam; filled = true; break;

                    case "dptxbxtext":
                        // the text box's text: its paragraphs go into a frame of their own
                        kind = 1;
                        // ReadRtfTextBoxText clears RtfParaFID. When the text made no frame, the
                        // frame of the text around the object comes back.
                        SaveFID = e.RtfParaFID;
                        if ((ret = ReadRtfTextBoxText(rtf, FrmFlags, out fid)) != 0)
                            return ret;
                        if (fid <= 0)
                            e.RtfParaFID = SaveFID;
                        break;

                    default:
                        // Destinations the object does not read are skipped whole, so their text
                        // never lands in the document.
                        if (rtf.IgnoreText)
                        {
                            if ((ret = SkipRtfDest(rtf)) != 0)
                                return ret;
                        }
                        break;
                }
            }

            // \dpptx and \dppty come in turn, so even indexes are x and odd ones y, and each is
            // moved by the object's own position. With \dpx1000 \dpy500 and points 0,0 and
            // 200,100, the line runs from 1000,500 to 1200,600, which gives x 1000, y 500, width
            // 200 and height 100.
            if (kind == 3 && points == 4)
            {
                // a line: its end points are relative to the object (LinePointsToRect places its frame)
                for (i = 0; i < 4; i++)
                    line[i] += (i % 2 == 0) ? x : y;
                x = Math.Min(line[0], line[2]);
                y = Math.Min(line[1], line[3]);
                width = Math.Abs(line[2] - line[0]);
                height = Math.Abs(line[3] - line[1]);
            }

            // A text box stays even without a size, since its frame already exists. A rectangle or
            // line needs a width or a height, so a flat horizontal or vertical line still shows.
            if (kind != 1 && (kind == 0 || (width <= 0 && height <= 0)))
                return 0;                               // nothing to show

            if (kind == 2 || kind == 3)
            {
                // a drawing frame: its empty paragraph makes the frame
                if ((ret = SendRtfFramePara(rtf, FrmFlags | ((kind == 3) ? tc.PFLAGS_LINE : 512), x, y, width, height, out fid)) != 0)
                    return ret;
            }

            // fid 0 means no frame was made, as for a text box with no text or a failed send. An
            // id at or past TotalParaFrames is not indexed.
            if (fid <= 0 || fid >= e.TotalParaFrames)
                return 0;

            // the frame takes the object's position, size and look
            e.ParaFrame[fid].x = e.ParaFrame[fid].OrgX = e.ParaFrame[fid].GroupX = x;
            e.ParaFrame[fid].ParaY = e.ParaFrame[fid].OrgY = e.ParaFrame[fid].GroupY = e.ParaFrame[fid].y = y;
            e.ParaFrame[fid].width = Math.Max(width, 0);
            e.ParaFrame[fid].height = e.ParaFrame[fid].MinHeight = Math.Max(height, 0);
            if (kind == 3 && points == 4)
                LinePointsToRect(fid, line[0], line[1], line[2], line[3]);
            if (True(FrmFlags & 1))
                e.ParaFrame[fid].x -= (int)InchesToTwips(rtf.sect.LeftMargin);     // from the page to the margin
            e.ParaFrame[fid].ZOrder = ZOrder;
            // The page and margin bits, PM_AUTOWIDTH and PM_PICTFRAM are cleared before the
            // object's flags go in, so the frame ends with the object's reference only.
            e.ParaFrame[fid].flags = (e.ParaFrame[fid].flags & ~(1 | 32 | 64 | tc.PM_AUTOWIDTH | tc.PM_PICTFRAM)) | FrmFlags;
            if (!hollow)
            {
                // A zero or negative width still draws a line of width 1.
                e.ParaFrame[fid].LineWdth = Math.Max(LineWidth, 1);
                // The & 255 keeps each component in 0..255, which Color.FromArgb requires; a stray
                // -1 becomes 255.
                e.ParaFrame[fid].LineColor = Color.FromArgb(lr & 255, lg & 255, lb & 255);
                e.ParaFrame[fid].flags |= 1024;         // the frame has a border line
            }
            if (filled)
            {
                e.ParaFrame[fid].BackColor = Color.FromArgb(fr & 255, fg & 255, fb & 255);
                e.ParaFrame[fid].FillPattern = 1;
            }

            return 0;
        }

        /*****************************************************************************
            ReadRtfTextBoxText:
            The text of a drawing object's text box ({\dptxbxtext ...}): read as
            document text whose paragraphs belong to one new paragraph frame
            (returned in fid; the object sets its position and size later).
        ******************************************************************************/
        internal int ReadRtfTextBoxText(tc.ClsRtf rtf, int FrmFlags, out int fid)
        {
            ref tc.StrRtfGroup g = ref rtf.group[rtf.GroupLevel];
            int FirstLine = e.CurLine;
            int ret, line;

            fid = 0;

            g.gflags |= tc.RGFLAGS_TEXTBOX;             // \pard keeps the frame
            g.FrmFlags |= FrmFlags;
            // The text box's paragraphs sit outside any table, start from the initial level, and
            // get no frame position left over from the group around them.
            g.InTable = false;
            g.level = e.RtfInitLevel;
            g.ParaFrameInfo = new tc.StrRtfParaFrameInfo();
            e.RtfParaFID = 0;                           // the first text makes a new frame (SetRtfParaFID)

            if ((ret = ReadRtfShapeText(rtf)) != 0)
                return ret;

            // The frame is the first one found among the lines this text added. fid stays 0 when
            // none of those lines is in a frame.
            for (line = FirstLine; line < e.CurLine && line < e.TotalLines; line++)
            {
                if (e.text[line].fid > 0)
                {
                    fid = e.text[line].fid;
                    break;
                }
            }

            // If reading left RtfParaFID on the text box frame, it is cleared so the text after
            // the object starts outside it.
            if (e.RtfParaFID == fid)
                e.RtfParaFID = 0;                       // the text after the object is no part of it

            return 0;
        }

        /*****************************************************************************
            SendRtfFramePara:
            Send an empty paragraph in a frame of its own (a drawing object without
            text); fid is the new frame.
        ******************************************************************************/
        internal int SendRtfFramePara(tc.ClsRtf rtf, int FrmFlags, int x, int y, int width, int height, out int fid)
        {
            int level = rtf.GroupLevel;
            tc.StrRtfGroup save = rtf.group[level];
            ref tc.StrRtfGroup g = ref rtf.group[level];
            bool ok;

            fid = 0;

            g.FrmFlags = FrmFlags;
            g.InTable = false;
            g.level = e.RtfInitLevel;
            g.ParaFrameInfo = new tc.StrRtfParaFrameInfo();
            g.ParaFrameInfo.x = x;
            g.ParaFrameInfo.y = y;
            // A frame of zero or negative size is given at least 1 by 1.
            g.ParaFrameInfo.width = Math.Max(width, 1);
            g.ParaFrameInfo.height = Math.Max(height, 1);
            e.RtfParaFID = 0;                           // the paragraph makes a new frame (SetRtfParaFID)

            // The paragraph holds only a paragraph end, and its line takes the frame.
            rtf.OutBuf = new string(e.ParaChar, 1);
            rtf.OutBufLen = 1;
            ok = SendRtfText(rtf);

            // The new frame is read from the last line written. A CurLine of 0, or one past
            // TotalLines, leaves fid 0.
            if (ok && e.CurLine > 0 && e.CurLine - 1 < e.TotalLines)
                fid = e.text[e.CurLine - 1].fid;

            // The group slot is set back from save and RtfParaFID is cleared, so the words after
            // the object start no paragraph in this frame.
            rtf.group[level] = save;
            e.RtfParaFID = 0;

            return ok ? 0 : 3;
        }

        /*****************************************************************************
            RtfDibToBmp:
            The data of a \dibitmap picture (a packed DIB: BITMAPINFO and the bits)
            as a BMP file that System.Drawing reads: with the file header in front.
            The data as it is when it is too short for a DIB.
        ******************************************************************************/
        internal static byte[] RtfDibToBmp(byte[] data, int size)
        {
            int HeaderSize, BitCount, ClrUsed, offset;
            byte[] bmp;

            // The header fields read below all lie in the first 40 bytes. Shorter data, or a size
            // past the array, goes back unchanged.
            if (data == null || size < 40 || size > data.Length)
                return data;

            HeaderSize = BitConverter.ToInt32(data, 0);
            BitCount = BitConverter.ToInt16(data, 14);
            ClrUsed = BitConverter.ToInt32(data, 32);
            if (HeaderSize < 40 || HeaderSize > size)
                return data;

            // A colour count of 0 means the full table for 8 bits or fewer (1 << BitCount
            // entries). Deeper DIBs have no table unless ClrUsed gives one.
            if (ClrUsed <= 0 && BitCount <= 8)
                ClrUsed = 1 << BitCount;
            // The pixel bits start after the 14-byte file header, the info header and a colour
            // table of 4 bytes per entry. An 8-bit DIB with a 40-byte header and ClrUsed 0 gets
            // 256 entries, so 14 + 40 + 1024 = 1078; a 24-bit one keeps 0 entries, so 14 + 40 =
            // 54.
            offset = 14 + HeaderSize + 4 * Math.Max(0, ClrUsed);
            // The compression field at offset 16 is read only for the 40-byte header.
            if (HeaderSize == 40 && BitConverter.ToInt32(data, 16) == 3)
                offset += 12;                           // BI_BITFIELDS: the three colour masks

            // The file is the 14-byte header plus the first size bytes of data, and the length
            // field at offset 2 counts both.
            bmp = new byte[14 + size];
            bmp[0] = (byte)'B';
            bmp[1] = (byte)'M';
            BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2);
            BitConverter.GetBytes(offset).CopyTo(bmp, 10);
            Array.Copy(data, 0, bmp, 14, size);
            return bmp;
        }

        /*****************************************************************************
            SkipRtfBin:
            Skip count characters of binary data (\binN outside a picture).
        ******************************************************************************/
        internal int SkipRtfBin(tc.ClsRtf rtf, int count)
        {
            // A count of 0 or less skips nothing. The return is 1 when the input ends first.
            for (; count > 0; count--)
            {
                if (!GetRtfChar(rtf))
                    return 1;
            }
            return 0;
        }
    }
}
