using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Text;

namespace CalvoTia.TE
{
    /// The font table: fonts of the screen and the printer, character sets.
    /// e.TerFont[id] is a character format and its System.Drawing font with metrics in pixels
    /// (layout units): height = ascent + descent, BaseHeight = ascent, BaseHeightAdj = baseline
    /// shift of \up/\dn, CharWidth[c] = cached width of c < 256 (0 = not measured yet),
    /// WideCharWidth = the cached widths of the characters above.
    /// e.PrtFont[id] is a copy of it with the same font, metrics and width cache.
    /// Picture and object slots (style & tc.WF_PICT_OBJ) live in the same table; their sizes
    /// come from the picture code (CharWidth[24] = width, height).
    internal partial class COp
    {
        // Measuring surface of LwrCharWidth: one per thread (GDI+ objects are not shared across threads).
        [ThreadStatic] static Bitmap MeasureBM;
        [ThreadStatic] static Graphics MeasureGr;
        [ThreadStatic] static StringFormat MeasureFormat;

        // Names of the installed font families (GetCharSet), read once.
        static HashSet<string> InstalledFaces;
        static readonly object FaceLock = new object();

        /*****************************************************************************
            GetNewFont:
            The font id of a font with these attributes: an equal entry or a new one; the attributes not
            given (charset, family, revision, CharId ...) are those of 'font'. Aux1Id, SpaceBefore and
            SpaceAfter have no place in the table and are not used. 'font' when no entry can be had.
        ******************************************************************************/
        internal int GetNewFont(Graphics gr, int font, string TypeFace, int TwipsSize, int style, Color TextColor, Color TextBkColor, Color UlineColor, int FieldId, int AuxId, int Aux1Id, int CharStyId, int ParaStyId, int expand, int TempStyle, int lang, string FieldCode, int offset, int SpaceBefore, int SpaceAfter, int TextAngle)
        {
            tc.StrFont BaseFont, f;
            int i;

            if (font < 0 || font >= e.TotalFonts)
                font = 0;
            BaseFont = e.TerFont[font];
            if (string.IsNullOrEmpty(TypeFace))
                TypeFace = BaseFont.TypeFace;

            // an equal entry
            for (i = 0; i < e.TotalFonts; i++)
            {
                f = e.TerFont[i];
                // The given attributes are compared, along with the inherited charset, CharId and
                // revision marks, which are checked against BaseFont's as a new entry would take
                // them. Aux1Id, SpaceBefore and SpaceAfter take no part, and picture slots never
                // match.
                if (f.InUse && False(f.style & tc.WF_PICT_OBJ)
                    && strcmpi(f.TypeFace, TypeFace) == 0 && f.TwipsSize == TwipsSize && f.style == style
                    && IsSameColor(f.TextColor, TextColor) && IsSameColor(f.TextBkColor, TextBkColor)
                    && IsSameColor(f.UlineColor, UlineColor) && f.FieldId == FieldId && f.AuxId == AuxId
                    && f.CharStyId == CharStyId && f.ParaStyId == ParaStyId && f.expand == expand
                    && f.TempStyle == TempStyle && f.lang == lang && IsSameFieldCode(f.FieldCode, FieldCode)
                    && f.offset == offset && f.TextAngle == TextAngle && f.CharSet == BaseFont.CharSet
                    && f.CharId == BaseFont.CharId && f.InsRev == BaseFont.InsRev && f.DelRev == BaseFont.DelRev
                    && object.Equals(f.InsTime, BaseFont.InsTime) && object.Equals(f.DelTime, BaseFont.DelTime))
                    return i;
            }

            // a free slot, or a new one at the end
            for (i = 1; i < e.TotalFonts; i++)
            {
                if (!e.TerFont[i].InUse)
                    break;
            }
            if (i == e.TotalFonts)
            {
                // A full table is no error for callers: they get the base font id back.
                if (e.TotalFonts >= MAX_FONTS)
                    return font;
                // The table grows by a third plus one, so 30 entries become 41. The +1 lets an
                // empty table grow too, and ExpandFontTable caps the size at MAX_FONTS.
                if (e.TotalFonts >= e.MaxFonts && !ExpandFontTable(e.MaxFonts + e.MaxFonts / 3 + 1))
                    return font;
                // TotalFonts is raised before CreateOneFont. If that call fails, the slot stays
                // counted but not InUse, and the next call reuses it.
                e.TotalFonts++;
            }

            // InitTerObject puts new objects into both tables, so the entry is fetched only after
            // it. A reference taken before would be filled in and then lost.
            InitTerObject(i);
            f = e.TerFont[i];
            f.InUse = true;
            f.TypeFace = TypeFace;
            f.TwipsSize = TwipsSize;
            f.style = style;
            f.TextColor = TextColor;
            f.TextBkColor = TextBkColor;
            f.UlineColor = UlineColor;
            f.FieldId = FieldId;
            f.AuxId = AuxId;
            f.CharStyId = CharStyId;
            f.ParaStyId = ParaStyId;
            f.expand = expand;
            f.TempStyle = TempStyle;
            f.lang = lang;
            f.FieldCode = FieldCode;
            f.offset = offset;
            f.TextAngle = TextAngle;
            f.FontFamily = BaseFont.FontFamily;
            f.CharSet = BaseFont.CharSet;
            f.CharId = BaseFont.CharId;
            f.rtl = BaseFont.rtl;
            f.InsRev = BaseFont.InsRev;
            f.InsTime = BaseFont.InsTime;
            f.DelRev = BaseFont.DelRev;
            f.DelTime = BaseFont.DelTime;

            if (!CreateOneFont(gr, i, true))
            {
                f.InUse = false;
                return font;
            }
            return i;
        }

