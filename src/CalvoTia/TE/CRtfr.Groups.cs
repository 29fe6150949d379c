/*
 * Reads parts of an RTF stream into the editor's line, table, frame and picture structures. All of
 * it works on two pieces of shared state: the parser state in rtf, whose group array is indexed by
 * GroupLevel, and the editor fields in e, such as CurLine, TotalLines and the RtfCurRowId,
 * RtfCurCellId and RtfLastCellX triple. A group's font, color and style tables are owned by the
 * slot named in its RtfGroup field: InitRtfGroup creates them, GetRtfGroup finds them and
 * ExitRtfGroup releases them. Table nesting is tracked by saving and restoring per-level snapshots
 * in rtf.TblLevel. Pictures and bullets are read by loops that call GetRtfWord until their group
 * closes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

/*  RTF reader: insertion line, groups, table levels, pictures and bullets  */

namespace CalvoTia.TE
{
    internal partial class CRtfr : COp
    {
        /// <summary>
        /// Builds a new ImageAttributes in e.WmImageAttr whose color matrix scales and offsets the
        /// RGB channels, disposing the previous object first so only the latest settings remain.
        /// Always returns true.
        /// </summary>
        internal bool ApplyPictureBrightnessContrast(int pict,int bright,int contrast)
        {
            float  tb;

            if (e.WmImageAttr != null)
                e.WmImageAttr.Dispose();

            e.WmImageAttr = new ImageAttributes();

            ColorMatrix mat = new ColorMatrix();

            // adjust brightness
            tb = bright / 32768f;

            // Row 4 of a ColorMatrix is the translation row. For example, bright 16384 gives tb
            // 0.5, so half of full intensity is added to each of red, green and blue; a negative
            // bright darkens.
            mat[4, 0] = mat[4, 1] = mat[4, 2] = tb;   //RGB offsets in row 4 used to handle Brightness

            // adjust contrast (65536 = unchanged): the RGB scale factors on the diagonal
            mat[0, 0] = mat[1, 1] = mat[2, 2] = contrast / 65536f;

            // At this point the matrix holds both settings. With contrast 32768 and bright 0, each
            // channel is halved and nothing is added, while alpha keeps its identity value.
            e.WmImageAttr.SetColorMatrix(mat);

            return true;
        }

        /// <summary>
        /// Picks the line where the next RTF text line goes, prepares that line and records it in
        /// rtf.InsLine. It returns -1 after reporting an error if one more line would exceed the
        /// limit. The choice depends on the header-table flags and on the one-shot InsertBefCell
        /// and InsertAftCell targets.
        /// </summary>
        internal int GetRtfInsertionLine(tc.ClsRtf rtf)
        {
            int line,i;
            tc.StrRtfGroup group;
        
            group = rtf.group[rtf.GroupLevel];

            // The limit is checked before anything is moved, so a failure leaves the text arrays
            // untouched.
            if (!CheckLineLimit(e.TotalLines + 1))
            {
                PrintError(86,e.MsgString[88]);
                return -1;
            }

            line = e.CurLine;

            if (True(rtf.flags & tc.RTF_INHEADERTBL) ||
                True(group.gflags & 16384))
            {
                while (line > 0)
                {
                    if (True(e.text[line-1].flags & (tc.LINE_HDR | tc.LINE_FTR)) ||
                        e.text[line-1].fid > 0)
                        break;

                    line--;
                }
            }
            else if (rtf.InsertBefCell > 0)
            {
                // Looks for the first line whose cell, resolved at the target cell's nesting level
                // through LevelCell from the negated cid, is InsertBefCell. If no line matches,
                // line stays at CurLine.
                int level = e.cell[rtf.InsertBefCell].level;

                for (i = 0; i < e.TotalLines; i++)
                {
                    if (LevelCell(level,-e.text[i].cid) == rtf.InsertBefCell)
                        break;
                }

                if (i < e.TotalLines) 
                    line = i;

                // CurLine follows line, so the comparison below is equal, and whether
                // MoveLineArrays runs then depends only on RtfInput.
                e.CurLine = line;
            }
            else if (rtf.InsertAftCell > 0)
            {
                int level = e.cell[rtf.InsertAftCell].level;

                for (i = 0; i < e.TotalLines; i++)
                {
                    if (LevelCell(level,-e.text[i].cid) == rtf.InsertAftCell)
                        break;
                }

                if (i < e.TotalLines)
                {
                    for (; i < e.TotalLines; i++)
                    {
                        if (LevelCell(level,-e.text[i].cid) != rtf.InsertAftCell)
                            break;
                    }

                    if (i < e.TotalLines) 
                        line = i;
                }

                e.CurLine = line;
            }

            // Both targets apply to one call only and are cleared whether or not a line matched.
            rtf.InsertBefCell = rtf.InsertAftCell = 0;

            // MoveLineArrays(line,1,'B') is used for RtfInput 2 or more except 5, or when the
            // chosen line differs from CurLine. Otherwise a fresh line is appended after the
            // current last line and becomes CurLine, whatever CurLine was before.
            if ( (e.RtfInput >= 2 && e.RtfInput != 5) ||
                        (line != e.CurLine) )  
                MoveLineArrays(line,1,'B');
            else 
            {
                e.TotalLines++;
                line = e.CurLine = e.TotalLines - 1;

                InitLine(line);
            }

            rtf.InsLine = line;

            return line;
        }

