/*
 * Reads parts of an RTF stream into the editor's group state: the color table, paragraph and
 * section border flags, embedded OLE objects with their hex data and result pictures, shape
 * properties and shape-group geometry. The bottom layer is GetRtfChar, which yields one character
 * at a time from a push-back stack, a file read in chunks or an in-memory buffer. PushRtfChar
 * returns a character to that stack, and GetRtfHexChar builds bytes from pairs of hex digits on
 * top of both. Most readers record rtf.GroupLevel on entry and loop over GetRtfWord, passing over
 * braces of nested groups. They stop when a closing brace drops the level below the recorded one.
 * They return 1 when the stream runs out, so callers can tell that case from a normal group end,
 * which returns 0.
 */
using System.Drawing;

namespace CalvoTia.TE
{
    internal partial class CRtfr : COp
    {
        /// <summary>
        /// Fills the color table of the group found by GetRtfGroup and returns 0 at the table's
        /// closing brace or 1 if the stream ends first. Each entry is built from \red, \green and
        /// \blue words and closed by ";". For example "\red255\green0\blue0;" turns entry 0 into
        /// pure red and moves colorIdx to 1.
        /// </summary>
        internal int ReadRtfColorTable(tc.ClsRtf rtf)
        {
            tc.StrRtfColor[] color;
            int i;
            int colorIdx = 0;
            int level;

            int GroupIndex, green, red, blue;

            tc.StrRtfGroup[] group = rtf.group;

            GetRtfGroup(rtf, out GroupIndex);

            color = group[GroupIndex].color;
            // Every slot first gets the default text color of font 0, with black replaced by
            // tc.CLR_AUTO, so entries the table never sets still hold a usable color.
            for (i = 0; i < e.MaxRtfColors; i++)
            {
                color[i].color = e.TerFont[0].TextColor;
                if (color[i].color == Color.Black)
                    color[i].color = tc.CLR_AUTO;
            }

            // The starting level lets the loop skip closing braces of nested groups and stop only
            // at the brace that closes the table itself.
            level = rtf.GroupLevel;
            rtf.IgnoreCrLfInControlWord = true;
            while (true)
            {
                if (!GetRtfWord(rtf))
                    return 1;
                if (rtf.GroupBegin)
                    continue;
                if (rtf.GroupEnd)
                {
                    if (rtf.GroupLevel >= level)
                        continue;
                    break;
                }

                if (rtf.IsControlWord)
                {
                    // The current entry's channels are loaded first so that a word sets one
                    // channel and keeps the other two. A control word other than red, green or
                    // blue rewrites the entry unchanged.
                    red = color[colorIdx].color.R;
                    green = color[colorIdx].color.G;
                    blue = color[colorIdx].color.B;

                    if (strcmpi(rtf.CurWord, "red") == 0)
                    {
                        // The cast to byte keeps only the low 8 bits, so a parameter of 300
                        // becomes 44.
                        red = (byte)(rtf.IntParam);
                    }
                    else if (strcmpi(rtf.CurWord, "green") == 0)
                    {
                        green = (byte)(rtf.IntParam);
                    }
                    else if (strcmpi(rtf.CurWord, "blue") == 0)
                    {
                        blue = (byte)(rtf.IntParam);
                    }
                    color[colorIdx].color = ToColor(red, green, blue);
                }
                else if (strcmpi(rtf.CurWord, ";") == 0)
                {
                    // A semicolon closes the current entry, so the count of semicolons decides how
                    // many entries are filled.
                    colorIdx++;
                    // When the index reaches the capacity, the array grows by 50 slots and is
                    // stored back into the group, and e.MaxRtfColors follows it. The next ";" or
                    // color word then still has a valid slot.
                    if (colorIdx >= e.MaxRtfColors)
                    {
                        int Cnt = 50;
                        color = group[GroupIndex].color = ReAlloc(color, e.MaxRtfColors + Cnt);
                        e.MaxRtfColors += Cnt;
                    }
                }
            }
            rtf.IgnoreCrLfInControlWord = false;
            return 0;
        }

        /// <summary>
        /// Maps a border-type code onto paragraph box flags by OR-ing them into group.flags. Codes
        /// 12, 2, 3, 0, 1 and 18 map to the full box, left, right, top, bottom and
        /// between-paragraph flags. Any other code leaves the flags unchanged, and the result is
        /// always true.
        /// </summary>
        internal bool SetRtfParaBorders(ref tc.StrRtfGroup group, int BorderType)
        {
            if (BorderType == 12)
                group.flags |= PARA_BOX;
            if (BorderType == 2)
                group.flags |= tc.PARA_BOX_LEFT;
            if (BorderType == 3)
                group.flags |= tc.PARA_BOX_RIGHT;
            if (BorderType == 0)
                group.flags |= tc.PARA_BOX_TOP;
            if (BorderType == 1)
                group.flags |= tc.PARA_BOX_BOT;
            if (BorderType == 18)
                group.flags |= tc.PARA_BOX_BETWEEN;
            return true;
        }