        /*****************************************************************************
            CreateOneFont:
            Create the System.Drawing font of a font-table entry and its metrics in pixels (size from TwipsSize
            at e.ScrResY; style bits 2 bold, 4 italic, 1/256 underline, 8 strike-through), and make the
            printer entry (e.PrtFont) a copy of it, whatever 'screen' says. Picture slots are left alone.
        ******************************************************************************/
        internal bool CreateOneFont(Graphics gr, int font, bool screen)
        {
            tc.StrFont f;
            string face;
            float size, em, ascent, descent;
            FontStyle fs = FontStyle.Regular;
            Font NewFont;
            FontFamily family;

            dm("CreateOneFont");

            if (font < 0 || font >= e.TerFont.Length || font >= e.PrtFont.Length)
                return false;

            f = e.TerFont[font];
            if (True(f.style & tc.WF_PICT_OBJ))
                return true;

            face = string.IsNullOrEmpty(f.TypeFace) ? e.TerArg.FontTypeFace : f.TypeFace;
            // Twips become pixels here. 12 pt is 240 twips, and at 96 dpi 240 * 96 / 1440 = 16 px.
            // An unset TwipsSize takes the default point size times 20.
            size = ((f.TwipsSize > 0) ? f.TwipsSize : e.TerArg.PointSize * 20) * e.ScrResY / 1440f;
            if (True(f.style & (tc.STYLE_SUBSCR | tc.STYLE_SUPSCR)))
                size = size * 2 / 3;            // sub- and superscripts: two thirds of the size, lowered or raised below
            // The Font constructor needs a positive size. A 1-twip font at 96 dpi would otherwise
            // be 0.07 px.
            if (size < 1f)
                size = 1f;
            if (True(f.style & tc.STYLE_BOLD))
                fs |= FontStyle.Bold;
            if (True(f.style & tc.STYLE_ITALIC))
                fs |= FontStyle.Italic;
            if (True(f.style & (tc.STYLE_ULINE | tc.STYLE_ULINED)))
                fs |= FontStyle.Underline;
            if (True(f.style & tc.STYLE_STRIKE))
                fs |= FontStyle.Strikeout;

            NewFont = MakeFont(face, size, fs);

            family = NewFont.FontFamily;
            // Cell metrics scale from design units to the em size. An em of 2048, a cell ascent of
            // 1854 and a 16 px font give 14.48, rounded to 14.
            em = family.GetEmHeight(NewFont.Style);
            if (em > 0)
            {
                ascent = family.GetCellAscent(NewFont.Style) * NewFont.Size / em;
                descent = family.GetCellDescent(NewFont.Style) * NewFont.Size / em;
            }
            else
            {
                // A family reporting an em height of 0 gets an 80/20 split instead of a division
                // by zero.
                ascent = NewFont.Size * 0.8f;
                descent = NewFont.Size * 0.2f;
            }

            f.font = f.hFont = NewFont;
            f.gr = gr;
            f.BaseHeight = Math.Max(1, (int)Math.Round(ascent));
            f.height = f.BaseHeight + Math.Max(0, (int)Math.Round(descent));
            // A positive offset raises the text, and y grows downward, so the shift is negative.
            // Superscripts rise by half the ascent, and subscripts drop by a quarter.
            f.BaseHeightAdj = -TwipsToScrY(f.offset);
            if (True(f.style & tc.STYLE_SUPSCR))
                f.BaseHeightAdj -= f.BaseHeight / 2;
            else if (True(f.style & tc.STYLE_SUBSCR))
                f.BaseHeightAdj += f.BaseHeight / 4;
            // The caches are fresh because widths of the previous font must not survive, and 0
            // marks a width not yet measured.
            f.CharWidth = new int[256];
            f.WideCharWidth = new Dictionary<char, int>();

            // The copy is taken last so that the printer entry has the new font and metrics. The
            // printer object is replaced on every call.
            e.PrtFont[font] = f.Copy();
            return true;
        }

