/*
 * Draws the per-line extras of the editor view and handles selection state. It covers list bullets
 * and numbers, tab runs with their leaders and marks, visible-space dots, gaps left for paragraph
 * frames, the end-of-line clear, and the page-number box shown while the vertical thumb is
 * dragged. The tab, space and frame writers share the running x position e.NextX: each paints a
 * rectangle starting there and moves it right by the painted width, so they must be called in line
 * order. Several of them set editor-wide state (current format, TerOpFlags bits, ParaFrameSpace,
 * TabFlags) for their own calls and put it back before returning. The selection methods create the
 * control handle if needed, write the Hilight fields and repaint only on request.
 */
using System;

using SD = System.Drawing;
using SDI = System.Drawing.Imaging;
using SDL = System.Drawing.Drawing2D;
using SW = System.Windows.Forms;

namespace CalvoTia.TE
{
  /*******************************************************************

				    C D R A W
 *******************************************************************/
  partial class CDraw: COp
  {
    /// <summary>
    /// Picks a font, builds the bullet or number text and either draws it or, with DoDraw false,
    /// only reports the text in e.DlgText1 and the font id in e.DlgInt1. Every path returns true,
    /// including lines it skips.
    /// </summary>
    internal bool DrawBullet(SD.Graphics gr,int LineNo, int CurPara,int x,int y, int BaseHeight,bool DoDraw)
      //---------------------------------------
    {
      string bs;
      int i,j;
      int w=0;
      int sl,k=2,siz,tempFont;
      tempFont=0;
      string tstr;
      int StyId=e.PfmtId[CurPara].StyId;
      string sstr;
      string temp="HEADING";
      bool IsHeading,DefLangRtl;
      int rtl;
      bool IsLegal=false;
      int cfmt=-1;
      dm("DrawBullet");
      // Hidden lines and table-row lines get no bullet.
      if (IsHiddenLine(LineNo) || LineInfo(LineNo,LI_ROW)) return true;
      sstr=e.StyleId[StyId].name;
      sstr=sstr.ToUpper();
      // Case is ignored because the style name is upper-cased first; IsHeading only blocks the
      // NumberType 5 letter form further down.
      IsHeading=sstr.IndexOf(temp)==0? true: false;
      j=e.PfmtId[CurPara].BltId;
      // 128 is passed straight to ExtTextOut as its option value when the default language is
      // right-to-left.
      if (DefLangRtl=IsDefLangRtl())
        rtl=128;
      else rtl=0;
      // search for a line with non-blt text

      for(i=LineNo;i< e.TotalLines-1;i++)
      { if (True(e.text[i].flags&1)) break;
      }
      // The loop stops at the first line from LineNo whose flags have bit 1 set, or at
      // TotalLines-1; that line's last character sets the base font, and an empty line falls back
      // to font 0.
      if (e.text[i].len==0)tempFont=0;
      else
      { tempFont=cfmt=GetCurCfmt(i,e.text[i].len-1);
        // A base font with single or double underline is replaced by a copy without those style
        // bits, so the bullet is not underlined from the text's format.
        if (True(e.TerFont[tempFont].style&(tc.STYLE_ULINE|tc.STYLE_ULINED)))
        { int style=e.TerFont[tempFont].style;
          style=tc.ResetUintFlag(ref style,tc.STYLE_ULINE|tc.STYLE_ULINED);
          tempFont=GetNewFont(gr,tempFont,e.TerFont[tempFont].TypeFace, e.TerFont[tempFont].TwipsSize,style,
                                           e.TerFont[tempFont].TextColor,tc.CLR_WHITE,e.TerFont[tempFont].UlineColor,
                                           0,0,0,1,e.PfmtId[CurPara].StyId,0,0,0,null,0,1,0,
                                           e.TerFont[tempFont].TextAngle);
        }
      }
      // Bullets tied to a list override are handled here only on lines marked LFLAG_LIST; other
      // lines return without drawing.
      if (e.TerBlt[j].ls> 0)
      { if (True(e.text[LineNo].flags&LFLAG_LIST)) {
          tc.StrListLevel list;
          if (GetListLevelPtr(e.TerBlt[j].ls,e.TerBlt[j].lvl,out list))
          {
            // The first entry of list.text holds a count of the entries after it; an entry below 9
            // that differs from this bullet's level clears IsLegal.
            IsLegal=(list.NumType==1 || list.NumType==2) && (list.CharAft== 0 );
            if (IsLegal && list.text!=null && list.text.Length>0)
            { for(k=0;k<list.text[0];k++)
              { int kk=list.text[k+1];
                if (kk<9 && kk!=e.TerBlt[j].lvl) { IsLegal=false; break;}
              } //endfor k
            }
          }
        }
        else
          return true; // let treatment happen at next  level down
      }
      // A list-level bullet takes the level's font; if that font's color is automatic and the text
      // color is not, a recolored copy is made.
      if (e.TerBlt[j].IsBullet)
      { tc.StrListLevel list;
        if (GetListLevelPtr(e.TerBlt[j].ls,e.TerBlt[j].lvl,out list))
        { tempFont=list.FontId;
          if (IsSameColor(e.TerFont[tempFont].TextColor,tc.CLR_AUTO) && cfmt>=0
              && !IsSameColor(e.TerFont[cfmt].TextColor,tc.CLR_AUTO))
            tempFont=GetNewColor((ushort)tempFont,ToColorRef(e.TerFont[cfmt].TextColor),0,"",LineNo,0);
        }
        else
        {
          // Without a list level, the face comes from the bullet's font code, falling back to font
          // 0's face, at the base font's size.
          if (e.TerBlt[j].font==tc.GREEK_FONT)
          { tstr="Symbol";
          }
          else
          if (e.TerBlt[j].font==tc.WING_FONT)
          { tstr="Wingdings";
          }
          else {
            tstr=e.TerFont[0].TypeFace;
          }
          siz=e.TerFont[tempFont].TwipsSize;
          // Bullet character 168 is shrunk, e.g. 240 twips becomes 192 when printing or 180 on
          // screen.
          if (e.TerBlt[j].BulletChar==168)
          { if (e.InPrinting) siz=siz*4/5; else siz=siz*3/4;
          }
          tempFont=GetNewFont(gr,tempFont,tstr,siz,0,
                                 e.TerFont[tempFont].TextColor,tc.CLR_WHITE,
                                 e.TerFont[tempFont].UlineColor,
                                 0,0,0,1,e.PfmtId[CurPara].StyId,0,0,0,null,0,1,0,
                                 e.TerFont[tempFont].TextAngle);
        }
      }
      else
      if (True(e.text[LineNo].flags&LFLAG_LIST))
      { if (True(e.text[LineNo].tabw))
          tempFont=e.text[LineNo].tabw.ListFontId;
      }
      else
      {
        // && binds tighter than ||, so this is (HtmlMode and any style) or a field font; either
        // case gets a copy with style 0.
        if ( e.HtmlMode && True(e.TerFont[tempFont].style)
             || e.TerFont[tempFont].FieldId>0 )
        { tempFont=GetNewFont(gr,tempFont,e.TerFont[tempFont].TypeFace,
                              e.TerFont[tempFont].TwipsSize,0,
                              e.TerFont[tempFont].TextColor,tc.CLR_WHITE,
                              e.TerFont[tempFont].UlineColor,
                              0,0,0,1,e.PfmtId[CurPara].StyId,0,0,0,null,0,1,0,
                              e.TerFont[tempFont].TextAngle);
        }
        if (DefLangRtl && !e.TerFont[tempFont].rtl)
          tempFont=SetCurLangFont2(tempFont,e.DefInpLang);
      }
      // The font must be selected before the text-extent calls below measure with e.TerCurFont.
      SetFont(gr,(ushort)tempFont,'T');
      // Shifts y so baselines line up: with a line BaseHeight of 20, a font base of 15 and
      // adjustment 0, y moves down 5.
      if (e.TerFont[tempFont].BaseHeight>0)
      {
        if (e.InPrinting)
          y=y+BaseHeight-e.PrtFont[tempFont].BaseHeight+e.PrtFont[tempFont].BaseHeightAdj;
        else
          y=y+BaseHeight-e.TerFont[tempFont].BaseHeight+e.TerFont[tempFont].BaseHeightAdj;
      }

      if (e.TerBlt[j].IsBullet)
      {
          bs=e.TerBlt[j].BulletChar.ToString();

      }
      else
      if (True(e.text[LineNo].flags&LFLAG_LIST))
      { bs="";
        if (True(e.text[LineNo].tabw) && True(e.text[LineNo].tabw.ListText))
          bs=e.text[LineNo].tabw.ListText;
      }
      else
      { siz=0;
        // Plain numbered paragraphs count earlier items by walking back from the line above; siz
        // counts lines carrying flag 4 and lastline tracks the earliest same-level match.
        int lastline=LineNo;
        for (i=LineNo-1;i>=0;i--)
        { StyId=e.PfmtId[e.text[i].pfmt].BltId;
          if (LineInfo(i,LI_ROW)) continue;
          // In HTML mode the walk stops at a spaced-out paragraph start, a shallower level, a
          // cell, a differing start value or when this item is a bullet, and skips deeper levels.
          if (e.HtmlMode)
          { int lev=e.TerBlt[StyId].level;

            int pfmt=e.text[i+1].pfmt;
            bool rev=e.PfmtId[pfmt].SpaceBefore>0 && True(e.text[i+1].flags&4);
            if (rev || lev<e.TerBlt[j].level ||
                 !e.TerBlt[StyId].IsBullet &&  e.TerBlt[StyId].start!=e.TerBlt[j].start
               )
              break;
            if (StyId==0 || e.TerBlt[StyId].level>e.TerBlt[j].level) continue;
            if (LineInfo(i,LI_CELL) || e.TerBlt[j].IsBullet)
              break;
            if (True(e.text[i].flags&4)) siz++;
          }
          else
          { if (!True(StyId)) break;
            if (True(e.TerBlt[StyId].flags&tc.TBLTFLAGS_CONTINUE) || e.TerBlt[StyId].IsBullet) continue;
            if (e.TerBlt[StyId].start!=e.TerBlt[j].start) continue;
            if (True(e.text[i].flags&2) ) continue;
            if (e.TerBlt[StyId].level<e.TerBlt[j].level) break;
            // A same-level item with a different suffix, prefix or number type ends the run, so
            // differently styled lists number separately.
            if (e.TerBlt[StyId].level==e.TerBlt[j].level)
            { if (e.TerBlt[StyId].AftChar !=e.TerBlt[j].AftChar ||
                  strcmpi(e.TerBlt[StyId].BefText,e.TerBlt[j].BefText)!=0 ||
                  e.TerBlt[StyId].NumberType!=e.TerBlt[j].NumberType
                 )
                break;
              if (True(e.text[i].flags&4)) siz++;
              lastline=i;
            }
          }
        } //endfor i
        // The start value comes from lastline's bullet, which is the current one when nothing
        // matched; e.g. start 1 plus two counted lines gives 3, shown as "iii" for lower roman or
        // "C" for upper letter.
        StyId=e.PfmtId[e.text[lastline].pfmt].BltId;
        siz+=e.TerBlt[StyId].start;
        bs="";

        if (e.TerBlt[j].NumberType==tc.TBLT_LOWERLETTER)
          bs=AlphaFormat(siz,true);
        else
        if (e.TerBlt[j].NumberType==tc.TBLT_UPPERLETTER)
          bs=AlphaFormat(siz,false);
        else
        if (e.TerBlt[j].NumberType==tc.TBLT_LOWERROMAN)
          bs=romanize(siz,true);
        else
        if (e.TerBlt[j].NumberType==tc.TBLT_UPPERROMAN)
          bs=romanize(siz,false);
        else
        if (e.TerBlt[j].NumberType==tc.TBLT_ARABIC)
          bs=siz.ToString();
        else
        if (e.TerBlt[j].NumberType==5 && !IsHeading)
          bs=string.Format("{0}",(char)('A'+siz-1));
        // Roman numerals reuse IsLegal to take the text-width placement below instead of the
        // first-indent rule.
        IsLegal=(e.TerBlt[j].NumberType==tc.TBLT_LOWERROMAN || e.TerBlt[j].NumberType==tc.TBLT_UPPERROMAN);

        // Outside HTML, lastline's bullet prefix and suffix wrap the number, e.g. "(" and ')'
        // around 3 give "(3)".
        if (!e.HtmlMode)
        { if (e.TerBlt[StyId].BefText.Length>0)
          { string bs2=bs;
            bs=e.TerBlt[StyId].BefText;
            bs += bs2;
          }
          if (True((int)e.TerBlt[StyId].AftChar))
            bs += e.TerBlt[StyId].AftChar;
        }
        // A period is added in HTML mode or when there is neither prefix nor suffix, so 3 becomes
        // "3.".
        if (e.HtmlMode ||
            e.TerBlt[StyId].BefText.Length==0 && e.TerBlt[StyId].AftChar==0 )
          bs += ".";
      }
      // A page or section break line holding one character gets no bullet text.
      if (LineInfo(LineNo,LI_PAGE|LI_SECT) && e.text[LineNo].len==1)
        bs="";
      // w is the width of the text summed character by character, used to see whether it overflows
      // the first indent.
      sl=bs.Length;
      for(i=0; i<sl; i++)
        w += LwrCharWidth(tempFont,true,bs[i]);
      // Continuation bullets draw nothing and also skip the measure-only report.
      if (False(e.TerBlt[j].flags&tc.TBLTFLAGS_CONTINUE))
      { if (!DoDraw)
        { e.DlgText1=bs;
          e.DlgInt1=tempFont;
          return true;
        }
        y += e.ScrYOffset;
        // When printing, the background mode is set to 1 and the previous mode held in k is
        // restored after drawing.
        if (e.InPrinting) k=SetBkMode(gr,1);
        // Legal and roman text is moved left by its own width, capped at left plus first indent in
        // twips, e.g. 1400 twips of text with 720+360 indent moves back only 1080 twips, and x
        // never goes below 0.
        if (IsLegal)
        { SIZE sz;
          GetTextExtentPoint(gr,e.TerCurFont,bs,bs.Length,out sz);
          int tw;
          if (e.InPrinting) tw=UnitToTwipsX(sz.cx);
          else              tw=ScrToTwipsX (sz.cx);
          if (e.PfmtId[CurPara].LeftIndentTwips + e.PfmtId[CurPara].FirstIndentTwips< tw)
          { tw=e.PfmtId[CurPara].LeftIndentTwips + e.PfmtId[CurPara].FirstIndentTwips;
            if (e.InPrinting) sz.cx=TwipsToUnitX(tw);
            else              sz.cx=TwipsToScrX (tw);
          }
          x -= sz.cx;
          if (x<0) x=0;
        }
        else
        if (False(e.text[LineNo].flags&LFLAG_LIST) &&
            w>Math.Abs(e.PfmtId[CurPara].FirstIndent))
        { x -= w-Math.Abs(e.PfmtId[CurPara].FirstIndent);
          if (x<0) x=0;
        }
            // On a right-to-left screen segment the x position is mirrored using the measured
            // width.
            if (e.ScrRtl && True(e.pScrSeg))
            { SIZE asz;
              GetTextExtentPoint(gr,e.TerCurFont,bs,bs.Length,out asz);
              x=RtlX(x,asz.cx,e.CurFrame);
            }
        ExtTextOut(gr,x, y, rtl, bs.ToCharArray(), sl,null);
        if (e.InPrinting) SetBkMode(gr,k);
        if (True(e.TerFont[tempFont].style&(tc.STYLE_ULINE|tc.STYLE_ULINED)) )
        { int dx;
          short yy;
          SIZE sz;
          GetTextExtentPoint(gr,e.TerCurFont,bs,bs.Length,out sz);
          dx=-sz.cx;
          yy=(short)(e.TerFont[tempFont].BaseHeight-e.TerFont[tempFont].BaseHeightAdj);
          y += yy;
          SD.Pen ulinePen=new SD.Pen(e.TerFont[tempFont].TextColor);
          DrawShadowLine(gr,x,y,x-dx,y, ulinePen, null);
          if (True(e.TerFont[tempFont].style&tc.STYLE_ULINED))
          {
            if (e.InPrinting) y += TwipsToUnitY(30);
            else              y += TwipsToScrY(30);
            DrawShadowLine(gr,x,y,x-dx,y, ulinePen, null);
          }
          ulinePen.Dispose();
        }
      }
      return true;
    } // endproc DrawBullet

