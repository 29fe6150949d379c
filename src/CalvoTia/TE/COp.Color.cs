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
            The background colour of the page (the page colour or the window's default).
        ******************************************************************************/
        internal Color PageColor()
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            ReverseColor:
            The colour that shows on a given background (inverted for hilighted text).
        ******************************************************************************/
        internal Color ReverseColor(Color color)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            XOrColor:
            The colour that results from combining two colours by exclusive or.
        ******************************************************************************/
        internal Color XOrColor(Color color1, Color color2)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            GetNewColor:
            The font id of a font like a given one but with another text colour.
        ******************************************************************************/
        internal int GetNewColor(ushort font, int colorref, int BkColorref, string FieldCode, int line, int flags)
        {
            throw new NotImplementedException("#5");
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