        /// <summary>
        /// Sets up the tables of group slot RtfGroup: 200 initialized font slots, MaxRtfColors
        /// colors set to black, and 200 style-map entries set to -1, meaning unmapped. It also
        /// clears RtfIndex on every editor style so that no mapping from an earlier table carries
        /// over. Always returns true.
        /// </summary>
        internal bool InitRtfGroup(tc.ClsRtf rtf,int RtfGroup)
        {
            int i;
            tc.StrRtfGroup[] group;
    
            group = rtf.group;
    
            // The self-reference marks this slot as the owner of its tables; GetRtfGroup and
            // ExitRtfGroup both test or follow this field.
            group[RtfGroup].RtfGroup = RtfGroup;
            group[RtfGroup].DefFont = 0;
            tc.ResetUintFlag(ref group[RtfGroup].gflags2,tc.RGFLAGS2_DECIMALREAD);
            
            group[RtfGroup].MaxRtfFonts = 200;
            group[RtfGroup].font = new tc.StrRtfFont[group[RtfGroup].MaxRtfFonts];
            for (i = 0; i < group[RtfGroup].MaxRtfFonts; i++)
            {
                group[RtfGroup].font[i] = new tc.StrRtfFont().init();
            }
    
            group[RtfGroup].color = new tc.StrRtfColor[e.MaxRtfColors];
            for (i = 0; i < e.MaxRtfColors; i++)
            {
                group[RtfGroup].color[i].color = Color.Black;
            }

            /* initialize the Rtf <-> Ter StyleId array for this group level */
            group[RtfGroup].MaxRtfSID = 200;
            group[RtfGroup].RtfSID = new int[group[RtfGroup].MaxRtfSID];
            for (i = 0; i < group[RtfGroup].MaxRtfSID; i++)
            {
                group[RtfGroup].RtfSID[i] = -1;
            }
    
            for (i = 0; i < e.TotalSID; i++)
            {
                e.StyleId[i].RtfIndex = -1;
            }

            return true;
        }

        /// <summary>
        /// Releases the tables of slot CurGroup once its group ends, after turning RTF style
        /// numbers stored in StyleId.next into editor style ids through the slot's RtfSID map.
        /// Returns true either way.
        /// </summary>
        internal bool ExitRtfGroup(tc.ClsRtf rtf,int CurGroup)
        {
            tc.StrRtfGroup[] group;
            int i,j;

            // A slot whose RtfGroup points elsewhere uses another group's tables, so it returns
            // early and leaves the owner's arrays alone.
            if (rtf.group[CurGroup].RtfGroup != CurGroup)
                return true;
    
            group = rtf.group;
    
            // Only styles read from this table (RtfIndex not -1) that have a next link are
            // remapped. Example: next 7 with RtfSID[7] = 3 becomes 3, and next 250 with MaxRtfSID
            // 200 becomes 0.
            for (i = 0; i < e.TotalSID; i++)
            {
                if (e.StyleId[i].RtfIndex != -1 && e.StyleId[i].next != 0)  
                {
                    j = e.StyleId[i].next;
            
                    if (j >= group[CurGroup].MaxRtfSID)
                        e.StyleId[i].next = 0;
                    else
                        e.StyleId[i].next = group[CurGroup].RtfSID[j];
                }
            }
    
            group[CurGroup].font = null;
            // With the arrays set to null, the slot needs InitRtfGroup again before its tables can
            // be used.
            group[CurGroup].color = null;
            group[CurGroup].RtfSID = null;
            
            return true;
        }

        /// <summary>
        /// Overload for callers that do not need the owner's index.
        /// </summary>
        internal tc.StrRtfGroup GetRtfGroup(tc.ClsRtf rtf)
        {
            return GetRtfGroup(rtf, out int RtfGroup);
        }

        /// <summary>
        /// The group at the current level names, in RtfGroup, the slot that owns the font, color
        /// and style tables; this returns that slot and its index. Example: GroupLevel 5 with
        /// group[5].RtfGroup 2 returns group[2] and sets RtfGroup to 2.
        /// </summary>
        internal tc.StrRtfGroup GetRtfGroup(tc.ClsRtf rtf, out int RtfGroup)
        {
            int level;
            tc.StrRtfGroup group;
    
            level = rtf.GroupLevel;
            group = rtf.group[RtfGroup = rtf.group[level].RtfGroup];
    
            return group;
        }

        /// <summary>
        /// Brings the editor's current row and cell in line with CurGroup's table state before text
        /// is stored. The steps run in order: sync the nesting level, resume or stash an open row,
        /// step past a last cell, create a top-level row or cell if needed, update the row flags,
        /// then validate InsertBefCell. Returns false only when creating a cell fails.
        /// </summary>
        internal bool SetRtfTableInfo(ref tc.StrRtfGroup CurGroup)
        {
            int prev,op;
            tc.ClsRtf rtf;

            rtf = CurGroup.rtf;

            // Groups flagged RTF1_EMBEDDEDGROUP keep the current table level.
            if ( (rtf.CurTblLevel != CurGroup.level) && False(rtf.flags1 & tc.RTF1_EMBEDDEDGROUP) )
                SetRtfTblLevel(rtf,rtf.GroupLevel,CurGroup.level,rtf.CurTblLevel);

            // A row stashed in OpenRowId when text left the table is resumed when table text
            // arrives with no current row.
            if (CurGroup.InTable && e.RtfCurRowId <= 0 && rtf.OpenRowId > 0)
            {
                e.RtfCurRowId = rtf.OpenRowId;
                e.RtfCurCellId = rtf.OpenCellId;
                e.RtfLastCellX = rtf.OpenLastCellX;
            }

            // For text outside a table, the current row, cell and X are moved into the Open fields
            // (only when a row exists) and then cleared. This keeps the text out of a cell while
            // the row stays available to resume.
            if (!CurGroup.InTable)
            {
                prev = e.RtfCurRowId;
                if (prev > 0)
                {
                    rtf.OpenRowId = e.RtfCurRowId;
                    rtf.OpenCellId = e.RtfCurCellId;
                    rtf.OpenLastCellX = e.RtfLastCellX;
                }

                e.RtfCurRowId = e.RtfCurCellId = e.RtfLastCellX = 0;
            }

            /* Check to see if this group is the end of the cell. */
            if (True(rtf.OutBuf) && rtf.OutBuf.Length > 0)
                op = rtf.OutBuf[0];
            else
                op = 0;

            // op is the first pending output code, and TXO_ENDROW means the row is about to close,
            // so no cell is added. Otherwise, if the current cell is flagged CELL_LASTCELL, the
            // reader moves to its NextCell and creates one when the chain ends.
            if (CurGroup.InTable && e.RtfCurCellId > 0 &&
                True(e.CellAux[e.RtfCurCellId].flags & tc.CELL_LASTCELL) &&
                    op != tc.TXO_ENDROW )
            {
                if (e.cell[e.RtfCurCellId].NextCell <= 0)
                {
                    if (!CreateRtfCell(rtf,rtf.group,rtf.GroupLevel))
                        return false;
                }

                e.RtfCurCellId = e.cell[e.RtfCurCellId].NextCell;
            }

            /* Create a new row if we don't have a cell. */
            if (rtf.CurTblLevel == 1 && CurGroup.InTable && 
                        e.RtfCurCellId == 0 && 
                        op != tc.TXO_ENDROW) 
            {
                // At top level with no cell, row defaults are set only if no row exists, and then
                // a cell is created. Nested levels get their rows from SetRtfTblLevel.
                if (e.RtfCurRowId == 0)
                    SetRtfRowDefault(rtf,rtf.group,rtf.GroupLevel);

                if (!CreateRtfCell(rtf,rtf.group,rtf.GroupLevel))
                    return false;
            }

            if (e.RtfCurRowId > 0)
            {
                // Bit 4 is cleared and bit 16 is set on the current row; SetRtfTblLevel sets bit 4
                // when it leaves a level.
                tc.ResetUintFlag(ref e.TableAux[e.RtfCurRowId].flags,4);
                e.TableAux[e.RtfCurRowId].flags |= 16;
            }

            // InsertBefCell is kept only while TableRead is set.
            if (False(rtf.TableRead))
                rtf.InsertBefCell = 0;

            // It is also dropped when the target cell is at a shallower nesting level than the
            // current cell. Example: target level 1 with current level 2 gives 0.
            if (rtf.InsertBefCell > 0 && e.RtfCurCellId > 0 && 
                        e.cell[rtf.InsertBefCell].level < e.cell[e.RtfCurCellId].level)
                rtf.InsertBefCell = 0;

            return true;
        }