        /// <summary>
        /// Maps border-type codes 14 to 17 onto section border bits 1, 2, 8 and 4 and onto slots 0,
        /// 1, 3 and 2 of the section's width and space arrays. For example, code 16 sets bit 4 and
        /// copies group.BorderWidth[16] and BorderSpace[16] into slot 2.
        /// </summary>
        internal bool SetRtfSectBorders(ref tc.StrRtfGroup group, int BorderType)
        {
            int BorderIdx = -1;
            tc.ClsRtf rtf = group.rtf;
            if (BorderType == 16)
            {
                rtf.sect.border |= 4;
                BorderIdx = 2;
            }
            if (BorderType == 17)
            {
                rtf.sect.border |= 8;
                BorderIdx = 3;
            }
            if (BorderType == 14)
            {
                rtf.sect.border |= 1;
                BorderIdx = 0;
            }
            if (BorderType == 15)
            {
                rtf.sect.border |= 2;
                BorderIdx = 1;
            }

            // A code outside 14 to 17 leaves BorderIdx at -1, and then nothing is copied. The call
            // still returns true.
            if (BorderIdx >= 0)
            {
                rtf.sect.BorderWidth[BorderIdx] = group.BorderWidth[BorderType];
                rtf.sect.BorderSpace[BorderIdx] = group.BorderSpace[BorderType];
            }
            return true;
        }

        /// <summary>
        /// Returns the next character in rtf.CurChar and advances rtf.FilePos. It returns false and
        /// sets rtf.eof when the source is exhausted.
        /// </summary>
        internal bool GetRtfChar(tc.ClsRtf rtf)
        {
            // Characters pushed back by PushRtfChar are returned first, last one in first out.
            // FilePos moves forward again to cancel the decrement made by the push.
            if (rtf.StackLen > 0)
            {
                rtf.StackLen--;
                rtf.CurChar = rtf.stack[rtf.StackLen];
                rtf.FilePos++;
                return true;
            }

            rtf.eof = false;
            // A file source is read in chunks of up to 1000 bytes into rtf.text. Each byte is
            // widened to a char one to one, with no text decoding.
            if (rtf.iFile != null)
            {
                if (rtf.TextIndex < rtf.TextLen)
                {
                    rtf.CurChar = rtf.text[rtf.TextIndex];
                    rtf.TextIndex++;

                    rtf.FilePos++;
                    return true;
                }

                byte[] buffer = new byte[1000];
                rtf.TextLen = rtf.iFile.Read(buffer, 0, 1000);
                for (int i = 0; i < rtf.TextLen; i++)
                    rtf.text[i] = (char)buffer[i];
                // A read that returns 0 bytes is taken as end of file.
                if (rtf.TextLen == 0)
                {
                    rtf.eof = true;
                    return false;
                }
                rtf.TextIndex = 0;
                rtf.CurChar = rtf.text[rtf.TextIndex];
                rtf.TextIndex++;
                rtf.FilePos++;
                return true;
            }

            // For an in-memory buffer, a negative BufLen disables the end check. Reading then
            // relies only on BufIndex staying inside buf.
            if (rtf.BufLen >= 0 && rtf.BufIndex >= rtf.BufLen)
            {
                rtf.eof = true;
                return false;
            }

            rtf.CurChar = rtf.buf[rtf.BufIndex];
            rtf.BufIndex++;
            rtf.FilePos++;
            return true;
        }

