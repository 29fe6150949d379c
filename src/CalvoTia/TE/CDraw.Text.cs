using System;
using System.Windows.Forms;
using System.Drawing;

namespace CalvoTia.TE
{
internal partial class CDraw : COp
{

//*****************************************************************************
//   DisplayText -- Display a bunch of letters with the same color.
//
//   ptr:    Pointer to characters to display.
//   count:  Number of characters to display.
//   ToEOL:  TRUE if characters extend to end of line.
//   line:   Index to display line.
//
//   NextX:  Set to where display ends (characters may end before ToEOL).
//*****************************************************************************
internal bool DisplayText(Graphics gr, int col, int RowUnits, int height,
                         int BaseHeight, char[] ptr, int count, int line,
                         bool ToEOL, char area)
{
    RECT            ClipRect = new RECT();
    int             i, n, s, CurX, x, y, FramePos, LineHeight, BaseAdj;
    ushort[]        FmtArray;
    ushort          CurFont;
    ushort          PrevFont = 0;
    int             style;
    bool            Bold, OldBold;
    bool            SegRtl = false;
    int             MaxSegX = 0;
    bool            InMeasure = True(e.TerOpFlags & 1024);

    // The fill step adds the italic overhang width only when this is 0 or more.
    e.OverhangFont = -1;

    bool UseFrame = e.ScrFrameAngle > 0;

    // Compute X offset of ClipRect.right.
    if (e.ScrFrameAngle > 0)
        n = e.frame[e.CurFrame].ScrX + e.frame[e.CurFrame].height;
    else if (e.ScrRtl)
        n = e.frame[e.CurFrame].x + e.frame[e.CurFrame].width;
    else
    {
        n = e.frame[e.CurFrame].ScrX + e.frame[e.CurFrame].ScrWidth;
        if (n > (e.TerWinOrgX + e.TerWinWidth))
            n = e.TerWinOrgX + e.TerWinWidth;
    }

    // Look for RTL segment.
    if (e.ScrRtl && True(e.pScrSeg))
    {
        e.CurScrSeg = GetCharSeg(line, col, e.TotalScrSeg, e.pScrSeg);
        MaxSegX = e.pScrSeg[e.CurScrSeg].col + e.pScrSeg[e.CurScrSeg].count;
        SegRtl = e.pScrSeg[e.CurScrSeg].rtl;
    }
    else
    {
        e.CurScrSeg = 0;
        SegRtl = false;
        // 9999 keeps the segment-end test from splitting a line that has no RTL segments.
        MaxSegX = 9999;
    }

    // The clip covers the space before and after the line, but text starts below the space before.
    // For example, RowUnits 100, height 20, SpaceBef 4 and SpaceAft 6 give a clip of 100..130,
    // LineHeight 30, and text at 104.
    ClipRect.top = RowUnits;
    ClipRect.bottom = ClipRect.top + height + e.SpaceBef + e.SpaceAft;
    LineHeight = ClipRect.bottom - ClipRect.top;
    RowUnits += e.SpaceBef;

    // Update CurX.
    if (count > 0)
    {
        // Check for drawing beyond edge of window.
        if (e.NextX > n)
        {
            // Past the right edge with no rotated frame, nothing is drawn and the end-of-line fill
            // is skipped as well.
            if (!UseFrame)
                return true;
        }

        // Check for simple case: all the same color.
        if (!InMeasure
          && e.text[line].fmt == null
          && !e.ExpandLineFmt)
        {   // Only 1 format for line.
            CurFont = e.text[line].UniFmt;
            style = e.TerFont[CurFont].style;
            SetFont(gr, CurFont, area);
            BaseAdj = e.TerFont[CurFont].BaseHeightAdj;

            if ((e.NextX < n) || UseFrame)
            {
                ClipRect.left = CurX = e.NextX;
                for (s = 0; s < count; s++)
                    e.NextX += e.pLineCharWidth[col + s];

                // If last char is italic and at end of line, make italic width fit.
                if (ToEOL && True(style & tc.STYLE_ITALIC) && False(e.TerFont[CurFont].flags & 1))
                    e.NextX += LwrCharWidth(CurFont, true, 'W');

                // Set ClipRect.right to NextX clipped to page width.
                ClipRect.right = (e.NextX <= n) ? e.NextX : n;

                if (True(style & tc.WF_PICT_OBJ))
                    TerPictOut(gr, CurX, RowUnits, ClipRect, CurFont, count, line);
                else
                    TerTextOut(gr, CurX, RowUnits + BaseAdj, ClipRect, ptr,
                               count, e.pLineCharWidth, BaseHeight);
            }
            PrevFont = CurFont;
        }
        else
        {   // Check each char for same color as next character.
            // The font before col lets a bold-to-plain change at the run start be seen. At col 0
            // it stays font 0.
            if (col > 0)
                PrevFont = e.TempCfmt[col - 1];
            // Both copies start at col, so FmtArray[k] and LocalLineCharWidth[k] describe ptr[k].
            FmtArray = CopyArray(e.TempCfmt, col);
            ushort[] LocalLineCharWidth = CopyArray(e.pLineCharWidth, col);

            CurFont = FmtArray[0];
            style = e.TerFont[CurFont].style;
            Bold = True(e.TerFont[CurFont].flags & 1);
            OldBold = True(e.TerFont[PrevFont].flags & 1);

            // s is the first index of the current piece in ptr, and i runs one past its last char.
            s = 0;

            if (!InMeasure)
            {
                if (True(e.text[line].tabw)
                  && True(e.text[line].tabw.type & tc.PM_FRAMESPACE))
                {
                    if (e.text[line].tabw.FrameCharPos == col && col == 0)
                        WriteFrameSpace(gr, line, ClipRect.top, LineHeight);
                }
            }

            // Put text in this format, deviding the string on any '\t', '\n',
            // embeded object or change of format.
            i = 1;

            // Patch to fix problem with bold italic characters on white screen.
            if (OldBold && !Bold && i < count && ptr[s] == ' ')
            {
                // A space after bold text that starts the run is not drawn. Only its width is
                // added, and the piece starts after it.
                e.NextX += LwrCharWidth(CurFont, true, ' ');
                ++i;
                ++s;
                CurFont = FmtArray[i];
                style = e.TerFont[CurFont].style;
            }

            // The loop goes through i == count so that the final piece is flushed.
            for (; i <= count; ++i)
            {
                // Check for frame char position.
                if (!InMeasure && True(e.text[line].tabw)
                  && True(e.text[line].tabw.type & tc.PM_FRAMESPACE))
                    FramePos = e.text[line].tabw.FrameCharPos;
                else
                    FramePos = -1;

                // Check for table border at next iteration.
                bool TblBorder = !InMeasure
                              && True(e.text[line].tabw)
                              && e.text[line].tabw.CharFlagsLen > 0;

                // next is '\0' once i reaches count.
                char next = (i < count) ? ptr[i] : '\0';

                // Check for end of segment: if no chars left, or different
                // format in next char, or different frame in next char,
                // or tab or embedded object or line break in next char,
                // or if page-break in next char, or if next char
                // is last in RTL segment.
                if (i == count || FmtArray[i] != CurFont
                  || ((next == '\t') || (next == 6) || (next == 28)
                  || (ptr[i] == 4)
                  || (((next == ' ') && e.ShowParaMark) && False(e.TerFlags5 & 32768))
                  || ((!e.TerArg.PageMode) && (next == tc.SECT_CHAR))
                  || (FramePos == col + i) || ((col + i) >= MaxSegX)
                  || (e.ScrRtl && (SegRtl != false)
                  && ((ptr[i - 1] == ' ') || (next == ' ')))
                  || (TblBorder && col + i - 1 > 0 && (col + i - 1) < e.text[line].tabw.CharFlagsLen
                      && True(e.text[line].tabw.CharFlags[col + i - 1] & 2))))
                {
                    SetFont(gr, CurFont, area);
                    // This lines up the baselines of mixed fonts. For example, RowUnits 104,
                    // BaseHeight 16, font BaseHeight 12 and adj 0 put the text at y = 108.
                    y = RowUnits + BaseHeight - e.TerFont[CurFont].BaseHeight + e.TerFont[CurFont].BaseHeightAdj;
                    // A visible tab or shown space at the piece start is drawn by WriteTab or
                    // WriteSpace. s then steps past it so it is not drawn again as text.
                    if ((ptr[s] == '\t') && !HiddenText(FmtArray[s]))
                    {
                        WriteTab(gr, line, y, ClipRect.top, LineHeight, BaseHeight + e.SpaceBef, LocalLineCharWidth[s]);
                        ++s;
                    }
                    else if (e.ShowParaMark && ptr[s] == ' ' && !HiddenText(FmtArray[s])
                        && False(e.TerFlags5 & 32768))
                    {
                        WriteSpace(gr, line, y, ClipRect.top, LineHeight, BaseHeight + e.SpaceBef, LocalLineCharWidth[s]);
                        ++s;
                    }
                    else
                    {
                        // Codes 6 and 28 are drawn only when para marks are shown. Code 4 is
                        // always stepped over.
                        if ((ptr[s] == 6 || ptr[s] == 28) && !e.ShowParaMark)
                            ++s;
                        else if (ptr[s] == 4)
                            ++s;
                    }

                    // This is set or cleared for every piece. It is true only when the piece
                    // starts with TXO_PAGE on the current line.
                    if (s < count && ptr[s] == tc.TXO_PAGE && (e.CurLine == line))
                        e.ShowPageBreak = true;
                    else
                        e.ShowPageBreak = false;

                    // Write the word.
                    if ((e.NextX < n) || UseFrame)
                    {
                        // The piece may be empty when it held only a tab, a space or a
                        // stepped-over char.
                        if ((i - s) > 0)
                        {
                            ClipRect.left   = CurX = e.NextX;
                            for(x=0; x< (i-s); ++x)
                                e.NextX += LocalLineCharWidth[s+x];

                            // Table char flag bit 1 on the piece's first char shifts the text
                            // right by ExtraSpaceScrX and marks the left box edge. Bit 2 on its
                            // last char marks the right edge.
                            if (!InMeasure
                              && True(e.text[line].tabw)
                              && (col+s) < e.text[line].tabw.CharFlagsLen
                              && True(e.text[line].tabw.CharFlags[col + s] & 1))
                            {
                                CurX += e.ExtraSpaceScrX;
                                e.CharBoxLeft = true;
                            }

                            if (!InMeasure
                              && True(e.text[line].tabw)
                              && (col + i - 1) < e.text[line].tabw.CharFlagsLen
                              && True(e.text[line].tabw.CharFlags[col + i - 1] & 2))
                                e.CharBoxRight = true;

                            // If last char is italic and at end of line, make italic width fit.
                            if (ToEOL && i == count && True(style & tc.STYLE_ITALIC) && !Bold)
                                e.NextX += LwrCharWidth(CurFont, true, 'W');

                            // Set ClipRect.right to NextX clipped to page width.
                            ClipRect.right = (e.NextX <= n || UseFrame) ? e.NextX : n;

                            y = RowUnits + BaseHeight - e.TerFont[CurFont].BaseHeight + e.TerFont[CurFont].BaseHeightAdj;

							if (True(style & tc.WF_PICT_OBJ))
								TerPictOut(gr, CurX, y+e.ScrYOffset, ClipRect,
                                    CurFont, i - s, line);
                            else
                            {
                                // The arrays are passed starting at s, so the callee sees the
                                // piece at index 0.
                                TerTextOut(gr, CurX, y, ClipRect,
                                    CopyArray(ptr, s), i - s,
                                    CopyArray(LocalLineCharWidth, s),
                                    BaseHeight);
                            }
                            // The box flags are cleared so that they apply only to the piece just
                            // drawn.
                            e.CharBoxLeft = e.CharBoxRight = false;

                            // Skip a plain space that follows bold text.
                            if (Bold && (i < count) && (ptr[i] == ' ')
                              && False(e.TerFont[FmtArray[i]].flags & 1))
                            {
                                e.NextX += LwrCharWidth(FmtArray[i], true, ' ');
                                ++i;
                            }
                        }   // write the word.
                    }

                    // Write frames on right.
                    if (FramePos == col + i)
                        WriteFrameSpace(gr, line, ClipRect.top, LineHeight);

                    if (i == count)
                        break;

                    s = i;
                    PrevFont = CurFont;
                    if (s < count)
                        CurFont = FmtArray[i];
                    style = e.TerFont[CurFont].style;
                    Bold = True(e.TerFont[CurFont].flags & 1);
                    OldBold = True(e.TerFont[PrevFont].flags & 1);

                    // Once a piece reaches the segment end, the next RTL segment's bounds and
                    // direction take over.
                    if (e.ScrRtl && True(e.pScrSeg) && i + col >= MaxSegX)
                    {
                        ++e.CurScrSeg;
                        MaxSegX = e.pScrSeg[e.CurScrSeg].col + e.pScrSeg[e.CurScrSeg].count;
                        SegRtl = e.pScrSeg[e.CurScrSeg].rtl;
                    }
                }
            }
        }   // check each char for same color as next characters.
    }

    // Fill to end of the line.
    if (ToEOL && e.NextX <= n && e.ScrFrameAngle == 0)
    {
        bool DoingRtl;
        bool rtl = false;

        if (e.ScrRtl && True(e.pScrSeg) && e.CurScrSeg < e.TotalScrSeg)
        {
            DoingRtl = true;
            rtl = false;
        }
        else
            DoingRtl = false;

        // Add extra refresh space for italics.
        if (e.OverhangFont >= 0)
            e.NextX += LwrCharWidth(e.OverhangFont, true, 'W');

        SetFont(gr, 0, area);
        ClipRect.left = e.NextX;
        ClipRect.right = n;

        // Refresh page border on right if partially displayed.
        if (ClipRect.right == e.TerWinOrgX + e.TerWinWidth)
            ClipRect.right ++;

        // The fill is drawn with the current segment marked RTL. Its own flag is put back after
        // the fill.
        if (DoingRtl)
        {
            rtl = e.pScrSeg[e.CurScrSeg].rtl;
            e.pScrSeg[e.CurScrSeg].rtl = true;
        }

        if (ClipRect.right > ClipRect.left)
        {
            if (e.CurBackColor != PageColor()
              || True(e.TextBorder) || e.BkPictId > 0 || e.CurFrame > 0)
                WriteSpaceRect(gr, ClipRect);
        }

        if (DoingRtl)
            e.pScrSeg[e.CurScrSeg].rtl = rtl;
        // After the fill, the line counts as drawn up to the clip edge.
        e.NextX = n;
    }
    return true;
}

//*****************************************************************************
//   TerPictOut -- OutPut embedded picture.
//
//      CurX:   Where in x direction to display.
//      CurY:   Where in y direction to display.
//      count:  Number of chars in string being displayed, 0 if last char on line.
//      pict:   Index to picture.
//*****************************************************************************
internal bool TerPictOut(Graphics gr, int CurX, int CurY, RECT rect,
                         int pict, int count, int LineNo)
{
	bool paint = true;
	bool UseBuf = false;

    // Check for invalid or Hidden text.
    if (HiddenText(pict))
        return true;

    // Update PictX and PictY in text screen points.
    if (e.TerFont[pict].FrameType == 0
    || True(e.TerOpFlags & 512))
    {
        // PictX and PictY are stored relative to the window origin. CopyCtlImage adds TerWinOrgX
        // and TerWinOrgY back.
        e.TerFont[pict].PictX = CurX;
        if (e.ScrRtl)
        {
            e.TerFont[pict].PictX = RtlX(e.TerFont[pict].PictX,
                e.TerFont[pict].CharWidth[24],
                e.CurFrame, e.pScrSeg[e.CurScrSeg]);
        }
        e.TerFont[pict].PictX -= e.TerWinOrgX;
        e.TerFont[pict].PictY = CurY - e.TerWinOrgY;
    }

    // Don't draw to right of page.
    if ((rect.right < e.TerWinOrgX) && !e.ScrRtl)
        return true;

    // Print pictures in the view area.
    bool InPageView = e.TerArg.PageMode
          && (e.TerFont[pict].FrameType != 0)
          && False(e.TerOpFlags & 512)
          && !e.ShowParaMark;

    TextSegmentExists(CurX, CurY, rect);

    if (e.BkPictId == 0)
    {
		// Picture types 0, 2 and 6 are painted here only in page view. Type 5 objects without flag
		// 2 are not painted when there is no scroll bitmap.
		if (e.TerFont[pict].PictType == 0
         || e.TerFont[pict].PictType == 2
         || e.TerFont[pict].PictType == 6)
		{
			if (!InPageView)
				paint = false;
		}

		if (e.TerFont[pict].ObjectType == 5
		  && False(e.TerFont[pict].flags & 2)
          && False(e.ScrollBM))
		{
			paint = false;
		}

		// When the picture itself is not painted, only the strips of rect above CurY and below the
		// picture bottom are cleared.
		if (!paint)
		{
			RECT tempRect = rect;

			if (CurY > rect.top)
			{
				tempRect.bottom = CurY;
                OurExtTextOut(gr, CurX, CurY, 6, tempRect, null, 0, null);
			}

			if ((CurY + e.TerFont[pict].height) < rect.bottom)
			{
				tempRect = rect;
				tempRect.top = CurY + e.TerFont[pict].height;
                OurExtTextOut(gr, CurX, CurY, 6, tempRect, null, 0, null);
			}
		}
        else if (InPageView || e.TerFont[pict].ImageType == System.Drawing.Imaging.ImageFormat.Emf.Guid
          || e.TerFont[pict].ImageType == System.Drawing.Imaging.ImageFormat.Wmf.Guid)
        {   // Must erase background of metafile.
            OurExtTextOut(gr, CurX, CurY, 6, rect, null, 0, null);
        }
    }   // background picture

    // In page view, the picture is neither drawn nor deferred here.
    if (InPageView)
        return true;

    // Check for use of buffer DC.
	if (True(e.BufGr) && (gr != e.TerGr) && False(e.ScrollBM)
     && !InPageView && e.TerFont[pict].ObjectType == 5
	 && False(e.TerFont[pict].flags & 2))
	{
		UseBuf = true;
    }

    if (UseBuf)
    {   // Use virtual screen.
        // Bit 16 marks a picture left for the buffer pass. PictOut clears it after drawing.
        e.TerFont[pict].flags |= 16;
    }
	else
	{
		int     picttouse = pict;

		// An animation draws its current frame at the owner's size. If that frame is not an in-use
		// picture, the owner is drawn instead.
		if (True(e.TerFont[pict].anim) && True(e.TerFont[pict].anim.CurAnim))
		{
			picttouse = e.TerFont[pict].anim.CurAnim;

			if (e.TerFont[picttouse].InUse && True(e.TerFont[picttouse].style & tc.WF_PICT_OBJ))
			{
				e.TerFont[picttouse].CharWidth[24] = e.TerFont[pict].CharWidth[24];
				e.TerFont[picttouse].height = e.TerFont[pict].height;
			}
			else
			{
				picttouse = pict;
			}
		}

		int picwidth = e.TerFont[picttouse].CharWidth[24];
		int picheight = e.TerFont[picttouse].height;

        // Rotated frame and frame is only part of whole frame.
        if (e.ScrFrameAngle != 0)
        {
            RECT r = new RECT();
            SetRect(out r, CurX, CurY, CurX + picwidth, CurY + picheight);
            FrameRotateRect(ref r, e.CurFrame);
            // A rotated rectangle may have left > right, so the smaller corner is used as the
            // origin.
            CurX = r.left < r.right ? r.left : r.right;
            CurY = r.top < r.bottom ? r.top : r.bottom;
        }


        PictOut(gr, CurX, CurY, picwidth, picheight, picttouse,
                count, LineNo, true);
    }

    // Bit 64 is set whether the picture was drawn or deferred.
    e.TerFont[pict].flags |= 64;
    if (True(e.TextBorder & PARA_BOX))
    {
        DrawParaBorder(gr, rect, true);
    }
    if (True(e.TerFont[pict].anim))
        SetAnimTimer(pict);
    return true;
}

//*****************************************************************************
// AddPendPict()
//*****************************************************************************
internal bool AddPendPict(int CurX, int CurY, int pict, int count, int LineNo)
{
    // The pending list grows by 10 entries when full.
    if (e.TotalPendPicts >= e.MaxPendPicts)
    {
        e.MaxPendPicts += 10;
        e.PendPict = ReAlloc(e.PendPict, e.MaxPendPicts);
    }

    int I = e.TotalPendPicts;
    int picwidth = e.TerFont[pict].CharWidth[24];
    int picheight = e.TerFont[pict].height;
    
    // Rotated frame and frame is only part of whole frame.
    if (e.ScrFrameAngle != 0)
    {
        RECT r;
        r = new RECT();
        SetRect(out r, CurX, CurY, CurX + picwidth, CurY + picheight);
        FrameRotateRect(ref r, e.CurFrame);
        CurX = r.left < r.right ? r.left : r.right;
        CurY = r.top < r.bottom ? r.top : r.bottom;
    }

    e.PendPict[I].x = CurX;
    e.PendPict[I].y = CurY;
    e.PendPict[I].width = picwidth;
    e.PendPict[I].height = picheight;
    e.PendPict[I].pict = pict;
    e.PendPict[I].count = count;
    e.PendPict[I].LineNo = LineNo;
    ++e.TotalPendPicts;
    return true;
}

//*****************************************************************************
// PictOut() -- Draw a picture at given position.
//
//   width     < 0 to use original width
//   height    < 0 to use original height
//   pict      == index to font (must be a picture)
//******************************************************************************
internal bool PictOut(Graphics gr, int CurX, int CurY, int width, int height,
                      int pict, int count, int LineNo, bool ToBufDC)
{
    int     PrintW, PrintH;
	int     OrigX, OrigY, NewX, NewY;
    bool     UseCrop;

	OrigX = OrigY = 0;
	NewX = CurX;
	NewY = CurY;

	// count is forced to 1, so RectW equals PrintW.
	count = 1;
    if (width < 0)
		width = e.TerFont[pict].CharWidth[24];
	if (height < 0)
		height = e.TerFont[pict].height;

	PrintW = width;
	PrintH = height;

    // Check for frame draw.
	if (e.TerFont[pict].ObjectType == 5
	   && False(e.TerFont[pict].flags & 2)
       && False(e.ScrollBM))
	{
		// Flag 4 refreshes the control and sets bit 8, then returns without drawing.
		if (True(e.TerFont[pict].flags & 4))
        {
            e.MovingControl = true;
            e.MovingControl = false;    // Causes control to be repainted.
            e.Validate();               // Force repaint.
            TerSetClipRgn();
        }

		if (True(e.TerFont[pict].flags & 4))
		{
            e.TerFont[pict].flags |= 8;
            return true;
		}
	}

    //..........................................................
    // Crop picture if needed.
    //..........................................................
    UseCrop = True(e.TerFont[pict].CropLeft) || True(e.TerFont[pict].CropRight)
           || True(e.TerFont[pict].CropTop) || True(e.TerFont[pict].CropBot);

    float xScale;
    if (UseCrop && e.TerFont[pict].PictWidth != 0)
    {
        // Scale is displayed twips per original twip of the visible part. For example, PictWidth
        // 1000, OrigPictWidth 1500, CropLeft 200 and CropRight 300 give 1000/1000 = 1.0. OrigX is
        // then 200 twips and PrintW is 1500 twips, both converted to screen units.
        xScale = (float)e.TerFont[pict].PictWidth
               / (float)(e.TerFont[pict].OrigPictWidth
                    - e.TerFont[pict].CropLeft - e.TerFont[pict].CropRight);
        OrigX = (int)(e.TerFont[pict].CropLeft * xScale); // twips
        OrigX = TwipsToScrX(OrigX);
        NewX -= OrigX;      // new left in screen units

        PrintW = (int)(e.TerFont[pict].OrigPictWidth * xScale);
        PrintW = TwipsToScrX(PrintW);
    }

    float yScale;
    if (UseCrop && e.TerFont[pict].PictHeight != 0)
    {
        // Same as the x scale. Displayed height is divided by the original height less the top and
        // bottom crop.
        yScale = (float)e.TerFont[pict].PictHeight
                / (float)(e.TerFont[pict].OrigPictHeight
                    - e.TerFont[pict].CropTop - e.TerFont[pict].CropBot);
        OrigY = (int)(e.TerFont[pict].CropTop * yScale); // twips
        OrigY = TwipsToScrY(OrigY);
        NewY -= OrigY;      // new top in screen units

        PrintH = (int)(e.TerFont[pict].OrigPictHeight * yScale);
        PrintH = TwipsToScrY(PrintH);
    }

    // The DC is unrotated while the picture is drawn. FrameRotateDC restores the rotation at the
    // end.
    if (e.ScrFrameAngle > 0 && tc.OSCanRotate)
    {
        FrameNoRotateDC(gr);
    }

    //..........................................................
    // Draw metafiles.
    //..........................................................
    if (e.TerFont[pict].PictType == 0)
    {
        int     RectW, SrcLeft, SrcTop;
        Bitmap  image;
        Graphics gr2;
        IntPtr  hBitmap, OldhDC, meta;
        int     gsc;
        // The memory DC is made once; with no back buffer (hBufDC 0) the picture goes to gr's DC.
        IntPtr  hBufDC = (e.hBufDC != IntPtr.Zero) ? e.hBufDC : Win32.GetGraphicsDC(gr);
        // The memory DC is created once and kept in e.hMemDC.
        if (e.hMemDC == IntPtr.Zero)
            e.hMemDC = Win32.CreateCompatibleDC(IntPtr.Zero);

        RectW = PrintW * count;

        // Maipulate images and draw to buffer DC, then draw to screen DC.
        image = null;
        gr2 = null;
        meta = IntPtr.Zero;

        // For the buffer path, the picture is drawn at 0,0 in a bitmap of PrintW x PrintH.
        // Otherwise it is drawn straight onto gr at CurX, CurY.
        if (ToBufDC)
        {
            image = new Bitmap(PrintW, PrintH);
            gr2 = Graphics.FromImage(image);
            SrcLeft = SrcTop = 0;
            // Only WMF goes through PlayMetaFile. Every other type, EMF included, goes through
            // DrawImage.
            if (e.TerFont[pict].ImageType == System.Drawing.Imaging.ImageFormat.Wmf.Guid)
            {
                meta = e.TerFont[pict].hMeta;
            }
        }
        else
        {
            gr2 = gr;
            SrcLeft = CurX;
            SrcTop = CurY;
        }

        if (e.TerFont[pict].ImageType == System.Drawing.Imaging.ImageFormat.Wmf.Guid
         || e.TerFont[pict].ImageType == System.Drawing.Imaging.ImageFormat.Emf.Guid)
        {
            // The page color is filled first, so that areas the metafile leaves unpainted show the
            // page.
            using (SolidBrush brush = new SolidBrush(PageColor()))
                gr2.FillRectangle(brush,
                        new Rectangle(SrcLeft, SrcTop, RectW, PrintH));
        }

        // Metafiles.
        if (meta != IntPtr.Zero && ToBufDC)
        {
            hBitmap = image.GetHbitmap();
            OldhDC = Win32.SelectObject(e.hMemDC, hBitmap);
            gsc = Win32.SaveDC(e.hMemDC);

            // Anisotropic mapping stretches the metafile extent bmWidth x bmHeight to PrintW x
            // PrintH.
            Win32.SetMapMode(e.hMemDC, Win32.MM_ANISOTROPIC);
            Win32.SetWindowExtEx(e.hMemDC, e.TerFont[pict].bmWidth, e.TerFont[pict].bmHeight, IntPtr.Zero);
            Win32.SetViewportExtEx(e.hMemDC, PrintW, PrintH, IntPtr.Zero);
            Win32.SetViewportOrgEx(e.hMemDC, 0, 0, IntPtr.Zero);
            Win32.SetWindowOrgEx(e.hMemDC, 0, 0, IntPtr.Zero);
            Win32.PlayMetaFile(e.hMemDC, meta);

            // Full restore.
            Win32.RestoreDC(e.hMemDC, gsc);

            FixImageDest(ref NewX, ref NewY, PrintW, PrintH);
            Win32.BitBlt(hBufDC, NewX, NewY, PrintW, PrintH,
                          e.hMemDC, 0, 0, SRCCOPY);

            // The old bitmap is selected back before hBitmap is deleted, because GDI cannot delete
            // a bitmap while it is selected into a DC.
            Win32.SelectObject(e.hMemDC, OldhDC);
            Win32.DeleteObject(hBitmap);
            gr2.Dispose();
            image.Dispose();
        }

        // Not a metafile or draw to screen.
        else
        {
            // Image attributes.
            if (e.TerFont[pict].ParaFID == e.WmParaFID && e.WmImageAttr != null)
            {
                Image img;

                img = e.TerFont[pict].image;
                gr2.DrawImage(img,
                    new Rectangle(SrcLeft, SrcTop, PrintW, PrintH),
                    0, 0, img.Size.Width, img.Size.Height, GraphicsUnit.Pixel,
                    e.WmImageAttr);
            }

            // No attributes.
            else
            {
                // GIFs get a page color fill, so transparent pixels show the page.
                if (e.TerFont[pict].ImageType == System.Drawing.Imaging.ImageFormat.Gif.Guid)
                {
                    using (SolidBrush brush = new SolidBrush(PageColor()))
                        gr2.FillRectangle(brush,
                           new Rectangle(SrcLeft, SrcTop, PrintW, PrintH));
                }
                gr2.DrawImage(e.TerFont[pict].image,
                    new Rectangle(SrcLeft, SrcTop, PrintW, PrintH));
            }

            // Now copy to screen.
            if (ToBufDC)
            {
                hBitmap = image.GetHbitmap();
                OldhDC = Win32.SelectObject(e.hMemDC, hBitmap);
                FixImageDest(ref NewX, ref NewY, PrintW, PrintH);
                // NewX was moved left by OrigX, so NewX + OrigX is the caller's position again,
                // and only the uncropped width x height is copied from offset OrigX, OrigY in the
                // bitmap. The cropped margins are never drawn.
                Win32.BitBlt(hBufDC, NewX + OrigX, NewY + OrigY, width, height,
                              e.hMemDC, OrigX, OrigY, SRCCOPY);
                Win32.SelectObject(e.hMemDC, OldhDC);
                Win32.DeleteObject(hBitmap);
                gr2.Dispose();
                image.Dispose();
            }
        }
        if (hBufDC != e.hBufDC)
            Win32.DeleteDC(hBufDC);
    }

    //------------------------------------------------------
    // Controls.
    //------------------------------------------------------
    else if (e.TerFont[pict].ctl != null)
    {
        bool fVis;
        Control ctl;
        Point pt;
        bool moved;

        fVis = true;

        ctl = e.TerFont[pict].ctl;

        pt = new Point(NewX, NewY);
        // Map ctl's x, y within parent's scroll region.
        pt = OurPointToClient(pt);

        // Check for part of ctl moved above margins.
        CalcBorderSpill(NewX, NewY, NewX + PrintW, NewY + PrintH);

        if (fVis)
        {
            // Position and size ctl as required.
			moved = false;

			// Only properties that differ are set. Refresh runs only after a change.
			if (ctl.Location.X != pt.X || ctl.Location.Y != pt.Y)
			{
                ctl.Location = pt;
                moved = true;
            }

			if (PrintW != ctl.Width)
			{
                ctl.Width = PrintW;
                moved = true;
            }

			if (PrintH != ctl.Height)
			{
                ctl.Height = PrintH;
                moved = true;
            }

			if (!ctl.Visible)
			{
                ctl.Visible = true;
                moved = true;
            }

			if (moved)
				ctl.Refresh();

			// Look for existing ScrCtl entry to update.
			int     i;
			// An entry for the same pict and control is reused first, then the first free slot,
			// and only then a new entry at the end, which grows by 10.
			for (i = 0; i < e.TotalScrCtls; ++i)
				if (e.ScrCtl[i].InUse && e.ScrCtl[i].pict == pict && e.ScrCtl[i].ctl == e.TerFont[pict].ctl)
					break;
			if (i == e.TotalScrCtls)
			{
				// Look for empty entry.
				for (i = 0; i < e.TotalScrCtls; ++i)
					if (!e.ScrCtl[i].InUse)
						break;
			}

			if (i == e.TotalScrCtls)
			{
				if (i >= e.MaxScrCtls)
				{
					// Allocate memory for more object data.
					e.MaxScrCtls += 10;
                    e.ScrCtl = ReAlloc(e.ScrCtl, e.MaxScrCtls);
				}
				i = e.TotalScrCtls;
				++e.TotalScrCtls;
			}

			// Save info about this control for copying bitmap to screen.
			e.ScrCtl[i] = new tc.StrScrCtl();
			e.ScrCtl[i].InUse = true;
			e.ScrCtl[i].x = (pt.X);
			e.ScrCtl[i].y = (pt.Y);
			e.ScrCtl[i].width = PrintW;
			e.ScrCtl[i].height = PrintH;
			e.ScrCtl[i].pict = pict;
			e.ScrCtl[i].ctl = ctl;
			e.ScrCtl[i].LineNo = LineNo;
			// HideCtls treats entries without the current PaintId as candidates to hide.
			e.ScrCtl[i].PaintId = e.PaintId;

			// Validate OLE controls.
			RECT crect = e.TerRect;
			// The area below the toolbar is validated so that controls are not repainted over.
			if (e.TerTlb != null)
				crect.top = e.ToolBarHeight;
			Win32.ValidateRect(e.hTerWnd, ref crect);
			TerSetClipRgn();
        } // fVis
		else
		{
			// Look for existing ScrCtl entry to update.
			int     i;
			for (i = 0; i < e.TotalScrCtls; ++i)
				if (e.ScrCtl[i].InUse && e.ScrCtl[i].pict == pict && e.ScrCtl[i].ctl == e.TerFont[pict].ctl)
					break;
			if (i < e.TotalScrCtls)
			{
				ctl.Visible = false;
				e.ScrCtl[i].InUse = false;

				// Validate OLE controls.
				RECT crect = e.TerRect;
				if (e.TerTlb != null)
					crect.top = e.ToolBarHeight;
				Win32.ValidateRect(e.hTerWnd, ref crect);
				TerSetClipRgn();
				e.Validate();
			}
		}

    }   // draw control

    e.TerFont[pict].flags = tc.ResetUintFlag(ref e.TerFont[pict].flags, 16);

    // Reset rotated frame.
    if (e.ScrFrameAngle > 0 && tc.OSCanRotate)
    {
        FrameRotateDC(gr, e.CurFrame);
    }
    return true;
}

//*****************************************************************************
// FixImageDest() -- Adjust image destination.
//*****************************************************************************
internal bool FixImageDest(ref int DestX, ref int DestY, int DestWidth, int DestHeight)
{
    RECT rect;

    // Adjust for RTL.
    if (True(e.ScrRtl) && True(e.pScrSeg) && e.CurScrSeg < e.TotalScrSeg)
    {
        int rtlx, rtlw;

        rtlx = RtlX(DestX, 0, e.CurFrame, e.pScrSeg[e.CurScrSeg]);
        rtlw = RtlX(DestX + DestWidth, 0, e.CurFrame, e.pScrSeg[e.CurScrSeg]);
        if (rtlw < rtlx)
            SwapInts(ref rtlx, ref rtlw);
        DestX = rtlx;
    }

    if (e.ScrFrameAngle != 0)
    {
        // Rotate.
        rect.left = DestX;
        rect.right = DestX + DestWidth;
        rect.top = DestY;
        rect.bottom = DestY + DestHeight;
        FrameRotateRect(ref rect, e.CurFrame);
        DestX = rect.left < rect.right ? rect.left : rect.right;
        DestY = rect.top < rect.bottom ? rect.top : rect.bottom;
    }
    return true;
}

//*****************************************************************************
// CalcBorderSpill() -- Check for scan line exceeds page width.
//*****************************************************************************
internal bool CalcBorderSpill(int x1, int y1, int x2, int y2)
{
    // Check for scan line exceeds left page margin.
	if (x1 <= e.TerWinRect.left && x2 >= 0)
        e.BorderSpill |= 1;

	// Check for scan line exceeds right page margin.
	if (x1 <= e.TerRect.right && x2 >= e.TerWinRect.right)
        e.BorderSpill |= 2;

	// Check for scan line exceeds top page margin.
	if (y1 <= e.TerWinOrgY && y2 >= e.TerWinOrgY - e.TerWinRect.top)
        e.BorderSpill |= 4;

	// Check for scan line exceeds bottom page margin.
	if (y2 >= e.TerWinOrgY + e.TerWinHeight
     && y1 < e.TerWinOrgY + e.TerRect.bottom - e.TerWinRect.top)
        e.BorderSpill |= 8;

	// Any spill also sets the left and right bits. Bits are only added here and never cleared.
	if (e.BorderSpill != 0)
        e.BorderSpill |= 1 + 2;

    return true;
}

//*****************************************************************************
//   CopyControls() -- Copy all controls back to buffer DC.
//*****************************************************************************
internal bool CopyControls()
{
	for (int i = 0; i < e.TotalScrCtls; ++i)
	{
		if (e.ScrCtl[i].InUse && e.ScrCtl[i].ctl.Visible)
		{
			// Clip to valid area.
			RECT rect = e.TerRect;
			if (e.TerTlb != null)
				rect.top = e.ToolBarHeight;
			Win32.ValidateRect(e.hTerWnd, ref rect);
			TerSetClipRgn();

			CopyCtlImage(e.ScrCtl[i].pict);
		}
	}
    return true;
}

//*****************************************************************************
//   HideCtls() -- Free controls no longer in page.
//*****************************************************************************
internal bool HideCtls()
{
    int i, LineNo, pict;
    bool Hide = false;
    bool UpdateBorders = false;

	for (i = 0; i < e.TotalScrCtls; ++i)
	{
		// An entry is hidden when it was not stamped in this paint and its line is out of range,
		// no longer visible, or no longer holds the picture.
		if (e.ScrCtl[i].InUse && e.ScrCtl[i].PaintId != e.PaintId)
		{
            LineNo = e.ScrCtl[i].LineNo;
            pict = e.ScrCtl[i].pict;

            if (LineNo < 0 || LineNo >= e.TotalLines)
                Hide = true;
            else
			    Hide = !IsLineVisible(LineNo);

            if (!Hide)
            {
                ushort[] pfmt = OpenCfmt(LineNo);
                int j;
                for (j = 0; j < e.text[LineNo].len; j++)
                    if (pfmt[j] == pict)
                        break;
                if (j == e.text[LineNo].len)
                    Hide = true;
                CloseCfmt(LineNo);
            }

			if (Hide)
			{
                // Borders are redrawn only when a visible control was hidden.
                if (e.ScrCtl[i].ctl.Visible)
                    UpdateBorders = true;

				e.ScrCtl[i].ctl.Visible = false;
				e.ScrCtl[i].InUse = false;

				// Validate OLE controls.
				RECT cr = e.TerRect;
				if (e.TerTlb != null)
					cr.top = e.ToolBarHeight;
				Win32.ValidateRect(e.hTerWnd, ref cr);
				TerSetClipRgn();
			}
		}
    }

    // Update the borders.
    if (UpdateBorders)
        TerDrawBorder();
    return true;
}

//*****************************************************************************
//   CopyCtlImage() -- Copy control image from temp DC to buffer DC.
//      pict: Index to pict to copy, -1 for all.
//*****************************************************************************
internal bool CopyCtlImage(int pict)
{
    int i, X, Y, width, height;
    int firsti = 0;
    int lasti = e.TotalFonts - 1;

    if (False(e.BufGr))
        return true;        // nothing to do

    // pict -1 walks every font. Otherwise only that one is handled.
    if (pict >= 0)
        firsti = lasti = pict;

	for (i = firsti; i <= lasti; ++i)
	{
		if (e.TerFont[i].InUse && True(e.TerFont[i].style & tc.WF_PICT_OBJ))
		{
			// Only visible controls of picture types 2 and 6 are copied, and only when the buffer
			// graphics exist and UseWin is off.
			if ((e.TerFont[i].PictType == 2
              || e.TerFont[i].PictType == 6)
              && e.TerFont[i].ctl != null && e.TerFont[i].ctl.Visible)
			{
				X = e.TerFont[i].PictX + e.TerWinOrgX;
				Y = e.TerFont[i].PictY + e.TerWinOrgY;
				width = e.TerFont[i].CharWidth[24];
				height = e.TerFont[i].height;

                if (!e.UseWin)
                {
					IntPtr hTempDC = GetOpDC(e.TerGr);
					Win32.BitBlt(e.hBufDC, X, Y, width, height, hTempDC, X, Y, SRCCOPY);
					ReleaseOpDC(e.TerGr);
                }
			}
		}
	}
    return true;
}

//*****************************************************************************
// SetYOrigin() -- Move view region down.
//
// line must be a valid top line in a view region.
//******************************************************************************
internal bool SetYOrigin(int line)
{
    int frame, newy, newwinorg;
    bool NeedReset = false;

    frame = GetFrame(line);
    if (frame < 0)
        return false;
    // newy is the frame top plus SpaceTop plus the heights of lines at the frame's own table level
    // from PageFirstLine up to, but not including, line. Nested table rows are not added.
    newy = e.frame[frame].y + e.frame[frame].SpaceTop;

	// newy: Top of window to top of line (in twips).
	for (var i = e.frame[frame].PageFirstLine; i < line; ++i)
	{
		if (TableLevel(i) == e.frame[frame].level)
			newy += ScrLineHeight(i, true);  // twips
	}

    // CurLineY is the line's offset inside the window. It is held to the range from 0 to
    // TerWinHeight minus the line height, and to no more than newy, so the origin never goes
    // negative.
    if (e.CurLineY > e.TerWinHeight - ScrLineHeight(line, true)) // twips
        NeedReset = true;

    if (newy > e.TerWinOrgY + e.TerWinHeight - ScrLineHeight(line, true))
        NeedReset = true;

    if (NeedReset)
        e.CurLineY = e.TerWinHeight - ScrLineHeight(line, true);  // twips

    if (e.CurLineY < 0)
		e.CurLineY = 0;

    if (newy < e.CurLineY)
        e.CurLineY = newy;

    // Try to keep top of window near newy.
    newwinorg = newy - e.CurLineY;    // twips
    if (e.TerWinOrgY != newwinorg)
    {
        e.TerWinOrgY = newwinorg;
        SetTerWindowOrg();
    }
    return true;
}

//*****************************************************************************
// SetTerWindowOrg() -- Correct buffer device context origin and clipping.
//*****************************************************************************
internal void SetTerWindowOrg()
{
    // Delete drag objects.
    if (e.PictureHilighted)
    {
        // Drag highlights, drag objects and the caret are removed while the old origin is still in
        // effect.
        e.PaintFlag = PAINT_NON_SPECIAL;
        DrawDragPictRect();
    }
    if (e.FrameTabsHilighted)
    {
        e.PaintFlag = PAINT_NON_SPECIAL;
        DrawDragFrameTabs();
    }
    DeleteDragObjects(DRAG_FRAME_TEXT, DRAG_FRAME_CURSOR);
    TerDestroyCaret();

    // Reset window origin.
    if (e.UseWin)
    {
		e.TerGr.ResetTransform();
        // The window transform includes the TerWinRect offset. The buffer transform is the origin
        // alone.
        e.TerGr.TranslateTransform(-e.TerWinOrgX + e.TerWinRect.left, -e.TerWinOrgY + e.TerWinRect.top);
    }

    // Reset buffer origin.
    if (True(e.BufGr))
    {
        e.BufGr.ResetTransform();
        e.BufGr.TranslateTransform(-e.TerWinOrgX, -e.TerWinOrgY);
    }
    InitCaret();
    // Remove map of text boundaries.
    DeleteTextMap(false);
    e.RulerPending = true; // In case of margin handles.
}

}   // CDraw

}