        /// <summary>
        /// Reads a picture group: first its format and size control words, then the hex or \bin
        /// data. It builds an Image, or a form class name for ssctl, works out sizes in twips, and
        /// once the group closes hands the picture to a frame fill or to ImportRtfData. Returns 1
        /// when GetRtfWord fails and the SkipRtfGroup result when the data cannot be decoded.
        /// Otherwise it returns 0, including when the picture is dropped.
        /// </summary>
        internal int ReadRtfPicture(tc.ClsRtf rtf)
        {
            int i,j;
            int GroupLevel = 0; /* make intellisense happy :) */
            int size,pos,BinLeft = 0;
            bool ignoring = false,stillreading = false,gotbin = false;
            tc.StrRtfPict pict;
    
            // The level at entry ends the loop at the first group end that drops below it, and the
            // fallback size check reads the group at this level.
            GroupLevel = rtf.GroupLevel;
    
            pict = new tc.StrRtfPict();

            pict.type = -1;

            while(true)
            {
                if (!GetRtfWord(rtf))
                    return 1;
        
                // Nested groups are entered without effect, so their control words go through the
                // same checks.
                if (rtf.GroupBegin)
                continue;

                if (rtf.GroupEnd)
                {
                    if (rtf.GroupLevel < GroupLevel)
                        break;
        
                    continue;
                }
        
                if (ignoring)
                    continue;
        
                // Once the data has been read, the rest of the group is consumed without being
                // interpreted.
                if (stillreading)
                    continue;
        
                if (rtf.IsControlWord)
                {
                    if (strcmpi(rtf.CurWord,"wmetafile") == 0)
                    {
                        pict.type = tc.WMETAFILE;
                        continue;
                    }

                    if (strcmpi(rtf.CurWord,"emfblip") == 0)
                    {
                        pict.type = tc.EMFBLIP;
                        continue;
                    }

                    if (strcmpi(rtf.CurWord,"dibitmap") == 0)
                    {
                        pict.type = tc.DIBITMAP;
                        continue;
                    }
            
                    if (strcmpi(rtf.CurWord,"wbitmap") == 0)
                    {
                        pict.type = tc.WBITMAP;
                        continue;
                    }

                    if (strcmpi(rtf.CurWord,"jpegblip") == 0)
                    {
                        pict.type = tc.JPEGBLIP;
                        continue;
                    }

                    // With the TerFlags3 bit set, PNG gets its own type. Otherwise only RTF1_PNG
                    // is set on rtf, and type keeps its earlier value.
                    if (strcmpi(rtf.CurWord,"pngblip") == 0)
                    {
                        if (True(e.TerFlags3 & Globals.TFLAGS3_NOTHERPNGEXPORT))
                        {
                            pict.type = tc.PNGBLIP;
                            continue;
                        }

                        rtf.flags1 |= tc.RTF1_PNG;
                        continue;
                    }

                    if (strcmpi(rtf.CurWord,"ssctl") == 0)
                    {
                        pict.type = tc.SSFORM; /* ssform data */
                        continue;
                    }

                    if (strcmpi(rtf.CurWord,"picw") == 0)
                    {
                        pict.OrigWidth = rtf.IntParam;
                        continue;
                    }

                    if (strcmpi(rtf.CurWord,"pich") == 0)
                    {
                        pict.OrigHeight = rtf.IntParam;
                        continue;
                    }

                    if (strcmpi(rtf.CurWord,"picwgoal") == 0)
                    {
                        pict.width = rtf.IntParam;
                        continue;
                    }

                    if (strcmpi(rtf.CurWord,"piccropl") == 0)
                    {
                        pict.CropLeft = rtf.IntParam;
                        continue;
                    }

                    if (strcmpi(rtf.CurWord,"piccropr") == 0)
                    {
                        pict.CropRight = rtf.IntParam;
                        continue;
                    }

                    if (strcmpi(rtf.CurWord,"pichgoal") == 0)
                    {
                        pict.height = rtf.IntParam;
                        continue;
                    }
            
                    if (strcmpi(rtf.CurWord,"piccropt") == 0)
                    {
                        pict.CropTop = rtf.IntParam;
                        continue;
                    }

                    if (strcmpi(rtf.CurWord,"piccropb") == 0)
                    {
                        pict.CropBot = rtf.IntParam;
                        continue;
                    }

                    if (strcmpi(rtf.CurWord,"picscalex") == 0)
                    {
                        pict.ScaleX = rtf.IntParam;
                        continue;
                    }

                    if (strcmpi(rtf.CurWord,"picscaley") == 0)
                    {
                        pict.ScaleY = rtf.IntParam;
                        continue;
                    }

                    if (strcmpi(rtf.CurWord,"wbmbitspixel") == 0)
                    {
                        pict.BitsPerPixel = rtf.IntParam;
                        continue;
                    }

                    if (strcmpi(rtf.CurWord,"wbmplanes") == 0)
                    {
                        pict.planes = rtf.IntParam;
                        continue;
                    }

                    if (strcmpi(rtf.CurWord,"wbmwidthbytes") == 0)
                    {
                        pict.WidthBytes = rtf.IntParam;
                        continue;
                    }

                    if (strcmpi(rtf.CurWord,"sspicalign") == 0)
                    {
                        pict.align = rtf.IntParam;
                        continue;
                    }

                    // For \binN the byte count comes from IntParam. WordLen is set to 0 so nothing
                    // is pushed back below, and the raw bytes are then read with GetRtfChar.
                    if (strcmpi(rtf.CurWord,"bin") == 0)
                    {
                        gotbin = true;
                        BinLeft = rtf.IntParam;     /* \binN: N bytes of data */
                        rtf.WordLen = 0;
                    }
                    else
                    {
                        // Other control words are ignored unless IgnoreText is set; in that case
                        // the rest of the group goes through SkipRtfGroup.
                        if (!rtf.IgnoreText)
                            continue;

                        /* force skip of object */
                        SkipRtfGroup(rtf);

                        continue;
                    }
                }

                /* push back the control word */
                for (i = rtf.WordLen-1; i >= 0; i--)
                {
                    // This point is reached with the first non-control word, which starts the hex
                    // data. Its characters are pushed back last to first so that GetRtfHexChar
                    // reads them in their original order.
                    rtf.CurChar = rtf.CurWord[i];
                    PushRtfChar(rtf);
                }
            
                /* copy the data */
                i = 0;
                // The buffer grows by 8192 bytes at a time, with i as its capacity. Example: 20000
                // bytes allocate 8192 at pos 0, grow to 16384 at pos 8192 and to 24576 at pos
                // 16384, then are trimmed to 20000.
                size = 8192;
                pos = 0;
                pict.data = null;
            
                // With \bin, reading stops after exactly BinLeft bytes or when GetRtfChar fails.
                // Otherwise it stops at the first character that GetRtfHexChar rejects.
                while ((gotbin && BinLeft-- > 0 && GetRtfChar(rtf)) || (!gotbin && GetRtfHexChar(rtf)))
                {
                    if (pos >= i)
                    {
                        if (pict.data != null)
                            pict.data = ReAlloc(pict.data, i + size);
                        else
                            pict.data = new byte[size];

                        i += size;
                    }
        
                    pict.data[pos] = (byte)rtf.CurChar;
                    pos++;
                }
            
                // DataSize is the number of bytes actually read, not the allocated capacity.
                pict.DataSize = pos;
                pict.data = ReAlloc(pict.data, pos);
            
                if (!ignoring)
                {
                    /* don't check for rbracket, because we may never find
                    ** it for texview pgas key controls.
                    */
                    if (!gotbin)
                        PushRtfChar(rtf);   /* the character after the hex data */
                    // For ssctl data, CtlClass collects the bytes up to the first zero byte or the
                    // end. "Edit", compared case-insensitively, becomes "TextBox".
                    if (pict.type == tc.SSFORM)
                    {
                        pict.form = new tc.ClsForm();
                        pict.form.CtlClass = "";
                        for (j = 0; j < pos; j++)
                        {
                            char c = (char)pict.data[j];
                            if (c == '\0')
                                break;

                            pict.form.CtlClass += new string(c, 1);
                        }

                        //if the original form is "EDIT" then just make it into a TEXTBOX form.
                        if (strcmpi(pict.form.CtlClass, "Edit") == 0)
                            pict.form.CtlClass = "TextBox";
                    }
                    else
                    {
                        try
                        {
                            // WMF data of at least 18 bytes goes through Win32.PlaceableMetaFile
                            // and DIB data through RtfDibToBmp; all other data is passed as read.
                            MemoryStream pictDataMemoryStream = new MemoryStream( pict.type == tc.WMETAFILE && pos >= 18
                                ? Win32.PlaceableMetaFile(pict.data, pos) : pict.type == tc.DIBITMAP
                                ? RtfDibToBmp(pict.data, pos) : pict.data );  /* WMF and DIB data as System.Drawing reads them */
                            if (pict.type == tc.WMETAFILE || pict.type == tc.EMFBLIP)
                                pict.image = new Metafile( pictDataMemoryStream );
                            else
                                pict.image = Image.FromStream( pictDataMemoryStream );
                        }
                        catch (Exception ex) when (ex is ArgumentException || ex is OutOfMemoryException || ex is System.Runtime.InteropServices.ExternalException)
                        {
                            return SkipRtfGroup(rtf);   /* broken picture data: the picture is left out */
                        }

                        e.ImgDenX = e.ScrResX;
                        e.ImgDenY = e.ScrResY;

                        Image image = pict.image;

                        // ImageType comes from the decoder's RawFormat but is then forced to Wmf
                        // or Emf for the declared metafile types, whatever the decoder reports.
                        pict.ImageType = image.RawFormat.Guid;
                        if (pict.type == tc.WMETAFILE)
                            pict.ImageType = ImageFormat.Wmf.Guid;

                        if (pict.type == tc.EMFBLIP)
                            pict.ImageType = ImageFormat.Emf.Guid;
                
                        if (pict.ImageType == ImageFormat.Wmf.Guid || pict.ImageType == ImageFormat.Emf.Guid)
                        {
                            // For WMF, a handle is made from the raw data. When hMeta is zero, the
                            // original size comes from the image's own resolution: for example,
                            // 192 px at 96 dpi gives 2880 twips. A WMF with a handle keeps its
                            // picw and pich values.
                            if (pict.type == tc.WMETAFILE)
                                pict.hMeta = Win32.SetMetaFileBitsEx(pict.data.Length, pict.data);

                            if (pict.hMeta == (IntPtr)0)
                            {
                                pict.OrigWidth = (int)(image.Width * 1440f / image.HorizontalResolution);
                                pict.OrigHeight = (int)(image.Height * 1440f / image.VerticalResolution);
                            }
                        }
                        else
                        {
                            // Raster sizes are converted to twips at the original screen
                            // resolution. Example: 200 px at OrigScrResY 96 gives
                            // MulDiv(200,1440,96) = 3000.
                            pict.OrigHeight = MulDiv(image.Height,1440,e.OrigScrResY);
                            pict.OrigWidth = MulDiv(image.Width,1440,e.OrigScrResX);
                        }

                        pict.type = 0;  //show native when saving to RTF

                        // Without picwgoal or pichgoal, the displayed size falls back to the
                        // original size.
                        if (pict.width == 0)
                        {
                            pict.width = pict.OrigWidth;
                            if (e.ImgDenX != e.ScrResX)
                                pict.width = MulDiv(pict.width,e.ScrResX,e.ImgDenX);
                        }

                        if (pict.height == 0)
                        {
                            pict.height = pict.OrigHeight;
                            if (e.ImgDenY != e.ScrResY)
                                pict.height = MulDiv(pict.height,e.ScrResY,e.ImgDenY);
                        }

                        // If a size is still zero, only groups flagged RGFLAGS_INTEXT can take it
                        // from the shape at the entry level. If it is still zero after that, the
                        // method returns 0 without reading the rest of the group, and the picture
                        // is dropped.
                        if (pict.width == 0 || pict.height == 0)
                        {
                            tc.StrRtfGroup group;
                            /* turn off importing of dibs (for bullets, etc) */

                            group = rtf.group[GroupLevel];

                            if (True(group.gflags & tc.RGFLAGS_INTEXT))
                            {
                                pict.width = group.shape.width;
                                pict.height = group.shape.height;
                            }
                    
                            if (pict.width == 0 || pict.height == 0)
                                return 0;
                        }
                    }

                    // From here the loop skips every word until the group closes.
                    stillreading = true;
                }
            }
        
            // No data was read, so there is nothing to import.
            if (!stillreading)
                return 0;

            // For a drawing-type shape, the picture becomes the shape's fill in a free TerFont
            // slot, sized to the open paragraph frame if there is one. This uses the level after
            // the group has closed, not the entry level.
            if (True(rtf.group[rtf.GroupLevel].shape.FrmFlags & tc.FRM_DRAWINGTYPES))
            {
                if ((j = FindOpenSlot()) == -1)
                    return 0;

                if (!BuildRtfPicture(ref rtf.group[rtf.GroupLevel],pict,j))
                    return 0;

                rtf.group[rtf.GroupLevel].shape.FillPict = j;
                if (e.RtfParaFID > 0)
                {
                    e.TerFont[j].PictWidth = e.ParaFrame[e.RtfParaFID].width;
                    e.TerFont[j].PictHeight = e.ParaFrame[e.RtfParaFID].height;

                    SetPictSize(j,e.TerFont[j].PictHeight,e.TerFont[j].PictWidth,false);
                }
            }
            else
                ImportRtfData(tc.RTF_READPICT,ref rtf.group[rtf.GroupLevel],null,pict,tc.SkipRtfObject);

            // Only the two import paths reach this clearing of RTF_INPICT; the earlier returns
            // leave the flag as it is.
            rtf.flags = tc.ResetUintFlag(ref rtf.flags, tc.RTF_INPICT);

            return 0;
        }