        /*****************************************************************************
            RecreateFonts:
            Create the fonts of every font-table entry in use again (after e.FontsReleased).
        ******************************************************************************/
        internal bool RecreateFonts(Graphics gr)
        {
            int i;

            dm("RecreateFonts");

            for (i = 0; i < e.TotalFonts; i++)
            {
                // A failing CreateOneFont goes unreported, and FontsReleased is cleared
                // regardless.
                if (e.TerFont[i].InUse && False(e.TerFont[i].style & tc.WF_PICT_OBJ))
                    CreateOneFont(gr, i, true);
            }

            e.FontsReleased = false;
            return true;
        }

        /*****************************************************************************
            ExpandFontTable:
            Grow the font tables (TerFont, PrtFont) to a number of entries (at most MAX_FONTS); e.MaxFonts follows.
        ******************************************************************************/
        internal bool ExpandFontTable(int NewMax)
        {
            // The smaller length is used, so entries from OldMax on are filled in both tables.
            int OldMax = Math.Min(e.TerFont.Length, e.PrtFont.Length), i;

            if (NewMax > MAX_FONTS)
                NewMax = MAX_FONTS;
            // When no growth is possible or needed, the result is true while a slot lies beyond
            // TotalFonts. It is false once all 65536 entries are counted.
            if (NewMax <= OldMax)
                return NewMax > e.TotalFonts || OldMax > e.TotalFonts;

            e.TerFont = ReAlloc(e.TerFont, NewMax);
            e.PrtFont = ReAlloc(e.PrtFont, NewMax);
            // Every new slot holds an object, so InUse can be read without a null check.
            for (i = OldMax; i < NewMax; i++)
            {
                e.TerFont[i] = new tc.StrFont();
                e.PrtFont[i] = new tc.StrFont();
            }
            e.MaxFonts = NewMax;
            return true;
        }

        /*****************************************************************************
            InitTerObject:
            Reset a font-table entry (screen and printer) to an unused, empty one.
        ******************************************************************************/
        internal bool InitTerObject(int font)
        {
            // An id past the end grows the table to exactly id + 1 entries.
            if (font < 0 || (font >= e.TerFont.Length && !ExpandFontTable(font + 1)))
                return false;

            // Both entries are replaced, not cleared, so objects held from before no longer belong
            // to the table.
            e.TerFont[font] = new tc.StrFont();
            e.PrtFont[font] = new tc.StrFont();
            return true;
        }

        /*****************************************************************************
            GetCharSet:
            The character set of a font (2 = symbol for Symbol, Wingdings, Webdings, Marlett; else 0 = ANSI);
            'valid' tells whether a font family of that name is installed.
        ******************************************************************************/
        internal int GetCharSet(Graphics gr, string TypeFace, ref bool valid)
        {
            string face = (TypeFace == null) ? "" : TypeFace.Trim();
            string upper = face.ToUpperInvariant();

            lock (FaceLock)
            {
                // The family list is built on first use under FaceLock and then kept, so fonts
                // installed later never count as valid.
                if (InstalledFaces == null)
                {
                    HashSet<string> faces = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    using (InstalledFontCollection fonts = new InstalledFontCollection())
                    {
                        foreach (FontFamily family in fonts.Families)
                            faces.Add(family.Name);
                    }
                    InstalledFaces = faces;
                }
                valid = InstalledFaces.Contains(face);
            }

            // The symbol test goes by name alone, whether the font is installed or not. The lookup
            // above ignores case and surrounding spaces.
            if (upper == "SYMBOL" || upper.StartsWith("WINGDINGS") || upper.StartsWith("WEBDINGS") || upper == "MARLETT")
                return 2;
            return 0;
        }