    /// <summary>
    /// Fills the tab's width of background at e.NextX, advances NextX by width, then draws an
    /// optional arrow mark and the tab's leader or underline.
    /// </summary>
    internal bool WriteTab(SD.Graphics gr,int line,int y, int RectY, int height,
                           int BaseHeight, int width)
      //--------------------------------------------------------------------
      {
      int m=e.PfmtId[e.text[line].pfmt].TabId;
      int j;
      // In page mode the x position is made relative to the frame's left edge plus its left
      // spacing before the tab lookup.
      int xpos=e.NextX;
      if (e.TerArg.PageMode)
        xpos=xpos-(e.frame[e.CurFrame].x+e.frame[e.CurFrame].SpaceLeft);
      RECT rect=new RECT();
      byte flags;
      // Only the leader flags are used here; they are parked in e.TabFlags and cleared again
      // before returning.
      GetTabPos(e.text[line].pfmt,e.TerTab[m],xpos,out tc.SkipInt,out tc.SkipInt, out flags, true);
      e.TabFlags=flags;
      e.NextTab++;
      rect.left=e.NextX; e.NextX=rect.right=rect.left+width;
      rect.top=RectY;
      rect.bottom=RectY+height;
      // shade in tab space
      TerTextOut(gr,e.NextX,y, rect,null,0,null,0);
      if (e.ShowParaMark)
      {
        // The arrow is a 10-pixel shaft centered in the tab with a 4-pixel head; a narrower tab
        // gets a shaft as wide as the tab, e.g. a 30-pixel tab at 100 puts the shaft from 110 to
        // 120.
        int len=10;
        int hlen=4;
        SD.Point[] arrow= new SD.Point[3];
        int i1=rect.left+(rect.right-rect.left)/2-len/2;
        if (i1<rect.left) { i1=rect.left; len=rect.right-rect.left;}
        int i2=(i1+len);
        if (i2>rect.right)
          i2=rect.right;
        if (i2-i1>len/2)
        { int iy1=rect.top + BaseHeight-5;
          if (iy1<=rect.top) iy1=rect.top+1;
          DrawShadowLine(gr,i1,iy1,i2,iy1,SD.Pens.Black,null);
          arrow[0].X=i2;         arrow[0].Y=iy1;
          arrow[1].X=i2-hlen;  if (arrow[1].X<rect.left) arrow[1].X=rect.left;
          arrow[1].Y=iy1-hlen/2;
          arrow[2].X=i2-hlen;  if (arrow[2].X<rect.left) arrow[2].X=rect.left;
          arrow[2].Y=iy1+hlen/2;
          if (e.ScrRtl)
            for (j=0;j<3;j++)
              arrow[j].X=RtlX(arrow[j].X,0,e.CurFrame);
          SD.Brush brush=SD.Brushes.Black;
          OurFillPolygon(gr,brush,SD.Color.Black,arrow);
        }
      }
      // Dot leaders sit on the baseline, hyphen leaders use a dotted pen 2 pixels higher, and
      // thick leaders or underlined text draw a solid line, with a second one 2 pixels lower for
      // double underline.
      if (e.TabFlags==tc.TAB_LEADER_DOT)
      { int iy=RectY+BaseHeight;
        if (iy<=RectY)iy=RectY+1;
        DrawDottedLine(gr,rect.left,iy,rect.right,iy, e.CurForeColor);
      }
      else
      if (e.TabFlags==tc.TAB_LEADER_HYPH)
      { SD.Pen dashpen=new SD.Pen(e.CurForeColor);
        int i=RectY+BaseHeight-2;
        if (i<=RectY)i=RectY+1;
        dashpen.DashStyle=SDL.DashStyle.Dot;
        DrawShadowLine(gr,rect.left,i,rect.right,i,dashpen,null);
        dashpen.Dispose();
      }
      else
      if (e.TabFlags==tc.TAB_LEADER_THICK
          || True(e.TerFont[e.CurFmtId].style&(tc.STYLE_ULINE|tc.STYLE_ULINED)) )
      { SD.Pen ulinePen=new SD.Pen(e.CurForeColor,True(e.TerFont[e.CurFmtId].style&tc.STYLE_BOLD)? 1: 0);
        int i=RectY+BaseHeight;
        if (i<=RectY)i=RectY+1;

        DrawShadowLine(gr,rect.left,i,rect.right,i,ulinePen,null);;
        if (True(e.TerFont[e.CurFmtId].style&tc.STYLE_ULINED))
        { i+=2;
          DrawShadowLine(gr,rect.left,i,rect.right,i,ulinePen,null);;
        }
        ulinePen.Dispose();
      }
      if (True(e.TerFont[e.CurFmtId].style&tc.STYLE_ULINE) && !HiddenText(e.CurFmtId) )
      DrawShadowLine
        (gr,rect.left,y+e.TerFont[e.CurFmtId].BaseHeight+1,
         rect.right,y+e.TerFont[e.CurFmtId].BaseHeight+1,SD.Pens.Black,null);
      e.TabFlags=0;
      return true;
    } //endproc WriteTab




