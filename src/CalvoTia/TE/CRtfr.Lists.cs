/*
 * Reads styles, pictures, lists and list overrides from an RTF stream into the editor's shared
 * tables: e.StyleId, e.TerFont, e.ParaFrame, e.list and e.ListOr. UpdateRtfStylesheet saves the
 * current group's settings as a style and maps the RTF style number to a table slot through
 * cgroup.RtfSID. InitGroupFromStyle later follows that map to copy the style back into a group.
 * ReadRtfList fills e.list, and ReadRtfListOr builds overrides that find those lists by listid and
 * fills rtf.XlateLs, which UpdateRtfStylesheet reads through group.RtfLs. Modified groups are
 * written back into rtf.group by index.
 */
using System;

using System.Drawing;
namespace CalvoTia.TE {
internal partial class CRtfr:COp {
  #region InitGroupFromStyle
//=----------------------------------------------------------------=
internal bool InitGroupFromStyle(tc.ClsRtf rtf,int id
 ,int type,bool initialize) {
 // cgroup holds the RtfSID map that UpdateRtfStylesheet builds; group is the group at the current
 // nesting level.
 int j; tc.StrRtfGroup group,cgroup;
 cgroup=GetRtfGroup(rtf); group=rtf.group[rtf.GroupLevel];
// determine if we should paragraph style
 if(True(group.style&FNOTEALL)) return true;
// determine which style in file index table
 if(id>=cgroup.RtfSID.Length) return true;
 // RtfSID turns the RTF style number into a table slot, and -1 marks a number never defined.
 // Unknown or out-of-range styles return true, so they are skipped rather than treated as errors.
 id=cgroup.RtfSID[id]; if(id<0) return true;
 if(id>=e.TotalSID) return true;
 // Type 2 records a paragraph style; any other value records a character style.
 if(type==2) group.ParaStyId=id;
 else group.CharStyId=id;
 // When initialize is false, only the style id is recorded and the group's formatting stays as it
 // is.
 if(initialize) { // copy the settings to group
  // An empty typeface or a zero size in the style keeps the group's current value.
  if(e.StyleId[id].TypeFace.Length>0) 
   group.TypeFace=e.StyleId[id].TypeFace;
  if(e.StyleId[id].TwipsSize>0)
   group.PointSize2=e.StyleId[id].TwipsSize/10;
  // & binds tighter than |, so the group keeps its own FNOTEALL bits and takes every other style
  // bit from the style.
  group.style=e.StyleId[id].style|group.style&FNOTEALL;
  group.TextColor=e.StyleId[id].TextColor;
  group.TextBkColor=e.StyleId[id].TextBkColor;
  group.UlineColor=e.StyleId[id].UlineColor;
  group.expand=e.StyleId[id].expand;
  group.offset=e.StyleId[id].offset;
  // Indents, spacing, colours and tabs apply only to paragraph styles.
  if(type==2) {
   group.LeftIndent=e.StyleId[id].LeftIndentTwips;
   group.RightIndent=e.StyleId[id].RightIndentTwips;
   group.FirstIndent=e.StyleId[id].FirstIndentTwips;
   // Flags are OR'd in, so bits already set on the group stay set.
   group.flags=group.flags|e.StyleId[id].ParaFlags;
   group.pflags=group.pflags|e.StyleId[id].pflags;
   group.ParShading=e.StyleId[id].shading;
   group.SpaceBefore=e.StyleId[id].SpaceBefore;
   group.SpaceAfter=e.StyleId[id].SpaceAfter;
   group.SpaceBetween=e.StyleId[id].SpaceBetween;
   group.LineSpacing=e.StyleId[id].LineSpacing;
   group.ParaBkColor=e.StyleId[id].ParaBkColor;
   group.ParaBorderColor=e.StyleId[id].ParaBorderColor;
   group.OutlineLevel=e.StyleId[id].OutlineLevel;
   // The tab set is reached through the style's TabId, and the group receives the result of Copy()
   // rather than the e.TerTab entry itself.
   j=e.StyleId[id].TabId; group.tab=e.TerTab[j].Copy();
  }
 }
 // Writes the edited local group back so the ids and settings reach rtf.group.
 rtf.group[rtf.GroupLevel]=group; return true; 
} // end of CRtfr::InitGroupFromStyle
  #endregion InitGroupFromStyle
  #region Pictures
//=----------------------------------------------------------------------= 
internal bool BuildRtfAnimSeq(ref tc.StrRtfGroup group,tc.StrRtfPict pic
 ,int pict) {
 // rtf.FirstAnimPict names the picture slot that starts the sequence.
 tc.ClsRtf rtf=group.rtf; int font=rtf.FirstAnimPict;
 // If that slot is unused or is not a picture object, the call returns true and builds nothing.
 if(False(e.TerFont[font].InUse) || False(e.TerFont[font].style&tc.WF_PICT_OBJ))
  return true;
 // Otherwise the picture is built as a normal picture, and a failure is passed up to the caller.
 if(!BuildRtfPicture(ref group,pic,pict)) return false;
 return true;
} // end of CRtfr::BuildRtfAnimSeq

//=----------------------------------------------------------------------= 
internal bool BuildRtfPictFrame(ref tc.StrRtfGroup group,int pict) {
 int i,j; tc.ClsRtf rtf=group.rtf;
 // A negative slot means no frame is available, and the call fails.
 if((i=GetParaFrameSlot())<0) return false;
 e.ParaFrame[i]=new tc.StrParaFrame();
 e.ParaFrame[i].InUse=true; e.ParaFrame[i].DistFromText=180;
 // Links the picture to its new frame through ParaFID.
 e.ParaFrame[i].margin=0; e.TerFont[pict].ParaFID=i;
// determine frame type from shape alignment
 if(group.shape.align==1024) e.TerFont[pict].FrameType=1;  
 else if(group.shape.align==2) e.TerFont[pict].FrameType=2;
 else e.TerFont[pict].FrameType=3;
 // Any bit of mask 97 set in FrmFlags forces type 3 whatever the alignment.
 if(True(group.shape.FrmFlags&97))
  e.TerFont[pict].FrameType=3;
 i=e.TerFont[pict].ParaFID; e.ParaFrame[i].pict=pict; // build struct
 // Type 11 pictures take their size from the shape instead of from the picture data.
 if(e.TerFont[pict].PictType==11) {
  e.TerFont[pict].PictWidth=group.shape.width; 
  e.TerFont[pict].PictHeight=group.shape.height;
  e.ParaFrame[i].margin=0; e.ParaFrame[i].ShapeType=group.shape.type;
 }
 if(e.TerFont[pict].FrameType!=0) e.ParaFrame[i].ShapeType=group.shape.type;
 // The frame is the picture size plus the margin on both sides. With margin 0, a 1440-wide picture
 // gives a 1440-wide frame.
 e.ParaFrame[i].width=e.TerFont[pict].PictWidth+2*e.ParaFrame[i].margin;
 e.ParaFrame[i].height=e.TerFont[pict].PictHeight+2*e.ParaFrame[i].margin;
 e.ParaFrame[i].MinHeight=e.ParaFrame[i].height;
 // j collects the frame flags: the shape's FrmFlags plus the wrap bits chosen below.
 j=group.shape.FrmFlags; 
 if(group.shape.WrapType==tc.PM_LEFTWRAPTEXT_FWRAPTYP) j|=tc.PM_WRAPLEFT;
 else if(group.shape.WrapType==tc.PM_NONEWRAPTEXT_FWRAPTYP) j|=16512;
 // Each position is copied into three fields: the working value, Org and Group.
 e.ParaFrame[i].ParaY=group.shape.y; 
 e.ParaFrame[i].OrgY=group.shape.y; e.ParaFrame[i].GroupY=group.shape.y;
 e.ParaFrame[i].x=group.shape.x; e.ParaFrame[i].OrgX=group.shape.x;
 e.ParaFrame[i].GroupX=group.shape.x;
 // With bit 1 set, x is shifted left by the section's left margin. A twip is 1/1440 inch, so a
 // 1-inch margin subtracts 1440.
 if(True(j&1))
  e.ParaFrame[i].x-=(int)InchesToTwips(rtf.sect.LeftMargin);
 e.ParaFrame[i].ZOrder=group.shape.ZOrder;
 e.ParaFrame[i].BackColor=tc.CLR_WHITE;
 e.ParaFrame[i].flags=j;
 // Converts the twips size to screen units; height comes before width in the argument list.
 SetPictSize(pict,TwipsToScrY(e.TerFont[pict].PictHeight),
   TwipsToScrX(e.TerFont[pict].PictWidth),true);
 // Sets rtf.flags bit 4096 and, below, rtf.flags2 bit 8, and records the frame index in
 // rtf.PictFID. Type 11 pictures also set e.RtfParaFID.
 XlateSizeForPrt(pict); rtf.flags|=4096;
 if(e.TerFont[pict].PictType==11) e.RtfParaFID=i;
 rtf.flags2|=8; rtf.PictFID=i; return true;
} // end of CRtfr::BuildRtfPictFrame

//=----------------------------------------------------------------------= 
internal bool BuildRtfPicture(ref tc.StrRtfGroup group,tc.StrRtfPict pic
 ,int pict) {
 int i; tc.ClsRtf rtf=group.rtf;
 // Fills the picture slot from pic and from the current group.
 e.TerFont[pict].InUse=true; e.TerFont[pict].PictType=pic.type;
 e.TerFont[pict].ImageType=pic.ImageType; e.TerFont[pict].ObjectType=0;
 // The style always includes WF_PICT_OBJ, the bit that BuildRtfAnimSeq tests.
 e.TerFont[pict].style=tc.WF_PICT_OBJ|group.style;
 e.TerFont[pict].AuxId=group.AuxId; 
 e.TerFont[pict].PictAlign=pic.align;
 e.TerFont[pict].PictData=pic.data; e.TerFont[pict].offset=group.offset;
 e.TerFont[pict].CropLeft=pic.CropLeft; e.TerFont[pict].CropRight=pic.CropRight;
 e.TerFont[pict].CropTop=pic.CropTop; e.TerFont[pict].CropBot=pic.CropBot;
 // The original size is stored before the scaling and cropping below change pic.width and
 // pic.height.
 e.TerFont[pict].OrigPictWidth=pic.width; 
 e.TerFont[pict].OrigPictHeight=pic.height;
 e.TerFont[pict].image=pic.image; e.TerFont[pict].hMeta=pic.hMeta;
 // An unset alignment becomes 1 when group style bit 32 is set.
 if(e.TerFont[pict].PictAlign==0 && True(group.style&32))
  e.TerFont[pict].PictAlign=1;
 // The field id is copied only when it is nonzero, and the field code only when one is set.
 if(True(group.FieldId)) {
  e.TerFont[pict].FieldId=group.FieldId;
  if(True(rtf.FieldCode)) e.TerFont[pict].FieldCode=rtf.FieldCode;
 }
 i=e.TerFont[pict].PictType;
 // Scale is a percentage applied to the size and to the crop amounts; zero means no scaling. With
 // ScaleY 50, a height of 2000 becomes 1000.
 if(True(pic.ScaleY)) {
  pic.height=MulDiv(pic.height,pic.ScaleY,100);
  pic.CropTop=MulDiv(pic.CropTop,pic.ScaleY,100);
  pic.CropBot=MulDiv(pic.CropBot,pic.ScaleY,100); 
 }
 if(True(pic.ScaleX)) {
  pic.width=MulDiv(pic.width,pic.ScaleX,100);
  pic.CropLeft=MulDiv(pic.CropLeft,pic.ScaleX,100);
  pic.CropRight=MulDiv(pic.CropRight,pic.ScaleX,100);
 }
 // Crops are subtracted from the scaled size. A width of 1000 with CropLeft 100 and CropRight 100
 // ends at 800.
 if(pic.CropTop!=0) pic.height-=pic.CropTop; 
 if(pic.CropBot!=0) pic.height-=pic.CropBot;
 if(pic.CropLeft!=0) pic.width-=pic.CropLeft;
 if(pic.CropRight!=0) pic.width-=pic.CropRight;
 e.TerFont[pict].PictHeight=pic.height; e.TerFont[pict].PictWidth=pic.width; 
 // Form controls keep their form, are realized, and are then sized for the printer.
 if(i==tc.SSFORM) {
  e.TerFont[pict].form=pic.form; RealizeControl(pict,null);
  XlateSizeForPrt(pict);  
 }
 else if(i==6) {
  e.TerFont[pict].form=pic.form;
  e.TerFont[pict].FieldId=pic.FormId;
  if(e.TerFont[pict].FieldId==2) rtf.pict=pict;
  else {
   RealizeControl(pict,null); XlateSizeForPrt(pict);
  }
 }
 else { // just a regular picture
  // Ordinary pictures keep the bitmap's original pixel size and are sized the same way as in
  // BuildRtfPictFrame.
  e.TerFont[pict].bmWidth=pic.OrigWidth;
  e.TerFont[pict].bmHeight=pic.OrigHeight;
  SetPictSize(pict,TwipsToScrY(e.TerFont[pict].PictHeight),
    TwipsToScrX(e.TerFont[pict].PictWidth),true);
  XlateSizeForPrt(pict); 
 } return true;
} // end of CRtfr::BuildRtfPicture
  #endregion Pictures
  #region Lists
//=----------------------------------------------------------------------= 
internal bool UpdateRtfStylesheet(tc.ClsRtf rtf) {
 // do_what 2 stands for a paragraph style and 1 for a character style; group gflags bit 8 selects
 // character.
 int j,id; int do_what=2; int i;//should be char or para
 tc.StrRtfGroup cgroup,group;
 cgroup=GetRtfGroup(rtf,out int cgroup_level);
 // The style name is the text gathered in OutBuf, trimmed with its trailing ';' removed: " Heading
 // 1;" becomes "Heading 1". The buffer is then emptied.
 string name=rtf.OutBuf.Trim(); int length=name.Length; 
 if(length>0 && name[length-1]==';') length--; // remove the semi
 name=name.Substring(0,length); rtf.OutBufLen=0; rtf.OutBuf="";
 group=rtf.group[rtf.GroupLevel]; if(True(group.gflags&8))
  do_what=1;
// determine which style in file index table
 if(do_what==2) id=group.ParaStyId; else id=group.CharStyId;
 // Grows RtfSID to id+1 and marks the new entries -1, meaning unmapped. With MaxRtfSID 5 and id 8,
 // entries 5 to 8 become -1 and MaxRtfSID becomes 9.
 if(id>=cgroup.MaxRtfSID) { // see if we need more room in array
  if((cgroup.RtfSID=ReAlloc(cgroup.RtfSID,id+1))==null) {
   PrintError(108,"UpdateRtfStyleSheet"); return false;
  }
  for(i=cgroup.MaxRtfSID;i<=id;i++) cgroup.RtfSID[i]=-1;
  // Later writes to cgroup.RtfSID[id] go into the same array object, so no second write-back is
  // needed.
  cgroup.MaxRtfSID=id+1; rtf.group[cgroup_level]=cgroup;
 }
// see if style already exists in our table
 for(j=0;j<e.TotalSID;j++) {
  // A match needs the same style kind and a case-insensitive equal name.
  if(e.StyleId[j].InUse && e.StyleId[j].type==do_what &&
      strcmpi(name,e.StyleId[j].name)==0)
   break;
 }
 if(j<e.TotalSID) {
  // An existing style is only mapped, except slots 0 and 1 when RtfInput is below 2; those fall
  // through and are overwritten by the settings below.
  cgroup.RtfSID[id]=j; if(j>1 || e.RtfInput>=2) return true;
 }
 else { // see if we have enough room in style structure
  // A new slot is taken; if none is free, the call fails.
  j=GetStyleIdSlot(); if(j<0) return false;
  e.StyleId[j]=NewStyleId(); 
 }
// initialize the structure
 e.StyleId[j].InUse=true; e.StyleId[j].type=do_what; 
 e.StyleId[j].RtfIndex=id; cgroup.RtfSID[id]=j;
 e.StyleId[j].name=name;
 e.StyleId[j].next=group.NextStyId; e.StyleId[j].TypeFace=group.TypeFace;
 e.StyleId[j].FontFamily=0;  
 // Stored as PointSize2*10, which InitGroupFromStyle divides by 10 again.
 e.StyleId[j].TwipsSize=group.PointSize2*10;
 e.StyleId[j].style=group.style; e.StyleId[j].TextColor=group.TextColor;
 e.StyleId[j].TextBkColor=group.TextBkColor; 
 e.StyleId[j].UlineColor=group.UlineColor; e.StyleId[j].expand=group.expand;
 e.StyleId[j].offset=group.offset; e.StyleId[j].LeftIndentTwips=group.LeftIndent;
 e.StyleId[j].RightIndentTwips=group.RightIndent; 
 e.StyleId[j].FirstIndentTwips=group.FirstIndent;
 e.StyleId[j].ParaFlags=group.flags; 
 // Only the PFLAG_STYLES bits of the paragraph flags are kept in the style.
 e.StyleId[j].pflags=group.pflags&PFLAG_STYLES;
 e.StyleId[j].shading=group.ParShading; 
 e.StyleId[j].SpaceBefore=group.SpaceBefore;
 e.StyleId[j].SpaceAfter=group.SpaceAfter;
 e.StyleId[j].SpaceBetween=group.SpaceBetween;
 e.StyleId[j].LineSpacing=group.LineSpacing;
 e.StyleId[j].ParaBkColor=group.ParaBkColor;
 e.StyleId[j].ParaBorderColor=group.ParaBorderColor;
 e.StyleId[j].OutlineLevel=group.OutlineLevel;
 if(do_what==1) e.StyleId[j].flags=1;
// allocate lists and tabs
 if(group.RtfLs>0) {
  group.flags|=tc.RGFLAGS_RTFBULLET;
  tc.StrBlt blt=default; group.blt=blt.init(); group.blt.NumberType=5;
 }
 // XlateLs turns the RTF ls number into the override slot that ReadRtfListOr filled. This runs
 // even when RtfLs is 0.
 group.blt.ls=rtf.XlateLs[group.RtfLs]; group.blt.lvl=group.ListLvl;
 // A bullet id is made only when the bullet flag is set, whether now or earlier; every style gets
 // a tab id.
 if(True(group.flags&tc.RGFLAGS_RTFBULLET))
  e.StyleId[j].BltId=NewBltId(0,group.blt);
 e.StyleId[j].TabId=NewTabId(0,group.tab); 
 rtf.group[rtf.GroupLevel]=group; return true;
} // end of CRtfr::UpdateRtfStylesheet

//=----------------------------------------------------------------------=
internal int ReadRtfList(tc.ClsRtf rtf) {
 // These locals track which part of the list table is open and the group level where each part
 // began, so a closing brace can tell which part ended.
 int i; int group=0; int CurList=-1; bool ListLevel=false;
 int lvl=0; int NumLevels=0; bool text=false;
 bool list=false; int ListLevelGroup=0; int ListGroup=0;
 int TextGroup=0; int ch=0;
 tc.StrList list1=new tc.StrList(); tc.StrListLevel level1=default;
 string temp_string; int j,length;
// initialize
 level1=level1.init();
 // Marks the group as a list table. The loop reads words until the group that was open on entry
 // closes.
 group=rtf.GroupLevel; rtf.group[group].gflags|=tc.RGFLAGS_LISTTABLE;
 for(;;) { // while loop
  if(!GetRtfWord(rtf)) return 1;
  if(!rtf.GroupBegin) {
   if(rtf.GroupEnd) {
    if(rtf.GroupLevel<TextGroup) text=false; 
    // When a \list group closes, list1 is stored only if \listid gave it a slot, so a list without
    // \listid is dropped.
    if(list && rtf.GroupLevel<ListGroup) {
     if(CurList>=0) e.list[CurList]=list1;
     list=false;CurList=-1;
    }
    // When a level group closes, its font comes from the group just closed, at GroupLevel+1. A
    // plain font gives FontId 0.
    if(ListLevel && rtf.GroupLevel<ListLevelGroup) {
     ListLevel=false;
     if(IsRtfPlainFont(rtf,ref rtf.group[rtf.GroupLevel+1]))
      level1.FontId=0;
     else level1.FontId=GetRtfFontId(rtf,rtf.group[rtf.GroupLevel+1]);
     level1.FontStylesOff=rtf.group[rtf.GroupLevel+1].StyleOff;
     list1.level[lvl]=level1;       
    }
    // Reading continues while still inside the starting group and stops when that group closes.
    if(rtf.GroupLevel>=group) continue; break;
   }
   if(rtf.IsControlWord) {
    // A new list starts with 9 default levels. lvl is -1 so that the first \listlevel becomes
    // level 0.
    if(strcmpi(rtf.CurWord,"list")==0) {
     list1=new tc.StrList();
     list=true; ListGroup=rtf.GroupLevel; list1.InUse=true;     
     list1.LevelCount=NumLevels=9;
     list1.level=new tc.StrListLevel[NumLevels];
     for(j=0;j<NumLevels;j++) {
      tc.StrListLevel str1=default; list1.level[j]=str1.init();
     }
     lvl=-1;
    }
    else if(strcmpi(rtf.CurWord,"listtemplateid")==0) {
     list1.TmplId=rtf.IntParam;
    }
    else if(strcmpi(rtf.CurWord,"listrestarthdn")==0) { 
     if(True(rtf.IntParam)) list1.flags|=1;
    } 
    else if(strcmpi(rtf.CurWord,"listsimple")==0 ||
          strcmpi(rtf.CurWord,"listhybrid")==0) {
     // \listsimple with parameter "0" keeps 9 levels, any other parameter gives 1, and \listhybrid
     // gives 9. Reallocating when the count changes discards levels already read.
     if(strcmpi(rtf.CurWord,"listhybrid")==0)
      NumLevels=9;
     else
      NumLevels=(rtf.param=="0")?9:1; 
     if(list1.LevelCount!=NumLevels) {
      list1.level=new tc.StrListLevel[NumLevels];
      for(j=0;j<NumLevels;j++) { 
       tc.StrListLevel str1=default; list1.level[j]=str1.init();
      }
     }
     list1.LevelCount=NumLevels;
    }
    else if(strcmpi(rtf.CurWord,"listname")==0) {
     ReadRtfGroupText(rtf,out temp_string);
     length=temp_string.Length;
     if(length>0 && temp_string[length-1]==';')
      temp_string=temp_string.Substring(0,length-1);
     list1.name=temp_string;
    }
    else if(strcmpi(rtf.CurWord,"listid")==0) {
     // A listid that is already in use reuses and frees that slot; the search starts at 1, so slot
     // 0 is never matched. Otherwise a new slot is taken, and failure returns 2.
     list1.id=rtf.IntParam; // look for dup 
     for(i=1;i<e.TotalLists;i++)
      if(e.list[i].InUse && e.list[i].id==rtf.IntParam) break;
     if(i<e.TotalLists) {
      CurList=i; FreeList(CurList);
     }
     else // no dup, get a new one
      if((CurList=GetListSlot())<0) return 2;
    }
    else if(strcmpi(rtf.CurWord,"listlevel")==0) {
     // Each \listlevel moves to the next level, and levels past NumLevels are ignored. In a
     // one-level simple list, a second \listlevel is skipped.
     if(++lvl<0) continue;
     if(lvl>=NumLevels) continue;
     level1=list1.level[lvl]; level1.start=1;
     text=false; ListLevel=true; ListLevelGroup=rtf.GroupLevel;
     SetRtfFontDefault(rtf,rtf.group);
     if(e.TotalSID<=0) continue;
     if(e.StyleId[0].TwipsSize==0) continue;
     // The level's default size comes from style 0 when a style table exists and style 0 has a
     // size.
     rtf.group[rtf.GroupLevel].PointSize2=e.StyleId[0].TwipsSize/10;
    }
    else if(strcmpi(rtf.CurWord,"levelstartat")==0) {
     if(lvl<0) continue; if(lvl>=NumLevels) continue; 
     level1.start=rtf.IntParam;
    }
    else if(strcmpi(rtf.CurWord,"levelnfc")==0) {
     if(lvl<0) continue; if(lvl>=NumLevels) continue; 
     level1.NumType=rtf.IntParam;
    }
    else if(strcmpi(rtf.CurWord,"levelfollow")==0) {
     if(lvl<0) continue; if(lvl>=NumLevels) continue; 
     level1.CharAft=rtf.IntParam;
    }
    else if(strcmpi(rtf.CurWord,"levelindent")==0) {
     if(lvl<0) continue; if(lvl>=NumLevels) continue; 
     level1.MinIndent=rtf.IntParam;
    }
    else if(strcmpi(rtf.CurWord,"levelold")==0) {
     if(lvl<0) continue; if(lvl>=NumLevels) continue;
     if(rtf.IntParam<=0) continue;
     level1.flags|=2;
    }
    else if(strcmpi(rtf.CurWord,"levellegal")==0) {
     if(lvl<0) continue; if(lvl>=NumLevels) continue;
     if(rtf.IntParam<=0) continue;
     level1.flags|=8;
    }
    else if(strcmpi(rtf.CurWord,"levelnorestart")==0) {
     if(lvl<0) continue; if(lvl>=NumLevels) continue;
     level1.flags|=32;
    }
    else if(strcmpi(rtf.CurWord,"leveltext")==0) {
     // The gflags bit is set on the group even when the level is out of range.
     rtf.group[rtf.GroupLevel].gflags|=134217728;
     if(lvl<0) continue; if(lvl>=NumLevels) continue; 
     text=true; TextGroup=rtf.GroupLevel; ch=0;        
    }
    else if(strcmpi(rtf.CurWord,"levelnumbers")==0) {
     rtf.group[rtf.GroupLevel].gflags|=268435456;
    }
    else {
     // Other words go to ProcessRtfControl; a nonzero result stops the read and is returned.
     i=ProcessRtfControl(rtf); if(i==0) continue; return i;
    }
   }
   else if(text) { // group text
    // Level text is built from OutBuf and then from CurWord, starting at IgnoreCount. Only the
    // first 49 characters are stored, but ch keeps counting.
    if(rtf.OutBufLen>0) {
     for(i=0;i<rtf.OutBufLen;i++) {
      if(ch<49) level1.text[ch]=rtf.OutBuf[i]; 
      ch++;
     }
    }
    for(i=rtf.group[rtf.GroupLevel].IgnoreCount;i<rtf.WordLen;i++) {
     if(ch<49) level1.text[ch]=rtf.CurWord[i];
     ch++;
    }
    rtf.OutBuf=""; rtf.OutBufLen=0;
    rtf.group[rtf.GroupLevel].IgnoreCount=0;
    // A terminator follows the text when it fits. If text has 50 entries, 60 input characters
    // store 49 and leave no terminator.
    if(ch<level1.text.Length) level1.text[ch]='\0';
   }
  }
 }
 // Returns 0 on success, 1 when the word stream ends, 2 when no list slot is free, or a
 // ProcessRtfControl code.
 return 0;
} // end of CRtfr::ReadRtfList
//=----------------------------------------------------------------------=
internal int ReadRtfListOr(tc.ClsRtf rtf) {
 int i,j;int group=0;
 int ListGroup=0,level=0,TextGroup=0;
 bool OverLevel=false,text=false,ListLevel=false,ListOverride=false;
 int OverLevelGroup=0,ListLevelGroup=0,LevelCount=0; int ch=0;
 tc.StrListOr list=new tc.StrListOr(); bool recnew=false;
 tc.StrListLevel level1=default; tc.StrList cur_list;
 level1=level1.init();
 group=rtf.GroupLevel; rtf.group[group].gflags|=tc.RGFLAGS_LISTTABLE;
// clear out ls array
 for(i=0;i<e.TotalListOr;i++) e.ListOr[i].RtfLs=0; 
// group here
 for(;;) { // while loop
  if(!GetRtfWord(rtf)) return 1;
  if(!rtf.GroupBegin) {
   if(rtf.GroupEnd) {
    if(rtf.GroupLevel<TextGroup) text=false;
    // Closing an \lfolevel group saves the edited level into the override.
    if(OverLevel && rtf.GroupLevel<OverLevelGroup) {
     OverLevel=false;
     if(level>=0) list.level[level]=level1; 
    }
    // The font is taken only when GetRtfFontId returns more than 0; otherwise the base list's font
    // stays.
    if(ListLevel && rtf.GroupLevel<ListLevelGroup) {
     ListLevel=false; 
     j=GetRtfFontId(rtf,rtf.group[rtf.GroupLevel+1]);
     if(j>0) level1.FontId=j;
     level1.FontStylesOff=rtf.group[rtf.GroupLevel+1].StyleOff;    
    }
    if(ListOverride && rtf.GroupLevel<ListGroup) {
     ListOverride=false;
     // With RtfInput 2 or more, an unclaimed override equal to the new one is freed and its slot
     // reused. Otherwise a new slot is taken, and failure returns 2.
     if(e.RtfInput>=2) {
      for(i=0;i<e.TotalListOr;i++) {
       if(e.ListOr[i].InUse && e.ListOr[i].RtfLs<=0 &&
          IsSameListOr(e.ListOr[i],list)) {
          FreeListOr(i); break;
       }
      }
     }
     else i=e.TotalListOr;
     if(i==e.TotalListOr) 
      if((i=GetListOrSlot())<0) return 2;
     // XlateLs maps the RTF ls number to this slot for UpdateRtfStylesheet.
     e.ListOr[i]=list; rtf.XlateLs[list.RtfLs]=i;
    }
    if(rtf.GroupLevel>=group) continue; break;
   }
   if(rtf.IsControlWord) {
    if(strcmpi(rtf.CurWord,"listoverride")==0) {
     // A new override has no levels until \listoverridecount sets them.
     list=new tc.StrListOr(); list.InUse=true;
     list.LevelCount=LevelCount=0; level=-1;
     ListLevel=false; ListOverride=true; ListGroup=rtf.GroupLevel;
    }
    else if(strcmpi(rtf.CurWord,"listoverridecount")==0) {
     // Allocates the given number of default levels; 0 leaves level as null.
     LevelCount=rtf.IntParam;
     if(list.LevelCount!=LevelCount) {
      list.level=null;
      if(LevelCount>0) {
       list.level=new tc.StrListLevel[LevelCount];
       for(i=0;i<LevelCount;i++) {
        tc.StrListLevel str1=default; list.level[i]=str1.init();
       }
      }
     }
     list.LevelCount=LevelCount;
    }
    else if(strcmpi(rtf.CurWord,"listid")==0) {
     // Finds the base list by listid. An unknown id falls back to the last index: with TotalLists
     // 4 and no match, ListIdx is 3.
     for(i=1;i<e.TotalLists;i++)
      if(e.list[i].InUse && e.list[i].id==rtf.IntParam) break;
     if(i==e.TotalLists) i--;
     list.ListIdx=i;
    }
    else if(strcmpi(rtf.CurWord,"ls")==0) {
     list.RtfLs=rtf.IntParam;
    }
    else if(strcmpi(rtf.CurWord,"lfolevel")==0) {
     // Each \lfolevel starts from a copy of the base list's level, so the override changes only
     // the values it names.
     if(++level<0) continue;
     if(level>=LevelCount) continue;
     OverLevel=true; OverLevelGroup=rtf.GroupLevel; level1=list.level[level];
     text=false; cur_list=e.list[list.ListIdx];
     if(level<cur_list.LevelCount)
      level1=cur_list.level[level].Copy();
     // recnew is reset for each level, so \levelstartat counts only after \listoverridestartat
     // inside the same level.
     SetRtfFontDefault(rtf,rtf.group); recnew=false;
    }
    else if(strcmpi(rtf.CurWord,"listlevel")==0) {
     // A \listlevel inside an override only prepares the font size; its settings go into the
     // current level1.
     if(level<0) continue;
     if(level>=LevelCount) continue;
     ListLevel=true; ListLevelGroup=rtf.GroupLevel; 
     if(e.TotalSID<=0) continue;
     if(e.StyleId[0].TwipsSize==0) continue;
     rtf.group[rtf.GroupLevel].PointSize2=e.StyleId[0].TwipsSize/10;
    }
    else if(strcmpi(rtf.CurWord,"listoverridestartat")==0) {
     recnew=true; 
     if(level<0) continue; if(level>=LevelCount) continue;
     level1.flags|=1; 
    }
    else if(strcmpi(rtf.CurWord,"levelnorestart")==0) {
     if(level<0) continue; if(level>=LevelCount) continue;
     level1.flags|=32;
    }
    else if(strcmpi(rtf.CurWord,"listoverrideformat")==0) {
     if(level<0) continue; if(level>=LevelCount) continue; 
     level1.flags|=16;
    } 
    else if(strcmpi(rtf.CurWord,"levelstartat")==0) {
     if(level<0) continue; if(level>=LevelCount) continue; 
     if(!recnew) continue; level1.start=rtf.IntParam;
    }
    else if(strcmpi(rtf.CurWord,"levelnfc")==0) {
     if(level<0) continue; if(level>=LevelCount) continue; 
     level1.NumType=rtf.IntParam;
    }
    else if(strcmpi(rtf.CurWord,"levelfollow")==0) {
     if(level<0) continue; if(level>=LevelCount) continue; 
     level1.CharAft=rtf.IntParam;
    }
    else if(strcmpi(rtf.CurWord,"levelindent")==0) {
     if(level<0) continue; if(level>=LevelCount) continue; 
     level1.MinIndent=rtf.IntParam;
    }
    else if(strcmpi(rtf.CurWord,"levellegal")==0) {
     if(level<0) continue; if(level>=LevelCount) continue; 
     if(rtf.IntParam<=0) continue;
     level1.flags|=8;
    }
    else if(strcmpi(rtf.CurWord,"leveltext")==0) {
     rtf.group[rtf.GroupLevel].gflags|=134217728;
     if(level<0) continue; if(level>=LevelCount) continue; 
     text=true; TextGroup=rtf.GroupLevel; ch=0;        
    }
    else if(strcmpi(rtf.CurWord,"levelnumbers")==0) {
     rtf.group[rtf.GroupLevel].gflags|=268435456;
    }
    else {
     j=ProcessRtfControl(rtf); if(j==0) continue; return j;
    }
   }
   else if(text) { // group text
    // Level text is gathered the same way as in ReadRtfList: 49 stored characters, then a
    // terminator when it fits.
    if(rtf.OutBufLen>0) {
     for(i=0;i<rtf.OutBufLen;i++) {
      if(ch<49) level1.text[ch]=rtf.OutBuf[i]; 
      ch++;
     }
    }
    for(i=rtf.group[rtf.GroupLevel].IgnoreCount;i<rtf.WordLen;i++) {
     if(ch<49) level1.text[ch]=rtf.CurWord[i];
     ch++;
    }
    rtf.OutBuf=""; rtf.OutBufLen=0;
    rtf.group[rtf.GroupLevel].IgnoreCount=0;
    if(ch<level1.text.Length) level1.text[ch]='\0'; 
   }
  }
 }
 // Return codes match ReadRtfList: 0 for success, 1 when the stream ends, 2 when no slot is free.
 return 0;
} // end of CRtfr::ReadRtfListOr
//=----------------------------------------------------------------------=
internal int MakeRtfHiddenList(tc.ClsRtf rtf) {
 int ListSlot,i; int ListOrSlot,NumLevels;
 int NewListId,NewTemplateId;

// find list with info
 NumLevels=9;NewListId=NewTemplateId=0;
 // The new ids are one above the largest existing ones: list ids 3 and 7 give 8.
 for(i=0;i<e.TotalLists;i++) {
  if(e.list[i].id>NewListId)
   NewListId=e.list[i].id;
  if(e.list[i].TmplId>NewTemplateId)
   NewTemplateId=e.list[i].TmplId;
 }
 NewListId++; NewTemplateId++;

 // start by making a list 
 if((ListSlot=GetListSlot())<0) return 0;
 e.list[ListSlot].InUse=true;
 e.list[ListSlot].id=NewListId;
 e.list[ListSlot].TmplId=NewTemplateId;
 e.list[ListSlot].FontId=0; // use start of line font
 e.list[ListSlot].LevelCount=NumLevels;
 e.list[ListSlot].flags=0;
 // Adding the slot number makes the name differ from every other list's.
 e.list[ListSlot].name="hidden "+ListSlot; // make it unique
 e.list[ListSlot].level=new tc.StrListLevel[NumLevels];
 tc.StrListLevel[] level1=e.list[ListSlot].level;
 // Every level gets NumType 255, starts at 1 and has empty text in a 50-character buffer.
 for(i=0;i<NumLevels;i++) {
  level1[i].NumType=255;
  level1[i].start=1;
  level1[i].CharAft=0;
  level1[i].text=new char[50];
  level1[i].text[0]='\0';
 }

// now make a list or for it
 if((ListOrSlot=GetListOrSlot())<0) return 0;
 e.ListOr[ListOrSlot].InUse=true;
 e.ListOr[ListOrSlot].ListIdx=ListSlot;  
 // With LevelCount 0 the override holds no level data of its own. The override slot is returned.
 e.ListOr[ListOrSlot].LevelCount=0; //no indent different
 return ListOrSlot;
} // end of CRtfr::MakeRtfHiddenList
  #endregion Lists
} // end of CRtfr class
} // end of CalvoTia.TE namespace