        /// <summary>
        /// Reads two hex digits and combines them into one byte in rtf.CurChar, skipping CR, LF and
        /// spaces before each digit. For example, the input "4 1" gives 0x41. It returns false at
        /// the end of the stream or on a non-hex character. In that case CurChar still holds the
        /// raw character, and ReadRtfObjBytes depends on this to spot braces.
        /// </summary>
        internal bool GetRtfHexChar(tc.ClsRtf rtf)
        {
            do
            {
                if (!GetRtfChar(rtf))
                    return false;
            }
            while (rtf.CurChar == '\n' || rtf.CurChar == '\r' || rtf.CurChar == ' ');

            if (rtf.CurChar >= '0' && rtf.CurChar <= '9')
            {
                rtf.CurChar = (char)(rtf.CurChar - '0');
            }
            else if (rtf.CurChar >= 'A' && rtf.CurChar <= 'F')
            {
                rtf.CurChar = (char)(rtf.CurChar - 'A' + 10);
            }
            else if (rtf.CurChar >= 'a' && rtf.CurChar <= 'f')
            {
                rtf.CurChar = (char)(rtf.CurChar - 'a' + 10);
            }
            else
                return false;

            // The first digit becomes the high nibble: 4 shifted left by 4 is 0x40.
            byte Chr = (byte)rtf.CurChar;
            Chr <<= 4;
            do
            {
                if (!GetRtfChar(rtf))
                    return false;
            }
            while (rtf.CurChar == '\n' || rtf.CurChar == '\r' || rtf.CurChar == ' ');

            if (rtf.CurChar >= '0' && rtf.CurChar <= '9')
            {
                rtf.CurChar = (char)(rtf.CurChar - '0');
            }
            else if (rtf.CurChar >= 'A' && rtf.CurChar <= 'F')
            {
                rtf.CurChar = (char)(rtf.CurChar - 'A' + 10);
            }
            else if (rtf.CurChar >= 'a' && rtf.CurChar <= 'f')
            {
                rtf.CurChar = (char)(rtf.CurChar - 'a' + 10);
            }
            else
                return false;

            // Adding the low nibble completes the byte: 0x40 + 1 = 0x41.
            Chr += (byte)rtf.CurChar;
            rtf.CurChar = (char)Chr;
            return true;
        }

        /// <summary>
        /// Pushes the current character back for the next GetRtfChar and moves FilePos back by one.
        /// The stack holds at most 1000 characters. Past that, PrintError(102) is called and its
        /// result is returned in place of pushing.
        /// </summary>
        internal bool PushRtfChar(tc.ClsRtf rtf)
        {
            if (rtf.StackLen >= 1000)
                return PrintError(102, "PushRtfChar");

            rtf.stack[rtf.StackLen] = rtf.CurChar;
            rtf.StackLen++;
            rtf.FilePos--;
            return true;
        }

        /// <summary>
        /// Reads an \object group. Control words set the object kind, the aspect and the update
        /// flag, \objdata supplies the binary data, and the \result part may carry a picture and
        /// text. It returns 1 when the stream ends, 2 on a data or text-output failure, and
        /// otherwise either 0 or the result picture's value.
        /// </summary>
        internal int ReadRtfObject(tc.ClsRtf rtf)
        {
            int Level;
            bool DataDone = false;
            bool PictDone = false;
            bool ShowResult = false;
            byte[] data = null;
            int ObjType = 0, Aspect = 0, objsize = 0, pict = 0, ret;
            bool Update = false;

            Level = rtf.GroupLevel;
            // CurObject is cleared to -1 here and must be positive by the end of the group before
            // MakeRtfObject is called. Reading the result picture happens in between.
            e.CurObject = -1;
            while (true)
            {
                if (!GetRtfWord(rtf))
                    return 1;
                if (rtf.GroupBegin)
                    continue;
                if (rtf.GroupEnd)
                {
                    if (rtf.GroupLevel >= Level)
                        continue;
                    break;
                }
                // Once a \pict arrives outside a \result, PictDone is set and every later word up
                // to the end of the group is ignored.
                if (PictDone == false)
                {
                    if (rtf.IsControlWord)
                    {
                        if (strcmpi(rtf.CurWord, "objemb") == 0)
                        {
                            ObjType = 1;
                            continue;
                        }
                        if (strcmpi(rtf.CurWord, "objocx") == 0)
                        {
                            ObjType = 5;
                            continue;
                        }
                        if (strcmpi(rtf.CurWord, "objautlink") == 0)
                        {
                            ObjType = 2;
                            continue;
                        }
                        if (strcmpi(rtf.CurWord, "objupdate") == 0)
                        {
                            Update = true;
                            continue;
                        }
                        if (strcmpi(rtf.CurWord, "sscontent") == 0)
                        {
                            Aspect = 1;
                            continue;
                        }
                        if (strcmpi(rtf.CurWord, "ssicon") == 0)
                        {
                            Aspect = 2;
                            continue;
                        }
                        if (strcmpi(rtf.CurWord, "result") == 0)
                        {
                            ShowResult = true;
                            continue;
                        }
                        if (strcmpi(rtf.CurWord, "objclass") == 0 ||
                            strcmpi(rtf.CurWord, "objname") == 0)
                        {
                            // The class and name groups are skipped whole. A nonzero result from
                            // SkipRtfGroup ends the whole read with that code.
                            ret = SkipRtfGroup(rtf);
                            if (ret == 0)
                                continue;
                            return ret;
                        }
                        if (strcmpi(rtf.CurWord, "pict") == 0)
                        {
                            if (ShowResult == true)
                            {
                                // Inside \result the picture is read, and only a true return is
                                // kept in pict as the value this method returns.
                                ret = ReadRtfPicture(rtf);
                                if (!True(ret))
                                    continue;
                                pict = ret;
                                continue;
                            }
                            PictDone = true;
                            continue;
                        }
                        if (strcmpi(rtf.CurWord, "objdata") == 0)
                        {
                            // Only the first \objdata with bytes is kept. A later one is passed
                            // over, and so is the rest of its group.
                            if (DataDone == true)
                                continue;
                            if ((data = ReadRtfObjBytes(rtf, out objsize)) == null)
                                return 2;
                            // An empty data block leaves DataDone false, so a later \objdata can
                            // still supply the bytes.
                            if (objsize <= 0)
                                continue;
                            DataDone = true;
                            continue;
                        }
                        // Other control words matter only inside \result. There they go to
                        // ProcessRtfControl like body text, and a nonzero code stops the read.
                        if (ShowResult == true)
                        {
                            ret = ProcessRtfControl(rtf);
                            if (ret == 0)
                                continue;
                            return ret;
                        }
                    }
                    else
                    {
                        if (ShowResult == true)
                        {
                            // Plain text inside \result is collected in OutBuf. Before the length
                            // would pass 80 characters, the buffer is flushed with SendRtfText.
                            if (rtf.OutBufLen + rtf.WordLen > 80)
                            {
                                if (!SendRtfText(rtf))
                                    return 2;
                            }
                            rtf.OutBuf += rtf.CurWord;
                            rtf.OutBufLen += rtf.WordLen;
                        }
                    }
                }
            }

            // The object is built only when data was read, CurObject is positive and the kind is
            // 1, 2 or 5. Other cases return 0 even if a picture was read.
            if (DataDone == true && e.CurObject > 0)
            {
                if (ObjType == 1 ||
                    ObjType == 2 ||
                    ObjType == 5)
                {
                    MakeRtfObject(rtf, data, ObjType, objsize, Aspect, Update);
                    return pict;
                }
            }
            return 0;
        }