  /// <summary>
  /// Fills a space's width at e.NextX, advances NextX, and marks its center with a dot a quarter of
  /// the font base height, kept between 1 and width-1; e.g. base 24 and width 12 give a 6-pixel dot
  /// at left+3.
  /// </summary>
  internal bool WriteSpace(SD.Graphics gr,int line, int y, int RectY, int height,
                                       int BaseHeight, int width)
//------------------------------------------
  { RECT rect=new RECT();
    rect.left=e.NextX; e.NextX=rect.right=rect.left+width;
    rect.top=RectY;
    rect.bottom=RectY+height;
    TerTextOut(gr,e.NextX,y, rect,null,0,null,0);
    short i=(short)(e.TerFont[e.CurFmtId].BaseHeight/4);
    if (i>=width)
      i=(short)(width-1);
    if (i<1) i=1;
    rect.left=rect.left+width/2-i/2;
    rect.right=rect.left+i;
    rect.top=rect.top+ BaseHeight- e.TerFont[e.CurFmtId].BaseHeight/2;
    rect.bottom=rect.top+i;
    // Dots of 4 pixels or less are filled squares; larger ones are filled ellipses.
    if (i<=4)
      OurFillRectangle(gr,e.CurForeColor,rect);
    else
      OurEllipse(gr,true,e.CurForeColor,null,rect);
    return true;

  }

