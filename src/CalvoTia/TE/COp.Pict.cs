using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalvoTia.TE
{
    /// Pictures, objects and controls.
    internal partial class COp
    {
        /*****************************************************************************
            FindOpenSlot:
            A free slot in the font table for a picture or object; -1 when none.
        ******************************************************************************/
        internal int FindOpenSlot()
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            DeleteTerObject:
            Free a picture or object slot.
        ******************************************************************************/
        internal bool DeleteTerObject(int pict)
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            SetPictSize:
            Set the display size of a picture (in screen units when ScrUnits, else twips; 0, 0 restores it).
        ******************************************************************************/
        internal bool SetPictSize(int pict, int height, int width, bool ScrUnits)
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            SetPictSize:
            Set the display size of a picture in screen units (SetPictSize with ScrUnits true).
        ******************************************************************************/
        internal bool SetPictSize(int pict, int height, int width)
        {
            return SetPictSize(pict, height, width, true);
        }

        /*****************************************************************************
            XlateSizeForPrt:
            Derive a picture's printer size from its display size.
        ******************************************************************************/
        internal bool XlateSizeForPrt(int pict)
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            RealizeControl:
            Make the WinForms control of a form field or control object.
        ******************************************************************************/
        internal bool RealizeControl(int pict, Control parent)
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            HideControl:
            Hide the control of an object (-1: all); true when it was visible.
        ******************************************************************************/
        internal bool HideControl(int pict)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            IsControl:
            True when a font-table slot holds a control.
        ******************************************************************************/
        internal bool IsControl(int pict)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            DisposeBkPictBM:
            Drop the bitmap of the background picture.
        ******************************************************************************/
        internal bool DisposeBkPictBM()
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            SetAnimTimer:
            Arm the timer of an animated picture's next frame.
        ******************************************************************************/
        internal bool SetAnimTimer(int pict)
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            OurPointToClient:
            A point of the document as a point of the control's client area.
        ******************************************************************************/
        internal Point OurPointToClient(Point pt)
        {
            RECT win = e.TerWinRect;
            return new Point(pt.X - e.TerWinOrgX + win.left, pt.Y - e.TerWinOrgY + win.top);
        }
    }
}