        /*****************************************************************************
            IsMbcsCharSet:
            The Windows code page of an RTF character set (\fcharset; ANSI and unknown sets give 1252, symbol
            28591 so that bytes stay, Mac 10000); true for the multi-byte sets (Japanese, Korean, Chinese).
        ******************************************************************************/
        internal bool IsMbcsCharSet(int CharSet, out int CodePage)
        {
            switch (CharSet)
            {
                case 2: CodePage = 28591; break;        // symbol: byte values kept
                case 77: CodePage = 10000; break;       // Mac Roman
                case 128: CodePage = 932; break;        // Shift JIS
                case 129: CodePage = 949; break;        // Hangul
                case 130: CodePage = 1361; break;       // Johab
                case 134: CodePage = 936; break;        // GB2312
                case 136: CodePage = 950; break;        // Big5
                case 161: CodePage = 1253; break;       // Greek
                case 162: CodePage = 1254; break;       // Turkish
                case 163: CodePage = 1258; break;       // Vietnamese
                case 177: CodePage = 1255; break;       // Hebrew
                case 178: CodePage = 1256; break;       // Arabic
                case 186: CodePage = 1257; break;       // Baltic
                case 204: CodePage = 1251; break;       // Cyrillic
                case 222: CodePage = 874; break;        // Thai
                case 238: CodePage = 1250; break;       // Central European
                case 255: CodePage = 437; break;        // OEM
                default: CodePage = 1252; break;        // ANSI, default
            }

            // Only these five sets are multi-byte. CodePage is set for every input.
            return CharSet == 128 || CharSet == 129 || CharSet == 130 || CharSet == 134 || CharSet == 136;
        }

        /*****************************************************************************
            MultiByteToWideChar:
            Decode bytes in a code page (0 or less: 1252; a code page this system lacks: Latin-1); the
            number of characters.
        ******************************************************************************/
        internal int MultiByteToWideChar(int CodePage, byte[] bytes, out string text)
        {
            Encoding encoding;

            text = "";
            if (bytes == null || bytes.Length == 0)
                return 0;

            try
            {
                encoding = Encoding.GetEncoding(CodePage > 0 ? CodePage : 1252);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException)
            {
                // GetEncoding rejects unknown or unavailable code pages with these exceptions.
                // 28591 maps each byte to the character of the same value.
                encoding = Encoding.GetEncoding(28591);
            }

            text = encoding.GetString(bytes);
            // This counts characters, not bytes, so a double-byte character counts 1.
            return text.Length;
        }

        /*****************************************************************************
            IsSameFieldCode:
            True when two field codes are the same (null and "" are the same; spaces around are ignored).
        ******************************************************************************/
        internal bool IsSameFieldCode(string code1, string code2)
        {
            // The comparison is ordinal, so case counts: null, "" and "  " are equal, but "PAGE"
            // and "page" are not.
            return string.Equals((code1 == null) ? "" : code1.Trim(), (code2 == null) ? "" : code2.Trim(), StringComparison.Ordinal);
        }

        /*****************************************************************************
            LwrCharWidth:
            The width of a character in pixels with a font of the table (screen or printer entry:
            the same metrics), the measure that WordWrap and the painter share: the advance width
            of the character plus the font's character spacing (expand); cached in CharWidth[] for
            c < 256 and in WideCharWidth above. Control characters (below a space: tab, breaks,
            marks) take no room here; a picture or object slot gives its width (CharWidth[24]).
        ******************************************************************************/
        internal int LwrCharWidth(int font, bool screen, char c)
        {
            tc.StrFont f;
            int width;

            if (font < 0 || font >= e.TerFont.Length || font >= e.PrtFont.Length)
                return 0;

            f = screen ? e.TerFont[font] : e.PrtFont[font];
            // The picture test always reads the screen entry's style. The printer entry's width is
            // used when set, else the screen one.
            if (True(e.TerFont[font].style & tc.WF_PICT_OBJ))
                return (f.CharWidth[24] > 0) ? f.CharWidth[24] : e.TerFont[font].CharWidth[24];
            // These return before any font is created, and nothing is cached for them.
            if (c < tc.ASPACE)
                return 0;

            if (f.font == null)
            {
                if (!CreateOneFont(e.TerGr, font, screen))
                    return 0;
                // f is fetched again because CreateOneFont puts a new copy into e.PrtFont[font].
                f = screen ? e.TerFont[font] : e.PrtFont[font];
            }
            // A width of 0 means unmeasured, so a character that measures 0 is measured again on
            // every call.
            if (c < 256 && f.CharWidth[c] > 0)
                return f.CharWidth[c];
            if (c >= 256 && f.WideCharWidth != null && f.WideCharWidth.TryGetValue(c, out width))
                return width;

            // expand is in twips. A negative spacing wider than the character is clamped to 0
            // below.
            width = MeasureCharWidth(f.font, c) + TwipsToScrX(f.expand);
            if (width < 0)
                width = 0;
            if (c < 256)
                f.CharWidth[c] = width;
            else if (f.WideCharWidth != null)
                f.WideCharWidth[c] = width;
            return width;
        }

