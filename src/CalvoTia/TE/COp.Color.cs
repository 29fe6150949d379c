using System;
using System.Drawing;

namespace CalvoTia.TE
{
    /// Colours: Color from and to colorref ints, comparisons and the painter's colour rules.
    internal partial class COp
    {
        //---------------------------------------------------------------------------
        // Conversions and comparison
        //---------------------------------------------------------------------------

        /*****************************************************************************
            ToColor:
            A colour from its red, green and blue parts (each kept in 0..255).
        ******************************************************************************/
        internal Color ToColor(int red, int green, int blue)
        {
            return Color.FromArgb(Math.Max(0, Math.Min(255, red)), Math.Max(0, Math.Min(255, green)), Math.Max(0, Math.Min(255, blue)));
        }

        /*****************************************************************************
            ToColor:
            A colour from a colorref int (0x00BBGGRR, as RTF shape properties give it).
        ******************************************************************************/
        internal Color ToColor(int colorref)
        {
            return ToColor(colorref & 0xFF, (colorref >> 8) & 0xFF, (colorref >> 16) & 0xFF);
        }

        /*****************************************************************************
            ToColorRef:
            The colorref int (0x00BBGGRR) of a colour.
        ******************************************************************************/
        internal int ToColorRef(Color color)
        {
            return color.R | (color.G << 8) | (color.B << 16);
        }

        /*****************************************************************************
            IsSameColor:
            True when two colours have the same ARGB value (named or not).
        ******************************************************************************/
        internal bool IsSameColor(Color color1, Color color2)
        {
            return color1.ToArgb() == color2.ToArgb();
        }

        //---------------------------------------------------------------------------
        // Colours of the painter
        //---------------------------------------------------------------------------

        /*****************************************************************************
            PageColor:
            The background colour of the page: the document's page colour (e.PageBkColor), or the
            window's default background (e.TextDefBkColor) while the page colour is white.
        ******************************************************************************/
        internal Color PageColor()
        {
            Color color = e.PageBkColor;

            if (color.A == 0 || IsSameColor(color, tc.CLR_WHITE) || IsSameColor(color, tc.CLR_AUTO))
                color = e.TextDefBkColor;
            if (color.A == 0 || IsSameColor(color, tc.CLR_AUTO))
                color = tc.CLR_WHITE;
            return Color.FromArgb(color.ToArgb());
        }

        /*****************************************************************************
            ReverseColor:
            The colour that shows on a given one: its inverse (black for white, white for black: the
            colours of hilighted text); black or white, whichever differs more, when the inverse is
            too close to the colour (middle greys).
        ******************************************************************************/
        internal Color ReverseColor(Color color)
        {
            int r = 255 - color.R, g = 255 - color.G, b = 255 - color.B;

            if (Math.Abs(r - color.R) + Math.Abs(g - color.G) + Math.Abs(b - color.B) < 192)
            {
                if (color.R * 299 + color.G * 587 + color.B * 114 >= 128000)
                    return tc.CLR_BLACK;
                return tc.CLR_WHITE;
            }
            return Color.FromArgb(r, g, b);
        }

        /*****************************************************************************
            XOrColor:
            The colour that results from combining two colours by exclusive or of their red, green
            and blue parts.
        ******************************************************************************/
        internal Color XOrColor(Color color1, Color color2)
        {
            return Color.FromArgb(color1.R ^ color2.R, color1.G ^ color2.G, color1.B ^ color2.B);
        }

        /*****************************************************************************
            GetNewColor:
            The font id of a font like a given one but with another text colour (a colorref); a back
            colour other than 0 (black: never a text background here) and a field code other than ""
            replace the font's too. line and flags are not needed to find the font.
        ******************************************************************************/
        internal int GetNewColor(ushort font, int colorref, int BkColorref, string FieldCode, int line, int flags)
        {
            tc.StrFont f;

            if (font >= e.TotalFonts || !e.TerFont[font].InUse || True(e.TerFont[font].style & tc.WF_PICT_OBJ))
                return font;

            f = e.TerFont[font];
            return GetNewFont(e.TerGr, font, f.TypeFace, f.TwipsSize, f.style, ToColor(colorref),
                (BkColorref != 0) ? ToColor(BkColorref) : f.TextBkColor, f.UlineColor, f.FieldId, f.AuxId, 0,
                f.CharStyId, f.ParaStyId, f.expand, f.TempStyle, f.lang,
                string.IsNullOrEmpty(FieldCode) ? f.FieldCode : FieldCode, f.offset, 0, 0, f.TextAngle);
        }

        /*****************************************************************************
            GetShadedColor:
            The colour of a pattern colour laid over a background at a shading (0..10000 = 0..100 % of the
            pattern colour); automatic colours count as black pattern and white background.
        ******************************************************************************/
        internal Color GetShadedColor(Color fore, Color back, int shading)
        {
            if (IsSameColor(fore, tc.CLR_AUTO))
                fore = tc.CLR_BLACK;
            if (IsSameColor(back, tc.CLR_AUTO))
                back = tc.CLR_WHITE;
            if (shading < 0)
                shading = 0;
            if (shading > 10000)
                shading = 10000;

            return ToColor(back.R + (fore.R - back.R) * shading / 10000,
                back.G + (fore.G - back.G) * shading / 10000,
                back.B + (fore.B - back.B) * shading / 10000);
        }
    }
}
