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
            A free slot in the font table for a picture or object (from 1), reset to an empty entry
            that the caller fills and marks in use; the table grows when full. -1 when none.
        ******************************************************************************/
        internal int FindOpenSlot()
        {
            // Slot 0 is never handed out: the search starts at 1, and slot 0 is the default font
            // that RealizeControl reads its size from.
            int pict;

            for (pict = 1; pict < e.TotalFonts; pict++)
            {
                if (!e.TerFont[pict].InUse)
                    break;
            }

            // The loop ran to the end without a free slot, so the new slot is the one just past
            // the table's used part.
            if (pict == e.TotalFonts)
            {
                if (e.TotalFonts >= e.MaxFonts)
                    ExpandFontTable(e.MaxFonts + e.MaxFonts / 3 + 1);
                // This is checked again after the growth, because the table may not have grown,
                // and TotalFonts never passes MAX_FONTS.
                if (e.TotalFonts >= e.MaxFonts || e.TotalFonts >= MAX_FONTS)
                    return -1;
                e.TotalFonts++;
            }

            if (!InitTerObject(pict))
                return -1;

            return pict;
        }

        /*****************************************************************************
            DeleteTerObject:
            Free a picture or object slot: its control goes (and its screen entries), its metafile
            handle is released, its image is disposed unless another slot shows it.
        ******************************************************************************/
        internal bool DeleteTerObject(int pict)
        {
            tc.StrFont f;
            int i;

            if (pict <= 0 || pict >= e.TotalFonts)
                return false;

            f = e.TerFont[pict];
            if (f.ctl != null)
            {
                // Screen entries that name the control are dropped first, so none is left pointing
                // at a disposed control.
                for (i = 0; i < e.TotalScrCtls; i++)
                {
                    if (e.ScrCtl[i].InUse && e.ScrCtl[i].ctl == f.ctl)
                        e.ScrCtl[i].InUse = false;
                }
                // The control is taken out of its parent before it is disposed.
                f.ctl.Parent = null;
                f.ctl.Dispose();
                f.ctl = null;
            }

            if (f.hMeta != IntPtr.Zero)
            {
                Win32.FreeHandle(f.hMeta);
                f.hMeta = IntPtr.Zero;
            }

            if (f.image != null)
            {
                // Slots may share one image, so it is disposed only when no other slot in use
                // still shows it.
                for (i = 1; i < e.TotalFonts; i++)
                {
                    if (i != pict && e.TerFont[i].InUse && e.TerFont[i].image == f.image)
                        break;
                }
                // If the loop ran to the end, no other slot holds the image.
                if (i == e.TotalFonts)
                    f.image.Dispose();
                f.image = null;
            }

            f.InUse = false;
            // The printer entry only refers to the screen entry's image (XlateSizeForPrt copies
            // the reference), so it is cleared and not disposed.
            e.PrtFont[pict].InUse = false;
            e.PrtFont[pict].image = null;
            if (e.CurObject == pict)
                e.CurObject = -1;
            return true;
        }

        /*****************************************************************************
            SetPictSize:
            Set the size a picture takes on the screen: its height (height, BaseHeight: it stands on
            the baseline) and its width (CharWidth[24]), in pixels. With ScrUnits the size is given
            in screen pixels and the picture's size in twips (PictWidth/PictHeight) stays: the
            painter sizes a framed picture for drawing and then sets 0, 0 again, so that it takes
            no room in its line. Without ScrUnits the size is given in twips and becomes the
            picture's size as well.
        ******************************************************************************/
        internal bool SetPictSize(int pict, int height, int width, bool ScrUnits)
        {
            tc.StrFont f;

            if (pict < 0 || pict >= e.TotalFonts)
                return false;

            f = e.TerFont[pict];
            // A size in twips also becomes the picture's size, and is then turned into pixels for
            // the display size below.
            if (!ScrUnits)
            {
                f.PictHeight = height;
                f.PictWidth = width;
                height = TwipsToScrY(height);
                width = TwipsToScrX(width);
            }

            // CharWidth is indexed by character code, and a picture keeps its width at index 24,
            // so the array needs 256 entries.
            if (f.CharWidth == null || f.CharWidth.Length < 256)
                f.CharWidth = new int[256];
            f.height = Math.Max(0, height);
            // The whole height stands above the baseline, so the picture has no descent.
            f.BaseHeight = f.height;
            f.BaseHeightAdj = 0;
            f.CharWidth[24] = Math.Max(0, width);
            return true;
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
            Derive a picture's printer entry (e.PrtFont) from its screen entry: the same picture,
            its size in layout units (e.UnitResX/Y; the same pixels at 100 % zoom).
        ******************************************************************************/
        internal bool XlateSizeForPrt(int pict)
        {
            tc.StrFont f, p;

            if (pict < 0 || pict >= e.TotalFonts)
                return false;

            f = e.TerFont[pict];
            if (e.PrtFont[pict] == null)
                e.PrtFont[pict] = new tc.StrFont();
            p = e.PrtFont[pict];

            p.InUse = f.InUse;
            p.style = f.style;
            p.PictType = f.PictType;
            p.ImageType = f.ImageType;
            p.ObjectType = f.ObjectType;
            p.FrameType = f.FrameType;
            p.ParaFID = f.ParaFID;
            p.PictWidth = f.PictWidth;
            p.PictHeight = f.PictHeight;
            // The image is shared by reference and not copied. The printer entry does not own it.
            p.image = f.image;
            if (p.CharWidth == null || p.CharWidth.Length < 256)
                p.CharWidth = new int[256];
            // This scales screen pixels to layout units. For example, 50 pixels with UnitResY 1440
            // and ScrResY 96 give 750.
            p.height = MulDiv(f.height, e.UnitResY, e.ScrResY);
            p.BaseHeight = MulDiv(f.BaseHeight, e.UnitResY, e.ScrResY);
            p.BaseHeightAdj = 0;
            p.CharWidth[24] = MulDiv(f.CharWidth[24], e.UnitResX, e.ScrResX);
            return true;
        }

        /*****************************************************************************
            RealizeControl:
            Make the WinForms control of a form field or control object from its form (ClsForm):
            a CheckBox (checked when InitNum is not 0), a ComboBox or a TextBox (InitText, MaxLen),
            by CtlClass (a form field without one: by its field id, 3 check box, 4 drop-down).
            The control is parented to 'parent' (null: the editor) and stays hidden until the
            painter places and shows it; the picture takes the control's size (a check box at
            least the default font's size).
        ******************************************************************************/
        internal bool RealizeControl(int pict, Control parent)
        {
            tc.StrFont f;
            tc.ClsForm form;
            Control ctl;
            string CtlClass;
            int size;

            dm("RealizeControl");

            if (pict <= 0 || pict >= e.TotalFonts || e.TerFont[pict].form == null)
                return false;

            f = e.TerFont[pict];
            form = f.form;
            CtlClass = form.CtlClass ?? "";
            // This applies to a form field (PictType 6) without a class. Field id 3 makes a check
            // box, 4 makes a drop-down, and any other id makes a text box.
            if (CtlClass.Length == 0 && f.PictType == 6)
                CtlClass = (f.FieldId == 3) ? "CheckBox" : ((f.FieldId == 4) ? "ComboBox" : "TextBox");

            if (strcmpi(CtlClass, "CheckBox") == 0)
            {
                CheckBox box = new CheckBox();
                box.Checked = form.InitNum != 0;
                box.Text = "";
                ctl = box;
                // The box is at least as high as the default font, and at least as wide as it is
                // high, so it stays square.
                size = e.TerFont[0].TwipsSize;      // at least the size of the default font
                if (f.PictHeight < size)
                    f.PictHeight = size;
                if (f.PictWidth < f.PictHeight)
                    f.PictWidth = f.PictHeight;
            }
            else if (strcmpi(CtlClass, "ComboBox") == 0)
            {
                ComboBox combo = new ComboBox();
                combo.Text = form.InitText ?? "";
                ctl = combo;
            }
            else
            {
                TextBox box = new TextBox();
                box.Text = form.InitText ?? "";
                // When MaxLen is 0 or less, the TextBox keeps its own default limit.
                if (form.MaxLen > 0)
                    box.MaxLength = form.MaxLen;
                ctl = box;
            }

            ctl.Name = form.name ?? "";
            ctl.Tag = pict;
            ctl.TabStop = false;
            ctl.Visible = false;
            // A font is taken only from a slot above 0 that has one; otherwise the control keeps
            // its default font.
            if (form.FontId > 0 && form.FontId < e.TotalFonts && e.TerFont[form.FontId].font != null)
                ctl.Font = e.TerFont[form.FontId].font;
            // Only a fully opaque colour other than the automatic colour is set. A WinForms
            // control that does not support transparency throws on a BackColor with alpha below
            // 255.
            if (form.TextBkColor.A == 255 && !IsSameColor(form.TextBkColor, tc.CLR_AUTO))
                ctl.BackColor = form.TextBkColor;

            // A control being replaced is hidden first, which also drops its screen entries, and
            // then it is disposed.
            if (f.ctl != null)
            {
                HideControl(pict);
                f.ctl.Parent = null;
                f.ctl.Dispose();
            }
            f.ctl = ctl;
            ctl.Parent = (parent != null) ? parent : e;

            // The picture's twips size is turned into screen pixels. With ScrUnits true, PictWidth
            // and PictHeight stay as they are.
            SetPictSize(pict, TwipsToScrY(f.PictHeight), TwipsToScrX(f.PictWidth), true);
            // After SetPictSize, CharWidth[24] and height hold the pixel size the control takes.
            ctl.Size = new Size(f.CharWidth[24], f.height);
            return true;
        }

        /*****************************************************************************
            ImportRtfObject:
            Attach an embedded, linked or control object read from RTF (\object) to the picture
            that shows its result (obj.pict, read from \result); nothing when it has none.
        ******************************************************************************/
        internal bool ImportRtfObject(tc.StrRtfObject obj)
        {
            int pict = obj.pict;

            // An object without a result picture is not an error, so this still returns true.
            if (pict <= 0 || pict >= e.TotalFonts || !e.TerFont[pict].InUse || False(e.TerFont[pict].style & tc.WF_PICT_OBJ))
                return true;

            e.TerFont[pict].ObjectType = obj.ObjectType;
            e.TerFont[pict].ObjData = obj.data;
            // The printer entry's ObjectType is kept in step with the screen entry's.
            e.PrtFont[pict].ObjectType = obj.ObjectType;
            return true;
        }

        /*****************************************************************************
            HideControl:
            Hide the control of an object (-1: of every object) and forget its screen entries
            (e.ScrCtl); true when one was visible.
        ******************************************************************************/
        internal bool HideControl(int pict)
        {
            int first = 1, last = e.TotalFonts - 1, i, j;
            bool hid = false;
            Control ctl;

            // Any negative pict leaves the whole range from slot 1. Any other value narrows the
            // range to that one slot, and IsControl then skips slot 0 and slots out of range.
            if (pict >= 0)
                first = last = pict;

            for (i = first; i <= last; i++)
            {
                if (!IsControl(i))
                    continue;
                ctl = e.TerFont[i].ctl;
                if (ctl.Visible)
                {
                    ctl.Visible = false;
                    hid = true;
                }
                // Screen entries are dropped even when the control was hidden already.
                for (j = 0; j < e.TotalScrCtls; j++)
                {
                    if (e.ScrCtl[j] != null && e.ScrCtl[j].InUse && e.ScrCtl[j].ctl == ctl)
                        e.ScrCtl[j].InUse = false;
                }
            }
            // This is true only when some control actually went from visible to hidden.
            return hid;
        }

        /*****************************************************************************
            IsControl:
            True when a font-table slot holds an object shown by a control.
        ******************************************************************************/
        internal bool IsControl(int pict)
        {
            return pict > 0 && pict < e.TotalFonts && e.TerFont[pict].InUse
                && True(e.TerFont[pict].style & tc.WF_PICT_OBJ) && e.TerFont[pict].ctl != null;
        }

        /*****************************************************************************
            DisposeBkPictBM:
            Drop the bitmap of the background picture (e.BkPictBM, its Graphics and handles); the
            painter makes it again from the picture when it next paints the background.
        ******************************************************************************/
        internal bool DisposeBkPictBM()
        {
            // The DC goes before the bitmap that may be selected into it, and the Graphics goes
            // before its Bitmap.
            if (e.hBkPictDC != IntPtr.Zero)
                Win32.DeleteDC(e.hBkPictDC);
            e.hBkPictDC = IntPtr.Zero;
            if (e.BkPictGr != null)
            {
                e.BkPictGr.Dispose();
                e.BkPictGr = null;
            }

            if (e.hBkPictBM != IntPtr.Zero)
                Win32.DeleteObject(e.hBkPictBM);
            // The previous bitmap handle is forgotten here, not deleted.
            e.hBkPictBM = e.hPrevBkPictBM = IntPtr.Zero;

            if (e.BkPictBM != null)
            {
                e.BkPictBM.Dispose();
                e.BkPictBM = null;
            }
            return true;
        }

        /*****************************************************************************
            SetAnimTimer:
            Arm the timer of an animated picture's next frame (TIMER_ANIM + pict, which
            DrawAnimPict serves). The picture in the text plays the sequence: its anim
            holds the frame shown now (CurAnim, 0: the picture itself), the frame to
            show next (NextAnim) and the running timer; each frame of the sequence is a
            picture slot whose own anim names the frame after it and its display time
            (delay, milliseconds; the text picture's delay and successor for itself;
            the sequence loops over the frame slots, not back to the text picture).
        ******************************************************************************/
        internal bool SetAnimTimer(int pict)
        {
            tc.StrAnim anim, frame;
            int cur;

            if (pict <= 0 || pict >= e.TotalFonts || (anim = e.TerFont[pict].anim) == null)
                return false;
            // A timer that is already armed is not armed twice. Printing or a window without a
            // handle is not an error.
            if (anim.TimerId != 0 || e.InPrinting || !e.IsHandleCreated)
                return true;                        // armed already, or not on the screen

            // the frame shown now gives its successor and how long it stays
            cur = (anim.CurAnim > 0 && anim.CurAnim < e.TotalFonts) ? anim.CurAnim : pict;
            // The text picture's own anim serves as its frame.
            frame = (cur == pict) ? anim : e.TerFont[cur].anim;
            // A frame without a successor in range stops the sequence and no timer is armed.
            if (frame == null || frame.NextAnim <= 0 || frame.NextAnim >= e.TotalFonts)
                return false;
            anim.NextAnim = frame.NextAnim;

            // The timer id is unique per slot. The delay has a floor of 10 milliseconds, so a
            // delay of 0 gives 10. A return of 0 means the timer was not set.
            if (SetTimer(e.hTerWnd, TIMER_ANIM + pict, Math.Max(frame.delay, 10)) == 0)
                return false;
            // A non-zero TimerId marks the timer as armed, and the check above then keeps it from
            // being armed again.
            anim.TimerId = TIMER_ANIM + pict;
            return true;
        }

        /*****************************************************************************
            OurPointToClient:
            A point of the document as a point of the control's client area.
        ******************************************************************************/
        internal Point OurPointToClient(Point pt)
        {
            // This shifts by the window origin and adds the client rectangle's corner. For
            // example, pt.X 250 with TerWinOrgX 200 and left 10 gives 60.
            RECT win = e.TerWinRect;
            return new Point(pt.X - e.TerWinOrgX + win.left, pt.Y - e.TerWinOrgY + win.top);
        }
    }
}