  /// <summary>
  /// Covers the gap from e.NextX to a paragraph frame and then the frame's own width, storing their
  /// sum in FrameScrWidth; e.g. frame start 300, NextX 250 and width 100 give 150 and leave NextX
  /// at 400.
  /// </summary>
  internal bool WriteFrameSpace(SD.Graphics gr,int line, int y, int height)
//-----------------------------------------------------------
  { int right,left,spaceneeded;
    RECT rect=new RECT();
    bool rtl=True(e.text[line].flags2&(int)TXTF2.PARA_IS_RTL);
    dm("WriteFrameSpace");
    left=e.text[line].tabw.FrameX;
    left += e.text[line].x;
    spaceneeded=UnitToScrX(left)-e.NextX;
    if (spaceneeded<0) spaceneeded=0;
    right=UnitToScrX(e.text[line].tabw.FrameWidth);
    e.text[line].tabw.FrameScrWidth=spaceneeded+right;
    if (spaceneeded>0)
    { rect.left=e.NextX; e.NextX=rect.right=rect.left+spaceneeded;
      rect.top=y;
      rect.bottom=y+height;
      SetColor(e.TerGr,'T',0);
      // Right-to-left paragraphs still advance NextX but skip painting.
      if (!rtl) TerTextOut(gr,e.NextX,y, rect,null,0,null,0);
    }
    if (right>0)
    { rect.left=e.NextX; e.NextX=rect.right=rect.left+right;
      rect.top=y;
      rect.bottom=y+height;
      SetColor(e.TerGr,'T',0);
      // ParaFrameSpace is set only around the paint of the frame's own part.
      e.ParaFrameSpace=true;
      if (!rtl) TerTextOut(gr,e.NextX,y, rect,null,0,null,0);
      e.ParaFrameSpace=false;
    }
    return true;
  }