        /// <summary>
        /// Packs the object fields together with e.CurObject into a tc.StrRtfObject. The result is
        /// handed to ImportRtfData with code 8 and the group at the current level, and the method
        /// always returns true.
        /// </summary>
        internal bool MakeRtfObject(tc.ClsRtf rtf, byte[] data, int ObjectType,
                    int ObjectSize, int ObjectAspect, bool ObjectUpdate)
        {
            tc.StrRtfObject result;

            result.ObjectType = ObjectType;
            result.ObjectSize = ObjectSize;
            result.ObjectAspect = ObjectAspect;
            result.ObjectUpdate = ObjectUpdate;
            result.pict = e.CurObject;
            result.data = data;

            ImportRtfData(8, ref rtf.group[rtf.GroupLevel], null, tc.SkipRtfPict, result);

            return true;
        }

        /// <summary>
        /// Collects the hex bytes of \objdata into a growing array. It stops at the closing brace
        /// and returns the array with its used length in size, or null when the data can't be read.
        /// </summary>
        internal byte[] ReadRtfObjBytes(tc.ClsRtf rtf, out int size)
        {
            byte[] data;
            int BufSize, ObjSize;
            // The array starts at 16384 bytes and grows by that much when full. The byte after the
            // first 16384 grows it to 32768, so size, not the array length, gives the count of
            // valid bytes.
            int GrowBy = 16384;

            ObjSize = size = 0;
            data = new byte[GrowBy];
            BufSize = GrowBy;

            while (true)
            {
                if (!GetRtfHexChar(rtf))
                {
                    // A closing brace ends the data. It is pushed back so that the caller's loop
                    // reads it and sees its own group end.
                    if (rtf.CurChar == '}')
                    {
                        PushRtfChar(rtf);
                        break;
                    }
                    // An opening brace starts a nested group. It is pushed back so that GetRtfWord
                    // opens the group properly, and SkipRtfGroup then skips it before reading
                    // resumes.
                    if (rtf.CurChar == '{')
                    {
                        PushRtfChar(rtf);

                        if (!GetRtfWord(rtf))
                            return null;
                        if (SkipRtfGroup(rtf) == 0)
                            continue;
                    }
                    // Any other non-hex character, a failed skip or the end of the stream makes
                    // the whole read fail with null.
                    return null;
                }

                if (ObjSize >= BufSize)
                {
                    BufSize += GrowBy;
                    data = ReAlloc(data, BufSize);
                }
                data[ObjSize] = (byte)rtf.CurChar;
                ObjSize++;
            }
            size = ObjSize;
            return data;
        }

