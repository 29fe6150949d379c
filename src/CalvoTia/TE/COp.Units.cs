using System;

namespace CalvoTia.TE
{
    /// Unit conversions: twips (1/1440 inch), points, inches, mm, EMU, screen pixels
    /// (e.ScrResX/Y, zoomed), unzoomed screen pixels and layout units (e.UnitResX/Y).
    internal partial class COp
    {
        //---------------------------------------------------------------------------
        // Twips to pixels and units
        //---------------------------------------------------------------------------

        /*****************************************************************************
            TwipsToScrX:
            Twips to screen pixels across (zoomed).
        ******************************************************************************/
        internal int TwipsToScrX(int twips)
        {
            return MulDiv(twips, e.ScrResX, 1440);
        }

        /*****************************************************************************
            TwipsToScrY:
            Twips to screen pixels down (zoomed).
        ******************************************************************************/
        internal int TwipsToScrY(int twips)
        {
            return MulDiv(twips, e.ScrResY, 1440);
        }

        /*****************************************************************************
            TwipsToOrigScrX:
            Twips to screen pixels across at 100% zoom.
        ******************************************************************************/
        internal int TwipsToOrigScrX(int twips)
        {
            int resX = (e.ZoomPercent > 0) ? MulDiv(e.ScrResX, 100, e.ZoomPercent) : e.ScrResX;
            return MulDiv(twips, resX, 1440);
        }

        /*****************************************************************************
            TwipsToOrigScrY:
            Twips to screen pixels down at 100% zoom.
        ******************************************************************************/
        internal int TwipsToOrigScrY(int twips)
        {
            return MulDiv(twips, e.OrigScrResY, 1440);
        }

        /*****************************************************************************
            TwipsToUnitX:
            Twips to layout units across.
        ******************************************************************************/
        internal int TwipsToUnitX(int twips)
        {
            return MulDiv(twips, e.UnitResX, 1440);
        }

        /*****************************************************************************
            TwipsToUnitY:
            Twips to layout units down.
        ******************************************************************************/
        internal int TwipsToUnitY(int twips)
        {
            return MulDiv(twips, e.UnitResY, 1440);
        }

        //---------------------------------------------------------------------------
        // Pixels and units to each other and to twips
        //---------------------------------------------------------------------------

        /*****************************************************************************
            ScrToUnitX:
            Screen pixels to layout units across.
        ******************************************************************************/
        internal int ScrToUnitX(int pixels)
        {
            return MulDiv(pixels, e.UnitResX, e.ScrResX);
        }

        /*****************************************************************************
            ScrToUnitY:
            Screen pixels to layout units down.
        ******************************************************************************/
        internal int ScrToUnitY(int pixels)
        {
            return MulDiv(pixels, e.UnitResY, e.ScrResY);
        }

        /*****************************************************************************
            UnitToScrX:
            Layout units to screen pixels across.
        ******************************************************************************/
        internal int UnitToScrX(int units)
        {
            return MulDiv(units, e.ScrResX, e.UnitResX);
        }

        /*****************************************************************************
            UnitToScrY:
            Layout units to screen pixels down.
        ******************************************************************************/
        internal int UnitToScrY(int units)
        {
            return MulDiv(units, e.ScrResY, e.UnitResY);
        }

        /*****************************************************************************
            UnitToTwipsX:
            Layout units to twips across.
        ******************************************************************************/
        internal int UnitToTwipsX(int units)
        {
            return MulDiv(units, 1440, e.UnitResX);
        }

        /*****************************************************************************
            ScrToTwipsX:
            Screen pixels to twips across.
        ******************************************************************************/
        internal int ScrToTwipsX(int pixels)
        {
            return MulDiv(pixels, 1440, e.ScrResX);
        }

        //---------------------------------------------------------------------------
        // Points, inches, mm, EMU
        //---------------------------------------------------------------------------

        /*****************************************************************************
            PointsToScrX:
            Points (1/72 inch) to screen pixels across.
        ******************************************************************************/
        internal int PointsToScrX(int points)
        {
            return MulDiv(points, e.ScrResX, 72);
        }

        /*****************************************************************************
            PointsToUnitX:
            Points (1/72 inch) to layout units across.
        ******************************************************************************/
        internal int PointsToUnitX(int points)
        {
            return MulDiv(points, e.UnitResX, 72);
        }

        /*****************************************************************************
            InchesToTwips:
            Inches to twips, rounded to whole twips.
        ******************************************************************************/
        internal float InchesToTwips(float inches)
        {
            return (float)Math.Round(inches * 1440.0);
        }

        /*****************************************************************************
            InchesToMm:
            Inches to millimetres.
        ******************************************************************************/
        internal float InchesToMm(float inches)
        {
            return inches * 25.4f;
        }

        /*****************************************************************************
            EmuToTwips:
            English metric units (914400 an inch) to twips, rounded.
        ******************************************************************************/
        internal int EmuToTwips(int emu)
        {
            return MulDiv(emu, 1, 635);
        }
    }
}