    internal bool ClearEOL(SD.Graphics gr,int x,int y,int LastX,int height,bool ClearBknd)
//--------------------------------------------------------------
// clears to end of current line
// x is current line output x position
// y is top
// LastX is right border of func
//
// height==0 means don't produce output.
{ RECT rect=new RECT();
  dm("ClearEOL");

  // Rows are clipped to the window's left edge and to one pixel past its right edge only when they
  // start above the window's bottom.
  if (x==LastX || height==0) return true;
  rect.left=x;
  if ( rect.left<e.TerWinOrgX && y<(e.TerWinOrgY+e.TerWinHeight))
    rect.left=e.TerWinOrgX;
  rect.top=y;
  rect.right=LastX;
  if (rect.right==e.TerWinOrgX+e.TerWinWidth)
    rect.right=rect.right+1;
  if ( rect.right>e.TerWinOrgX+e.TerWinWidth+1 && y<(e.TerWinOrgY+e.TerWinHeight))
    rect.right=e.TerWinOrgX+e.TerWinWidth+1;
  rect.bottom=y+height;
  int oldfmt=e.CurFmtId;
  // Format 0 supplies the clearing color; the caller's format is restored at the end.
  e.CurFmtId=0;
  SetColor(gr,'T',(ushort)e.CurFmtId);
  if (ClearBknd)
  { e.TerOpFlags |= 32;
  }
  e.TerOpFlags |= 536870912;
  // Rows below the window are painted whole; others go through WriteSpaceRect so paragraph frame
  // space is kept.
  if (y> e.TerWinOrgY + e.TerWinHeight)
    TerTextOut(gr,x,y, rect,null,0,null,0);
  else
    WriteSpaceRect(gr,rect);
  e.TerOpFlags=ResetTerOpFlag(536870912);
  if (ClearBknd)
    e.TerOpFlags=ResetTerOpFlag(32);
  e.CurFmtId= oldfmt;
  return true;
} //end of ClearEOL

