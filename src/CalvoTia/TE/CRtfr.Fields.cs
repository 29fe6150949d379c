/*
 * Reads RTF destinations that carry fonts, form fields, bookmarks, tags, fields and linked
 * pictures, and turns them into font-table entries, character tags, field marks on groups and
 * inserted pictures. Each reader records the group level it starts at, pulls words with
 * GetRtfWord, and stops when a group end drops rtf.GroupLevel below that level; it returns 1 when
 * GetRtfWord fails, 2 on unexpected input and 0 otherwise. ReadRtfField is the largest path: it
 * reads field instructions, handles known field types itself, and otherwise emits a raw field and
 * copies the rest with CopyToOutBuf. Pending text in rtf.OutBuf is flushed with SendRtfText before
 * any field text is sent, so earlier text keeps the attributes it was read with. Bookmarks and
 * tags share one chain that starts at rtf.TagId and continues through CharTag.next, and
 * INCLUDEPICTURE reaches ReadRtfLinkedPicture, which resolves its path with ResolveLinkFileName.
 */
using System;
using System.Drawing;

namespace CalvoTia.TE
{
    internal partial class CRtfr : COp
    {
        
        /// <summary>
        /// Fills a font array with one entry per \fN control word: an optional family or \fcharset
        /// word comes first, then name text up to a ';'. An entry with an id already stored
        /// overwrites that slot. When the table's group closes, the default font is read, and on
        /// early RTF input the application default font is updated to match.
        /// </summary>
        internal int ReadRtfFontTable(tc.ClsRtf rtf)
        {
            // Local alias of the target font array; it has to be reloaded after ReAlloc replaces
            // tgrp[font_level].font.
            tc.StrRtfFont[] fontlist = null; // Font table alias
            tc.StrRtfGroup[] tgrp = rtf.group; // Global group info array
            int i, j;
            // A group end that drops below this level closes the whole font table; deeper group
            // ends only close single entries.
            int entry_level = 0;
            int font_level = 0;
            int FontId = 0;
            int font_index = 0;
            int name_level = 0;
            // Get group-level where font table begins.
            // Get section where font table is being read.
            entry_level = rtf.GroupLevel;
            // font_level selects the rtf.group slot whose font array and MaxRtfFonts receive every
            // entry read here.
            GetRtfGroup(rtf, out font_level);
            fontlist = tgrp[font_level].font;
            // Loop to read all font info:
            while (true)
            {
                // A failed read ends the table with result 1, the same code used by every reader
                // in this file.
                if (!this.GetRtfWord(rtf))
                {
                    return 1;
                }
                // Group openings carry no data; nesting is tracked through rtf.GroupLevel alone.
                if (rtf.GroupBegin)
                {
                    continue;
                }
                if (rtf.GroupEnd)
                {
                    // Only the group end that leaves the font table stops this loop; the end of an
                    // individual entry's group just moves on to the next \f.
                    if (rtf.GroupLevel < entry_level)
                    {
                        // Check for group end
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
                // Loose text directly at the table level is dropped; an entry's name text is
                // consumed by the inner name loop further down.
                if (rtf.GroupLevel == entry_level && !rtf.IsControlWord)
                {
                    // Skip text at the font table level
                    continue;
                }
                // Control words other than \f still go through ProcessRtfControl so group state
                // stays current, and a nonzero result from it is passed straight back; plain text
                // reaching this point returns 2.
                if (strcmpi(rtf.CurWord, "f") != 0)
                {
                    // Ignore all but "f" control word
                    if (!rtf.IsControlWord)
                    {
                        // Unexpected RTF
                        return 2;
                    }
                    int ret = ProcessRtfControl(rtf);
                    if (ret == 0)
                    {
                        continue;
                    }
                    else
                    {
                        return ret;
                    }
                }
                // The \f parameter is the RTF font number that other groups will refer to.
                FontId = rtf.IntParam;
                // Get new font id where to store info
                if (FontId >= 0 && FontId < tc.RTF_FONTID)
                {
                    // Ids in the range 0 to tc.RTF_FONTID-1 index the array directly, so \f3
                    // always lands in slot 3 and a repeated \f3 overwrites it.
                    font_index = FontId;
                }
                else
                {
                    // Out-of-range ids are stored from slot tc.RTF_FONTID upward: that slot itself
                    // while the array is still shorter, otherwise the first slot at or above it
                    // whose InUse is false, or MaxRtfFonts when all are taken, which forces the
                    // growth below.
                    if (tgrp[font_level].MaxRtfFonts < tc.RTF_FONTID)
                    {
                        font_index = tc.RTF_FONTID;
                    }
                    else
                    {
                        font_index = tc.RTF_FONTID;
                        for (; font_index < tgrp[font_level].MaxRtfFonts; font_index++)
                        {
                            if (False(fontlist[font_index].InUse))
                            {
                                break;
                            }
                        }
                    }
                }
                // The array is capped at 5000 slots; any index outside 0..4999 returns 2.
                if (font_index < 0 || font_index >= 5000)
                {
                    return 2;
                }
                // If entry with that id already exists, overwrite it.
                // Otherwise - get new entry.
                if (font_index >= tgrp[font_level].MaxRtfFonts)
                {
                    // Get new entries.
                    int NewMax = font_index + 50;
                    // New size is font_index+50, clamped to 4999, but never below font_index+1.
                    // For example index 10 gives 60, index 4980 gives 4999, and index 4999 is
                    // clamped to 4999 and then raised back to 5000.
                    if (NewMax >= 5000)
                    {
                        NewMax = 5000 - 1;
                    }
                    if (NewMax < font_index + 1)
                    {
                        NewMax = font_index + 1;
                    }
                    // ReAlloc returns the resized array, which is stored back in the group, so the
                    // group slot and the local fontlist must both be updated.
                    tgrp[font_level].font = this.ReAlloc(tgrp[font_level].font, NewMax);
                    for (i = tgrp[font_level].MaxRtfFonts; i < NewMax; i++)
                    {
                        // Only slots past the old MaxRtfFonts get fresh initialized records;
                        // existing entries keep their data.
                        tgrp[font_level].font[i] = new tc.StrRtfFont().init();
                    }
                    // MaxRtfFonts now matches the new array length, so later searches and growth
                    // checks use the enlarged size.
                    tgrp[font_level].MaxRtfFonts = NewMax;
                    fontlist = tgrp[font_level].font; // Make sure that fontlist data are updated;
                }
                // Every field of the entry is reset, so a redefined id does not keep its old name
                // or family; CharSet starts at 1 until \fcharset sets it.
                fontlist[font_index].InUse = true;
                fontlist[font_index].FontId = FontId;
                fontlist[font_index].CharSet = 1;
                fontlist[font_index].family = "";
                fontlist[font_index].name = "";
                // Read font family
                bool get_next_word = false;
                // The word after \fN is a \fcharset, another control word taken as the family, or
                // text that already starts the font name.
                if (!this.GetRtfWord(rtf))
                {
                    return 1;
                }
                if (rtf.IsControlWord)
                {
                    // Check for "fcharset"
                    if (strcmpi(rtf.CurWord, "fcharset") == 0)
                    {
                        // A \fcharset right after \fN gives the entry its character set, and the
                        // family stays empty.
                        fontlist[font_index].CharSet = rtf.IntParam;
                    }
                    else
                    {
                        // The family is the control word itself, cut to 29 characters, with a
                        // leading 'f' or 'F' removed and the result trimmed: "froman" becomes
                        // "roman". A control word of one character or less returns 2.
                        bool HasFPrefix = true;
                        if (rtf.WordLen <= 1)
                        {
                            return 2;
                        }
                        if (rtf.CurWord[0] != 'f' && rtf.CurWord[0] != 'F')
                        {
                            HasFPrefix = false;
                        }
                        if (rtf.CurWord.Length > 29)
                        {
                            rtf.CurWord = rtf.CurWord.Substring(0, 29);
                        }
                        fontlist[font_index].family = rtf.CurWord;
                        if (HasFPrefix)
                        {
                            fontlist[font_index].family = fontlist[font_index].family.Substring(1);
                        }
                        else if (fontlist[font_index].family.Length == 0)
                        {
                            fontlist[font_index].family = rtf.CurWord;
                        }
                        fontlist[font_index].family = fontlist[font_index].family.Trim();
                    }
                }
                else
                {
                    // The current word is name text, so the name loop has to process it before
                    // reading another word.
                    get_next_word = true;
                }
                // name_level is the entry's own group level; a group end below it finishes the
                // entry.
                name_level = rtf.GroupLevel;
                // Check if font table should be used. Bail out if not.
                bool add_data = true;
                // Read font names.
                while (true)
                {
                    // get_next_word lets the first pass reuse the word already read above instead
                    // of reading a new one.
                    if (!get_next_word && !this.GetRtfWord(rtf))
                    {
                        return 1;
                    }
                    get_next_word = false;
                    // When the entry's group closes without a semicolon, whatever name was
                    // gathered is trimmed and kept.
                    if (rtf.GroupEnd && rtf.GroupLevel < name_level)
                    {
                        // Check for group end
                        fontlist[font_index].name = fontlist[font_index].name.Trim();
                        // Trim name string
                        break;
                    }
                    // Empty words carry nothing and are skipped.
                    if (rtf.WordLen == 0)
                    {
                        continue;
                    }
                    // Text goes into the name while add_data is set; a word ending in ';' marks
                    // the end of the name.
                    if (!rtf.IsControlWord)
                    {
                        // Check for a name.
                        if (add_data)
                        {
                            fontlist[font_index].name += (rtf.CurWord);
                        }
                        j = rtf.CurWord.Length;
                        if (j > 0)
                        {
                            if (rtf.CurWord[j - 1] == ';')
                            {
                                // pos is the name length including the ';' just appended; only
                                // names that actually received text are finished here.
                                int pos = fontlist[font_index].name.Length;
                                if (add_data && pos > 0)
                                {
                                    // IsValid is set by GetCharSet for the name; when it stays
                                    // false, a trailing script word is stripped below.
                                    bool IsValid = false;
                                    // Strip semicolon
                                    fontlist[font_index].name = fontlist[font_index].name.Substring(0, pos - 1);
                                    // The trimmed name, without its ';', is what GetCharSet and
                                    // the later suffix and Wingdings checks examine.
                                    fontlist[font_index].name = fontlist[font_index].name.Trim();
                                    // When GetCharSet does not accept the name, a last word that
                                    // occurs in fchar_list is removed: "Arial Cyr" becomes "Arial"
                                    // and "Times New Roman Greek" becomes "Times New Roman".
                                    GetCharSet(e.TerGr, fontlist[font_index].name, ref IsValid);
                                    if (!IsValid)
                                    {
                                        string fchar_list = "Western,Greek,Cyr,CE,(Hebrew),(Arabic),(Baltic)";
                                        // Finds the last space; i ends at -1 when there is none,
                                        // and i>0 also rejects a space in first position, so
                                        // single-word names are left whole.
                                        for (i = fontlist[font_index].name.Length - 1; i >= 0; i--)
                                        {
                                            if (fontlist[font_index].name[i] == ' ')
                                            {
                                                break;
                                            }
                                        }
                                        if (i > 0)
                                        {
                                            string tmps = fontlist[font_index].name.Substring(i + 1);
                                            // The match is a substring search in the comma list,
                                            // so any suffix contained in it, such as "CE" or
                                            // "(Hebrew)", counts.
                                            if (fchar_list.IndexOf(tmps) >= 0)
                                            {
                                                fontlist[font_index].name = fontlist[font_index].name.Substring(0, i);
                                                fontlist[font_index].name = fontlist[font_index].name.Trim();
                                            }
                                        }
                                    }
                                    // Any name starting with "WINGDINGS", in any letter case, gets
                                    // CharSet 2 regardless of \fcharset.
                                    string Upper_Font = fontlist[font_index].name.ToUpper();
                                    if (Upper_Font.IndexOf("WINGDINGS") == 0)
                                    {
                                        fontlist[font_index].CharSet = 2;
                                    }
                                    // A name that ends up empty takes the name, family and
                                    // character set of slot 0.
                                    if (fontlist[font_index].name.Length == 0)
                                    {
                                        // Font does not exist: use default
                                        fontlist[font_index].name = fontlist[0].name;
                                        fontlist[font_index].family = fontlist[0].family;
                                        fontlist[font_index].CharSet = fontlist[0].CharSet;
                                    }
                                }
                                // A ';' at the entry's own level ends it at once; inside a deeper
                                // group, add_data is cleared so further text is ignored until the
                                // entry's group closes.
                                if (rtf.GroupLevel == name_level)
                                {
                                    break;
                                }
                                else
                                {
                                    add_data = false;
                                }
                            }
                        }
                        // Text words never reach the control-word checks below.
                        continue;
                    }
                    // Check for "falt"
                    if (strcmpi(rtf.CurWord, "falt") == 0)
                    {
                        // For \falt, the primary name is kept and the alternate's group skipped
                        // when GetCharSet flags it or it is Arial, Courier, Courier New or Times
                        // New Roman. Otherwise the primary moves to name2 and the alternate text
                        // is read in as the new name.
                        bool IsExcl = false;
                        string fname = fontlist[font_index].name.ToLower();
                        GetCharSet(e.TerGr, fontlist[font_index].name, ref IsExcl);
                        // fname is the lowercased primary name, so these four comparisons ignore
                        // letter case.
                        if (IsExcl || fname == "arial" || fname == "courier" || fname == "courier new" || fname == "times new roman")
                        {
                            if (rtf.GroupLevel > name_level)
                            {
                                this.SkipRtfGroup(rtf);
                            }
                        }
                        else
                        {
                            // name2 is the name that field instructions may also match when they
                            // look a font up by name.
                            fontlist[font_index].name2 = fontlist[font_index].name;
                            fontlist[font_index].name = "";
                            add_data = true;
                        }
                    }
                    else if (strcmpi(rtf.CurWord, "fcharset") == 0)
                    {
                        // \fcharset anywhere inside the entry overrides the character set found so
                        // far.
                        fontlist[font_index].CharSet = rtf.IntParam;
                    }
                    else if (rtf.GroupLevel > name_level)
                    {
                        // Other control words in nested groups cause the whole nested group to be
                        // skipped; at the entry's own level they are ignored.
                        this.SkipRtfGroup(rtf);
                    }
                }
            }
            // After the table is read, the default font is loaded into the current group, and the
            // checks below compare that group's TypeFace, PointSize2 and style.
            GetRtfDefaultFont(rtf);
            // Make sure that application default font is set first time RTF is read
            if (e.RtfInput < 2)
            {
                // Only while e.RtfInput is below 2. PointSize2 is in half points, like
                // TwipsSize/10: 240 twips gives 24, and 24/2 = 12 is the point size passed to
                // SetTerDefaultFont.
                if (tgrp[rtf.GroupLevel].TypeFace != e.TerFont[0].TypeFace
                        || tgrp[rtf.GroupLevel].PointSize2 != e.TerFont[0].TwipsSize/10
                        || tgrp[rtf.GroupLevel].style != e.TerFont[0].style)
                {
                    // The current default text colour of font 0 is kept; only face, size and style
                    // come from the RTF.
                    e.SetTerDefaultFont(tgrp[rtf.GroupLevel].TypeFace, tgrp[rtf.GroupLevel].PointSize2/2, 
                            tgrp[rtf.GroupLevel].style, e.TerFont[0].TextColor, false);
                }
            }
            // The font table was read to its closing group without error.
            return 0;
        }
        
        /// <summary>
        /// Collects form-field properties into a picture record (type 6) and a form record. A text
        /// input (fftype 0) becomes a field with FieldId 2 on the enclosing field group; a check
        /// box (fftype 1) or combo box (fftype 2) is imported as a picture carrying the form.
        /// Without \fftype nothing is created.
        /// </summary>
        internal int ReadRtfFormField(tc.ClsRtf rtf)
        {
            int level = 0;
            int i;
            int name_level = 0;
            tc.StrRtfPict Pict;
            tc.ClsForm Form;
            tc.StrRtfGroup[] grp;
            bool GetName = false;
            grp = rtf.group;
            // The default font is loaded first when the current group has no typeface yet.
            if (rtf.group[rtf.GroupLevel].TypeFace.Length == 0)
            {
                GetRtfDefaultFont(rtf);
            }
            // The loop stops when a group end drops below this level.
            level = rtf.GroupLevel;
            Pict = new tc.StrRtfPict();
            Pict.type = 6;
            Pict.FormId = -1;
            // The starting size comes from font 0: 240 twips gives 24 for both width and height,
            // until \ssfldw or \ffhps changes it.
            Pict.width = e.TerFont[0].TwipsSize/10;
            Pict.height = e.TerFont[0].TwipsSize/10;
            // FontId -1 and an empty name are the form's starting values; the loop below fills in
            // class, name and limits.
            Form = new tc.ClsForm();
            Form.FontId = -1;
            Form.TextBkColor = e.StatusBkColor;
            Form.name = "";
            while (true)
            {
                if (!this.GetRtfWord(rtf))
                {
                    return 1;
                }
                // Name gathering stops as soon as the level falls below the \ffname level, before
                // group openings or ends are handled.
                if (GetName)
                {
                    // Check if name has ended
                    if (rtf.GroupLevel < name_level)
                    {
                        GetName = false;
                    }
                }
                // Group openings carry no properties and are skipped.
                if (rtf.GroupBegin)
                {
                    continue;
                }
                // Only a group end below the starting level finishes the form field; inner group
                // ends just continue.
                if (rtf.GroupEnd)
                {
                    if (rtf.GroupLevel < level)
                    {
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
                if (rtf.IsControlWord)
                {
                    // Check for "fftype"
                    if (strcmpi(rtf.CurWord, "fftype") == 0)
                    {
                        // Parameters other than 0, 1 and 2 leave FormId at -1, so no form is
                        // created for them.
                        if (rtf.IntParam == 0)
                        {
                            Pict.FormId = 2;
                        }
                        else if (rtf.IntParam == 1)
                        {
                            Pict.FormId = 3;
                            Form.CtlClass = "CheckBox";
                        }
                        else if (rtf.IntParam == 2)
                        {
                            Pict.FormId = 4;
                            Form.CtlClass = "ComboBox";
                        }
                    }
                    else if (strcmpi(rtf.CurWord, "ssfldw") == 0)
                    {
                        // \ssfldw sets only the width and turns on bit 2 of the form flags.
                        Pict.width = rtf.IntParam;
                        Form.flags |= 2;
                    }
                    else if (strcmpi(rtf.CurWord, "ffhps") == 0)
                    {
                        // \ffhps sets width and height to the parameter times 10, so 20 gives 200,
                        // and records both as the original size.
                        Pict.height = (Pict.width = (rtf.IntParam*10));
                        Pict.OrigWidth = Pict.width;
                        Pict.OrigHeight = Pict.height;
                    }
                    else if (strcmpi(rtf.CurWord, "ffmaxlen") == 0)
                    {
                        // \ffmaxlen later becomes the first part of the text field's field code.
                        Form.MaxLen = rtf.IntParam;
                    }
                    else if (strcmpi(rtf.CurWord, "ssffborder") == 0)
                    {
                        // \ssffborder is accepted but has no effect.
                        ;
                    }
                    else if (strcmpi(rtf.CurWord, "ffres") == 0 || strcmpi(rtf.CurWord, "ffdefres") == 0)
                    {
                        // \ffres and \ffdefres both write InitNum, so whichever comes last wins.
                        // The check-box clamp to 0 applies only if \fftype 1 was read before it.
                        Form.InitNum = rtf.IntParam;
                        if (Pict.FormId == 3)
                        {
                            if (Form.InitNum > 1)
                            {
                                Form.InitNum = 0;
                            }
                        }
                    }
                    else if (strcmpi(rtf.CurWord, "ffname") == 0)
                    {
                        // Text from here until the level drops below name_level is appended to the
                        // form name.
                        GetName= true;
                        name_level = rtf.GroupLevel;
                    }
                }
                else
                {
                    // Text counts only while the name is being gathered; all other text in the
                    // form-field group is dropped.
                    if (GetName)
                    {
                        // Get form name
                        Form.name += rtf.CurWord;
                    }
                    
                }
            }
            // Without a recognized \fftype nothing is inserted and the result is still success.
            if (Pict.FormId < 0)
            {
                return 0;
            }
            // The form record travels with the picture; for a text input it is used only to build
            // the field code.
            Pict.form = Form;
            // A text input is not drawn as an object: the group named by the current level's
            // FieldGroup gets FieldId 2 and the field code instead.
            if (Pict.FormId == 2)
            {
                // Single line input; convert to a field:
                int grp_level = grp[rtf.GroupLevel].FieldGroup;
                // FieldGroup holds the level where the enclosing field began, as set by
                // ReadRtfField when it started.
                grp[grp_level].FieldId = 2;
                // Field code is the max length and name joined by '|', for example "20|Text1";
                // with no \ffmaxlen the first part is the form's MaxLen as constructed.
                rtf.FieldCode = Form.MaxLen + "|" + Form.name;
                // The new AuxId is one above the highest AuxId among existing FieldId 2 fonts, but
                // at least 70000: ids 70000 and 70003 give 70004, and none gives 70000.
                int MaxAuxId = 70000;
                for (i = 0; i < e.TotalFonts; i++)
                {
                    if (e.TerFont[i].FieldId == 2)
                    {
                        if (e.TerFont[i].AuxId >= MaxAuxId)
                        {
                            MaxAuxId = e.TerFont[i].AuxId + 1;
                        }
                    }
                }
                grp[grp_level].AuxId = MaxAuxId;
            }
            else
            {
                // Check boxes and combo boxes are passed to ImportRtfData as a picture, with the
                // form attached.
                this.ImportRtfData(tc.RTF_READPICT, ref rtf.group[rtf.GroupLevel], null, Pict, tc.SkipRtfObject);
            }
            return 0;
        }
        
        /// <summary>
        /// Joins the plain text of a bookmark group into a name and stores it as a type 1 character
        /// tag appended to the rtf.TagId chain. Names starting with "_Toc" and empty names are
        /// dropped, and the method returns 0 even when no slot is free.
        /// </summary>
        internal int ReadRtfBookmark(tc.ClsRtf rtf)
        {
            int level = 0;
            // The group end that drops below this level ends the bookmark name.
            level = rtf.GroupLevel;
            int i;
            string name = "";
            // Read bookmark name:
            while (true)
            {
                // A failed read returns 1 before any tag is created.
                if (!this.GetRtfWord(rtf))
                {
                    return 1;
                }
                // Group openings and ends inside the name group do not change the name.
                if (rtf.GroupBegin)
                {
                    continue;
                }
                if (rtf.GroupEnd)
                {
                    if (rtf.GroupLevel < level)
                    {
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
                // Control words inside the bookmark group are ignored; only their text is kept.
                if (rtf.IsControlWord)
                {
                    continue;
                }
                // A word is added only if the total stays under 1000 characters; a word that would
                // pass the limit is skipped, but shorter ones after it may still fit.
                if (name.Length + rtf.CurWord.Length < 1000)
                {
                    name = name + (rtf.CurWord);
                }
            }
            name = name.Trim();
            // The "_Toc" test is case-sensitive and only matches at the start of the trimmed name.
            if (name.IndexOf("_Toc") == 0)
            {
                return 0;
            }
            if (name.Length > 0)
            {
                // GetTagSlot returning -1 leaves the bookmark unrecorded without reporting an
                // error.
                if (-1 == (i = GetTagSlot()))
                {
                    // Allocate a new bookmark
                    return 0;
                }
                // The slot is marked used and typed 1 before it is linked into the chain below.
                e.CharTag[i].InUse = true;
                e.CharTag[i].type = 1;
                e.CharTag[i].name = name;
                // Appends to the chain: starting at rtf.TagId, follow next links while they are
                // positive and link the last slot to i. With TagId 3, CharTag[3].next 5 and
                // CharTag[5].next 0, slot 5 ends up pointing to i.
                if (True(rtf.TagId))
                {
                    int j = rtf.TagId;
                    for (; e.CharTag[j].next > 0; j = e.CharTag[j].next)
                    {
                        ;
                    }
                    e.CharTag[j].next = i;
                }
                else
                {
                    // With no chain yet, the new slot becomes its head.
                    rtf.TagId = i;
                }
            }
            return 0;
        }
        
        /// <summary>
        /// Like ReadRtfBookmark but stores a type 0 tag and supports \sstagint, whose parameter
        /// goes to AuxInt and whose following text goes to AuxText instead of the name. There is no
        /// "_Toc" filter here.
        /// </summary>
        internal int ReadRtfTag(tc.ClsRtf rtf)
        {
            int level = 0;
            int i;
            int taginfo = 0;
            string name = "";
            string taginfo_text = "";
            // Text goes to the name until \sstagint appears; after it, text goes to taginfo_text
            // instead.
            bool add_name = true;
            bool add_text = false;
            // Flag to add text
            // Read tag name:
            level = rtf.GroupLevel;
            // The name starts empty each call, so only this group's text forms it.
            name = "";
            while (true)
            {
                // A failed read returns 1 before any tag is created.
                if (!this.GetRtfWord(rtf))
                {
                    return 1;
                }
                // Group openings and inner group ends are skipped; only the end below the start
                // level finishes the tag.
                if (rtf.GroupBegin)
                {
                    continue;
                }
                if (rtf.GroupEnd)
                {
                    if (rtf.GroupLevel < level)
                    {
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
                // Control words other than \sstagint are ignored inside the tag group.
                if (rtf.IsControlWord)
                {
                    // This comparison is exact and case-sensitive, unlike the strcmpi checks used
                    // elsewhere.
                    if (rtf.CurWord == "sstagint")
                    {
                        // The parameter becomes AuxInt, and the switch below moves all later text
                        // from the name to AuxText.
                        taginfo = rtf.IntParam;
                        add_name = false;
                        add_text = true;
                    }
                }
                else
                {
                    // The name obeys the same 1000-character limit as bookmark names; AuxText has
                    // no limit.
                    if (add_name && name.Length + rtf.CurWord.Length < 1000)
                    {
                        name = name + (rtf.CurWord);
                    }
                    if (add_text)
                    {
                        taginfo_text = taginfo_text + (rtf.CurWord);
                    }
                }
            }
            // Leading and trailing spaces are removed before the empty check.
            name = name.Trim();
            if (name.Length > 0)
            {
                // GetTagSlot returning -1 drops the tag silently and still returns 0.
                if (-1 == (i = GetTagSlot()))
                {
                    // Allocate a new tag
                    return 0;
                }
                // The slot gets type 0 and the integer and text gathered after \sstagint, which
                // are 0 and empty when there was none.
                e.CharTag[i].InUse = true;
                e.CharTag[i].type = 0;
                e.CharTag[i].AuxInt = taginfo;
                e.CharTag[i].AuxText = taginfo_text;
                e.CharTag[i].name = name;
                // Same chain append as bookmarks: walk next links from rtf.TagId to the last slot
                // and link it to i, or make i the head.
                if (True(rtf.TagId))
                {
                    int j = rtf.TagId;
                    for (; e.CharTag[j].next > 0; j = e.CharTag[j].next)
                    {
                        ;
                    }
                    e.CharTag[j].next = i;
                }
                else
                {
                    rtf.TagId = i;
                }
            }
            return 0;
        }
        
        /// <summary>
        /// Reads a \field group. Known instructions (SYMBOL, PAGE, NUMPAGES, SECTIONPAGES, DATE,
        /// TIME, PRINTDATE, TOC and the other reference fields, INCLUDEPICTURE, EQ, SET, ASK and
        /// form fields) are handled here. An unknown instruction word ends reading as a raw field:
        /// a hidden '{' is sent and the rest is copied with CopyToOutBuf. The \fldrslt group is
        /// then either skipped, or the loop stops so its text is not consumed here.
        /// </summary>
        internal int ReadRtfField(tc.ClsRtf rtf)
        {
            int level = 0;
            int InstLevel = 0;
            int i;
            string tmp2;
            string typeface = "";
            string ps = "";
            // Typefaces given in double quotes are stripped of those quotes before they are looked
            // up.
            char QuoteChar = '\"';
            // CharToInsert stays '\0' unless SYMBOL is followed by a purely numeric code.
            char CharToInsert = '\0';
            bool ReadingTypeFace = false;
            bool ReadingFont = false;
            bool ReadingPointSize = false;
            bool GetFormField = false;
            bool ProcessedField = false;
            bool ReadingReference = false;
            bool FormText = false;
            bool InMergeField = false;
            bool PostProcessField = false;
            int style = 0;
            // Black and white are only starting values; a numeric SYMBOL replaces them with the
            // group's colours.
            Color TextColor = Color.Black;
            Color TextBkColor = Color.White;
            // Get group level and reset group flags:
            level = rtf.GroupLevel;
            // CheckNested is true when bit 8192 of this level's gflags was already set on entry;
            // the bit is set now so the same test sees it on a later call.
            bool CheckNested = True(rtf.group[level].gflags & 8192);
            rtf.group[level].gflags |= 8192;
            // Mark all groups as field area:
            rtf.group[level].FieldGroup = level;
            // The pending field code is cleared only for a field that is not nested, so an
            // enclosing field keeps its code.
            if (True(rtf.FieldCode) && !CheckNested)
            {
                rtf.FieldCode = null;
            }
            while (true)
            {
                // A failed read anywhere in the field returns 1.
                if (!this.GetRtfWord(rtf))
                {
                    return 1;
                }
                // Check for end of field and group:
                if (rtf.GroupBegin)
                {
                    // Group openings are skipped; nesting is tracked through rtf.GroupLevel.
                    continue;
                }
                if (rtf.GroupEnd)
                {
                    // A group end below the field's level finishes the field; inner group ends
                    // continue.
                    if (rtf.GroupLevel < level)
                    {
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
                // Only the \fldinst control word starts instruction reading; the same text as
                // plain text is ignored.
                if (strcmpi(rtf.CurWord, "fldinst") == 0)
                {
                    if (!rtf.IsControlWord)
                    {
                        continue;
                    }
                    // When InitFieldId is positive the instructions are skipped, and
                    // PostProcessField makes the later \fldrslt test stop the loop instead of
                    // skipping the result.
                    if (rtf.InitFieldId > 0)
                    {
                        // Current object was created by field: field value no longer
                        // needed. Skip;
                        this.SkipRtfGroup(rtf);
                        PostProcessField = true;
                        continue;
                    }
                    // Instruction reading stops when a group end drops below InstLevel.
                    InstLevel = rtf.GroupLevel;
                    bool FieldEnded = false;
                    while (true)
                    {
                        // Checked before reading, so a nested reader such as the date loop or
                        // ReadRtfGroupText that already stopped on the closing group end also ends
                        // instruction reading.
                        if (rtf.GroupEnd && rtf.GroupLevel < InstLevel)
                        {
                            // Group end and quit reading instructions.
                            FieldEnded = true;
                            break;
                        }
                        if (!this.GetRtfWord(rtf))
                        {
                            return 1;
                        }
                        if (rtf.GroupBegin)
                        {
                            continue;
                        }
                        int ret;
                        int j;
                        if (rtf.GroupEnd)
                        {
                            if (rtf.GroupLevel < InstLevel)
                            {
                                FieldEnded = true;
                                break;
                            }
                            continue;
                        }
                        // Once a field is marked processed, the remaining instruction words are
                        // read and discarded until the group closes.
                        if (ProcessedField)
                        {
                            continue;
                        }
                        tmp2 = rtf.CurWord;
                        if (rtf.IsControlWord)
                        {
                            if (ReadingReference && tmp2 == "u")
                            {
                                // Unicode char inside field instructions
                                char UnicodeChar = (char)rtf.IntParam;
                                rtf.FieldCode += new string(UnicodeChar, 1);
                                rtf.group[rtf.GroupLevel].IgnoreCount = rtf.group[rtf.GroupLevel].UcIgnoreCount;
                                // Ignore text after unicode char
                            }
                            else
                            {
                                // Other control words update group state normally, and a nonzero
                                // result is returned; \formfield also sets GetFormField.
                                ret = this.ProcessRtfControl(rtf);
                                if (ret != 0)
                                {
                                    return ret;
                                }
                                if (strcmpi(tmp2, "formfield") == 0)
                                {
                                    GetFormField = true;
                                }
                            }
                        }
                        else
                        {
                            // Instruction words are trimmed, and words that are only spaces are
                            // skipped.
                            tmp2 = tmp2.Trim();
                            if (tmp2.Length == 0)
                            {
                                continue;
                            }
                            // In a nested field every instruction except INCLUDEPICTURE marks the
                            // field as processed, so its remaining words are ignored.
                            if (CheckNested)
                            {
                                // Respect nested process
                                if (strcmpi(tmp2, "INCLUDEPICTURE") != 0)
                                {
                                    ProcessedField = true;
                                    continue;
                                }
                            }
                            // After TOC, LISTNUM, AUTONUMLGL, PAGEREF or HYPERLINK, further words
                            // extend FieldCode, apart from those consumed by IgnoreCount.
                            if (ReadingReference)
                            {
                                if (rtf.group[rtf.GroupLevel].IgnoreCount > 0)
                                {
                                    rtf.group[rtf.GroupLevel].IgnoreCount--;
                                }
                                else
                                {
                                    rtf.FieldCode += tmp2;
                                }
                            }
                            else
                            {
                                // Any instruction word handled here marks the field for
                                // post-processing, which keeps the \fldrslt text unless
                                // GetFormField is also set.
                                PostProcessField = true;
                                // Field will be processed after group end
                                if (strcmpi(tmp2, "SYMBOL") == 0 && !ReadingFont)
                                {
                                    // Check if there is extended SYMBOL syntax. Process only
                                    // simplest syntax.
                                    if (!this.GetRtfWord(rtf))
                                    {
                                        return 1;
                                    }
                                    tmp2 = rtf.CurWord.Trim();
                                    if (!rtf.IsControlWord)
                                    {
                                        if (tmp2 == "183" && rtf.group[rtf.GroupLevel].CharSet < 128)
                                        {
                                            // 183 is middle point in most encodings. Special
                                            // code for middle bullet:
                                            rtf.OutBuf += new string('\u0095', 1);
                                            rtf.OutBufLen++;
                                            GetFormField = true;
                                            continue;
                                        }
                                        // Typeface reading starts here even for a non-numeric
                                        // argument, in which case CharToInsert stays '\0'.
                                        ReadingTypeFace = true;
                                        // Read type face on next pass
                                        ReadingFont = (ReadingPointSize = false);
                                        typeface = (ps = "");
                                        // Check if numeric:
                                        int len = tmp2.Length;
                                        // j reaches len only when every character is a digit; for
                                        // an empty word len is 0, so the check also passes.
                                        for (j = 0; j < len; j++)
                                        {
                                            if (tmp2[j] < '0' || tmp2[j] > '9')
                                            {
                                                break;
                                            }
                                        }
                                        if (j == len)
                                        {
                                            // A numeric code, for example "SYMBOL 97", becomes the
                                            // character with that code, inserted in the Symbol
                                            // face once the instruction group has closed.
                                            int SymbolLevel = rtf.GroupLevel;
                                            // Pending text is sent first so it keeps the
                                            // attributes it was read with.
                                            if (rtf.OutBufLen > 0)
                                            {
                                                // Clear all pending text:
                                                if (!this.SendRtfText(rtf))
                                                {
                                                    return 1;
                                                }
                                            }
                                            // Symbol is numeric
                                            e.TempString = tmp2;
                                            // The code is read through e.TempString and cast
                                            // straight to a char.
                                            CharToInsert = (char)ToInt(e.TempString);
                                            rtf.group[SymbolLevel].TypeFace = "Symbol";
                                            rtf.group[SymbolLevel].FontFamily = "";
                                            // Style and colours are captured now and restored on
                                            // the group just before the symbol character is sent.
                                            style = rtf.group[SymbolLevel].style;
                                            TextColor = rtf.group[SymbolLevel].TextColor;
                                            TextBkColor = rtf.group[SymbolLevel].TextBkColor;
                                            GetFormField = true;
                                        }
                                    }
                                    continue;
                                }
                                else if (ReadingTypeFace)
                                {
                                    // Get type face info
                                    if (tmp2 == "\\")
                                    {
                                        // A "\" word ends any typeface or size collection; the
                                        // next word chooses which one resumes.
                                        ReadingFont = ReadingPointSize = false;
                                    }
                                    // Words are added before the switch letters are checked, so
                                    // "f" or "s" itself never ends up in the value. Words "\\",
                                    // "f", "\"Wingdings\"", "\\", "s", "10" give typeface
                                    // "\"Wingdings\"" and ps "10".
                                    if (ReadingFont)
                                    {
                                        typeface = (typeface + rtf.CurWord);
                                    }
                                    if (ReadingPointSize)
                                    {
                                        ps = (ps + rtf.CurWord);
                                    }
                                    if (strcmpi(tmp2, "f") == 0)
                                    {
                                        ReadingFont = true;
                                    }
                                    if (strcmpi(tmp2, "s") == 0)
                                    {
                                        ReadingPointSize = true;
                                    }
                                    continue;
                                }
                                else if (strcmpi(tmp2, "PAGE") == 0 && !e.HtmlMode)
                                {
                                    // PAGE outside HTML mode: pending text is flushed, then a "1"
                                    // placeholder is sent at this level with FieldId tc.TF_PAGE,
                                    // and GetFormField makes \fldrslt be skipped.
                                    int Page_level = rtf.GroupLevel;
                                    if (rtf.OutBufLen > 0)
                                    {
                                        // Clear all pending text:
                                        if (!this.SendRtfText(rtf))
                                        {
                                            return 1;
                                        }
                                    }
                                    // Send actual page field:
                                    rtf.OutBuf = "1";
                                    rtf.OutBufLen = 1;
                                    // The FieldId is set on the current level only after the
                                    // flush, so earlier pending text is not tagged as a page
                                    // field.
                                    rtf.group[Page_level].FieldId = tc.TF_PAGE;
                                    if (!this.SendRtfText(rtf))
                                    {
                                        return 1;
                                    }
                                    GetFormField = true;
                                }
                                else if (strcmpi(tmp2, "NUMPAGES") == 0 
                                        || strcmpi(tmp2, "SECTIONPAGES") == 0)
                                {
                                    // In HTML mode these words are consumed without output.
                                    if (!e.HtmlMode)
                                    {
                                        int grp = rtf.GroupLevel;
                                        if (rtf.OutBufLen > 0)
                                        {
                                            // Clear all pending text:
                                            if (!this.SendRtfText(rtf))
                                            {
                                                return 1;
                                            }
                                        }
                                        // Send actual page field:
                                        rtf.OutBuf = "1";
                                        rtf.OutBufLen = 1;
                                        // NUMPAGES gets tc.TF_PAGE_XY and SECTIONPAGES gets 17,
                                        // each sent as a "1" placeholder.
                                        rtf.group[grp].FieldId = strcmpi(tmp2, "NUMPAGES") == 0 ? tc.TF_PAGE_XY : 17;
                                        if (!this.SendRtfText(rtf))
                                        {
                                            return 1;
                                        }
                                        // GetFormField causes the later \fldrslt group to be
                                        // skipped in favour of the placeholder.
                                        GetFormField = true;
                                    }
                                    continue;
                                }
                                else if (strcmpi(tmp2, "TIME") == 0 || strcmpi(tmp2, "DATE") == 0 || strcmpi(tmp2, "PRINTDATE") == 0)
                                {
                                    // Read date format:
                                    if (!e.HtmlMode)
                                    {
                                        // DATE and TIME use id 8, PRINTDATE id 10. The remaining
                                        // instruction text is gathered until the level drops below
                                        // DateLevel, and the format is the text between the first
                                        // two double quotes.
                                        string tmps = "";
                                        int DateLevel = rtf.GroupLevel;
                                        int id = strcmpi(tmp2, "PRINTDATE") == 0 ? 10 : 8;
                                        // A failed read here just ends the loop rather than
                                        // returning 1.
                                        while (this.GetRtfWord(rtf))
                                        {
                                            if (rtf.GroupBegin)
                                            {
                                                continue;
                                            }
                                            if (rtf.GroupEnd)
                                            {
                                                if (rtf.GroupLevel < DateLevel)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    continue;
                                                }
                                            }
                                            // Control words inside the date instructions are not
                                            // added to the format text.
                                            if (!rtf.IsControlWord)
                                            {
                                                tmps = tmps + (rtf.CurWord);
                                            }
                                        }
                                        tmps = tmps.Trim();
                                        int count2 = tmps.Length;
                                        // i lands on the first quote, or on count2 when there is
                                        // none, which gives an empty format.
                                        for (i = 0; i < count2; i++)
                                        {
                                            if (tmps[i] == '\"')
                                            {
                                                break;
                                            }
                                        }
                                        // For \@ "dd.MM.yyyy" the format is dd.MM.yyyy; without a
                                        // closing quote it runs to the end of the text.
                                        if (i < count2)
                                        {
                                            int pos1 = i + 1;
                                            i = pos1;
                                            for (; i < count2; i++)
                                            {
                                                if (tmps[i] == '\"')
                                                {
                                                    break;
                                                }
                                            }
                                            typeface = tmps.Substring(pos1, i - pos1);
                                        }
                                        else
                                        {
                                            typeface = "";
                                        }
                                        // The format string is stored as the field code for either
                                        // id.
                                        rtf.FieldCode = typeface;
                                        if (id == 8)
                                        {
                                            // Date field: send text now:
                                            GetDateString(typeface, out tmps, -1);
                                            // DATE/TIME text is produced now by GetDateString;
                                            // pending text is flushed first so it is not tagged as
                                            // a date field.
                                            if (rtf.OutBufLen > 0)
                                            {
                                                // Clear all pending text:
                                                if (!this.SendRtfText(rtf))
                                                {
                                                    return 1;
                                                }
                                            }
                                            // The date text replaces the output buffer; OutBufLen
                                            // is set to its length for SendRtfText.
                                            rtf.OutBuf = tmps;
                                            rtf.OutBufLen = rtf.OutBuf.Length;
                                            // The date is sent with GroupLevel raised by one and
                                            // FieldId 8 written to that deeper slot; the level is
                                            // then lowered again, so the current slot's FieldId is
                                            // left unchanged.
                                            rtf.GroupLevel++;
                                            rtf.group[rtf.GroupLevel].FieldId = id;
                                            if (!this.SendRtfText(rtf))
                                            {
                                                return 1;
                                            }
                                            rtf.GroupLevel--;
                                            // GetFormField makes the original \fldrslt be skipped,
                                            // since fresh date text was already sent.
                                            GetFormField = true;
                                        }
                                        else
                                        {
                                            // Printdate gets processed later:
                                            for (i = level; i <= rtf.GroupLevel; i++)
                                            {
                                                // PRINTDATE only marks every level from the field
                                                // level up with FieldId 10; no text is sent, so the
                                                // \fldrslt text is kept as the displayed value.
                                                rtf.group[i].FieldId = id;
                                                // Printdate
                                            }
                                        }
                                        // If the date loop stopped while still inside the
                                        // instructions, reading continues; otherwise the
                                        // instruction group has already closed.
                                        if (rtf.GroupLevel >= InstLevel)
                                        {
                                            continue;
                                        }
                                        FieldEnded = true;
                                        break;
                                    }
                                    continue;
                                }
                                else if ((strcmpi(tmp2, "TOC") == 0 && !e.HtmlMode) 
                                        || strcmpi(tmp2, "LISTNUM") == 0 
                                        || strcmpi(tmp2, "AUTONUMLGL") == 0 
                                        || strcmpi(tmp2, "PAGEREF") == 0 
                                        || strcmpi(tmp2, "HYPERLINK") == 0)
                                {
                                    // TOC is handled only outside HTML mode; the other four
                                    // reference fields are handled in both modes.
                                    bool IsToc = strcmpi(tmp2, "TOC") == 0;
                                    bool IsListnum = strcmpi(tmp2, "LISTNUM") == 0;
                                    bool IsAutoNum = strcmpi(tmp2, "AUTONUMLGL") == 0;
                                    bool IsHyper = strcmpi(tmp2, "HYPERLINK") == 0;
                                    bool IsPageRef = strcmpi(tmp2, "PAGEREF") == 0;
                                    // The style at the instruction word is copied to all field
                                    // levels so the result text does not take styling set later in
                                    // the field.
                                    int cstyle = rtf.group[rtf.GroupLevel].style;
                                    // Check if current input is a toc or list field: Read toc
                                    // instruction:
                                    string toc = "";
                                    ReadRtfGroupText(rtf, out toc);
                                    rtf.FieldCode = toc;
                                    // Remember current style settings... So toc entry does not
                                    // looks like a hyperlink:
                                    ReadingReference = true;
                                    // FieldId values: TOC 9, LISTNUM 11, AUTONUMLGL 12, HYPERLINK
                                    // 14, PAGEREF 16, applied from the field level up to the
                                    // current level.
                                    for (i = level; i <= rtf.GroupLevel; i++)
                                    {
                                        if (IsToc)
                                        {
                                            rtf.group[i].FieldId = 9;
                                        }
                                        if (IsListnum)
                                        {
                                            rtf.group[i].FieldId = 11;
                                        }
                                        if (IsAutoNum)
                                        {
                                            rtf.group[i].FieldId = 12;
                                        }
                                        if (IsHyper)
                                        {
                                            rtf.group[i].FieldId = 14;
                                        }
                                        if (IsPageRef)
                                        {
                                            rtf.group[i].FieldId = 16;
                                        }
                                        rtf.group[i].style = cstyle;
                                    }
                                    // Reading continues unless the group text reader already
                                    // consumed the end of the instruction group.
                                    if (rtf.GroupLevel >= InstLevel)
                                    {
                                        continue;
                                    }
                                    FieldEnded = true;
                                    break;
                                }
                                else if (strcmpi(tmp2, "EQ") == 0)
                                {
                                    // Equation mode stays on after the instructions: the field
                                    // loop then stops right after them, and X( inside an equation
                                    // is treated specially below.
                                    e.RtfInEquation = true;
                                    GetFormField = true;
                                }
                                else if (strcmpi(tmp2, "INCLUDEPICTURE") == 0)
                                {
                                    // Get next group (as text):
                                    ReadRtfGroupText(rtf, out tmp2);
                                    // A quoted path keeps its spaces. An unquoted one is cut at
                                    // the first space, so pic.png \* MERGEFORMAT becomes pic.png.
                                    bool quote_used = tmp2.IndexOf('\"') >= 0;
                                    string tmp1 = ExtractQuotedText(tmp2);
                                    StripSlashes(tmp1, out tmp2);
                                    int nl = tmp2.IndexOf(" ");
                                    if (!quote_used && nl >= 0)
                                    {
                                        // Strip text after space:
                                        tmp2 = tmp2.Substring(0, nl);
                                    }
                                    // A positive picture id means the picture was inserted, so
                                    // \fldrslt is skipped; on failure the result text is kept.
                                    if (this.ReadRtfLinkedPicture(rtf, tmp2) > 0)
                                    {
                                        GetFormField = true;
                                    }
                                }
                                else if (strcmpi(tmp2, "SET") == 0 && !InMergeField)
                                {
                                    // SET and ASK mark the field as processed and also skip
                                    // \fldrslt. These checks, like include and shape, are not
                                    // applied once MERGEFIELD has been read.
                                    ProcessedField = true;
                                    GetFormField = true;
                                }
                                else if (strcmpi(tmp2, "ASK") == 0 && !InMergeField)
                                {
                                    ProcessedField = true;
                                    GetFormField = true;
                                }
                                else if (strcmpi(tmp2, "include") == 0 && !InMergeField)
                                {
                                    // include and shape only stop instruction handling;
                                    // GetFormField stays false, so their \fldrslt text is kept.
                                    ProcessedField = true;
                                }
                                else if (strcmpi(tmp2, "shape") == 0 && !InMergeField)
                                {
                                    ProcessedField = true;
                                }
                                else if (e.RtfInEquation && strcmpi(tmp2, "X(") == 0)
                                {
                                    // Don't send field content when in equation mode.
                                    int EqLevel = rtf.GroupLevel;
                                    if (rtf.OutBufLen > 0)
                                    {
                                        // Clear all pending text:
                                        if (!this.SendRtfText(rtf))
                                        {
                                            return 1;
                                        }
                                    }
                                    rtf.group[EqLevel].style |= 8192;
                                    // Don't show field text in eqn
                                    FieldEnded = true;
                                    break;
                                }
                                else if (strcmpi(tmp2, "FORMTEXT") == 0)
                                {
                                    // FORMTEXT keeps its result only if a \formfield also set
                                    // GetFormField; this is checked at \fldrslt.
                                    FormText = true;
                                }
                                else if (strcmpi(tmp2, "FORMCHECKBOX") != 0)
                                {
                                    // FORMCHECKBOX and FORMDROPDOWN need nothing here. MERGEFIELD
                                    // sets InMergeField and carries on, so its argument, for
                                    // example Name in "MERGEFIELD Name", is the unknown word that
                                    // starts a raw field.
                                    if (strcmpi(tmp2, "FORMDROPDOWN") != 0)
                                    {
                                        if (strcmpi(tmp2, "MERGEFIELD") == 0)
                                        {
                                            InMergeField = true;
                                        }
                                        else if (strcmpi(tmp2, "MERGEFIELD") != 0 && (!GetFormField && !e.HtmlMode))
                                        {
                                            // An unknown word, outside HTML mode and with no form
                                            // field seen, leaves with FieldEnded false and takes
                                            // the raw-field path below.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Raw-field path: all levels from InstLevel up get FieldId 6, a hidden '{' is
                    // sent, and all field levels get gflags bit 131072. The rest of the field is
                    // then copied by CopyToOutBuf and the method returns without reading \fldrslt
                    // here.
                    if (!FieldEnded)
                    {
                        // Reading field instructions ended. Put whatever text is needed and read
                        // field contents.
                        string tmp = "";
                        // A positive IgnoreCount means the buffer holds an incomplete Unicode
                        // sequence; it is set aside with the count cleared, and both are restored
                        // after the '{' is sent.
                        int Ignore = rtf.group[rtf.GroupLevel].IgnoreCount;
                        // Insert field code
                        if (Ignore > 0)
                        {
                            // Current group contains parts of a unicode character at the
                            // beginning of group (cchardef injected in rtf). Can't send this
                            // text. Save to temporary buffer and restore after outputbuf is
                            // sent.
                            tmp = rtf.OutBuf;
                            rtf.OutBuf = "";
                            rtf.OutBufLen = 0;
                            rtf.group[rtf.GroupLevel].IgnoreCount = 0;
                        }
                        // Ordinary pending text is sent before the field marks are applied, so it
                        // is not tagged as field text.
                        if (rtf.OutBufLen > 0)
                        {
                            // Clear all pending text:
                            if (!this.SendRtfText(rtf))
                            {
                                return 1;
                            }
                        }
                        for (i = InstLevel; i <= rtf.GroupLevel; i++)
                        {
                            // FieldId = 6: raw field
                            rtf.group[i].FieldId = 6;
                        }
                        // Style bit 512 is added only while the '{' is sent and the previous style
                        // is then restored.
                        int cstyle_1 = rtf.group[rtf.GroupLevel].style;
                        // Insert invisible '{' with field code
                        rtf.group[rtf.GroupLevel].style |= 512;
                        rtf.OutBuf = "{";
                        rtf.OutBufLen = rtf.OutBuf.Length;
                        if (!this.SendRtfText(rtf))
                        {
                            return 1;
                        }
                        rtf.group[rtf.GroupLevel].style = cstyle_1;
                        // Note that field instructions are included as field:
                        for (i = level; i <= rtf.GroupLevel; i++)
                        {
                            rtf.group[i].gflags |= 131072;
                        }
                        // The saved text and IgnoreCount are restored so CopyToOutBuf continues
                        // from the same point.
                        if (Ignore > 0)
                        {
                            rtf.OutBuf = tmp;
                            rtf.OutBufLen = tmp.Length;
                            rtf.group[rtf.GroupLevel].IgnoreCount = Ignore;
                        }
                        // Read and insert field contents:
                        this.CopyToOutBuf(rtf);
                        // The raw field has been fully copied, so the outer loop is not resumed.
                        return 0;
                    }
                    // Check if there is a font to insert:
                    if (ReadingTypeFace)
                    {
                        // SYMBOL font and size are applied to the current group once the
                        // instructions have ended, then the single symbol character is sent.
                        int grp_index = rtf.GroupLevel;
                        // Remove extra spaces
                        typeface = typeface.Trim();
                        // Size text is trimmed before it is tested for content.
                        ps = ps.Trim();
                        if (typeface.Length > 0)
                        {
                            // Get typeface
                            tc.StrRtfGroup tgrp = this.GetRtfGroup(rtf);
                            // Check for font id:
                            if (typeface[0] == QuoteChar)
                            {
                                // A typeface starting with a quote has its first and last
                                // characters removed and is trimmed again.
                                typeface = typeface.Substring(1, typeface.Length - 2);
                                typeface = typeface.Trim();
                            }
                            // Looks the face up by name or by \falt name; a name2 match is
                            // replaced by the primary name. With no match, i ends at MaxRtfFonts
                            // and the character set is not changed.
                            for (i = 0; i < tgrp.MaxRtfFonts; i++)
                            {
                                if (tgrp.font[i].InUse)
                                {
                                    if (strcmpi(tgrp.font[i].name, typeface) == 0)
                                    {
                                        // Look up font info table:
                                        break;
                                    }
                                    if (strcmpi(tgrp.font[i].name2, typeface) == 0)
                                    {
                                        // Look up alternate font info table:
                                        typeface = tgrp.font[i].name;
                                        break;
                                    }
                                }
                            }
                            // Set new groups:
                            rtf.group[grp_index].TypeFace = typeface;
                            // Only a matched font entry supplies a character set.
                            if (i < tgrp.MaxRtfFonts)
                            {
                                rtf.group[grp_index].CharSet = tgrp.font[i].CharSet;
                            }
                            // Symbol fonts:
                            if (strcmpi(typeface, "Wingdings") == 0)
                            {
                                // Wingdings and Monotype Sorts always get CharSet 2, whatever the
                                // table says.
                                rtf.group[grp_index].CharSet = 2;
                            }
                            if (strcmpi(typeface, "Monotype Sorts") == 0)
                            {
                                rtf.group[grp_index].CharSet = 2;
                            }
                        }
                        // The \s value is in points, so 10 becomes PointSize2 20; zero or
                        // unparsable values leave the size unchanged.
                        if (ps.Length > 0)
                        {
                            // Get point size
                            int n = ToInt(ps);
                            if (n > 0)
                            {
                                rtf.group[grp_index].PointSize2 = n*2;
                            }
                        }
                        // The style and colours captured when the numeric code was read are put
                        // back, which are black on white when there was none.
                        rtf.group[grp_index].style = style;
                        rtf.group[grp_index].TextColor = TextColor;
                        rtf.group[grp_index].TextBkColor = TextBkColor;
                        // Sends exactly one character, which is '\0' when the SYMBOL argument was
                        // not numeric.
                        rtf.OutBuf = new string(CharToInsert, 1);
                        rtf.OutBufLen = 1;
                        if (!this.SendRtfText(rtf))
                        {
                            return 1;
                        }
                    }
                    // After an EQ instruction the field loop stops right after the instructions,
                    // without handling \fldrslt.
                    if (e.RtfInEquation)
                    {
                        break;
                    }
                    // Otherwise reading resumes in the field group, normally at \fldrslt.
                    continue;
                }
                else if (strcmpi(rtf.CurWord, "fldrslt") == 0)
                {
                    // Only the \fldrslt control word is handled; plain text with that spelling is
                    // ignored.
                    if (!rtf.IsControlWord)
                    {
                        continue;
                    }
                    // A form text keeps its result only when the field was processed
                    if (!GetFormField)
                    {
                        // A FORMTEXT result is kept only when a form field was also seen.
                        FormText = false;
                    }
                    // The result group gets gflags bit 32768, and the method returns without
                    // consuming it.
                    if (FormText)
                    {
                        // Mark the field value
                        rtf.group[rtf.GroupLevel].gflags |= 32768;
                        break;
                    }
                    // The loop stops, leaving the result unread here, for post-processed fields
                    // with no replacement output, and for any nested field.
                    if (!GetFormField && PostProcessField || CheckNested)
                    {
                        break;
                    }
                    // Field was processed or no output processing is expected.
                    // Just ignore the group:
                    this.SkipRtfGroup(rtf);
                }
            }
            // The field group has closed, or reading stopped at a result that is left unread.
            return 0;
        }
        
        /// <summary>
        /// Inserts a linked picture file and returns its font id, or -1 when the resolved file does
        /// not exist or insertion fails. The picture takes the group's style, field id and field
        /// code and any linked size given in twips.
        /// </summary>
        internal int ReadRtfLinkedPicture(tc.ClsRtf rtf, string PictFile)
        {
            int tp;
            tc.StrRtfPict Pict;
            // t and GrpLevel capture the group array and the level at entry; the style, field and
            // size reads below use them.
            tc.StrRtfGroup[] t = rtf.group;
            int GrpLevel = rtf.GroupLevel;
            // First, try full file name:
            // Check path from current document:
            PictFile = ResolveLinkFileName(PictFile);
            if (!System.IO.File.Exists(PictFile))
            {
                return -1;
            }
            // Insert picture
            tp = e.TerInsertPictureFile(PictFile, false, 0, false);
            // TerInsertPictureFile returning 0 or less counts as a bad file and returns -1.
            if (tp <= 0)
            {
                // Bad picture file
                return -1;
            }
            // Group style bits are added to whatever style the picture font already has.
            e.TerFont[tp].style |= t[GrpLevel].style;
            // The field id and field code are copied only when the group is in a field; the code
            // only when one is pending.
            if (True(t[GrpLevel].FieldId))
            {
                e.TerFont[tp].FieldId = t[GrpLevel].FieldId;
                if (True(rtf.FieldCode))
                {
                    e.TerFont[tp].FieldCode = rtf.FieldCode;
                }
            }
            Pict = new tc.StrRtfPict();
            Pict.PictId = tp;
            // Further picture properties in the current group are read into the record that names
            // this picture.
            this.ImportRtfData(tc.RTF_READPICT, ref rtf.group[rtf.GroupLevel], null, Pict, tc.SkipRtfObject);
            // If either linked dimension is positive, both are converted from twips to screen
            // units and applied, even when the other is 0.
            if (t[GrpLevel].LinkPictWidth > 0 || t[GrpLevel].LinkPictHeight > 0)
            {
                e.TerSetPictSize(tp, TwipsToScrX(t[GrpLevel].LinkPictWidth), TwipsToScrY(t[GrpLevel].LinkPictHeight));
            }
            // The returned id is positive, which ReadRtfField takes as success.
            return tp;
        }
        
        /// <summary>
        /// Turns a relative picture path into a full one. LinkPictDir is joined with a backslash
        /// when set; otherwise UserDir or the directory of a rooted DocName is used with a trailing
        /// separator ensured. Full paths, and relative ones with no base directory, come back
        /// unchanged.
        /// </summary>
        internal string ResolveLinkFileName(string PictFile)
        {
            // Full means a drive letter at index 1, a leading backslash, or any path that
            // Path.IsPathRooted accepts.
            bool IsFullPath = PictFile.Length > 1 && PictFile[1] == ':' 
                             || PictFile.Length > 0 && PictFile[0] == '\\'
                             || System.IO.Path.IsPathRooted(PictFile);
            if (!IsFullPath)
            {
                // LinkPictDir takes precedence over UserDir and the document's directory.
                if (e.LinkPictDir.Length > 0)
                {
                    // Linked picture directory has been set: use that:
                    PictFile = e.LinkPictDir + "\\" + PictFile;
                }
                else
                {
                    string newpath = "";
                    char C1;
                    int count;
                    // UserDir is used whenever it is not empty; the document's directory is only a
                    // fallback.
                    if (e.UserDir.Length > 0)
                    {
                        // Use the user directory
                        newpath = e.UserDir;
                    }
                    else if (e.DocName.Length > 0 && e.DocName[0] == '\\' 
                            || e.DocName.Length > 1 && e.DocName[1] == ':'
                            || System.IO.Path.IsPathRooted(e.DocName))
                    {
                        // Full path for document: get new path:
                        count = e.DocName.Length;
                        // DocName "C:\docs\a.rtf" with picture "img\p.png" resolves to "C:\docs"
                        // plus the platform separator plus "img\p.png".
                        newpath = e.DocName;
                        int i = count - 1;
                        // The scan stops at index 1; if no separator is found there, i becomes 0,
                        // newpath is empty and the picture name is left as it was.
                        for (; i > 0; i--)
                        {
                            if (newpath[i] == '\\' || newpath[i] == '/')
                            {
                                break;
                            }
                        }
                        newpath = newpath.Substring(0, i);
                    }
                    // An empty base directory leaves PictFile unchanged.
                    if (newpath.Length > 0)
                    {
                        count = newpath.Length;
                        // A separator is added only when the base does not already end in '\' or
                        // '/', so it is never doubled.
                        C1 = newpath[count - 1];
                        // Get path separator
                        if (C1 != '\\' && C1 != '/')
                        {
                            // Make sure that there is a slash
                            newpath = newpath + System.IO.Path.DirectorySeparatorChar;
                        }
                        newpath = (newpath + PictFile);
                        PictFile = newpath;
                    }
                }
            }
            // The result may still be relative, and ReadRtfLinkedPicture then checks it as it
            // stands.
            return PictFile;
        }
    }

}