        /*****************************************************************************
            MeasureCharWidth:
            The advance width of one character in a font, in pixels (typographic: no padding,
            spaces counted).
        ******************************************************************************/
        static int MeasureCharWidth(Font font, char c)
        {
            if (MeasureGr == null)
            {
                MeasureBM = new Bitmap(1, 1);
                MeasureGr = Graphics.FromImage(MeasureBM);
                MeasureFormat = (StringFormat)StringFormat.GenericTypographic.Clone();
                // The flag is set on a copy this thread owns. Without it, a lone space would
                // measure 0.
                MeasureFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
            }

            // Widths are rounded per character: ten characters of 6.4 px sum to 60, against 64
            // measured together.
            return (int)Math.Round(MeasureGr.MeasureString(c.ToString(), font, PointF.Empty, MeasureFormat).Width);
        }

        /*****************************************************************************
            MakeFont:
            A font of a face, pixel size and style; the generic sans-serif face when the face
            cannot be had in that style.
        ******************************************************************************/
        static Font MakeFont(string face, float size, FontStyle style)
        {
            try
            {
                // Font throws ArgumentException for a family not installed or lacking the style.
                // An exception from the last try reaches the caller.
                return new Font(face, size, style, GraphicsUnit.Pixel);
            }
            catch (ArgumentException)
            {
            }

            try
            {
                return new Font(FontFamily.GenericSansSerif, size, style, GraphicsUnit.Pixel);
            }
            catch (ArgumentException)
            {
                return new Font(FontFamily.GenericSansSerif, size, FontStyle.Regular, GraphicsUnit.Pixel);
            }
        }

        /*****************************************************************************
            SetCurLangFont2:
            The font id of a font like a given one for another language; a language read right to
            left makes it a right-to-left font (e.TerFont[].rtl), which the text output lays out so.
        ******************************************************************************/
        internal int SetCurLangFont2(int font, int lang)
        {
            tc.StrFont f;
            int NewFont;

            if (font < 0 || font >= e.TotalFonts || !e.TerFont[font].InUse || True(e.TerFont[font].style & tc.WF_PICT_OBJ))
                return font;

            f = e.TerFont[font];
            if (f.lang == lang)
                return font;

            // Aux1Id and the spacing are passed as 0, which GetNewFont ignores anyway.
            NewFont = GetNewFont(e.TerGr, font, f.TypeFace, f.TwipsSize, f.style, f.TextColor, f.TextBkColor, f.UlineColor,
                f.FieldId, f.AuxId, 0, f.CharStyId, f.ParaStyId, f.expand, f.TempStyle, lang, f.FieldCode, f.offset, 0, 0,
                f.TextAngle);
            if (NewFont != font)
                e.TerFont[NewFont].rtl = e.PrtFont[NewFont].rtl = IsRtlLang(lang);
            return NewFont;
        }

        /*****************************************************************************
            IsRtlLang:
            True when a language (a Windows language id) reads right to left.
        ******************************************************************************/
        internal bool IsRtlLang(int lang)
        {
            // The low ten bits are the primary language: 0x040D & 0x3FF = 0x0D.
            int primary = lang & 0x3FF;
            return primary == 0x01 || primary == 0x0D || primary == 0x20 || primary == 0x29
                || primary == 0x5A || primary == 0x63 || primary == 0x65 || primary == 0x80 || primary == 0x8C;
        }

        /*****************************************************************************
            HiddenText:
            True when a font (or picture) is hidden text (STYLE_HIDDEN) that is not shown: hidden
            text shows only while the paragraph marks do (e.ShowParaMark).
        ******************************************************************************/
        internal bool HiddenText(int font)
        {
            // While paragraph marks show, all hidden text shows, and ids outside the table are
            // never hidden.
            if (font < 0 || font >= e.TotalFonts || e.ShowParaMark)
                return false;
            return True(e.TerFont[font].style & tc.STYLE_HIDDEN);
        }

        /*****************************************************************************
            IsDefLangRtl:
            True when the document's default language reads right to left (Arabic, Hebrew, Urdu, Farsi ...).
        ******************************************************************************/
        internal bool IsDefLangRtl()
        {
            return IsRtlLang(e.DefLang);
        }
    }
}
