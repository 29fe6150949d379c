/*
 * Draws the non-text parts of the editor's frames: picture frames, rectangle and ellipse drawing
 * objects with shading, fill and border, and the footnote area with wrapped footnote text and a
 * separator line. It also draws section line numbers, tracking bars and the next frame of animated
 * pictures, and shows the evaluation message. All line drawing goes through OurDrawLine when plain
 * Graphics is in use, or through DrawShadowLine32 with OurMoveToEx/OurLineTo when an operation
 * device context is open (OpDCIsOpen). Both paths mirror x for RTL (RtlX) and rotate points
 * (FrameRotateX/Y) when the OS cannot rotate frames. State is shared through e (CurFrame, ScrRtl,
 * pScrSeg, CurScrSeg, TerOpFlags bits), so callers must set CurFrame first.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace CalvoTia.TE
{
	internal partial class CDraw : COp
	{
		/// <summary>
		/// Draws the picture held by a picture frame. The picture index comes from the frame's
		/// ParaFrame entry. Returns true in every case, including when that entry holds no valid
		/// picture, so a false return never signals failure here.
		/// </summary>
		internal bool DrawPictFrame(Graphics gr, int FrameNo)
		{
			dm("DrawPictFrame");
			int PictNo;

			int left = e.frame[FrameNo].x;
			int top = e.frame[FrameNo].y;
			int width = e.frame[FrameNo].width;
			int height = e.frame[FrameNo].height;

			RECT r;
			// The rectangle reaches SpaceTop above the frame's y, so the area above the picture is
			// covered too, not only the picture box itself.
			SetRect(out r, left, top - e.frame[FrameNo].SpaceTop, left + width, top + height);
			SetColor(gr, 'T', 0);
			// Text output with no characters covers the whole rectangle. This runs before the
			// picture check, so a frame without a valid picture still gets this pass.
			TerTextOut(gr, r.left, r.top, r, null, 0, null);

			int ParaFrameId = e.frame[FrameNo].ParaFrameId;
			PictNo = e.ParaFrame[ParaFrameId].pict;

			if (False(e.TerFont[PictNo].InUse) || False(e.TerFont[PictNo].style & tc.WF_PICT_OBJ))
				return true;

			// The picture box is the frame minus its left, right and bottom spacing; the top
			// spacing was already taken above y.
			r.top = top;
			r.left = left + e.frame[FrameNo].SpaceLeft;
			r.right = left + width - e.frame[FrameNo].SpaceRight;
			r.bottom = top + height - e.frame[FrameNo].SpaceBot;
			// The picture is sized to its stored twips size in screen units only for this draw.
			// The second SetPictSize call below undoes it, so any change here must keep the two
			// calls paired.
			SetPictSize(PictNo, TwipsToScrY(e.TerFont[PictNo].PictHeight), TwipsToScrX(e.TerFont[PictNo].PictWidth));

			// Bit 512 of TerOpFlags is set only around TerPictOut and cleared right after, so
			// other drawing never sees it.
			e.TerOpFlags |= 512;
			TerPictOut(gr, r.left, r.top, r, PictNo, 1, e.frame[FrameNo].PageFirstLine);
			ResetTerOpFlag(512);

			SetPictSize(PictNo, 0, 0, true);
			// Records which frame showed the picture last.
			e.TerFont[PictNo].DispFrame = FrameNo;
			return true;
		}

		/// <summary>
		/// Draws a drawing object's frame. Shape type 3 becomes an ellipse and returns early. Other
		/// shapes get an optional shaded fill, an optional fill picture, and border lines on the
		/// sides. Empty frames, and frames whose ParaFrame lacks flag 512, are skipped with true.
		/// </summary>
		internal bool DrawRectObject(Graphics gr, int FrameNo)
		{
			if (e.frame[FrameNo].empty)
				return true;

			int ParaFrameId = e.frame[FrameNo].ParaFrameId;

			if ((e.ParaFrame[ParaFrameId].flags & 512) == 0)
				return true;

			int PictNo = e.ParaFrame[ParaFrameId].pict;

			if (PictNo > 0 && PictNo < e.TotalFonts)
			{
				// For pictures of type 11, the frame position is stored relative to the window
				// origin, together with the frame number. DrawAnimPict adds TerWinOrgX/Y back to
				// this position when it draws the next animation frame.
				if (e.TerFont[PictNo].PictType == 11)
				{
					e.TerFont[PictNo].PictX = e.frame[FrameNo].x - e.TerWinOrgX;
					e.TerFont[PictNo].PictY = e.frame[FrameNo].y - e.TerWinOrgY;
					e.TerFont[PictNo].DispFrame = FrameNo;
				}
			}

			RECT r = new RECT();
			r.left = e.frame[FrameNo].x;
			r.right = r.left + e.frame[FrameNo].width;

			// A zero-width or zero-height frame is widened to one unit, so the shape still spans
			// at least one unit.
			if (r.right == r.left)
				r.right++;

			r.top = e.frame[FrameNo].y;
			r.bottom = r.top + e.frame[FrameNo].height;

			if (r.bottom == r.top)
				r.bottom++;

			e.CurFmtId = 0;
			Color SaveFore = e.CurForeColor;
			Color SaveBack = e.CurBackColor;
			// The current colors are swapped for white foreground and the frame's back color for
			// the TextSegmentExists call only, then restored. Output elsewhere keeps the caller's
			// colors.
			e.CurForeColor = tc.CLR_WHITE;
			e.CurBackColor = e.ParaFrame[ParaFrameId].BackColor;

			if (false == e.InPrinting && false == e.InPrintPreview)
				TextSegmentExists(r.left, r.top, r);

			e.CurForeColor = SaveFore;
			e.CurBackColor = SaveBack;

			Pen p;
			Color BrushColor = e.ParaFrame[ParaFrameId].BackColor;

			// Fill patterns 2 to 13 map to the 12 percentages below and darken the back color by
			// that share. Example: pattern 8 gives index 6, which is 50%, so a red value of 200
			// becomes 200*50/100 = 100.
			if (e.ParaFrame[ParaFrameId].FillPattern >= 2 &&
				e.ParaFrame[ParaFrameId].FillPattern <= 13)
			{
				int[] percent = { 5, 10, 20, 25, 30, 40, 50, 60, 70, 75, 80, 90 };
				int index = e.ParaFrame[ParaFrameId].FillPattern - 2;
				int percentvalue = percent[index];
				int R = BrushColor.R * (100 - percentvalue) / 100;
				int G = BrushColor.G * (100 - percentvalue) / 100;
				int B = BrushColor.B * (100 - percentvalue) / 100;
				BrushColor = ToColor(R, G, B);
			}

			if (e.ParaFrame[ParaFrameId].ShapeType == 3)
			{
				// Filling is skipped when the fill color equals the page color.
				bool fill = e.ParaFrame[ParaFrameId].FillPattern > 0 && BrushColor != PageColor();

				int LineWidth;
				if (e.InPrinting)
					LineWidth = TwipsToUnitX(e.ParaFrame[ParaFrameId].LineWdth);
				else
					LineWidth = TwipsToScrX(e.ParaFrame[ParaFrameId].LineWdth);

				// In print preview the width is raised to at least one screen pixel in output
				// units, so thin lines stay visible.
				if (e.InPrintPreview && LineWidth < ScrToUnitX(1))
					LineWidth = ScrToUnitX(1);

				DashStyle DashStyle = DashStyle.Solid;
				// Flag 2048 gives a dotted pen and forces the width to 1.
				if (True(e.ParaFrame[ParaFrameId].flags & 2048))
				{
					DashStyle = DashStyle.Dot;
					LineWidth = 1;
				}

				p = new Pen(e.ParaFrame[ParaFrameId].LineColor, LineWidth);
				p.DashStyle = DashStyle;
				OurEllipse(gr, fill, BrushColor, p, r);
				p.Dispose();
				return true;
			}

			// For non-ellipse shapes the fill is drawn first, then the fill picture, then the
			// border, so the border ends up on top.
			if (e.ParaFrame[ParaFrameId].FillPattern > 0 && BrushColor != PageColor())
				OurFillRectangle(gr, BrushColor, r);

			if (True(e.ParaFrame[ParaFrameId].flags & tc.FRM_DRAWINGTYPES))
				if (e.ParaFrame[ParaFrameId].FillPict > 0)
					PictOut(gr, r.left, r.top, r.right - r.left, r.bottom - r.top, e.ParaFrame[ParaFrameId].FillPict, 1, -1, true);

			// Borders need a positive LineWdth and flag 1024. The two vertical sides use the width
			// converted along X. The two horizontal sides convert it again along Y, because unit
			// scales may differ per axis.
			if (e.ParaFrame[ParaFrameId].LineWdth > 0 && (e.ParaFrame[ParaFrameId].flags & 1024) != 0)
			{
				int LineWidth;
				if (e.InPrinting)
					LineWidth = TwipsToUnitX(e.ParaFrame[ParaFrameId].LineWdth);
				else
					LineWidth = TwipsToScrX(e.ParaFrame[ParaFrameId].LineWdth);

				if (e.InPrintPreview && LineWidth < ScrToUnitX(1))
					LineWidth = ScrToUnitX(1);

				if (LineWidth > 0)
				{
					DashStyle DashStyle = DashStyle.Solid;
					if (True(e.ParaFrame[ParaFrameId].flags & 2048))
					{
						DashStyle = DashStyle.Dot;
						LineWidth = 1;
					}

					p = new Pen(e.ParaFrame[ParaFrameId].LineColor, LineWidth);
					p.DashStyle = DashStyle;
					DrawShadowLine(gr, r.left, r.top, r.left, r.bottom, p, null);
					DrawShadowLine(gr, r.right, r.top, r.right, r.bottom, p, null);

					p.Dispose();
				}

				if (e.InPrinting)
					LineWidth = TwipsToUnitY(e.ParaFrame[ParaFrameId].LineWdth);
				else
					LineWidth = TwipsToScrY(e.ParaFrame[ParaFrameId].LineWdth);

				if (e.InPrintPreview && LineWidth < ScrToUnitY(1))
					LineWidth = ScrToUnitY(1);

				if (LineWidth > 0)
				{
					DashStyle DashStyle = DashStyle.Solid;
					if (True(e.ParaFrame[ParaFrameId].flags & 2048))
					{
						DashStyle = DashStyle.Dot;
						LineWidth = 1;
					}

					p = new Pen(e.ParaFrame[ParaFrameId].LineColor, LineWidth);
					p.DashStyle = DashStyle;
					DrawShadowLine(gr, r.left, r.top, r.right, r.top, p, null);
					DrawShadowLine(gr, r.left, r.bottom, r.right, r.bottom, p, null);

					p.Dispose();
				}
			}
			return true;
		}

		/// <summary>
		/// Draws the footnote area of a page. It covers the background on screen, then stacks each
		/// footnote paragraph of the page below a gap of 50 twips. Finally it draws a short
		/// separator line in the middle of that gap, and on screen with borders hidden a dotted
		/// line near the bottom.
		/// </summary>
		internal bool DrawFootnote(Graphics gr, int FrameNo, bool screen)
		{
			dm("DrawFootnote");

			e.CurFrame = FrameNo;
			// This writes back into the frame: right spacing is set equal to left spacing, so the
			// text width w is symmetric.
			e.frame[FrameNo].SpaceRight = e.frame[FrameNo].SpaceLeft;

			int i;
			RECT r = new RECT();

			int x = e.frame[FrameNo].x + e.frame[FrameNo].SpaceLeft;
			int y;
			int LineY;
			int y2;
			int w = e.frame[FrameNo].width - e.frame[FrameNo].SpaceLeft - e.frame[FrameNo].SpaceRight;

			if (!screen)
				x += e.PrtLeftMarg;

			y = e.frame[FrameNo].y;

			if (screen)
			{
				r.left = x;

				if (e.BorderShowing)
					r.right = r.left + w;
				else
					r.right = e.TerWinOrgX + e.TerWinWidth;

				r.top = e.frame[FrameNo].y;
				r.bottom = r.top + e.frame[FrameNo].height;
				Color SaveBack = e.CurBackColor;

				e.CurBackColor = PageColor();

				SetBkColor(gr, e.CurBackColor);
				TerTextOut(gr, r.left, r.top, r, null, 0, null);

				e.CurBackColor = SaveBack;
				SetBkColor(gr, e.CurBackColor);
				// y2 is the 50-twip gap above the first footnote, in screen or printer units. Half
				// of it places the separator line.
				y2 = TwipsToScrY(50);
			}
			else
			{
				y2 = TwipsToUnitY(50);
			}

			y += y2;

			// find first footnote on this page
			int page = e.text[e.frame[FrameNo].PageFirstLine].page;
			Pen p = null;

			// Scans the frame's line range, stops at TotalLines, and takes only lines on the same
			// page as the first line that carry TX_NOTE. Each ExtractFootnote call returns the
			// height it used, which moves y down for the next one.
			for (i = e.frame[FrameNo].PageFirstLine; i <= e.frame[FrameNo].PageLastLine; i++)
			{
				if (i >= e.TotalLines)
					break;

				if (e.text[i].page != page ||
					(e.text[i].flags & tc.TX_NOTE) == 0)
					continue;

				y += ExtractFootnote(gr, x, y, i, GetSection(i), screen, true);
			}

			// Separator is light gray, a third of the text width. In RTL layout it runs from the
			// right edge to the two-thirds point.
			p = new Pen(ToColor(0xc0c0c0));

			if (p == null)
				return true;

			LineY = e.frame[e.CurFrame].y + y2 / 2;

			if (IsDefLangRtl())
			{
				DrawShadowLine(gr, x + w, LineY, x + (w * 2 / 3), LineY, p, null);
			}
			else
			{
				DrawShadowLine(gr, x, LineY, x + (w / 3), LineY, p, null);
			}

			p.Dispose();

			// The bottom line sits half a gap above the frame's bottom edge.
			LineY = e.frame[e.CurFrame].y + e.frame[e.CurFrame].height - y2 / 2;

			if (screen && false == e.BorderShowing) // draw a dotted line at bottom
			{
				DrawDottedLine(gr, x, LineY,
						e.frame[e.CurFrame].x + e.frame[e.CurFrame].width, LineY, Color.Black);
			}
			return true;
		}

		/// <summary>
		/// Wraps a footnote paragraph already loaded into e.wrap, e.WrapCfmt and e.WrapCharWidth
		/// (BufLen chars) into lines no wider than WrapWidth, and returns the total height. When
		/// DrawIt is set it also displays or prints each line at x, y. TerOpFlags2 bit 8 stays set
		/// for the whole call and is cleared at the end.
		/// </summary>
		internal int DrawOneFootnote(Graphics gr, int x, int y, int line, int BufLen, int WrapWidth, bool screen, bool DrawIt)
		{
			int height = 0;
			int index;
			int start = 0;
			int end, ChWdth, ThisWidth, UnitWidth, count, h, BaseHeight, tw;
			int LineCount = 0;
			int NewWidth = 0;
			bool SpaceFound = false;

			ushort[] WidthBuf = new ushort[MAX_WRAP_CHARS + 1];

			e.TerOpFlags2 |= 8;

			// Each pass builds one line from start to end inclusive, then continues after end.
			while (start < BufLen)
			{
				end = start;
				ChWdth = -1;
				ThisWidth = 0;

				// Lines after the first begin already offset by NewWidth, so continuation lines
				// are indented.
				if (LineCount > 0)
					ThisWidth = NewWidth;

				while (true)
				{
					tw = e.WrapCharWidth[end];

					UnitWidth = screen ? ScrToUnitX(tw) : tw;
					WidthBuf[end - start] = (ushort)tw;

					// On the first line, NewWidth adds the raw widths of characters up to and
					// including the first space, so it holds the width of the leading word plus
					// its space.
					if (LineCount == 0 && !SpaceFound)
						NewWidth += tw;

					if (e.wrap[end] == ' ')
						SpaceFound = true;

					// The line stops at a paragraph char or char 15, on width overflow, when the
					// buffer of MAX_WRAP_CHARS is full, or at the last char. The char at end is
					// still part of the line.
					if (e.wrap[end] == e.ParaChar || e.wrap[end] == 15 || // control char after this letter
						(ThisWidth + UnitWidth >= WrapWidth) || // no room to add this letter
						(end - start >= MAX_WRAP_CHARS) || // wrap buffers full
						(end + 1 >= BufLen)) // end of section
						break;

					if (e.wrap[end] == ' ')
						ChWdth = end;

					ThisWidth += UnitWidth;
					end++;
				}

				LineCount++;

				// If a space was seen and the line overflowed, the break moves back to the last
				// space. Example: WrapWidth 100, each char 10, text "abc defghijk": overflow hits
				// at the tenth char, so the line ends at the space (index 3) and the next one
				// starts at "d".
				if (ChWdth >= 0 && ThisWidth + UnitWidth > WrapWidth) // all one word
					end = ChWdth;

				count = end - start + 1;

				h = GetTextHeight(CopyArray(e.wrap, start, count),
						CopyArray(e.WrapCfmt, start, count), count, false,
						out BaseHeight, out tw);

				// h is in output units; on screen it is converted before adding to height, so the
				// result is in screen units when screen is true.
				if (screen)
					height += UnitToScrY(h);
				else
					height += h;

				if (DrawIt)
				{
					e.TerOpFlags |= 1024;

					e.TempCfmt = CopyArray(e.WrapCfmt, start);
					e.NextX = x;

					// if this is RTL text, find the segments for the Y
					if (True(e.text[line].flags2 & (int)TXTF2.PARA_IS_RTL))
					{
						e.ScrRtl = true;

						int SegCount;
						e.pScrSeg = GetLineSeg2(-1, WidthBuf,
								out SegCount, count, e.frame[e.CurFrame].SpaceLeft,
								CopyArray(e.wrap, start, count),
								CopyArray(e.WrapCfmt, start, count));
						e.TotalScrSeg = SegCount;

						e.CurScrSeg = 0;
					}

					if (screen)
					{
						// The per-char widths of this line are exposed through pLineCharWidth only
						// while DisplayText runs, then dropped.
						e.pLineCharWidth = new ushort[count + 1];

						if (True(e.pLineCharWidth))
							for (index = 0; index < count; index++)
								e.pLineCharWidth[index] = WidthBuf[index];

						GetTextHeight(CopyArray(e.wrap, start, count),
								CopyArray(e.WrapCfmt, start, count), count, true,
								out BaseHeight, out ChWdth);

						if (LineCount > 1)
							e.NextX += UnitToScrX(NewWidth);

						DisplayText(gr, 0, y, UnitToScrY(h), BaseHeight,
								CopyArray(e.wrap, start, count), count, line, false, 'T');
						y += UnitToScrY(h);

						e.pLineCharWidth = null;
					}
					else
					{
						if (LineCount > 1) // line already started
							e.NextX += NewWidth;

						PrintOneLine(line, gr, e.NextX, y,
								CopyArray(e.wrap, start, count),
								CopyArray(e.WrapCfmt, start, count), count,
								h, BaseHeight, null, e.text[line].pfmt, 0, 0, tw, e.CurFrame,
								e.PrtLeftMarg, e.PageX, WidthBuf, false, 0, 0);

						y += h;
					}

					if (True(e.text[line].flags2 & (int)TXTF2.PARA_IS_RTL)) // restore RTL status
					{
						e.ScrRtl = false;
						e.pScrSeg = null;
						e.TotalScrSeg = e.CurScrSeg = 0;
					}

					ResetTerOpFlag(1024);
				}

				start = end + 1;
			}

			ResetTerOpFlag2(8);

			return height;
		}

		/// <summary>
		/// Draws a section line number to the left of a text line. Only numbers that are a multiple
		/// of the section's LineStep are drawn. Example: SectLine 4, row 5 gives 10; with LineStep
		/// 5, 10 % 5 is 0, so "10" is drawn.
		/// </summary>
		internal bool DrawSectLineNbr(Graphics gr, int row, int x, int y, int BaseHeight)
		{
			string temp;
			int font = 0;
			int width = 0;
			int i, cnt, SectNo, LineStep;

			int SaveBkMode = 0;
			int RtlFlag;

			dm("DrawSectLineNbr");

			SectNo = e.frame[e.CurFrame].sect;
			i = e.SectLine + row + 1;
			LineStep = e.TerSect[SectNo].LineStep;

			if (i % LineStep > 0)
				return true;

			temp = i.ToString();

			if (IsDefLangRtl())
				RtlFlag = 128;
			else
				RtlFlag = 0;

			SetFont(gr, (ushort)font, 'T');
			cnt = temp.Length;

			for (i = 0; i < cnt; i++)
				width += LwrCharWidth(font, (e.InPrinting == false), temp[i]);

			// The number is right-aligned 360 twips left of x: first the gap is taken off, then
			// the text width measured char by char with font 0.
			x -= (e.InPrinting == true) ? TwipsToUnitX(360) : TwipsToScrX(360);
			x -= width;

			// Baselines are aligned: the line's BaseHeight minus the number font's BaseHeight,
			// plus its adjustment.
			if (e.InPrinting)
				y = y + BaseHeight - e.PrtFont[font].BaseHeight + e.PrtFont[font].BaseHeightAdj;
			else
				y = y + BaseHeight - e.TerFont[font].BaseHeight + e.TerFont[font].BaseHeightAdj;

			y += e.ScrYOffset;

			// When printing, background mode is transparent during output and the previous mode is
			// restored after.
			if (e.InPrinting)
			{
				SaveBkMode = SetBkMode(gr, TRANSPARENT);
			}

			if (e.ScrRtl && True(e.pScrSeg))
			{
				SIZE sz;
				GetTextExtentPoint(gr, e.TerCurFont, temp, temp.Length, out sz);
				x = RtlX(x, sz.cx, e.CurFrame, default(tc.StrLineSeg));
			}

			ExtTextOut(gr, x, y, RtlFlag, temp.ToCharArray(), cnt, null);

			if (e.InPrinting)
			{
				SetBkMode(gr, SaveBkMode);
			}

			return true;
		}

		internal int GetSectDisplayLine(int FrameNo)
		{
			int i, PageNum, FirstPageLine;
			int cnt = -1;

			if (e.frame[FrameNo].empty)
				return -1;

			if ((e.frame[FrameNo].flags & FRAME_HDR_FTR) > 0)
				return -1;

			if (e.frame[FrameNo].ParaFrameId > 0)
				return -1;

			if (e.frame[FrameNo].CellId > 0)
				return -1;

			FirstPageLine = e.frame[FrameNo].PageFirstLine;

			if (True(e.PfmtId[e.text[FirstPageLine].pfmt].flags & PAGE_HDR_FTR))
				return -1;

			int FirstSect = e.frame[FrameNo].sect;
			int SecondSect;

			if ((e.TerSect[FirstSect].flags & 512) == 0)
				return -1;

			PageNum = e.text[FirstPageLine].page;
			int PageStartLine = e.PageInfo[PageNum].FirstLine;

			int LastPageLine = e.PageInfo[PageNum].LastLine;
			int CurSect = GetSection(PageStartLine);

			for (i = PageStartLine; i <= LastPageLine; i++)
			{
				// Lines on other pages, in cells (cid), in frames (fid) or in header/footer
				// paragraphs are not counted.
				if (e.text[i].page != PageNum || e.text[i].cid > 0 || e.text[i].fid > 0 ||
					True(e.PfmtId[e.text[i].pfmt].flags & PAGE_HDR_FTR))
					continue;

				if (i > FirstPageLine)
					break;

				// CurSect is the section of the page's first line and never changes inside the
				// loop. When it differs from the frame's section, each line's own section is
				// checked, and one without flag 512 resets the count to -1.
				if (CurSect != FirstSect)
				{
					SecondSect = GetSection(i);

					if ((e.TerSect[SecondSect].flags & 512) == 0) // disregard the line nbrs
					{
						cnt = -1;
						continue;
					}
				}

				cnt++;
			}
			return cnt;
		}

		/// <summary>
		/// Draws a black vertical bar of the given height, 45 twips left of x. On screen with
		/// borders hidden the offset is 0.
		/// </summary>
		internal bool DrawTrackingLine(Graphics gr, int x, int y, int height)
		{
			int mod = 45;
			dm("DrawTrackingLine");

			if (false == e.InPrinting && false == e.BorderShowing)
				mod = 0;

			x -= (e.InPrinting == true) ? TwipsToUnitX(mod) : TwipsToScrX(mod);
			DrawShadowLine(gr, x, y, x, y + height, Pens.Black, null);
			return true;
		}


		/// <summary>
		/// Timer handler for animated pictures; the timer id minus TIMER_ANIM is the picture index.
		/// While printing, previewing or in a dialog it returns before KillTimer, so the timer
		/// stays set. Otherwise the timer is killed, and only restarted at the end when the
		/// picture's flag 64 is set.
		/// </summary>
		internal bool DrawAnimPict(int TimerId)
		{
			int NewPictNo;
			int PictNo = TimerId - TIMER_ANIM;

			if (e.InDialogBox || e.InPrinting || e.InPrintPreview) // can't draw a dialog box if we're printing; the preview pauses it
				return true;

			KillTimer(e.hTerWnd, TimerId);

			if (PictNo < 0 || PictNo >= e.TotalFonts)
				return false;

			if (!e.TerFont[PictNo].InUse || False(e.TerFont[PictNo].style & tc.WF_PICT_OBJ))
				return false;

			if (False(e.TerFont[PictNo].anim))
				return false;

			// TimerId is cleared before the flag 64 check, so an animation with that flag off
			// stops here with no timer recorded.
			e.TerFont[PictNo].anim.TimerId = 0;

			if (False(e.TerFont[PictNo].flags & 64))
				return true;

			NewPictNo = e.TerFont[PictNo].anim.NextAnim;

			if (!e.TerFont[NewPictNo].InUse || False(e.TerFont[NewPictNo].style & tc.WF_PICT_OBJ))
				return false;

			TerSetClipRgn();

			// The next animation picture takes the current one's display size. PictX/PictY are
			// window-relative, set by DrawRectObject, so the window origin is added back.
			e.TerFont[NewPictNo].CharWidth[24] = e.TerFont[PictNo].CharWidth[24]; // width
			e.TerFont[NewPictNo].height = e.TerFont[PictNo].height; // height

			if (e.TerFont[PictNo].FrameType != 0)
				SetPictSize(NewPictNo, TwipsToScrY(e.TerFont[NewPictNo].PictHeight), TwipsToScrX(e.TerFont[NewPictNo].PictWidth));

			PictOut(e.TerGr, e.TerFont[PictNo].PictX + e.TerWinOrgX, e.TerFont[PictNo].PictY + e.TerWinOrgY, -1, -1, NewPictNo, 1, -1, true);

			if (e.TerFont[PictNo].FrameType != 0)
				SetPictSize(NewPictNo, 0, 0, true);

			TerResetClipRgn();

			e.TerFont[PictNo].anim.CurAnim = NewPictNo;
			SetAnimTimer(PictNo);
			return true;
		}

		/// <summary>
		/// Shows the evaluation message box when evaluation mode is on. InDrawEval blocks re-entry
		/// while the box is open, and design mode skips it. The title shows expiry or days left
		/// when EvalDaysUsed is positive. Returns false only once expired.
		/// </summary>
		internal bool DrawEval()
		{
			string t, s = "";

			if (!tc.eval)
				return true;

			if (e.InDrawEval || e.InDesignMode())
				return true;

			e.EvalTimerCount++;

			e.InDrawEval = true;

			t = "";

			if (false == tc.expired)
				t += "License key not set! TE Edit Control (v13) is now running in the demo mode.\n\n";

			t += "Please visit our web site: www.vendor.example to purchase the product.\n";
			t += "\n";
			t += "If you have already purchased a license for this product, please set the license \n";
			t += "using the TerSetLicenseKey method.  Your license key is available in a \n";
			t += "distribution file called key.txt.";
			t += "\n";
			t += "\n";
			t += "\n";
			t += "Thank you.";

			if (tc.EvalDaysUsed > 0)
			{
				if (tc.expired)
					s = "***** EVALUATION EXPIRED *******";
				else
					s = "EVALUATION DAY(S) REMAINING: " + tc.EvalDaysRemaining;
			}
			else
				s = "Evaluation Message";

			ShowMessage(t, s, MessageBoxButtons.OK);
			e.InDrawEval = false;
			return !tc.expired;
		}

		/// <summary>
		/// Draws a horizontal line when y1 equals y2, otherwise a vertical line from x1. When
		/// printing, the op device context is released and short dashes are drawn with Graphics; on
		/// screen it sets every third pixel.
		/// </summary>
		internal bool DrawDottedLine(Graphics gr, int x1, int y1, int x2, int y2, Color color)
		{
			int x, y;
			int dots = 3;
			int spacing = 40;
			bool horizontal = true;
			Pen p = Pens.Black;

			if (y1 != y2)
				horizontal = false;

			if (e.InPrinting)
			{
				ReleaseOpDC(gr, true);

				if (horizontal)
				{
					// Printer step is the resolution divided by 40, at least 2, with each dash
					// half a step long. Example: UnitResX 600 gives a step of 15 and dashes of 7.
					// This branch does not swap ends, so it expects x1 <= x2 or y1 <= y2.
					dots = e.UnitResX / spacing;

					if (dots < 2)
						dots = 2;

					for (x = x1; x <= x2; x += dots)
						gr.DrawLine(p, x, y1, x + (dots / 2), y1);
				}
				else // vertical
				{
					dots = e.UnitResY / spacing;

					if (dots < 2)
						dots = 2;

					for (y = y1; y <= y2; y += dots)
						gr.DrawLine(p, x1, y, x1, y + (dots / 2));
				}
			}
			else // on screen
			{
				if (horizontal)
				{
					// On screen the ends are mirrored first for RTL, then ordered so the loop
					// always ascends.
					if (e.ScrRtl)
					{
						x1 = RtlX(x1, 0, e.CurFrame, default(tc.StrLineSeg));
						x2 = RtlX(x2, 0, e.CurFrame, default(tc.StrLineSeg));
					}

					if (x1 > x2)
						SwapInts(ref x1, ref x2);

					for (x = x1; x <= x2; x += dots)
						SetPixel(gr, x, y1, color);
				}
				else // vertical
				{
					if (y1 > y2)
						SwapInts(ref y1, ref y2);

					for (y = y1; y <= y2; y += dots)
						SetPixel(gr, x1, y, color);
				}
			}
			return true;
		}

		/// <summary>
		/// Draws a spell-check style wavy line pixel by pixel, after applying RTL mirroring and
		/// frame rotation to both ends. The offset follows WigCycle % 4, with 2 mapped to 0 and 3
		/// to -1. Tracing the loop gives offsets 0, 0, 1, 0, -1, 0, 1, 0, -1, and so on along the
		/// line.
		/// </summary>
		internal bool DrawWigglyLine(Graphics gr, int x1, int y1, int x2, int y2, Color color)
		{
			int x, y;
			int WigCycle = 0;
			int WigValue;
			bool horizontal = true;

			if (e.ScrFrameAngle != 0 || e.ScrRtl)
			{
				int xx, yy;

				if (e.ScrRtl)
				{
					x1 = RtlX(x1, 0, e.CurFrame, (True(e.pScrSeg) ? e.pScrSeg[e.CurScrSeg] : default(tc.StrLineSeg)));
					x2 = RtlX(x2, 0, e.CurFrame, (True(e.pScrSeg) ? e.pScrSeg[e.CurScrSeg] : default(tc.StrLineSeg)));
				}

				if (e.ScrFrameAngle != 0)
				{
					xx = FrameRotateX(x1, y1, e.CurFrame);
					yy = FrameRotateY(x1, y1, e.CurFrame);
					x1 = xx;
					y1 = yy;
					xx = FrameRotateX(x2, y2, e.CurFrame);
					yy = FrameRotateY(x2, y2, e.CurFrame);
					x2 = xx;
					y2 = yy;
				}
			}

			if (y1 != y2)
				horizontal = false;

			if (horizontal)
			{
				if (x1 > x2)
					SwapInts(ref x1, ref x2);

				WigValue = 0;

				for (x = x1; x <= x2; x++)
				{
					SetPixel(gr, x, y1 + WigValue, color);
					WigValue = WigCycle % 4;

					if (2 == WigValue)
					{
						WigValue = 0;
					}
					else if (3 == WigValue)
					{
						WigValue = -1;
					}

					WigCycle++;
				}
			}
			else // vertical
			{
				if (y1 > y2)
					SwapInts(ref y1, ref y2);

				WigValue = 0;

				for (y = y1; y <= y2; y++)
				{
					SetPixel(gr, x1 + WigValue, y, color);
					WigValue = WigCycle % 4;

					if (2 == WigValue)
					{
						WigValue = 0;
					}
					else if (3 == WigValue)
					{
						WigValue = -1;
					}

					WigCycle++;
				}
			}
			return true;
		}

		/// <summary>
		/// Sets every fourth pixel in black. There is no swap, so the loop draws only when the
		/// first end is not past the second.
		/// </summary>
		internal bool DrawLightDottedLine(Graphics gr, int x1, int y1, int x2, int y2)
		{
			int x, y;

			if (y1 == y2)
				for (x = x1; x <= x2; x += 4)
					SetPixel(gr, x, y1, Color.Black);
			else
				for (y = y1; y <= y2; y += 4)
					SetPixel(gr, x1, y, Color.Black);

			return true;
		}

		/// <summary>
		/// Same as the light variant but every second pixel.
		/// </summary>
		internal bool DrawDarkDottedLine(Graphics gr, int x1, int y1, int x2, int y2)
		{
			int x, y;

			if (y1 == y2)
				for (x = x1; x <= x2; x += 2)
					SetPixel(gr, x, y1, Color.Black);
			else
				for (y = y1; y <= y2; y += 2)
					SetPixel(gr, x1, y, Color.Black);

			return true;
		}

		/// <summary>
		/// Top and left edges use the solid pen, bottom and right the shadow pen, which gives a
		/// raised look. Each edge is a single line, because null is passed as the second pen.
		/// </summary>
		internal bool DrawShadowBox(Graphics gr, int x1, int y1, int x2, int y2, Pen hSolidPen, Pen hShadowPen)
		{
			DrawShadowLine(gr, x1, y1, x2, y1, hSolidPen, null);
			DrawShadowLine(gr, x1, y2, x2, y2, hShadowPen, null);
			DrawShadowLine(gr, x1, y1, x1, y2, hSolidPen, null);
			DrawShadowLine(gr, x2, y1, x2, y2, hShadowPen, null);
			return true;
		}

		/// <summary>
		/// Draws a line and optionally a shadow copy. It goes through the GDI path when an op
		/// device context is open, otherwise through OurDrawLine.
		/// </summary>
		internal bool DrawShadowLine(Graphics gr, int x1, int y1, int x2, int y2, Pen SolidPen, Pen ShadowPen)
		{
			if (OpDCIsOpen(gr))
				return DrawShadowLine32(gr, x1, y1, x2, y2, SolidPen, ShadowPen);

			OurDrawLine(gr, SolidPen, x1, y1, x2, y2);

			if (True(ShadowPen))
			{
				// With the same pen for both, only a vertical line shifts right by one or a
				// horizontal line down by one, thickening it. A diagonal line is redrawn in place.
				// With different pens both ends move one unit down-right.
				if (SolidPen == ShadowPen)
				{
					if (x1 == x2)
						x1 = x2 = x1 + 1;

					if (y1 == y2)
						y1 = y2 = y1 + 1;
				}
				else
				{
					x1++; x2++; y1++; y2++;
				}

				OurDrawLine(gr, ShadowPen, x1, y1, x2, y2);
			}
			return true;
		}

		internal void OurDrawLine(Graphics gr, Pen pen, int x1, int y1, int x2, int y2)
		{
			// Points are transformed when the OS cannot rotate and the frame is rotated, or when
			// RTL is on. Operator precedence groups the condition as (!OSCanRotate && angle != 0)
			// || ScrRtl.
			if (!tc.OSCanRotate && e.ScrFrameAngle != 0 || e.ScrRtl)
			{
				int xx1, yy1, xx2, yy2;

				if (e.ScrRtl)
				{
					x1 = RtlX(x1, 0, e.CurFrame, (True(e.pScrSeg) ? e.pScrSeg[e.CurScrSeg] : default(tc.StrLineSeg)));
					x2 = RtlX(x2, 0, e.CurFrame, (True(e.pScrSeg) ? e.pScrSeg[e.CurScrSeg] : default(tc.StrLineSeg)));
				}

				if (tc.OSCanRotate)
				{
					xx1 = x1;
					yy1 = y1;
					xx2 = x2;
					yy2 = y2;
				}
				else
				{
					xx1 = FrameRotateX(x1, y1, e.CurFrame);
					yy1 = FrameRotateY(x1, y1, e.CurFrame);
					xx2 = FrameRotateX(x2, y2, e.CurFrame);
					yy2 = FrameRotateY(x2, y2, e.CurFrame);
				}

				gr.DrawLine(pen, xx1, yy1, xx2, yy2);
			}
			else
			{
				gr.DrawLine(pen, x1, y1, x2, y2);
			}
		}

		/// <summary>
		/// GDI version of DrawShadowLine. Pens are created from the Pen objects and the shadow is
		/// always offset one unit down-right. The old pen is selected back before the created pens
		/// are deleted, because a GDI pen must not be deleted while selected into a DC.
		/// </summary>
		internal bool DrawShadowLine32(Graphics gr, int x1, int y1, int x2, int y2, Pen SolidPen, Pen ShadowPen)
		{
			IntPtr hSolidPen, hShadowPen = (IntPtr)0;
			IntPtr hOldPen, hDCOut;

			hDCOut = GetOpDC(gr);

			hSolidPen = CreatePen(SolidPen);

			hOldPen = SelectObject(hDCOut, hSolidPen);
			OurMoveToEx(hDCOut, x1, y1, (IntPtr)0);
			OurLineTo(hDCOut, x2, y2);

			if (True(ShadowPen))
			{
				hShadowPen = CreatePen(ShadowPen);
				SelectObject(hDCOut, hShadowPen);

				x1++; x2++; y1++; y2++;

				OurMoveToEx(hDCOut, x1, y1, (IntPtr)0);
				OurLineTo(hDCOut, x2, y2);
			}

			SelectObject(hDCOut, hOldPen);
			DeleteObject(hSolidPen);

			if (True(hShadowPen))
				DeleteObject(hShadowPen);

			return true;
		}

		/// <summary>
		/// This and the next two helpers pick the GDI routine when an op device context is open,
		/// and GDI+ on the Graphics otherwise.
		/// </summary>
		internal void OurFillPolygon(Graphics gr, Brush brush, Color BrushColor, Point[] pt)
		{
			if (OpDCIsOpen(gr))
			{
				Polygon(gr, BrushColor, pt);
				return;
			}

			gr.FillPolygon(brush, pt);
		}

		internal void OurFillRectangle(Graphics gr, Color BrushColor, RECT rect)
		{
			if (OpDCIsOpen(gr))
			{
				FillRect(gr, BrushColor, ref rect);
				return;
			}

			Brush hBrush = new SolidBrush(BrushColor);
			gr.FillRectangle(hBrush, ToRectangle(rect));
			hBrush.Dispose();
		}

		internal void OurEllipse(Graphics gr, bool fill, Color BrushColor, Pen pen, RECT rect)
		{
			if (OpDCIsOpen(gr))
			{
				Ellipse(gr, fill, BrushColor, pen, rect);
				return;
			}

			if (fill)
			{
				Brush b = new SolidBrush(BrushColor);
				gr.FillEllipse(b, ToRectangle(rect));
				b.Dispose();
			}

			// A null pen fills the ellipse without an outline.
			if (pen != null)
				gr.DrawEllipse(pen, ToRectangle(rect));
		}

		/// <summary>
		/// Skips any transform when RTL is off and either the OS can rotate or the frame angle is
		/// 0. Otherwise it mirrors x for RTL and rotates the point unless the OS rotates frames
		/// itself.
		/// </summary>
		internal bool OurMoveToEx(IntPtr hDC, int x, int y, IntPtr pPt)
		{
			if (tc.OSCanRotate || e.ScrFrameAngle == 0)
				if (false == e.ScrRtl)
					return MoveToEx(hDC, x, y, pPt);

			if (e.ScrRtl)
				x = RtlX(x, 0, e.CurFrame, (True(e.pScrSeg) ? e.pScrSeg[e.CurScrSeg] : default(tc.StrLineSeg)));

			int xx, yy;

			if (tc.OSCanRotate)
			{
				xx = x;
				yy = y;
			}
			else
			{
				xx = FrameRotateX(x, y, e.CurFrame);
				yy = FrameRotateY(x, y, e.CurFrame);
			}

			return MoveToEx(hDC, xx, yy, pPt);
		}

		/// <summary>
		/// Same transform rules as OurMoveToEx, so both ends of a GDI line are mapped the same way.
		/// </summary>
		internal bool OurLineTo(IntPtr hDC, int x, int y)
		{
			if (tc.OSCanRotate || e.ScrFrameAngle == 0)
				if (false == e.ScrRtl)
					return LineTo(hDC, x, y);

			if (e.ScrRtl)
				x = RtlX(x, 0, e.CurFrame, (True(e.pScrSeg) ? e.pScrSeg[e.CurScrSeg] : default(tc.StrLineSeg)));

			int xx, yy;

			if (tc.OSCanRotate)
			{
				xx = x;
				yy = y;
			}
			else
			{
				xx = FrameRotateX(x, y, e.CurFrame);
				yy = FrameRotateY(x, y, e.CurFrame);
			}

			return LineTo(hDC, xx, yy);
		}
	}
}