  /// <summary>
  /// Splits a blank rectangle around paragraph frame space into a part before the frame, the frame
  /// part and the rest; e.g. 0..500 with offset 100 and width 150 paints 0..100, 100..250 and
  /// 250..500.
  /// </summary>
  internal bool WriteSpaceRect(SD.Graphics gr,RECT rect)
//----------------------------------
{ int left,right;
  // The rectangle is painted whole outside page mode, without paragraph frames, inside a paragraph
  // frame, or when no frame space is found.
  if (!e.TerArg.PageMode || !e.ContainsParaFrames
        || e.frame[e.CurFrame].ParaFrameId>0)
  { TerTextOut(gr,rect.left,rect.top,rect,null,0,null,0);
    return true;
  }
  GetFrameSpace(-1,rect,out left,out right,out tc.SkipInt);
  if (left==0 && right==0)
  { TerTextOut(gr,rect.left,rect.top,rect,null,0,null,0);
    return true;
  }
  left=rect.left+UnitToScrX(left);
  right=UnitToScrX(right);
  RECT brect;
  brect.top=rect.top;
  brect.bottom=rect.bottom;
  if (left>rect.left)
  {
    brect.left=rect.left;
    brect.right=left;
    if (brect.right>rect.right)
    brect.right=rect.right;
    TerTextOut(gr,brect.left,brect.top,brect,null,0,null,0);
  }
  if (right>0 && left<rect.right)
  { brect.left=left;
    brect.right=left+right;
    if (brect.right>rect.right)
      brect.right=rect.right;
    e.ParaFrameSpace=true;
    // The frame part is painted only when there is no background picture, with ParaFrameSpace set
    // around it.
    if (e.BkPictId==0)
      TerTextOut(gr,brect.left,brect.top,brect,null,0,null,0);
    e.ParaFrameSpace=false;
  }
  if (left+right < rect.right)
  { brect.left=left+right;
    brect.right=rect.right;
    TerTextOut(gr,brect.left,brect.top,brect,null,0,null,0);
  }
  return true;
}

