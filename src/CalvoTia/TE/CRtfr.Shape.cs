/*
 * Parses one RTF shape group: it reads words until the group level falls below the level held on
 * entry, and applies each shape control word or name/value property to the shape record of the
 * entry group, to the paragraph frame at e.RtfParaFID, or to the picture frame at rtf.PictFID.
 * Locals such as type, fLine, z, fill, flipH/flipV, npict and the brightness values carry state
 * from one property to later ones, so property order in the input changes the result: shapeType
 * must come before the line, fill and color properties that depend on it. Bit 1 << 14 (16384) of
 * rtf.flags decides whether a later \pict group is read or skipped. At the end it may build an
 * embedded object from the collected objdata, and it restores e.RtfParaFID unless a picture fill
 * type was seen.
 */
using System;
using System.Drawing;


namespace CalvoTia.TE
{
	internal partial class CRtfr : COp
	{
		/// <summary>
		/// Returns 0 once the entry group closes, 1 when GetRtfWord runs out of input, 3 when
		/// SendRtfText fails, or any positive code passed up from ReadRtfShapeParam, ReadRtfPicture
		/// or ReadRtfShapeText.
		/// </summary>
		internal int ReadRtfShape(tc.ClsRtf rtf)
		{
			int l, n, p;
			int s = 0;
			int type = 0;
			// Default line width handed to the frame when shapeType creates a line before any
			// lineWidth value has been read.
			int z = 20;
			tc.StrRtfGroup[] g;
			int sg;
			byte[] buf = null;
			int buflen = 0;
			int objtype = 0;
			int objaspect = 0;
			bool objupdate = false;
			string propName="";
			string param;
			string name;
			bool bLine=false;
			bool flipH=false, flipV=false;
			bool fVertLine = false;
			bool fBkFill = false;
			// Index of the linked picture made by pibName; -1 means none yet, and this is what
			// lets a later \pict group be read.
			int npict = -1;
			string w;
			// Frame id in effect on entry, put back at the end unless fBkFill is set.
			int svfid = e.RtfParaFID;
			// Fill pattern copied into frames and shapes by fillColor; fFilled with 0 sets it to
			// 0, so fFilled before fillColor yields an unfilled pattern.
			int fill = 1;
			bool inTable;
			bool fillblip;
			bool fLine=true;
			int fBrightness=0;
			// Default contrast; the watermark code applies brightness/contrast only if this or
			// fBrightness has changed from its default.
			int originalContrast = 65536;
			int relLeft = 0;
			int relTop = 0;
			int lx, rx, ty, by, rw, th;
			int fLayoutInCell;
			int iflow = -1;

			// s marks the level on entry; n stays fixed at that level and gets every per-shape
			// setting, while l follows the current level.
			s = rtf.GroupLevel;
			n = l = rtf.GroupLevel;
			g = rtf.group;
			// When the group lacks flag 65536, bit 16384 (1 << 14) is set on rtf.flags so that a
			// \pict group met later is read instead of skipped.
			fillblip = True(g[l].gflags & 65536);
			inTable = g[l].InTable;
			if (!fillblip) rtf.flags |= 16384;

			tc.ResetUintFlag(ref rtf.flags1, 4);		//fLineNofill
			tc.ResetUintFlag(ref rtf.flags2, 8);		//fUsePictFrame

			// Give every group from the shape-group level up to the current level default line,
			// color and distance values, except groups flagged RGFLAGS_SHPGRP, which keep their
			// own.
			sg = rtf.ShpGroup;
			for (int i=rtf.ShpGroup; i <= rtf.GroupLevel; i++)
			{
				if (False(g[i].gflags & tc.RGFLAGS_SHPGRP))
				{
					g[i].shape.LineWdth = 0;
					g[i].shape.LineColor = Color.Black;
					g[i].shape.BackColor = Color.White;
					g[i].shape.DistFromText = 180;
				}
			}


			npict = -1;

			while (true)
			{
				if (!GetRtfWord(rtf))
				{
					return 1;
				}
				if (rtf.GroupBegin)
				{
				}
				else if (rtf.GroupEnd)
				{
					// A closing brace of a nested group only ends that group; the loop ends once
					// the level falls below the entry level s.
					if (rtf.GroupLevel >= s) continue;
					break;
				}
				else  // data content word or control word
				{
					l = rtf.GroupLevel;
					if (rtf.IsControlWord)
					{
						if (strcmpi(rtf.CurWord, "shpleft") == 0)
						{
							// shpright and shpbottom subtract the stored x and y, so
							// shpleft/shptop must come first; left 1000 and right 3000 give width
							// 2000.
							g[n].shape.x = rtf.IntParam;
						}
						else if (strcmpi(rtf.CurWord, "shpright") == 0)
						{
							g[n].shape.width = (rtf.IntParam - g[n].shape.x);
						}
						else if (strcmpi(rtf.CurWord, "shptop") == 0)
						{
							g[n].shape.y = rtf.IntParam;
						}
						else if (strcmpi(rtf.CurWord, "shpbottom") == 0)
						{
							g[n].shape.height = (rtf.IntParam - g[n].shape.y);
						}
						else if (strcmpi(rtf.CurWord, "shpbxpage") == 0)
						{
							g[n].shape.FrmFlags |= 1;
						}
						else if (strcmpi(rtf.CurWord, "shpbxcolumn") == 0)
						{
							g[n].shape.FrmFlags |= (1 << 30);
						}
						else if (strcmpi(rtf.CurWord, "shpbypage") == 0)
						{
							g[n].shape.FrmFlags |= 32;
						}
						else if (strcmpi(rtf.CurWord, "shpbymargin") == 0)
						{
							g[n].shape.FrmFlags |= 64;
						}
						else if (strcmpi(rtf.CurWord, "shpbxignore") == 0)
						{
							tc.ResetUintFlag(ref g[n].shape.FrmFlags, 1);
							// Sets bits 19 and 30 and clears bit 0, the bit that shpbxpage sets.
							g[n].shape.FrmFlags |= (1 << 19) | (1 << 30);
						}
						else if (strcmpi(rtf.CurWord, "shpbyignore") == 0)
						{
							// Clears bits 28, 6 and 5, the same bits posrelv sets below, and sets
							// bit 20.
							tc.ResetUintFlag(ref g[n].shape.FrmFlags, (1 << 28) | (1 << 6) | (1 << 5));
							g[n].shape.FrmFlags |= (1 << 20);
						}
						else if (strcmpi(rtf.CurWord, "shpwr") == 0)
						{
							// Wrap, wrap side, z-order and alignment go to both the entry group
							// and the shape-group level sg.
							g[n].shape.WrapType = g[sg].shape.WrapType = rtf.IntParam;
						}
						else if (strcmpi(rtf.CurWord, "shpwrk") == 0)
						{
							g[n].shape.WrapSide = g[sg].shape.WrapSide = rtf.IntParam;
						}
						else if (strcmpi(rtf.CurWord, "shpz") == 0)
						{
							g[n].shape.ZOrder = g[sg].shape.ZOrder = rtf.IntParam;
						}
						else if (strcmpi(rtf.CurWord, "ssshpalignleft") == 0)
						{
							g[n].shape.align = g[sg].shape.align = 1024;
						}
						else if (strcmpi(rtf.CurWord, "ssshpalignright") == 0)
						{
							g[n].shape.align = g[sg].shape.align = 2;
						}
						else if (strcmpi(rtf.CurWord, "shpfblwtxt") == 0)
						{
							// The behind-text bit is cleared first, so a zero parameter turns it
							// off; fBehindDocument works on the same bit and the later of the two
							// wins.
							iflow = rtf.IntParam;
							tc.ResetUintFlag(ref g[n].shape.FrmFlags, PARA_FRAME_BEHIND_TEXT);
							if (True(iflow))
							{
								g[n].shape.FrmFlags |= PARA_FRAME_BEHIND_TEXT;
							}
						}
						else if (strcmpi(rtf.CurWord, "sp") == 0)
						{
							// Clearing the name stops a value in a new property from matching the
							// previous property's name.
							propName = "";
						}
						else if (strcmpi(rtf.CurWord, "sn") == 0)
						{
							// The name read here picks the branch taken by the sv word that
							// follows.
							ReadRtfShapeParam(rtf, out propName);
						}
						else if (strcmpi(rtf.CurWord, "sv") == 0)
						{
							// With the fill-blip flag set, these two properties are not read here;
							// their value words are left to the loop, which ignores them.
							if (strcmpi(propName, "shapeType") == 0 || strcmpi(propName, "pVerticies") == 0)
							{
								if (!fillblip)
								{
									if ((p=ReadRtfShapeParam(rtf, out param)) > 0 ) return p;
									type = 0;
									if (strcmpi(propName, "pVerticies") == 0)
									{
										// Split keeps empty entries, so tokens count positions
										// between every separator; for "8;2;10;20;110;70" n1 is 8
										// and n2 is 2, giving type 20, x and y grow by 10 and 20,
										// and width and height become 100 and 50.
										string[] sz = param.Split(';', '(', ')', ',', ' ');
										if (sz.Length >= 2)
										{
											int n1 = ToInt(sz[0]);
											int n2 = ToInt(sz[1]);
											// Two points map to type 20 and four to type 1; any
											// other count leaves type 0.
											if (n2 == 2) type = 20;
											else if (n2 == 4) type = 1;
											if (type == 20 && n1 == 8 && sz.Length >= 6)
											{													//custom poly line
												int x1 = ToInt(sz[2]);
												int y1 = ToInt(sz[3]);
												int x2 = ToInt(sz[4]);
												int y2 = ToInt(sz[5]);
												// The first point is added to the offset from
												// shpleft/shptop, so those words must already have
												// been read.
												g[n].shape.x += x1;
												g[n].shape.y += y1;
												g[n].shape.width = (x2 - x1);
												g[n].shape.height = (y2 - y1);
											}
										}
									}
									else
									{
										type = ToInt(param);
									}

									// The shape keeps the value read, while the local type may be
									// reset to 0 below so that later property branches keyed on
									// type do nothing.
									g[n].shape.type = type;

									if (type == tc.gsWord97FrmIBeam || type == tc.gsWord97FrmInBeam)
									{
										tc.ResetUintFlag(ref rtf.flags, 1 << 15);
									}
									// Types 20, 1 and 3 are drawn as lines; only type 20 counts as
									// a vertical line, and it takes PFLAGS_LINE instead of 512.
									if (type == 20 || type == 1 || type == 3)
									{															//LineType
										int ll = rtf.GroupLevel;
										fVertLine = (type == 20);
										g[n].shape.FrmFlags |= (fVertLine ? tc.PFLAGS_LINE : 512);
										// Merge the shape's frame bits into the group's bits
										// before bit 1024 is added below.
										g[n].FrmFlags |= g[n].shape.FrmFlags;
										g[n].gflags |= tc.RFF_SHAPE_DATA;
										g[n].HPageGroup = n;
										g[n].shape.LineWdth = 15;
										g[n].shape.FrmFlags |= 1024;

										if (True(g[n].gflags & ((1 << 7) | (1 << 29))) || inTable || type == 3 || type == 20 || type == 1)
										{
											// The line is imported as a picture of type 11;
											// GroupLevel is moved to n for the call so
											// ImportRtfData works on the shape's group, then set
											// back to ll.
											tc.StrRtfPict pict=new tc.StrRtfPict();
											pict.type = pict.PictType = 11;

											bLine = true;
											g[n].gflags2 |= 1;
											// ImportRtfData receives the group's own frame id
											// through e.RtfParaFID.
											e.RtfParaFID = g[n].ParaFID;
											rtf.GroupLevel = n;
											ImportRtfData(tc.RTF_READPICT, ref rtf.group[rtf.GroupLevel],
														  null, pict, tc.SkipRtfObject);
											rtf.GroupLevel = ll;
										}
										else
										{
											g[n].FrmFlags |= tc.PM_USEABSY;
											rtf.flags |= 1 << 15;
											rtf.flags |= 1 << 6;
											rtf.OutBuf += new string(e.ParaChar, 1);
											rtf.OutBufLen++;
											rtf.GroupLevel = n;
											if (!SendRtfText(rtf)) return 3;
											rtf.GroupLevel = ll;
										}
										// Frame colors come from the group defaults set at the
										// top, and the width is z: 20 unless lineWidth was read
										// earlier.
										e.ParaFrame[e.RtfParaFID].LineColor = g[n].shape.LineColor;
										e.ParaFrame[e.RtfParaFID].BackColor = g[n].shape.BackColor;
										e.ParaFrame[e.RtfParaFID].LineWdth = z;
										e.ParaFrame[e.RtfParaFID].flags |= (1 << 10);
										// Flips read before shapeType take effect here; flips read
										// after it call SetRtfLineOrient again in the
										// fFlipH/fFlipV branches.
										if (fVertLine)
										{
											SetRtfLineOrient(rtf, flipH, flipV);
										}
										// Clears bits 15 and 14, so a later \pict group is skipped
										// unless fillBlip or fillType sets bit 14 again.
										tc.ResetUintFlag(ref rtf.flags, (1<<15) | (1<<14));
									}
									else if (type == 202 && !inTable && False(g[n].gflags & 128))
									{												//rect box
										g[n].FrmFlags |= tc.PM_USEABSY | tc.PM_USEABSX;
										g[n].FrmFlags |= g[n].shape.FrmFlags;
										g[n].gflags |= tc.RFF_SHAPE_DATA;
										g[n].HPageGroup = n;
										// The shape bits were merged into the group on the line
										// above before being replaced here by 1024 alone.
										g[n].shape.FrmFlags = 1024;
										g[n].shape.LineWdth = 15;
										g[n].TextBoxMargin = 80;
										rtf.flags |= 1 << 15;
										rtf.flags |= 1 << 6;
									}
									else
									{
										type = 0;
									}
									// A new shape type turns fLine back on, so lineWidth values
									// after it are read again.
									fLine = true; //clear
									continue;
								}
							}
							else if (strcmpi(propName, "relLeft") == 0)
							{
								if ((p=ReadRtfShapeParam(rtf, out param)) > 0) return p;
								// relLeft is kept for relRight; the shape x is the shape group's
								// left plus this offset.
								int x = relLeft = ToInt(param);
								x = g[n].ShpGrp.left + x;
								g[n].shape.x = x;
							}																	//ends relLeft
							else if (strcmpi(propName, "relRight") == 0)
							{
								if ((p=ReadRtfShapeParam(rtf, out param)) > 0) return p;
								int x = ToInt(param);
								// The child is scaled from group coordinates to the shape group's
								// size; with GroupLeft 0, GroupWidth 1000, left 2000, width 500,
								// relLeft 200 and relRight 600, x is 2000 + 200*500/1000 = 2100
								// and width is 400*500/1000 = 200.
								lx = x - relLeft;
								rw = g[n].ShpGrp.GroupWidth;
								th = g[n].ShpGrp.width;
								// relLeft read earlier is used here; if relLeft is absent it is 0.
								g[n].shape.x = g[n].ShpGrp.left + MulDiv((relLeft - g[n].ShpGrp.GroupLeft), th, rw);
								g[n].shape.width = MulDiv(lx, th, rw);
							}																	//ends relRight
							else if (strcmpi(propName, "relTop") == 0)
							{
								if ((p=ReadRtfShapeParam(rtf, out param)) > 0) return p;
								int x = relTop = ToInt(param);
								x = g[n].ShpGrp.top + x;
								g[n].shape.y = x;
							}																	//ends relTop
							else if (strcmpi(propName, "relBottom") == 0)
							{
								if ((p=ReadRtfShapeParam(rtf, out param)) > 0) return p;
								int x = ToInt(param);
								ty = x - relTop;
								th = g[n].ShpGrp.GroupHeight;
								rw = g[n].ShpGrp.height;
								// The vertical mirror of relRight: with GroupTop 0, GroupHeight
								// 1000, top 0, height 2000, relTop 100 and relBottom 300, y is 200
								// and height 400.
								g[n].shape.y = g[n].ShpGrp.top + MulDiv((relTop - g[n].ShpGrp.GroupTop), rw, th);
								g[n].shape.height = MulDiv(ty, rw, th);
							}																	//ends relBottom
							else if (strcmpi(propName, "posh") == 0)
							{
								// The picture frame is used only when flags2 bit 8 is set and
								// PictFID is positive; the frame is changed only if the chosen id
								// is positive, while the shape is always changed.
								int fid = (True(rtf.flags2 & 8) && rtf.PictFID > 0) ? rtf.PictFID : e.RtfParaFID;
								if ((p = ReadRtfShapeParam(rtf, out param)) > 0) return p;
								int x = ToInt(param);
								if (fid > 0)
								{
									if (x == 1)
									{
										// Value 1 zeroes both x and OrgX; values 2 and 3 add bits
										// without clearing earlier ones.
										e.ParaFrame[fid].x = e.ParaFrame[fid].OrgX = 0;
									}
									else if (x == 2)
									{
										e.ParaFrame[fid].flags |= tc.PM_INSIDEMARG;
									}
									else if (x == 3)
									{
										e.ParaFrame[fid].flags |= tc.PM_ALIGNCRBX;
									}
								}
								if (x == 1) g[n].shape.x = 0;
								else if (x == 2) g[n].shape.FrmFlags |= tc.PM_INSIDEMARG;
								else if (x == 3) g[n].shape.FrmFlags |= tc.PM_ALIGNCRBX;
							}																	//ends posh
							else if (strcmpi(propName, "posrelv") == 0)
							{
								if ((p = ReadRtfShapeParam(rtf, out param)) > 0) return p;
								int x = ToInt(param);
								int fid = (True(rtf.flags2 & 8) && rtf.PictFID > 0) ? rtf.PictFID : e.RtfParaFID;
								if (fid > 0)
								{
									// All three vertical bits are cleared first, then values 0, 1
									// and 3 each set one; value 2 or any other value leaves none
									// set.
									tc.ResetUintFlag(ref e.ParaFrame[fid].flags, (1 << 28) | (1 << 6) | (1 << 5));
									if (x == 0)
									{
										e.ParaFrame[fid].flags |= (1 << 6);
									}
									else if (x == 1)
									{
										e.ParaFrame[fid].flags |= (1 << 5);
									}
									else if (x == 3)
									{
										e.ParaFrame[fid].flags |= (1 << 28);
									}
								}
								tc.ResetUintFlag(ref g[n].shape.FrmFlags, (1 << 28) | (1 << 6) | (1 << 5));
								if (x == 0)
								{
									g[n].shape.FrmFlags |= (1 << 6);
								}
								else if (x == 1)
								{
									g[n].shape.FrmFlags |= (1 << 5);
								}
								else if (x == 3)
								{
									g[n].shape.FrmFlags |= (1 << 28);
								}
							}																	//ends posrelv
							else if (strcmpi(propName, "posrelh") == 0)
							{
								if ((p = ReadRtfShapeParam(rtf, out param)) > 0) return p;
								int x = ToInt(param);
								int fid = (True(rtf.flags2 & 8) && rtf.PictFID > 0) ? rtf.PictFID : e.RtfParaFID;
								if (fid > 0)
								{
									tc.ResetUintFlag(ref e.ParaFrame[fid].flags, (1 << 0) | (1 << 30) | (1 << 29));
									if (x == 1)
									{
										// Value 1 moves x left from OrgX by the section left
										// margin, converted from inches to twips.
										e.ParaFrame[fid].x = e.ParaFrame[fid].OrgX - (int)InchesToTwips(rtf.sect.LeftMargin);
										e.ParaFrame[fid].flags |= (1 << 0);
									}
									else if (x == 2)
									{
										e.ParaFrame[fid].flags |= (1 << 30);
									}
									else if (x == 3)
									{
										e.ParaFrame[fid].flags |= (1 << 29);
									}
								}
								tc.ResetUintFlag(ref g[n].shape.FrmFlags, (1 << 0) | (1 << 30) | (1 << 29));
								if (x == 1)
								{
									g[n].shape.FrmFlags |= (1 << 0);
								}
								else if (x == 2)
								{
									g[n].shape.FrmFlags |= (1 << 30);
								}
								else if (x == 3)
								{
									g[n].shape.FrmFlags |= (1 << 29);
								}
							}																	//ends posrelh
							else if (strcmpi(propName, "fLayoutInCell") == 0)
							{
								if ((p = ReadRtfShapeParam(rtf, out param)) > 0) return p;
								// Only the value 1 sets bit 24; any other value leaves it cleared.
								fLayoutInCell = ToInt(param);
								int fid = (True(rtf.flags2 & 8) && rtf.PictFID > 0) ? rtf.PictFID : e.RtfParaFID;
								if (fid > 0)
								{
									tc.ResetUintFlag(ref e.ParaFrame[fid].flags, (1 << 24));
									if (fLayoutInCell == 1)
									{
										e.ParaFrame[fid].flags |= (1 << 24);
									}
								}
								tc.ResetUintFlag(ref g[n].shape.FrmFlags, (1 << 24));
								if (fLayoutInCell == 1)
								{
									g[n].shape.FrmFlags |= (1 << 24);
								}
							}																	//ends fLayoutInCell
							else if (strcmpi(propName, "lineWidth") == 0)
							{
								// While fLine is false the width value is not read; the loop skips
								// its words as data.
								if (fLine)
								{
									if ((p=ReadRtfShapeParam(rtf, out param)) > 0) return p;
									z = ToInt(param);
									// The value is converted from EMUs to twips before use.
									z = EmuToTwips(z);
									if (type == 20 || type == 1)
									{
										if (e.RtfParaFID > 0)
										{
											e.ParaFrame[e.RtfParaFID].LineWdth = z;
											e.ParaFrame[e.RtfParaFID].flags |= (1 << 10);
										}
									}
									// Type 1 updates both the frame and the shape; this assignment
									// replaces every other shape frame bit with 1024.
									if (type == 202 || type == 1)
									{
										g[n].shape.LineWdth = z;
										g[n].shape.FrmFlags = 1024;
									}
								}
							}																	//ends lineWdth
							else if (strcmpi(propName, "fLine") == 0)
							{
								if ((p=ReadRtfShapeParam(rtf, out param)) > 0) return p;
								// Turning the line on gives a rectangle or type-1 shape a width of
								// 20 if none was set; turning it off clears bit 1024 on the shape
								// and frame.
								fLine = True(ToInt(param));
								if (type == 202 || type == 1)
								{
									if (fLine)
									{
										if (g[n].shape.LineWdth == 0)
										{
											g[n].shape.LineWdth = 20;
										}
										g[n].shape.FrmFlags = 1024;
									}
									else
									{
										tc.ResetUintFlag(ref g[n].shape.FrmFlags, 1024);
										if (e.RtfParaFID > 0)
										{
											tc.ResetUintFlag(ref e.ParaFrame[e.RtfParaFID].flags, 1024);
										}
									}
								}
								else if (type == 20)
								{
									if (!fLine)
									{
										if (e.RtfParaFID > 0)
										{
											// For a vertical line only the off state is recorded,
											// as bit 262144 on the frame.
											e.ParaFrame[e.RtfParaFID].flags |= 262144;
										}
									}
								}
							}																	//ends fLine
							else if (strcmpi(propName, "lineDashing") == 0)
							{
								if ((p = ReadRtfShapeParam(rtf, out param)) > 0) return p;
								int n1 = ToInt(param);
								// Only dash style 6 changes anything; it sets bits 10 and 11.
								if (n1 == 6)
								{
									if (type == 20 || type == 1)
									{
										if (e.RtfParaFID > 0)
										{
											e.ParaFrame[e.RtfParaFID].flags |= (1 << 10) | (1 << 11);
										}
									}
									if (type == 202 || type == 1)
									{
										g[n].shape.FrmFlags = (1 << 10) | (1 << 11);
									}
								}
							}																	//ends lineDashing
							else if (strcmpi(propName, "fillBlip") == 0)
							{
								// Marks the groups from n to the current level as having a fill
								// picture and lets a later \pict be read; fBkFill stays false, so
								// the entry frame id is restored at the end.
								for (int i = n; i <= rtf.GroupLevel; i++)
								{
									g[i].shape.FrmFlags |= tc.FRM_DRAWINGTYPES;	//HasFillBlip
								}
								if (!fillblip) rtf.flags |= 16384;
								fBkFill = false;
							}																	//ends fillBlip
							else if (strcmpi(propName, "fillType") == 0)
							{
								if ((p = ReadRtfShapeParam(rtf, out param)) > 0) return p;
								int n1 = ToInt(param);
								// Fill type 3 does the same as fillBlip but sets fBkFill, which
								// keeps the current e.RtfParaFID when the method ends.
								if (n1 == 3)
								{	//picture
									for (int i = n; i <= rtf.GroupLevel; i++)
									{
										g[i].shape.FrmFlags |= tc.FRM_DRAWINGTYPES;	//HasFillBlip
									}
									if (!fillblip) rtf.flags |= 16384;
									fBkFill = true;
								}
							}																	//ends fillType
							else if (strcmpi(propName, "pibName") == 0)
							{
								// Bit 13 is set only while the name is read.
								rtf.flags |= 1 << 13;
								if ((p=ReadRtfShapeParam(rtf, out name)) > 0 ) return p;
								tc.ResetUintFlag(ref rtf.flags, 1 << 13);
								StripSlashes(name, out param);
								param = XlateRtfHex(param);
								// The first name creates a linked picture; later names only relink
								// it. A picture made here clears bit 14 so the following \pict is
								// skipped.
								if (npict < 0)
								{
									npict = ReadRtfLinkedPicture(rtf, param);
								}
								else
								{
									e.TerPictLinkName(npict, false, ref param);
								}
								if (npict >= 0) tc.ResetUintFlag(ref rtf.flags, 1 << 14);
							}																	//ends pibName
							else if (strcmpi(propName, "pibFlags") == 0)
							{
								if ((p=ReadRtfShapeParam(rtf, out param)) > 0) return p;
								if (npict >= 0)
								{
									// Any flag value other than "10" or "14" replaces the
									// picture's link name with an empty string.
									if (param != "10" && param != "14")
									{
										w = "";
										e.TerPictLinkName(npict, false, ref w);
									}
								}
							}																	//ends pibFlags
							else if (strcmpi(propName, "fillColor") == 0)
							{
								if ((p=ReadRtfShapeParam(rtf, out param)) > 0) return p;
								Color col = ToColor(ToInt(param));
								// The color becomes the document's text or page background only
								// for a fill-blip group, with RtfInput below 2 and TerFlags3 bit
								// 131072 clear; TerFlags6 bit 16384 picks text over page.
								if (fillblip && e.RtfInput < 2 && False(e.TerFlags3 & 131072))
								{
									if (True(e.TerFlags6 & 16384))	//fTextBkColor
										e.TextDefBkColor = col;
									else {	//fPageBkColor
										e.PageBkColor = col;
									}
								}
								if (type == 20 || type == 1)
								{
									if (e.RtfParaFID > 0)
									{
										e.ParaFrame[e.RtfParaFID].BackColor = col;
										// Uses the current fill pattern, so an earlier fFilled 0
										// makes it 0.
										e.ParaFrame[e.RtfParaFID].FillPattern = fill;
									}
								}
								if (type == 202 || type == 1)
								{
									g[n].shape.BackColor = col;
									g[n].shape.FillPattern = fill;
								}
							}																	//ends fillColor
							else if (strcmpi(propName, "fFilled") == 0)
							{
								if ((p=ReadRtfShapeParam(rtf, out param)) > 0) return p;
								p = ToInt(param);
								// p is reused for the flag value; only 0 changes the pattern.
								if (p == 0) g[n].shape.FillPattern = fill = 0;	//not filled
							}																	//ends fFilled
							else if (strcmpi(propName, "lineColor") == 0)
							{
								if ((p = ReadRtfShapeParam(rtf, out param)) > 0) return p;
								Color col = ToColor(ToInt(param));
								if (type == 20 || type == 1)
								{
									if (e.RtfParaFID > 0)
									{
										e.ParaFrame[e.RtfParaFID].LineColor = col;
									}
								}
								if (type == 202 || type == 1)
								{
									g[n].shape.LineColor = col;
								}
							}																	//ends lineColor
							else if (strcmpi(propName, "txflTextFlow") == 0)
							{
								int x = 0;
								if ((p=ReadRtfShapeParam(rtf, out param)) > 0) return p;
								int n1 = ToInt(param);
								// Values 1 and 3 become 270, 2 becomes 90, any other value 0; the
								// angle goes to every group from the shape group to the current
								// level.
								if (n1 == 1 || n1 == 3)
									x = 270;
								else if (n1 == 2)	// 90
									x = 90;
								for (int i = rtf.ShpGroup; i <= rtf.GroupLevel; i++)
								{
									g[i].TextAngle = x;
								}
							}																	//ends txflTextFlow
							else if (strcmpi(propName, "fBehindDocument") == 0)
							{
								if ((p = ReadRtfShapeParam(rtf, out param)) > 0) return p;
								int x = ToInt(param);
								tc.ResetUintFlag(ref g[n].shape.FrmFlags, PARA_FRAME_BEHIND_TEXT);
								if (True(x))
								{
									g[n].shape.FrmFlags |= PARA_FRAME_BEHIND_TEXT;
								}
							}																	//ends fBehindDocument
							else if (strcmpi(propName, "dxTextLeft") == 0)
							{
								if ((p=ReadRtfShapeParam(rtf, out param)) > 0) return p;
								int n1 = ToInt(param);
								g[n].TextBoxMargin = EmuToTwips(n1);
							}																	 //ends dxTextLeft
							// A separate if after the chain; property names differ, so at most one
							// branch matches per value.
							if (strcmpi(propName, "fFlipH") == 0 || strcmpi(propName, "fRelFlipH") == 0)
							{
								if ((p=ReadRtfShapeParam(rtf, out param)) > 0 ) return p;
								flipH = True(ToInt(param));
								// Orientation is redone only when a flip turns on for a vertical
								// line; flips read before shapeType are applied there.
								if (fVertLine)
								{
									if (flipH)
									{
										SetRtfLineOrient(rtf, flipH, flipV);
									}
								}
							}														//ends fFlipH
							else if (strcmpi(propName, "fFlipV") == 0 || strcmpi(propName, "fRelFlipV") == 0)
							{
								if ((p=ReadRtfShapeParam(rtf, out param)) > 0 ) return p;
								flipV = True(ToInt(param));
								if (fVertLine)
								{
									if (flipV)
									{
										SetRtfLineOrient(rtf, flipH, flipV);
									}
								}
							}													//ends fFlipV
							else if (strcmpi(propName, "wzName") == 0)
							{
								if ((p = ReadRtfShapeParam(rtf, out param)) > 0) return p;
								// The watermark is set up only when the picture frame is in use
								// and PictFID is positive, so brightness and contrast must be read
								// before wzName to be applied.
								if (strcmpi(param, "WordPictureWatermark3") == 0)
								{
									if (True(rtf.flags2 & 8))
									{
										if (rtf.PictFID > 0)
										{
											if (e.RtfInput < 2)
											{
												e.WmParaFID = rtf.PictFID;
												e.ParaFrame[rtf.PictFID].flags |= (1 << 22);		//Watermark
												int obj = e.ParaFrame[e.WmParaFID].pict;
												if (fBrightness != 0 || originalContrast != 65536)
												{
													ApplyPictureBrightnessContrast(obj, fBrightness, originalContrast);
												}
												else if (e.WmImageAttr != null)
												{
													// With default brightness and contrast, any earlier
													// attributes are disposed of and cleared.
													e.WmImageAttr.Dispose();
													e.WmImageAttr = null;
												}
												// The picture is resized from its twips size to
												// screen units and then converted for the printer.
												SetPictSize(obj, TwipsToScrY(e.TerFont[obj].PictHeight),
																TwipsToScrX(e.TerFont[obj].PictWidth), true);
												XlateSizeForPrt(obj);
											}
											// Runs whenever PictFID is positive, even when
											// RtfInput is 2 or more.
											MoveLineData(rtf.PictFrameLine, rtf.PictFrameCol, 1, 'D');
										}
									}
								}
							}													//ends wzName
							else if (strcmpi(propName, "pictureBrightness") == 0)
							{
								if ((p = ReadRtfShapeParam(rtf, out param)) > 0) return p;
								fBrightness = ToInt(param);
							}												//ends pictureBrightness
							else if (strcmpi(propName, "pictureContrast") == 0)
							{
								if ((p = ReadRtfShapeParam(rtf, out param)) > 0) return p;
								int x = ToInt(param);
								originalContrast = x;
							}													//ends pictureContrast
						}														//ends (sv)
						else if (strcmpi(rtf.CurWord, "pict") == 0)
						{
							// The picture is skipped when a linked picture exists or bit 14 has
							// been cleared.
							if (npict >= 0 || False(rtf.flags & 16384))
							{	//ignore inline, pibName has priority, or bk image
								SkipRtfGroup(rtf);
							}
							else
							{
								p = ReadRtfPicture(rtf);
								if (True(p)) return p;
								// A fill picture found on the current group is copied down to the
								// groups from n to one below the current level and, for line
								// types, to the frame.
								if (True(g[rtf.GroupLevel].shape.FrmFlags & tc.FRM_DRAWINGTYPES) && // HasFillBlip
									g[rtf.GroupLevel].shape.FillPict > 0)
								{
									for (int i = n; i < rtf.GroupLevel; i++)
									{
										g[i].shape.FillPict = g[rtf.GroupLevel].shape.FillPict;
									}
									if (type == 20 || type == 1)
									{
										if (e.RtfParaFID > 0)
										{
											e.ParaFrame[e.RtfParaFID].flags |= tc.FRM_DRAWINGTYPES;
											e.ParaFrame[e.RtfParaFID].FillPict = g[n].shape.FillPict;
										}
									}
								}
								// If the picture read cleared bit 14 while bit 15 is still set,
								// outside a fill-blip group a paragraph character is sent.
								if (False(rtf.flags & 16384))
								{
									if (True(rtf.flags & (1 << 15)))
									{
										if (!fillblip)
										{
											rtf.OutBuf += new string(e.ParaChar, 1);
											rtf.OutBufLen++;
											SendRtfText(rtf);
										}
									}
								}
							}
						}																	//ends pict
						else if (strcmpi(rtf.CurWord, "objemb") == 0)
						{
							// Object type and aspect are only collected here; MakeRtfObject uses
							// them after the loop.
							objtype = 1;
						}
						else if (strcmpi(rtf.CurWord, "objocx") == 0)
						{
							objtype = 5;
						}
						else if (strcmpi(rtf.CurWord, "objautlink") == 0)
						{
							objtype = 2;
						}
						else if (strcmpi(rtf.CurWord, "objupdate") == 0)
						{
							objupdate = true;
						}
						else if (strcmpi(rtf.CurWord, "sscontent") == 0)
						{
							objaspect = 1;
						}
						else if (strcmpi(rtf.CurWord, "ssicon") == 0)
						{
							objaspect = 2;
						}
						else if (strcmpi(rtf.CurWord, "objdata") == 0)
						{
							// The bytes are kept until the end, where they become an object only
							// if a linked picture index above 0 exists.
							buf = ReadRtfObjBytes(rtf, out buflen);
						}																//ends objdata
						else if (strcmpi(rtf.CurWord, "shp") == 0)
						{															//ignore
							// Nested shapes and shape groups are skipped as whole groups.
							SkipRtfGroup(rtf);
						}
						else if (strcmpi(rtf.CurWord, "shpgrp") == 0)
						{															//ignore
							SkipRtfGroup(rtf);
						}															 //ends shpgrp
						else if (strcmpi(rtf.CurWord, "shptxt") == 0)
						{
							// For a vertical line with a frame, only bit 14 is set and the text is
							// not read here.
							if (e.RtfParaFID > 0 && type == 20)	//LineType
							{
								rtf.flags |= 1 << 14;
							}
							else
							{
								// A type-1 line that has text is turned into a rectangle; the
								// line's earlier output must be removed first.
								if (type == 1 && e.CurLine > 0)
								{
									int ln = e.CurLine - 1;

									if (bLine)
									{
										// Picture path: search back for a one-character line whose
										// first format is a picture object bound to the current
										// frame, then delete that line and object and free the
										// frame.
										for (ln = e.CurLine - 1; ln >= 0; ln--)
										{
											if (e.text[ln].len == 1)
											{
												ushort[] sz1 = OpenCfmt(ln);
												int f1 = sz1[0];
												CloseCfmt(ln);
												if (True(e.TerFont[f1].style & tc.WF_PICT_OBJ) &&
													e.TerFont[f1].ParaFID == e.RtfParaFID)
												{
													MoveLineData(ln, 0, 1, 'D');
													DeleteTerObject(f1);
													e.ParaFrame[e.RtfParaFID].InUse = false;
													e.RtfParaFID = 0;
													break;
												}
											}
										}
									}
									else
									{
										for (ln = e.CurLine - 1; ln >= 0; ln--)
										{
											if (e.text[ln].fid == e.RtfParaFID) break;
										}
										if (ln >= 0 && e.text[ln].fid > 0)
										{
											MoveLineData(ln, 0, 1, 'D');
											e.ParaFrame[e.RtfParaFID].InUse = false;
											e.text[ln].fid = e.RtfParaFID = 0;
										}
									}
									// 512 was set for non-vertical lines at shapeType and is
									// cleared here; the shape and flags are then copied to deeper
									// groups so nested text groups inherit the rectangle.
									g[n].shape.type = type = 202;
									tc.ResetUintFlag(ref g[n].FrmFlags, 512);
									tc.ResetUintFlag(ref g[n].shape.FrmFlags, 512);
									tc.ResetUintFlag(ref g[n].gflags2, 1);
									g[n].FrmFlags |= tc.PM_USEABSY | tc.PM_USEABSX;
									g[n].FrmFlags |= g[n].shape.FrmFlags;
									g[n].gflags |= tc.RFF_SHAPE_DATA;
									g[n].HPageGroup = n;
									for (int i = n + 1; i <= rtf.GroupLevel; i++)
									{
										g[i].shape = g[n].shape;
										g[i].FrmFlags = g[n].FrmFlags;
										g[i].gflags = g[n].gflags;
										g[i].gflags2 = g[n].gflags2;
										g[i].HPageGroup = g[n].HPageGroup;
									}

									rtf.flags |= 1 << 15;
									rtf.flags |= 1 << 6;
									rtf.flags |= 1 << 14;
								}
								if (type == 202)
								{											//rect box
									// A box under 40 in both width and height is skipped; 30 by
									// 100 is still read.
									if (g[n].shape.width < 40 && g[n].shape.height < 40)
									{										//ignore
										SkipRtfGroup(rtf);
									}
									else
									{
										// Any nonzero result from reading the box text ends the
										// method with that code.
										int rtn = ReadRtfShapeText(rtf);
										if (rtn != 0) return rtn;
									}
									tc.ResetUintFlag(ref rtf.flags, 1 << 14);
								}
							}
						}													//ends shptxt
					}															//ends control words
				}															//ends data content
			}																//ends read loop
			// Needs the object bytes, an object type, and a linked picture index above 0.
			if (buf != null && npict > 0 && buflen > 0 && objtype != 0)
			{
				MakeRtfObject(rtf, buf, objtype, buflen, objaspect, objupdate);
			}

			tc.ResetUintFlag(ref rtf.flags, 1 << 15);
			// 1 << 2 is the flags1 bit cleared at the start; with it and bit 14 both set, the
			// shape group takes a copy of the entry group's shape.
			if (True(rtf.flags & (1 << 14)) && True(rtf.flags1 & (1 << 2)))
			{
				g[sg].shape = g[n].shape;
			}
			// A picture fill type keeps the frame id set while reading; otherwise the id from
			// entry is put back.
			if (!fBkFill) e.RtfParaFID = svfid;
		
			return 0;
		}											//ends ReadRtfShape
	}											//ends class CRtfr

}											//ends namespace CalvoTia.TE