        /// <summary>
        /// Resets the character and paragraph formatting of the group at the current level to
        /// defaults: no indents, spacing or tabs, white backgrounds, automatic underline and border
        /// colors, and the text color of editor font 0. The font, color and style-map tables are
        /// not touched. Always returns true.
        /// </summary>
        internal bool InitGroupForStyle(tc.ClsRtf rtf)
        {
            int level;
            tc.StrRtfGroup[] group;
    
            level = rtf.GroupLevel;
    
            group = rtf.group;
    
            group[level].ParaStyId = 0;
            group[level].CharStyId = 1;
            group[level].TypeFace = "";
            group[level].PointSize2 = 0;
            group[level].style = 0;
            group[level].TextColor = e.TerFont[0].TextColor;
            group[level].TextBkColor = tc.CLR_WHITE;
            group[level].UlineColor = tc.CLR_AUTO;
            group[level].LeftIndent = 0;
            group[level].RightIndent = 0;
            group[level].FirstIndent = 0;
            group[level].flags = 0;
            group[level].ParShading = 0;
            group[level].SpaceBefore = 0;
            group[level].SpaceAfter = 0;
            group[level].SpaceBetween = 0;
            group[level].LineSpacing = 0;
            group[level].ParaBkColor = tc.CLR_WHITE;
            group[level].ParaBorderColor = tc.CLR_AUTO;
            group[level].tab.count = 0;
    
            return true;
        }