  /// <summary>
  /// Moves the view for a thumb drag whose position is the high word of wParam; nothing happens
  /// unless it differs from VerScrollPos.
  /// </summary>
  internal bool VerThumbPos(int wParam)
    // processes scroll bar thumb box drag
//------------------------------
  { if (e.InPrintPreview)
    { PreviewPageVert(HIWORD(wParam));
    }
    else
    { if (e.VerScrollPos!=HIWORD(wParam))
      { int range=1000-e.VerThumbSize;
        if (e.TerArg.PageMode)
          PgmPageVert(HIWORD(wParam));
        else
        { TerPosLine(1+e.TotalLines*HIWORD(wParam)/range);
          e.BeginLine=e.CurLine;
          e.CurRow=0;
          PaintTer();
        }
      } // endif
    } //endif
    return true;
} //end of VerThumbPos

    /// <summary>
    /// Shows a box naming the page reached by a thumb position; returns false when there are no
    /// pages, nothing changed, the window is too short or the box would not fit.
    /// </summary>
    internal bool DrawPageBox(SD.Graphics gr, int pos)
//------------------------------------
  { int i, j, h;
    SD.Pen white=SD.Pens.White;
    SD.Pen black=SD.Pens.Black;
    bool HadWhite=false;
    string page;
    int range=1000-e.VerThumbSize;
    if (!e.PagesShowing || e.TotalPages<1 ) return false;
    if (!e.PageBoxShowing && pos==e.VerScrollPos) return false;
    int TotalHt=SumPageScrHeight(0,e.TotalPages)-e.TerWinHeight;
    // The position is turned into a pixel offset over all pages, and i becomes the first page
    // whose running height passes it, or the last page.
    int trackpixels=MulDiv(TotalHt,pos,range);
    int cumul=0;
    for (i=0;i<e.TotalPages-1;i++)
    { cumul += GetScrPageHt(i);
      if (cumul> trackpixels)
        break;
    }
    h=e.RulerFontHeight*3/2;
    j=TwipsToOrigScrX(1100);
    if (!e.PageBoxShowing)
    { e.PageBoxRect.top  =e.TerWinOrgY+pos*e.TerWinHeight/1000;
      if (e.PageBoxRect.top <=e.TerWinOrgY) e.PageBoxRect.top =e.TerWinOrgY+1;
      if (e.TerWinHeight <=h) return false;
      e.PageBoxRect.bottom =e.PageBoxRect.top +h;
      if (e.PageBoxRect.bottom >=e.TerWinOrgY+e.TerWinHeight)
      { e.PageBoxRect.bottom =e.TerWinOrgY+e.TerWinHeight-1;
        e.PageBoxRect.top =e.PageBoxRect.bottom -h;
      }
      // justify right
      e.PageBoxRect.right =e.TerWinOrgX+e.TerWinWidth-j/8;
      e.PageBoxRect.left =e.PageBoxRect.right -j;
      if (e.PageBoxRect.left < e.TerWinOrgX) return false;
      // BoxPage of -1 forces the first draw; after that the box is redrawn only when the page
      // changes.
      e.BoxPage =-1;
      e.PageBoxShowing=true;
    }

    if (i != e.BoxPage)
    { if (PageColor()==SD.Color.White)
      { white=new SD.Pen(ToColor(175,175,175));
        HadWhite=true;
      }
      SD.Brush brush=new SD.SolidBrush(ToColor(255,255,225));
      gr.FillRectangle(brush,ToRectangle(e.PageBoxRect));
      brush.Dispose();
      DrawShadowBox(gr,e.PageBoxRect.left , e.PageBoxRect.top , e.PageBoxRect.right ,
     		           e.PageBoxRect.bottom ,white,black);
      // With bit 128 of TerFlags2 the page's display number is shown, otherwise its 1-based index.
      if (True(e.TerFlags2&128))
      	page=e.MsgString[203]
            +e.PageInfo[i].DispNbr;
      else
      	page=e.MsgString[203]
            +(i+1);
      gr.DrawString(page,e.RulerFont,SD.Brushes.Black,
     		          new SD.PointF(e.PageBoxRect.left+j/8,
     					                  e.PageBoxRect.top+e.RulerFontHeight/4));
      e.BoxPage=i;
    }
    if (HadWhite) white.Dispose();
    return true;
  } //endproc DrawPageBox

