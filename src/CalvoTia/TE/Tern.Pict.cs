using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace CalvoTia.TE
{
    /// The control's picture calls: linked pictures, picture files and picture sizes.
    public partial class Tern
    {
        /*****************************************************************************
            TerPictLinkName:
            Get (get true) or set the name of the file a picture is linked to; setting an empty
            name makes the picture embedded. False when pict is not a picture.
        ******************************************************************************/
        internal bool TerPictLinkName(int pict, bool get, ref string LinkName)
        {
            // Slot 0 is the default font and slots at or past TotalFonts are not handed out. A
            // slot counts as a picture only when it is in use and carries WF_PICT_OBJ.
            if (pict <= 0 || pict >= TotalFonts || !TerFont[pict].InUse || (TerFont[pict].style & tc.WF_PICT_OBJ) == 0)
                return false;

            if (get)
                LinkName = TerFont[pict].LinkFile ?? "";
            else
                TerFont[pict].LinkFile = string.IsNullOrEmpty(LinkName) ? null : LinkName;

            return true;
        }

        /*****************************************************************************
            TerInsertPictureFile:
            Load a picture file (bitmap, PNG, JPEG, GIF, WMF, EMF ...) into a new picture slot
            as TerPastePicture makes one, with the file's bits; embed false links the picture
            to the file. insert also puts the picture at the cursor (the RTF reader passes false
            and places it itself). The slot, or 0 or less when the file cannot be read as a
            picture.
        ******************************************************************************/
        internal int TerInsertPictureFile(string FileName, bool embed, int align, bool insert)
        {
            byte[] data;
            Image image;
            int pict;

            draw.dm("TerInsertPictureFile");

            try
            {
                // The file's bytes are kept as well as the decoded image, so PictData can hold
                // them below.
                data = File.ReadAllBytes(FileName);
                // The MemoryStream is left open because a GDI+ image made from a stream reads from
                // it for as long as the image lives.
                image = Image.FromStream(new MemoryStream(data));
            }
            catch (Exception)
            {
                // Any failure to read or decode the file gives -1, so callers test for 0 or less.
                return -1;
            }

            // Embedding passes no name, so LinkFile stays null. The picture is placed below only
            // when insert is true.
            if ((pict = TerPastePicture(embed ? null : FileName, image, 0, 0, false)) <= 0)
            {
                image.Dispose();
                return -1;
            }

            // TerPastePicture stores no bytes; the slot gets them only here.
            TerFont[pict].PictData = data;
            TerFont[pict].PictAlign = align;
            // Only a GIF with more than one time frame plays as a sequence. A single-frame GIF
            // stays a plain picture.
            if (image.RawFormat.Equals(ImageFormat.Gif) && image.GetFrameCount(FrameDimension.Time) > 1)
                MakeAnimSeq(pict, image);

            if (insert)
                InsertPictChar(pict);

            return pict;
        }

        /*****************************************************************************
            MakeAnimSeq:
            An animated picture (a GIF with several frames) plays as a sequence: each frame
            becomes a picture slot of the picture's size, with its display time, linked to the
            next frame in a loop; the picture in the text shows the first frame and names the
            second (SetAnimTimer, DrawAnimPict).
        ******************************************************************************/
        internal bool MakeAnimSeq(int pict, Image image)
        {
            // first and prev at 0 mean no frame slot yet. 0 can mark "none" because FindOpenSlot
            // never returns 0 for a usable slot.
            int count = image.GetFrameCount(FrameDimension.Time), i, slot, first = 0, prev = 0;
            byte[] delays;

            for (i = 0; i < count; i++)
            {
                if ((slot = draw.FindOpenSlot()) <= 0)
                    return false;
                // The frame must be made active first, because both the delay read and new Bitmap
                // act on the active frame.
                image.SelectActiveFrame(FrameDimension.Time, i);
                delays = image.GetPropertyItem(0x5100).Value;      // PropertyTagFrameDelay, 1/100 s: every frame's, or the active one's
                // Each frame starts as a copy of the picture's slot, so it keeps the picture's
                // size and style.
                TerFont[slot] = TerFont[pict].Copy();
                TerFont[slot].image = new Bitmap(image);
                TerFont[slot].PictData = null;
                TerFont[slot].anim = new tc.StrAnim();
                // Delays are in 1/100 s, so multiplying by 10 gives milliseconds: 5 becomes 50.
                // With 4 bytes per frame (3 frames, 12 bytes), frame 2 reads offset 8. A shorter
                // value gives every frame the first delay.
                TerFont[slot].anim.delay = 10 * BitConverter.ToInt32(delays, delays.Length >= 4 * count ? 4 * i : 0);
                if (prev > 0)
                    TerFont[prev].anim.NextAnim = slot;
                else
                    first = slot;
                prev = slot;
            }
            // The last frame points back to the first, so the sequence repeats. A single frame
            // would point to itself.
            TerFont[prev].anim.NextAnim = first;

            image.Dispose();        // each frame has its own copy
            // Screen and printer both show the first frame, sharing that bitmap object with the
            // first frame's slot.
            TerFont[pict].image = PrtFont[pict].image = TerFont[first].image;
            TerFont[pict].anim = new tc.StrAnim();
            TerFont[pict].anim.delay = TerFont[first].anim.delay;
            // The picture already shows frame one, so its next is frame two. With frames a, b, c
            // the picture shows a and names b, and c leads back to a.
            TerFont[pict].anim.NextAnim = TerFont[first].anim.NextAnim;
            return true;
        }

        /*****************************************************************************
            InsertPictChar:
            Put a picture at the cursor (one character whose font is the picture's slot), wrap
            its paragraph again and repaint.
        ******************************************************************************/
        internal bool InsertPictChar(int pict)
        {
            int line, col, len, i;
            ushort[] fmt, ctid;
            char[] txt;

            // The cursor is clamped into the text, line to 0..TotalLines-1 and col to 0..len, so
            // an out-of-range cursor still inserts at a real position.
            line = Math.Max(0, Math.Min(CurLine, TotalLines - 1));
            len = text[line].len;
            col = Math.Max(0, Math.Min(CurCol, len));

            // The line grows to len + 1 before the shift, so index len exists for the last moved
            // character.
            draw.LineAlloc(line, len, len + 1);
            fmt = draw.OpenCfmt(line);
            txt = text[line].txt;
            ctid = text[line].ctid;
            // The shift runs from the end backward so nothing is overwritten before it moves. With
            // len 3 and col 1, it copies 2 to 3, then 1 to 2.
            for (i = len; i > col; i--)
            {
                txt[i] = txt[i - 1];
                fmt[i] = fmt[i - 1];
                if (ctid != null)
                    ctid[i] = ctid[i - 1];
            }
            // The picture is one character: TXO_PICT in the text and the slot number as its font.
            txt[col] = (char)tc.TXO_PICT;
            fmt[col] = (ushort)pict;
            if (ctid != null)
                ctid[col] = 0;
            draw.CloseCfmt(line);

            CurLine = line;
            CurCol = col + 1;
            TerArg.modified++;
            draw.WordWrap(line, 1);
            return draw.PaintTer();
        }

        /*****************************************************************************
            TerPastePicture:
            Put a picture into a new picture slot as the RTF reader builds one (native picture, its
            size in twips from its pixels at screen resolution, a metafile's from its own
            resolution; screen and printer sizes set); the slot, or 0 on failure. The slot is not
            put into the text: line and col, the text position a picture is for, are the caller's to
            use (the background picture stays out of the text); repaint repaints the window.
        ******************************************************************************/
        internal int TerPastePicture(string name, Image bm, int line, int col, bool repaint)
        {
            tc.StrFont f;
            int pict, width, height;

            draw.dm("TerPastePicture");

            // Missing or empty images are refused before a slot is taken, so no slot is spent on
            // them.
            if (bm == null || bm.Width <= 0 || bm.Height <= 0)
                return 0;
            if ((pict = draw.FindOpenSlot()) <= 0)
                return 0;

            if (bm is Metafile)
            {
                // A metafile uses its own resolution: 1000 units at 300 dpi give 1000 * 1440 / 300
                // = 4800 twips. The cast drops any fraction.
                width = (int)(bm.Width * 1440f / bm.HorizontalResolution);
                height = (int)(bm.Height * 1440f / bm.VerticalResolution);
            }
            else
            {
                // Other images use the unzoomed screen resolution, so the twips size does not
                // depend on the zoom. 150 pixels at 96 dpi give 2250 twips.
                width = draw.MulDiv(bm.Width, 1440, OrigScrResX);
                height = draw.MulDiv(bm.Height, 1440, OrigScrResY);
            }

            f = TerFont[pict];
            f.InUse = true;
            f.style = tc.WF_PICT_OBJ;
            f.PictType = 0;
            f.ImageType = bm.RawFormat.Guid;
            f.image = bm;
            f.LinkFile = string.IsNullOrEmpty(name) ? null : name;
            f.OrigPictWidth = width;
            f.OrigPictHeight = height;
            f.bmWidth = bm.Width;
            f.bmHeight = bm.Height;
            // SetPictSize takes height before width. The printer size is derived only after the
            // screen size is set.
            draw.SetPictSize(pict, height, width, false);
            draw.XlateSizeForPrt(pict);

            if (repaint)
                TerRepaint(false);
            return pict;
        }

        /*****************************************************************************
            TerSetBkPictId:
            Make a picture slot the background picture of the window (0: none): flags 1 shows it
            once at the top left of the window, 2 (TiledBkPict) stretches it over the window;
            repaint repaints the window. False when pict is not a picture.
        ******************************************************************************/
        internal bool TerSetBkPictId(int pict, int flags, bool repaint)
        {
            draw.dm("TerSetBkPictId");

            // 0 is allowed and means no background. Any other value must be a picture slot.
            if (pict < 0 || pict >= TotalFonts)
                return false;
            if (pict > 0 && (!TerFont[pict].InUse || (TerFont[pict].style & tc.WF_PICT_OBJ) == 0))
                return false;

            draw.DisposeBkPictBM();
            BkPictId = pict;
            // Any flag other than TiledBkPict is taken as 1, so BkPictFlag is always 1 or
            // TiledBkPict.
            BkPictFlag = (flags == COp.TiledBkPict) ? COp.TiledBkPict : 1;
            PaintFlag = COp.PAINT_NON_SPECIAL;

            if (repaint)
                TerRepaint(false);
            return true;
        }

        /*****************************************************************************
            TerSetPictSize:
            Set the size of a picture from a width and height in screen pixels (one of them 0:
            taken from the other at the picture's proportions); its size in twips follows, and
            its printer size.
        ******************************************************************************/
        internal bool TerSetPictSize(int pict, int width, int height)
        {
            tc.StrFont f;

            if (pict <= 0 || pict >= TotalFonts || !TerFont[pict].InUse || (TerFont[pict].style & tc.WF_PICT_OBJ) == 0)
                return false;

            f = TerFont[pict];
            if (width <= 0 && height <= 0)
                return false;
            if (width <= 0)
                width = (f.PictHeight > 0) ? draw.MulDiv(height, f.PictWidth, f.PictHeight) : height;
            if (height <= 0)
                height = (f.PictWidth > 0) ? draw.MulDiv(width, f.PictHeight, f.PictWidth) : width;

            // Twips come from the current, zoomed ScrResX, unlike TerPastePicture, which uses the
            // unzoomed value. 100 pixels at 96 dpi give 1500 twips.
            f.PictWidth = draw.MulDiv(width, 1440, ScrResX);
            f.PictHeight = draw.MulDiv(height, 1440, ScrResY);
            draw.SetPictSize(pict, height, width, true);
            return draw.XlateSizeForPrt(pict);
        }
    }
}