        /// <summary>
        /// Loads the file into memory and inserts it with e.InsertRtfBuf at line and col, creating
        /// the control first if it has no handle. Returns false when the file cannot be read;
        /// otherwise it returns the insert result.
        /// </summary>
        public bool TerInsertRtfFile(string FileName, int line, int col, bool repaint)
        {
            if (!e.IsHandleCreated)
                e.TerCreateControl();

            char[] buf;
            if ((buf = e.TerFileToMem(FileName, out _)) == null)
                return false;

            // The caller's DocName is restored after InsertRtfBuf returns.
            string DocName = e.DocName;
            e.DocName = Path.GetFullPath(FileName);     // linked pictures are found next to the file
            bool result = e.InsertRtfBuf(new string(buf), line, col, repaint);
            e.DocName = DocName;
            return result;
        }

        /// <summary>
        /// Normalizes the line-shape frame e.RtfParaFID: near-zero sizes become zero, a negative
        /// height is made positive, the rectangle is set from the original endpoints, and the line
        /// direction is updated for flips. Always returns true.
        /// </summary>
        internal bool SetRtfLineOrient(tc.ClsRtf rtf,bool FlipH,bool FlipV)
        {
            int Left,Top,Right,Bot;
    

            // A size of at most 1 in either direction counts as zero, which gives a straight
            // horizontal or vertical line.
            if (Math.Abs(e.ParaFrame[e.RtfParaFID].width) <= 1)   
                e.ParaFrame[e.RtfParaFID].width = 0;

            if (Math.Abs(e.ParaFrame[e.RtfParaFID].height) <= 1)   
                e.ParaFrame[e.RtfParaFID].height = 0;

            Left = e.ParaFrame[e.RtfParaFID].x;
            Top = e.ParaFrame[e.RtfParaFID].ParaY;
            Right = Left + e.ParaFrame[e.RtfParaFID].width;
            Bot = Top + e.ParaFrame[e.RtfParaFID].height;

            // Example: ParaY 500 with height -200 gives Bot 300, so ParaY becomes 300 and height
            // 200. Width is not swapped, and LinePointsToRect still receives the unswapped points.
            if (Bot < Top)
            {
                /* if below, swap so point 1 is always less (i.e. top) of point 2 */
                e.ParaFrame[e.RtfParaFID].ParaY = Bot;	/* swap */
                e.ParaFrame[e.RtfParaFID].height = Top - Bot; /* positive */
            }

            LinePointsToRect(e.RtfParaFID,Left,Top,Right,Bot);

            if (True(e.ParaFrame[e.RtfParaFID].flags & tc.PFLAGS_LINE))
            {
                /* swap flipped coordinates */
                if (FlipH || FlipV)
                {
                    // Each flip swaps LINE_UPHAND and LINE_DOWNHAND, so both flips together leave
                    // the type unchanged. Other line types are never altered.
                    int temp = e.ParaFrame[e.RtfParaFID].LineType;
                    if (FlipH)
                    {
                        if ( temp == tc.LINE_UPHAND)
                            temp = tc.LINE_DOWNHAND;
                        else if ( temp == tc.LINE_DOWNHAND)
                            temp = tc.LINE_UPHAND;
                    }

                    if (FlipV)
                    {
                        if ( temp == tc.LINE_UPHAND)
                            temp = tc.LINE_DOWNHAND;
                        else if ( temp == tc.LINE_DOWNHAND)
                            temp = tc.LINE_UPHAND;
                    }

                    e.ParaFrame[e.RtfParaFID].LineType = temp;
                }
            }

            return true;
        }