  //--------------------------------------------

  public bool TerGetSelection(
               //---------------------------
  out int pBegLine,  // begin line
  out int pBegCol,   // begin column in line
  out int pEndLine,  // end line
  out int pEndCol    // end column
)
  { if (!e.IsHandleCreated)e.TerCreateControl();
    pBegLine=pBegCol=pEndLine=pEndCol=0;
    // With no selection the outputs stay 0 and false is returned.
    if (e.HilightType==(int)HilightEnums.HILIGHT_NORMAL)
      return false;
    pBegLine=e.HilightBegRow; pBegCol=e.HilightBegCol;
    pEndLine=e.HilightEndRow; pEndCol=e.HilightEndCol;
    // A line selection is widened to whole lines: column 0 of the first line to the full length of
    // the last.
    if (e.HilightType==(int)HilightEnums.HILIGHT_LINE)
    { pBegCol=0;
      pEndCol=e.text[e.HilightEndRow].len ;
    }
    return true;
  }

  public bool SelectTerText(         // select text
    int FirstLine,  // first line, or absolute position when FirstCol is negative
    int FirstCol,
    int LastLine,   // last line, or absolute position when LastCol is negative
    int LastCol,
    bool repaint     // true to repaint
)
{
  if (!e.IsHandleCreated)
    e.TerCreateControl();
  int ln;
  // A negative column means the line argument is an absolute position, converted to line and
  // column.
  if (FirstCol<0)
  {
    ln=FirstLine;
    AbsToRowCol(ln,out FirstLine,out FirstCol);
  }
  if (LastCol<0)
  {  ln=LastLine;
     AbsToRowCol(ln,out LastLine,out LastCol);
     // A non-empty selection ending at column 0 just after a line ending in a break is pulled back
     // to the end of that earlier line when word wrap is on.
     bool was0=FirstLine==LastLine && FirstCol==LastCol;
     if (!was0 && e.TerArg.WordWrap && LastCol==0
         && LastLine>0 && LineEndsInBreak(LastLine-1))
     { LastLine--;
       LastCol=e.text[LastLine].len;
     }
  }
  e.HilightType   =(int)HilightEnums.HILIGHT_COL;
  e.HilightBegRow =FirstLine;
  e.HilightBegCol =FirstCol;
  e.HilightEndRow =LastLine;
  e.HilightEndCol=LastCol;
  e.StretchHilight=false;
	if (repaint)
	{
		// check if just one picture is hilighted
		int cfmt=GetCurCfmt(e.HilightBegRow,e.HilightBegCol);
		e.PictureClicked= True(e.TerFont[cfmt].style&tc.WF_PICT_OBJ);
		// A single picture is selected when the first character has a picture format and the range
		// spans exactly one position; then, unless bit 16777216 of TerFlags is set, drag handles
		// are shown instead of a full repaint.
		if (e.PictureClicked)
		{ int t1=RowColToAbs(e.HilightBegRow,e.HilightBegCol);
		  int t2=RowColToAbs(e.HilightEndRow,e.HilightEndCol);
		  e.PictureClicked= t2==t1+1;
		}
		if (e.PictureClicked && False(e.TerFlags&16777216))
		{ e.PictureHilighted=false;
		  ShowPictureDragObjects(cfmt);
		}
		else
		  PaintTer();
	}
	return true;
} //end of SelectTerText

  public  bool DeselectTerText( // deselect text if anything was selected
    bool repaint     // true to repaint
)
{
  if (!e.IsHandleCreated)
    e.TerCreateControl();
  // Clearing the highlight type is enough; the stored begin and end fields are left as they were.
  e.HilightType=(int)HilightEnums.HILIGHT_NORMAL;

		if (repaint)
    	PaintTer();
		return true;
} //end of DeselectTerText

} //endof CDraw

  // END OF FILE
}