        #region ReadRtfShapeProp
        /// <summary>
        /// Reads a shape property group until the control word named by prop shows up, then reads
        /// the picture that follows. It returns the first true result of ReadRtfPicture, 1 if the
        /// stream ends, or 0 when the group closes without one.
        /// </summary>
        internal int ReadRtfShapeProp(tc.ClsRtf rtf, string prop)
        {
            int Level, ret;

            Level = rtf.GroupLevel;
            while (true)
            {
                if (!GetRtfWord(rtf))
                    return 1;
                if (rtf.GroupBegin)
                    continue;
                if (rtf.GroupEnd)
                {
                    if (rtf.GroupLevel >= Level)
                        continue;
                    break;
                }
                if (rtf.IsControlWord)
                {
                    if (strcmpi(rtf.CurWord, prop) == 0)
                    {
                        ret = ReadRtfPicture(rtf);
                        if (True(ret))
                            return ret;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Reads the text of a shape. It marks the starting group with tc.RFF_SHAPE_DATA, sends
        /// each control word to ProcessRtfControl and copies plain text into the output buffer. Any
        /// text left at the end of the group is flushed with SendRtfText. It returns 1 if the
        /// stream ends, or the first nonzero code from ProcessRtfControl.
        /// </summary>
        internal int ReadRtfShapeText(tc.ClsRtf rtf)
        {
            int Level = 0;

            Level = rtf.GroupLevel;
            rtf.group[Level].gflags |= tc.RFF_SHAPE_DATA;
            while (true)
            {
                if (!GetRtfWord(rtf))
                    return 1;
                // Unlike the other readers, braces of nested groups are not skipped here before
                // the checks below. They run on through them, and the loop exits only at the brace
                // that closes the starting group.
                if (rtf.GroupEnd && rtf.GroupLevel < Level)
                    break;

                if (rtf.IsControlWord)
                {
                    int ret = ProcessRtfControl(rtf);
                    if (ret == 0)
                        continue;
                    return ret;
                }
                // Words with no text, such as bare braces, are not copied to the output.
                if (rtf.WordLen <= 0)
                    continue;
                CopyToOutBuf(rtf);
            }

            if (rtf.OutBufLen > 0)
                SendRtfText(rtf);

            return 0;
        }

        /// <summary>
        /// Looks through a group for the first \pict whose ReadRtfPicture result is true and
        /// returns that value. It returns 1 if the stream ends first and 0 if the group closes
        /// without one.
        /// </summary>
        internal int ExtractRtfPict(tc.ClsRtf rtf)
        {
            int Level, ret;

            Level = rtf.GroupLevel;
            while (true)
            {
                if (!GetRtfWord(rtf))
                    return 1;
                if (rtf.GroupBegin)
                    continue;
                if (rtf.GroupEnd)
                {
                    if (rtf.GroupLevel >= Level)
                        continue;
                    break;
                }
                if (rtf.IsControlWord)
                {
                    if (strcmpi(rtf.CurWord, "pict") == 0)
                    {
                        ret = ReadRtfPicture(rtf);
                        if (True(ret))
                            return ret;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Joins the text of every word in the current group, control or plain, into str until the
        /// group closes. For example, a group holding "fill" and "Color" yields "fillColor". It
        /// returns 0, or 1 if the stream ends, and str keeps whatever was read so far.
        /// </summary>
        internal int ReadRtfShapeParam(tc.ClsRtf rtf, out string str)
        {
            int len, ret;

            int Level = 0;
            bool pict = true;
            str = "";
            len = 0;
            Level = rtf.GroupLevel;

            while (true)
            {
                if (!GetRtfWord(rtf))
                    return 1;

                if (rtf.GroupBegin)
                    continue;
                if (rtf.GroupEnd)
                {
                    if (rtf.GroupLevel >= Level)
                        continue;
                    break;
                }
                if (pict)
                {
                    ret = rtf.CurWord.Length;
                    str += rtf.CurWord;
                    len += ret;
                }
            }

            return 0;
        }

        #region ReadRtfShpGrp
        /// <summary>
        /// Reads a shape group. Fields land in group[j], the group current on entry, even when the
        /// words come from nested groups. \sp starts a property, \sn reads its name into name, and
        /// \sv reads the value and applies it by that name. Geometry and frame-flag words set the
        /// group's ShpGrp and shape fields, and every other control word goes to ProcessRtfControl.
        /// </summary>
        internal int ReadRtfShpGrp(tc.ClsRtf rtf)
        {
            int i, j, ret;

            int Level = 0;
            int LineWidth;
            int FillPattern;
            string name = "";
            string str;

            bool fLine = true;
            int RelLeft = 0, RelTop = 0;

            Level = rtf.GroupLevel;
            i = j = rtf.GroupLevel;
            tc.StrRtfGroup[] group = rtf.group;

            // Local defaults: LineWidth is later replaced by the converted lineWidth value.
            // FillPattern is 1 until an fFilled of 0 clears it.
            LineWidth = 20;
            FillPattern = 1;

            // Before any property is read, the shape starts with no line width, a black line, a
            // white background and one frame flag set.
            group[i].shape.LineWdth = 0;
            group[i].shape.LineColor = Color.Black;
            group[i].shape.BackColor = Color.White;
            group[i].shape.FrmFlags |= 2097152;
            // ShpGrp holds the group's ShpGrp value as read here, before the loop. The relative
            // properties below compute from its fields.
            tc.StrShpGrp ShpGrp = group[i].ShpGrp;

            while (true)
            {
                #region read Repeat
                if (!GetRtfWord(rtf))
                    return 1;
                if (rtf.GroupBegin)
                    continue;
                if (rtf.GroupEnd)
                {
                    if (rtf.GroupLevel >= Level)
                        continue;
                    break;
                }

                i = rtf.GroupLevel;
                if (rtf.IsControlWord)
                {
                    #region read control word
                    // shpright and shpbottom store width and height as right minus left and bottom
                    // minus top. They depend on shpleft and shptop coming earlier; otherwise the
                    // offset used is whatever left or top holds then.
                    if (strcmpi(rtf.CurWord, "shpleft") == 0)
                        group[j].ShpGrp.left = rtf.IntParam;
                    else if (strcmpi(rtf.CurWord, "shpright") == 0)
                        group[j].ShpGrp.width = rtf.IntParam - group[j].ShpGrp.left;
                    else if (strcmpi(rtf.CurWord, "shptop") == 0)
                        group[j].ShpGrp.top = rtf.IntParam;
                    else if (strcmpi(rtf.CurWord, "shpbottom") == 0)
                        group[j].ShpGrp.height = rtf.IntParam - group[j].ShpGrp.top;

                    else if (strcmpi(rtf.CurWord, "shpbxpage") == 0)
                        group[j].shape.FrmFlags |= 1;
                    else if (strcmpi(rtf.CurWord, "shpbxcolumn") == 0)
                        group[j].shape.FrmFlags |= 1073741824;
                    else if (strcmpi(rtf.CurWord, "shpbypage") == 0)
                        group[j].shape.FrmFlags |= 32;
                    else if (strcmpi(rtf.CurWord, "shpbymargin") == 0)
                        group[j].shape.FrmFlags |= 64;

                    else if (strcmpi(rtf.CurWord, "shpbxignore") == 0)
                    {
                        // Clears frame bit 1 before OR-ing in a fixed mask, so the shpbxpage bit
                        // does not survive.
                        tc.ResetUintFlag(ref group[j].shape.FrmFlags, 1);
                        group[j].shape.FrmFlags |= 1074266112;
                    }
                    else if (strcmpi(rtf.CurWord, "shpbyignore") == 0)
                    {
                        tc.ResetUintFlag(ref group[j].shape.FrmFlags, 268435552);
                        group[j].shape.FrmFlags |= 1048576;
                    }

                    else if (strcmpi(rtf.CurWord, "shpwr") == 0)
                        group[j].shape.WrapType = rtf.IntParam;
                    else if (strcmpi(rtf.CurWord, "shpwrk") == 0)
                        group[j].shape.WrapSide = rtf.IntParam;
                    else if (strcmpi(rtf.CurWord, "shpz") == 0)
                        group[j].shape.ZOrder = rtf.IntParam;

                    else if (strcmpi(rtf.CurWord, "ssshpalignleft") == 0)
                    {
                        group[j].shape.align = 1024;
                    }
                    else if (strcmpi(rtf.CurWord, "ssshpalignright") == 0)
                    {
                        group[j].shape.align = 2;
                    }
                    else if (strcmpi(rtf.CurWord, "sp") == 0)
                    {
                        // \sp clears the current name, so an \sv before the next \sn matches no
                        // property and is ignored.
                        name = "";
                    }
                    else if (strcmpi(rtf.CurWord, "sn") == 0)
                    {
                        ReadRtfShapeParam(rtf, out name);
                    }
                    else if (strcmpi(rtf.CurWord, "sv") == 0)
                    {
                        #region Read sv values
                        if (strcmpi(name, "groupLeft") == 0)
                        {
                            // Each value read returns early with the code from ReadRtfShapeParam
                            // when that code is positive, meaning the stream ended.
                            if ((ret = ReadRtfShapeParam(rtf, out str)) > 0)
                                return ret;
                            group[j].ShpGrp.GroupLeft = ToInt(str);
                        }
                        else if (strcmpi(name, "groupRight") == 0)
                        {
                            if ((ret = ReadRtfShapeParam(rtf, out str)) > 0)
                                return ret;
                            group[j].ShpGrp.GroupWidth = (ToInt(str) - group[j].ShpGrp.GroupLeft);
                        }
                        else if (strcmpi(name, "groupTop") == 0)
                        {
                            if ((ret = ReadRtfShapeParam(rtf, out str)) > 0)
                                return ret;
                            group[j].ShpGrp.GroupTop = ToInt(str);
                        }
                        else if (strcmpi(name, "groupBottom") == 0)
                        {
                            if ((ret = ReadRtfShapeParam(rtf, out str)) > 0)
                                return ret;
                            group[j].ShpGrp.GroupHeight = (ToInt(str) - group[j].ShpGrp.GroupTop);
                        }
                        else if (strcmpi(name, "relLeft") == 0)
                        {
                            if ((ret = ReadRtfShapeParam(rtf, out str)) > 0)
                                return ret;
                            // relLeft is kept in RelLeft for relRight. The left edge is first set
                            // to ShpGrp.left plus the raw value, and a later relRight replaces it
                            // with a scaled one.
                            int left = RelLeft = ToInt(str);
                            left = ShpGrp.left + left;
                            group[j].ShpGrp.left = left;
                        }
                        else if (strcmpi(name, "relRight") == 0)
                        {
                            int relright;
                            if ((ret = ReadRtfShapeParam(rtf, out str)) > 0)
                                return ret;
                            // relRight scales the child's left offset and width from group
                            // coordinates into the group's own width. For example, with GroupLeft
                            // 0, GroupWidth 1000, width 2000, RelLeft 100 and relRight 300:
                            // RelWidth is 200, the width becomes 200·2000/1000 = 400, and left
                            // becomes ShpGrp.left + 200. RelLeft keeps 0 if no relLeft came first.
                            relright = ToInt(str);
                            int RelWidth = relright - RelLeft;
                            int GroupWidth = ShpGrp.GroupWidth;
                            int Width = ShpGrp.width;
                            group[j].ShpGrp.left = ShpGrp.left
                                             + MulDiv(RelLeft - ShpGrp.GroupLeft, Width, GroupWidth);
                            group[j].ShpGrp.width = MulDiv(RelWidth, Width, GroupWidth);
                        }
                        else if (strcmpi(name, "relTop") == 0)
                        {
                            if ((ret = ReadRtfShapeParam(rtf, out str)) > 0)
                                return ret;
                            // relTop is kept in RelTop for relBottom and mirrors relLeft on the
                            // vertical axis.
                            int top = RelTop = ToInt(str);
                            top = ShpGrp.top + top;
                            group[j].ShpGrp.top = top;
                        }
                        else if (strcmpi(name, "relBottom") == 0)
                        {
                            int relbottom;
                            if ((ret = ReadRtfShapeParam(rtf, out str)) > 0)
                                return ret;
                            // relBottom scales top and height by Height/GroupHeight just as
                            // relRight scales left and width. For example, with GroupTop 0,
                            // GroupHeight 500, height 1000, RelTop 50 and relBottom 150, the
                            // height becomes 200 and top becomes ShpGrp.top + 100.
                            relbottom = ToInt(str);
                            int RelHeight = relbottom - RelTop;
                            int GroupHeight = ShpGrp.GroupHeight;
                            int Height = ShpGrp.height;
                            group[j].ShpGrp.top = ShpGrp.top
                                            + MulDiv(RelTop - ShpGrp.GroupTop, Height, GroupHeight);
                            group[j].ShpGrp.height = MulDiv(RelHeight, Height, GroupHeight);
                        }
                        else if (strcmpi(name, "lineWidth") == 0)
                        {
                            if ((ret = ReadRtfShapeParam(rtf, out str)) > 0)
                                return ret;
                            // The value is passed through EmuToTwips before it is stored, and the
                            // line frame flag 1024 is set with it.
                            LineWidth = ToInt(str);
                            LineWidth = EmuToTwips(LineWidth);
                            group[j].shape.LineWdth = LineWidth;
                            group[j].shape.FrmFlags |= 1024;
                        }
                        else if (strcmpi(name, "fLine") == 0)
                        {
                            if ((ret = ReadRtfShapeParam(rtf, out str)) > 0)
                                return ret;
                            // A nonzero fLine sets the same line frame flag as lineWidth. A zero
                            // value leaves any flag already set in place.
                            fLine = True(ToInt(str));
                            if (fLine)
                                group[j].shape.FrmFlags |= 1024;
                        }
                        else if (strcmpi(name, "lineDashing") == 0)
                        {
                            int proptype;
                            if ((ret = ReadRtfShapeParam(rtf, out str)) > 0)
                                return ret;
                            proptype = ToInt(str);
                            // Only dashing style 6 sets frame flag 2048. Other styles change
                            // nothing.
                            if (proptype == 6)
                                group[j].shape.FrmFlags |= 2048;
                        }
                        else if (strcmpi(name, "fillColor") == 0)
                        {
                            if ((ret = ReadRtfShapeParam(rtf, out str)) > 0)
                                return ret;
                            // The fill color also applies the local FillPattern. If fFilled 0 came
                            // first, the pattern stays 0 even though a color is set.
                            group[j].shape.BackColor = ToColor(ToInt(str));
                            group[j].shape.FillPattern = FillPattern;
                        }
                        else if (strcmpi(name, "fFilled") == 0)
                        {
                            int proptype;
                            if ((ret = ReadRtfShapeParam(rtf, out str)) > 0)
                                return ret;
                            proptype = ToInt(str);
                            if (proptype == 0)
                            {
                                // Only a value of 0 changes anything. It clears both the shape's
                                // pattern and the local one, so a later fillColor keeps it at 0.
                                FillPattern = group[j].shape.FillPattern = 0;
                            }
                        }
                        else if (strcmpi(name, "lineColor") == 0)
                        {
                            if ((ret = ReadRtfShapeParam(rtf, out str)) > 0)
                                return ret;
                            group[j].shape.LineColor = ToColor(ToInt(str));
                        }
                        else if (strcmpi(name, "fBehindDocument") == 0)
                        {
                            int proptype;
                            if ((ret = ReadRtfShapeParam(rtf, out str)) > 0)
                                return ret;
                            proptype = ToInt(str);
                            // The behind-text flag is cleared first and set again only for a
                            // nonzero value. The last fBehindDocument in the group decides it.
                            tc.ResetUintFlag(ref group[j].shape.FrmFlags, PARA_FRAME_BEHIND_TEXT);
                            if (True(proptype))
                                group[j].shape.FrmFlags |= PARA_FRAME_BEHIND_TEXT;
                        }
                        else if (strcmpi(name, "posrelv") == 0)
                        {
                            int proptype;
                            if ((ret = ReadRtfShapeParam(rtf, out str)) > 0)
                                return ret;
                            proptype = ToInt(str);
                            // The vertical position bits are cleared and then set for values 0, 1
                            // and 3. Any other value leaves none of them set.
                            tc.ResetUintFlag(ref group[j].shape.FrmFlags, 268435552);
                            if (proptype == 0)
                                group[j].shape.FrmFlags |= 64;
                            else if (proptype == 1)
                                group[j].shape.FrmFlags |= 32;
                            else if (proptype == 3)
                                group[j].shape.FrmFlags |= 268435456;
                        }
                        else if (strcmpi(name, "posrelh") == 0)
                        {
                            int proptype;
                            if ((ret = ReadRtfShapeParam(rtf, out str)) > 0)
                                return ret;
                            proptype = ToInt(str);
                            // The horizontal position bits are cleared first, then values 1, 2 and
                            // 3 each set one bit.
                            tc.ResetUintFlag(ref group[j].shape.FrmFlags, 1610612737);

                            if (proptype == 1)
                                group[j].shape.FrmFlags |= 1;
                            if (proptype == 2)
                                group[j].shape.FrmFlags |= 1073741824;
                            else if (proptype == 3)
                                group[j].shape.FrmFlags |= 536870912;
                        }
                        #endregion
                    }
                    else
                    {
                        // Control words this method doesn't handle go to ProcessRtfControl. A
                        // nonzero code from it ends the shape read with that code.
                        ret = ProcessRtfControl(rtf);
                        if (ret == 0)
                            continue;
                        return ret;
                    }
                    #endregion
                }
                #endregion
            }
            return 0;
        }
        #endregion

        #endregion
    }
}