        /// <summary>
        /// Moves the reader from table nesting PrevLevel to NewLevel. Going down restores the saved
        /// state of the lower level. Going up opens one row and cell per new level and can return
        /// false when that fails.
        /// </summary>
        internal bool SetRtfTblLevel(tc.ClsRtf rtf, int CurGroup, int NewLevel, int PrevLevel)
        {
            int i,InitLevel;
            tc.StrRtfGroup[] group;
    
            group = rtf.group;
    
            if (NewLevel == PrevLevel)
                return true;
    
            // The open row and the current row get bit 4 before the switch.
            if (NewLevel < PrevLevel)
            {
                /* close all higher levels */
                if (rtf.OpenRowId > 0)
                    e.TableAux[rtf.OpenRowId].flags |= 4;

                if (e.RtfCurRowId > 0)
                    e.TableAux[e.RtfCurRowId].flags |= 4;

                SaveRtfLevelInfo(rtf,PrevLevel);
                GetRtfLevelInfo(rtf,NewLevel);
        
                group[CurGroup].level = rtf.CurTblLevel = NewLevel;

                return true;
            }

            /* new table level. save old level info */
            SaveRtfLevelInfo(rtf,rtf.CurTblLevel);
    
            // InitLevel is the lowest level the loop may build on. Example: RtfInitLevel 0 with
            // EmbedTable gives 1, so PrevLevel 0 is raised to 1 and the loop starts at level 2.
            InitLevel = e.RtfInitLevel;
            if (rtf.EmbedTable)
                InitLevel++;
    
            if (PrevLevel < InitLevel)
                PrevLevel = InitLevel;
    
            GetRtfLevelInfo(rtf,PrevLevel);
    
            // Each pass creates one level. For example, PrevLevel 1 and NewLevel 3 run passes for
            // 2 and 3.
            for (i = PrevLevel + 1; i <= NewLevel; i++)
            {
                if (group[CurGroup].InTable && e.RtfCurRowId <= 0 && rtf.OpenRowId > 0)
                {
                    e.RtfCurRowId = rtf.OpenRowId;
                    e.RtfCurCellId = rtf.OpenCellId;
                    e.RtfLastCellX = rtf.OpenLastCellX;
                }
    
                // When there is no row, or the row has neither bit of mask 33, a row and a cell
                // are first created at level i-1 to host the nested one. The result of that
                // CreateRtfCell is not checked.
                if (e.RtfCurRowId <= 0 || False(e.TableAux[e.RtfCurRowId].flags & 33))
                {
                    rtf.CurTblLevel = i - 1;
                    SetRtfRowDefault(rtf,group,CurGroup);
                    CreateRtfCell(rtf,group,CurGroup);
                }
                
        
                if (e.RtfCurCellId > 0 && True(e.CellAux[e.RtfCurCellId].flags & tc.CELL_LASTCELL))
                { 
                    if (e.cell[e.RtfCurCellId].NextCell <= 0)
                    { 
                        if (!CreateRtfCell(rtf,rtf.group,rtf.GroupLevel))
                            return false; 
                    } 
               
                    e.RtfCurCellId = e.cell[e.RtfCurCellId].NextCell; 
                }
    
                /* need to do this to reset the last ids and get a fresh start */
                SaveRtfLevelInfo(rtf,i-1);
    
                group[CurGroup].level = rtf.CurTblLevel = i;
    
                // The new level starts with no row, cell or open row; SetRtfRowDefault and
                // CreateRtfCell then fill it.
                e.RtfCurRowId = e.RtfCurCellId = e.RtfLastCellX = 0;
                rtf.OpenRowId = rtf.OpenCellId = rtf.OpenLastCellX = 0;
                rtf.InitTblCol = -1;
                rtf.PastingColumn = false;
    
                if (!SetRtfRowDefault(rtf,group,CurGroup))
                    return false;
    
                if (!CreateRtfCell(rtf,group,CurGroup))
                    return false;
    
                rtf.group[CurGroup].InTable = true;
            }
    
            return true;
        }

