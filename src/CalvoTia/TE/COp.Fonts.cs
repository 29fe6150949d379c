using System;
using System.Drawing;

namespace CalvoTia.TE
{
    /// The font table: fonts of the screen and the printer, character sets.
    internal partial class COp
    {
        /*****************************************************************************
            GetNewFont:
            The font id of a font with these attributes: an existing entry or a new one.
        ******************************************************************************/
        internal int GetNewFont(Graphics gr, int font, string TypeFace, int TwipsSize, int style, Color TextColor, Color TextBkColor, Color UlineColor, int FieldId, int AuxId, int Aux1Id, int CharStyId, int ParaStyId, int expand, int TempStyle, int lang, string FieldCode, int offset, int SpaceBefore, int SpaceAfter, int TextAngle)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            CreateOneFont:
            Create the screen and printer fonts of a font-table entry and their metrics.
        ******************************************************************************/
        internal bool CreateOneFont(Graphics gr, int font, bool screen)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            RecreateFonts:
            Create the fonts of every font-table entry again.
        ******************************************************************************/
        internal bool RecreateFonts(Graphics gr)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            ExpandFontTable:
            Grow the font tables (TerFont, PrtFont) to a number of entries.
        ******************************************************************************/
        internal bool ExpandFontTable(int NewMax)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            InitTerObject:
            Reset a font-table entry.
        ******************************************************************************/
        internal bool InitTerObject(int font)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            GetCharSet:
            The character set of an installed font; 'valid' tells whether the font is there.
        ******************************************************************************/
        internal int GetCharSet(Graphics gr, string TypeFace, ref bool valid)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            IsMbcsCharSet:
            The code page of a character set; true for multi-byte sets.
        ******************************************************************************/
        internal bool IsMbcsCharSet(int CharSet, out int CodePage)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            MultiByteToWideChar:
            Decode bytes in a code page; the number of characters.
        ******************************************************************************/
        internal int MultiByteToWideChar(int CodePage, byte[] bytes, out string text)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            IsSameFieldCode:
            True when two field codes are the same.
        ******************************************************************************/
        internal bool IsSameFieldCode(string code1, string code2)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            SetCurLangFont2:
            The font id of a font like a given one for another language.
        ******************************************************************************/
        internal int SetCurLangFont2(int font, int lang)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            HiddenText:
            True when a font is hidden text that is not shown.
        ******************************************************************************/
        internal bool HiddenText(int font)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            IsDefLangRtl:
            True when the document's default language reads right to left (Arabic, Hebrew, Urdu, Farsi ...).
        ******************************************************************************/
        internal bool IsDefLangRtl()
        {
            int primary = e.DefLang & 0x3FF;
            return primary == 0x01 || primary == 0x0D || primary == 0x20 || primary == 0x29
                || primary == 0x5A || primary == 0x63 || primary == 0x65 || primary == 0x80 || primary == 0x8C;
        }
    }
}