        /// <summary>
        /// Stores the current row, cell and X, the open-row triple, InitTblCol and PastingColumn in
        /// TblLevel[level]. GetRtfLevelInfo restores exactly these fields, so any change to one
        /// list must be made in the other.
        /// </summary>
        internal bool SaveRtfLevelInfo(tc.ClsRtf rtf, int level)
        {
            rtf.TblLevel[level].CurRowId = e.RtfCurRowId;
            rtf.TblLevel[level].CurCellId = e.RtfCurCellId;
            rtf.TblLevel[level].LastCellX = e.RtfLastCellX;

            rtf.TblLevel[level].OpenRowId = rtf.OpenRowId;
            rtf.TblLevel[level].OpenCellId = rtf.OpenCellId;
            rtf.TblLevel[level].OpenLastCellX = rtf.OpenLastCellX;
            rtf.TblLevel[level].InitTblCol = rtf.InitTblCol;
            rtf.TblLevel[level].PastingColumn = rtf.PastingColumn;
            return true;
        }

        /// <summary>
        /// Besides restoring the fields, this makes level the current table level.
        /// </summary>
        internal bool GetRtfLevelInfo(tc.ClsRtf rtf, int level)
        {
            e.RtfCurRowId = rtf.TblLevel[level].CurRowId;
            e.RtfCurCellId = rtf.TblLevel[level].CurCellId;
            e.RtfLastCellX = rtf.TblLevel[level].LastCellX;

            rtf.OpenRowId = rtf.TblLevel[level].OpenRowId;
            rtf.OpenCellId = rtf.TblLevel[level].OpenCellId;
            rtf.OpenLastCellX = rtf.TblLevel[level].OpenLastCellX;
            rtf.InitTblCol = rtf.TblLevel[level].InitTblCol;
            rtf.PastingColumn = rtf.TblLevel[level].PastingColumn;
            rtf.CurTblLevel = level;
            return true;
        }

        /// <summary>
        /// Reads a paragraph-numbering group into the blt of the enclosing group at level-1, while
        /// its font, size, bold and italic go to the group at the current level. Returns 1 when
        /// GetRtfWord fails and 0 when the group closes.
        /// </summary>
        internal int ReadRtfBullet(tc.ClsRtf rtf)
        {
            int level,font,RtfFont,CurLevel;
            tc.StrRtfGroup group;
            tc.StrRtfGroup FontGroup;
            tc.StrRtfGroup[] pGroup;
            bool ReadingBefAft = false;
            bool ReadingAft = false;
    
            level = rtf.GroupLevel;
            group = rtf.group[level-1];
            pGroup = rtf.group;
            group.blt = new tc.StrBlt().init();
    
            group.blt.NumberType = tc.TBLT_NONE;
    
            while(true)
            {
                if (!GetRtfWord(rtf))
                    return 1;
        
                if (rtf.GroupBegin)
                    continue;
        
                if (rtf.GroupEnd)
                {
                    if (rtf.GroupLevel < level)
                        break;
        
                    continue;
                }

                if (rtf.IsControlWord)
                {
                    // Every control word sets the bullet flag and ends any pending text read, so
                    // text counts only when it directly follows pntxtb or pntxta.
                    group.flags |= tc.RGFLAGS_RTFBULLET;
                    ReadingBefAft = ReadingAft = false;
            
                    // pnlvlblt, or pnlvl with 11, marks a bullet; any other pnlvl value is stored
                    // as the level.
                    if (strcmpi(rtf.CurWord,"pnlvlblt") == 0 || ((strcmpi(rtf.CurWord,"pnlvl") == 0) && (rtf.IntParam == 11)))
                    {
                        group.blt.IsBullet = true;
                    }
                    else if (strcmpi(rtf.CurWord,"pnlvl") == 0)
                    {
                        group.blt.level = rtf.IntParam;
                    }
                    else if (strcmpi(rtf.CurWord,"pnlvlcont") == 0)
                    {
                        group.blt.flags |= tc.TBLTFLAGS_CONTINUE;
                    }
                    else if (strcmpi(rtf.CurWord,"pnstart") == 0)
                    {
                        group.blt.start = rtf.IntParam;
                    }
                    else if ( strcmpi( rtf.CurWord, "pnindent") == 0 )
                    {
                        /* this controlword is not needed, as we use the "pntxta" value for the tab stop */
                    }
                    else if ( strcmpi( rtf.CurWord, "pnf") == 0 )
                    {
                        // Fonts are looked up in the group that owns the tables. A number below
                        // RTF_FONTID is itself the slot; higher numbers are matched against FontId
                        // among the in-use slots.
                        FontGroup = GetRtfGroup(rtf);
        
                        RtfFont = rtf.IntParam;
                        if (RtfFont >= 0 && RtfFont < tc.RTF_FONTID)
                            font = RtfFont;
                        else
                        {
                            for (font = tc.RTF_FONTID; font < FontGroup.MaxRtfFonts; font++)
                            {
                                if (FontGroup.font[font].InUse && FontGroup.font[font].FontId == RtfFont)
                                    break;
                            }
                        }
                        // A font that is not found makes the whole pnf word have no effect.
                        if (font >= FontGroup.MaxRtfFonts)
                            continue;       // a font that the font table does not hold

                        // Only when the bullet flag is already set is the symbol set chosen:
                        // symbol gives GREEK_FONT, wingdings gives WING_FONT and other names give
                        // NORMAL_FONT. If pnf comes before pnlvlblt, blt.font is not set.
                        if (group.blt.IsBullet)
                        {
                            if (strcmpi(FontGroup.font[font].name,"symbol") == 0)
                                group.blt.font = tc.GREEK_FONT;
                            else if (strcmpi(FontGroup.font[font].name,"wingdings") == 0)
                                group.blt.font = tc.WING_FONT;
                            else
                                group.blt.font = tc.NORMAL_FONT;
                        }

                        CurLevel = rtf.GroupLevel;
                        pGroup[CurLevel].TypeFace = FontGroup.font[font].name;
                        pGroup[CurLevel].FontFamily = FontGroup.font[font].family;
                        pGroup[CurLevel].CharSet = FontGroup.font[font].CharSet;
                    }
                    else if (strcmpi(rtf.CurWord,"pnfs") == 0)
                    {
                        CurLevel = rtf.GroupLevel;
                        pGroup[CurLevel].PointSize2 = rtf.IntParam;
                    }
                    else if (strcmpi(rtf.CurWord,"pnb") == 0)
                    {
                        CurLevel = rtf.GroupLevel;
                        if (True(rtf.IntParam))
                            pGroup[CurLevel].style |= tc.STYLE_BOLD;
                        else
                            pGroup[CurLevel].style &= ~tc.STYLE_BOLD;
                    }
                    else if (strcmpi(rtf.CurWord,"pni") == 0)
                    {
                        CurLevel = rtf.GroupLevel;
                        if (True(rtf.IntParam))
                            pGroup[CurLevel].style |= tc.STYLE_ITALIC;
                        else
                            pGroup[CurLevel].style &= ~tc.STYLE_ITALIC;
                    }
                    else if (strcmpi(rtf.CurWord,"pndec") == 0 && !group.blt.IsBullet)  
                    {
                        // Number styles apply only while no bullet flag has been read; a bullet
                        // flag read later does not clear a NumberType already set.
                        group.blt.NumberType = tc.TBLT_ARABIC;
                    }
                    else if (strcmpi(rtf.CurWord,"pnucltr") == 0 && !group.blt.IsBullet)
                    {
                        group.blt.NumberType = tc.TBLT_UPPERLETTER;
                    }
                    else if (strcmpi(rtf.CurWord,"pnlcltr") == 0 && !group.blt.IsBullet)
                    {
                        group.blt.NumberType = tc.TBLT_LOWERLETTER;
                    }
                    else if (strcmpi(rtf.CurWord,"pnucrm") == 0 && !group.blt.IsBullet)
                    {
                        group.blt.NumberType = tc.TBLT_UPPERROMAN;
                    }
                    else if (strcmpi(rtf.CurWord,"pnlcrm") == 0 && !group.blt.IsBullet)
                    {
                        group.blt.NumberType = tc.TBLT_LOWERROMAN;
                    }
                    else if (strcmpi(rtf.CurWord,"pntxtb") == 0)
                    {
                        ReadingBefAft = true;
                    }
                    else if (strcmpi(rtf.CurWord,"pntxta") == 0)
                    {
                        ReadingAft = true;
                    }
            
                    continue;
                }

                if (ReadingBefAft)
                {
                    // Text after pntxtb gives a bullet its first character, or gives a number its
                    // before-text cut to ARRAYLEN_BEFAFT-1 characters. Text after pntxta keeps
                    // only its first character, and only for numbers.
                    if (group.blt.IsBullet)
                        group.blt.BulletChar = rtf.CurWord[0];
                    else
                    {
                        group.blt.BefText = rtf.CurWord;
                        if (group.blt.BefText.Length > tc.ARRAYLEN_BEFAFT - 1)
                            group.blt.BefText = group.blt.BefText.Substring(0,tc.ARRAYLEN_BEFAFT-1);
                    }
                }
                else if (ReadingAft)
                {
                    if (!group.blt.IsBullet)
                        group.blt.AftChar = rtf.CurWord[0];
                }
            }
    
            // The result is stored in slot level-1 only when the group closes; the early return of
            // 1 skips this.
            rtf.group[level-1] = group;

            return 0;
        }

        internal bool RtfHdrFtrExists(int sect)
        {
            int FirstLine,LastLine;

            FirstLine = e.TerSect[sect].hdr.FirstLine;
            LastLine = e.TerSect[sect].hdr.LastLine;
    
            if (FirstLine >= 0 && FirstLine < e.TotalLines &&
                LastLine >= 0 && LastLine < e.TotalLines)
            {
                if (LastLine > FirstLine + 2)    /* if more than 2 lines */
                    return true;
    
                if (LastLine == FirstLine + 2 && e.text[FirstLine+1].len > 1)
                    return true;    /* if 2nd line has text */
            }
    
            // Same test for the footer range.
            FirstLine = e.TerSect[sect].ftr.FirstLine;
            LastLine = e.TerSect[sect].ftr.LastLine;
    
            if (FirstLine >= 0 && FirstLine < e.TotalLines &&
                LastLine >= 0 && LastLine < e.TotalLines)
            {
                if (LastLine > FirstLine + 2)    /* if more than 2 lines */
                    return true;
    
                if (LastLine == FirstLine + 2 && e.text[FirstLine+1].len > 1)
                    return true;    /* if 2nd line has text */
            }
    
            // Same test for the fhdr range.
            FirstLine = e.TerSect[sect].fhdr.FirstLine;
            LastLine = e.TerSect[sect].fhdr.LastLine;
    
            if (FirstLine >= 0 && FirstLine < e.TotalLines &&
                LastLine >= 0 && LastLine < e.TotalLines)
            {
                if (LastLine > FirstLine + 2)    /* if more than 2 lines */
                    return true;
    
                if (LastLine == FirstLine + 2 && e.text[FirstLine+1].len > 1)
                    return true;    /* if 2nd line has text */
            }
    
            // Same test for the fftr range.
            FirstLine = e.TerSect[sect].fftr.FirstLine;
            LastLine = e.TerSect[sect].fftr.LastLine;
    
            if (FirstLine >= 0 && FirstLine < e.TotalLines &&
                LastLine >= 0 && LastLine < e.TotalLines)
            {
                if (LastLine > FirstLine + 2)    /* if more than 2 lines */
                    return true;
    
                if (LastLine == FirstLine + 2 && e.text[FirstLine+1].len > 1)
                    return true;    /* if 2nd line has text */
            }
    
            return false;
        }
    }
}
