using System.Drawing;

namespace CalvoTia.TE {
    internal partial class CDraw : COp {
        internal void PaintFrames(System.Drawing.Graphics gr, int PaintLine) {
            int l, n, p, s;
            int x = 0;
            int y, z, ar, @as, at, au, av, aw, ax, ay;
            bool az = false;
            bool ba = false;
            int bb, bc, bd, be;
            bool bf, bg, bh;
            int bi;
            int bj = e.PaintFlag;
            
            dm("PaintFrames");
            if (e.PaintFlag != 2 && e.PaintFlag != 3) {
                DeleteDragObjects(9, 9);
                DeleteDragObjects(11, 11);
                DeleteDragObjects(10, 10);
                if (e.WrapFlag != 1) {
                    var bk = False(e.CommandId == 600 || e.CommandId == ID_PGDN || e.CommandId == ID_UP || e.CommandId == ID_DOWN || e.MessageId == WM_HSCROLL || e.MessageId == WM_VSCROLL || e.MessageId == 258);
                    RefreshFrames(bk);
                }
            }
            if (e.OnWmPaint) {
                var bl = PageTextWidth();
                if (e.TerWinOrgX + e.TerWinWidth > bl) {
                    e.TerWinOrgX = bl - e.TerWinWidth;
                    if (e.TerWinOrgX < 0) {
                        e.TerWinOrgX = 0;
                    }
                    if (e.UseWin) {
                        ReleaseOpDC(e.TerGr, true);
                        e.TerGr.ResetTransform();
                        e.TerGr.TranslateTransform((float)(-e.TerWinOrgX + e.TerWinRect.left), (float)(-e.TerWinOrgY + e.TerWinRect.top));
                    }
                    if (True(e.BufGr)) {
                        ReleaseOpDC(e.BufGr, true);
                        e.BufGr.ResetTransform();
                        e.BufGr.TranslateTransform(-e.TerWinOrgX, -e.TerWinOrgY);
                    }
                    if (True(e.CurClipRgn)) {
                        e.CurClipRgn.Dispose();
                    }
                    e.CurClipRgn = null;
                }
            }
            av = e.CurLine;
            if (av > 0 && True(e.text[av].flags & 2048) && e.CurPage > e.FirstFramePage && av == e.PageInfo[e.CurPage].FirstLine) {
                av--;
            }
            e.CurFrame = GetFrame(av);
            if (e.CurFrame < 0) {
                for (; av <= e.PageInfo[e.CurPage].LastLine; av++) {
                    if ((e.CurFrame = GetFrame(av)) >= 0) {
                        break;
                    }
                }
                if (av > e.PageInfo[e.CurPage].LastLine) {
                    return;
                }
                e.CurLine = av;
            }
            ay = e.text[e.CurLine].fid;
            bf = ay > 0 && True(e.ParaFrame[ay].flags & 8);
            if (!bf && True(e.text[e.CurLine].flags & 16384)) {
                var bm = GetCurCfmt(e.CurLine, e.CurCol);
                if (e.TerFont[bm].ParaFID > 0) {
                    bf = true;
                }
            }
            ax = e.frame[e.CurFrame].y + e.frame[e.CurFrame].SpaceTop;
            au = e.frame[e.CurFrame].y + e.frame[e.CurFrame].height - e.frame[e.CurFrame].SpaceTop;
            aw = -1;
            av = e.frame[e.CurFrame].PageFirstLine;
            for (; av <= e.CurLine; av++) {
                if (TableLevel(av) == e.frame[e.CurFrame].level) {
                    y = ScrLineHeight(av, true);
                    if (ax + y / 4 >= au && aw < 0 && av > e.frame[e.CurFrame].PageFirstLine) {
                        aw = av - 1;
                    }
                    if (av >= e.CurLine) {
                        break;
                    }
                    ax += y;
                }
            }
            if (ax > e.TerWinOrgY + e.TerWinHeight - ScrLineHeight(e.CurLine, true)) {
                az = true;
            }
            if (ax < e.TerWinOrgY) {
                ba = true;
            }
            ax += ScrLineHeight(av, true);
            if (True(e.TerFlags3 & 32) && e.CurLine > aw && aw >= 0) {
                e.CurLine = aw;
                e.CurCol = e.text[e.CurLine].len - 1;
                if (e.CurCol < 0) {
                    e.CurCol = 0;
                }
            } else if (e.CaretEngaged && !bf && False(e.ScrollBM) && !e.InDragDrop && (ax <= e.TerWinOrgY || ax > e.TerWinOrgY + e.TerWinHeight)) {
                SetYOrigin(e.CurLine);
            } else {
                e.CurLineY = ax - e.TerWinOrgY;
            }
            if (True(e.TerFlags3 & 128) && e.TerWinOrgY != 0) {
                e.TerWinOrgY = 0;
                SetTerWindowOrg();
            }
            if ((e.CurFrame = GetFrame(e.CurLine)) < 0) {
                return;
            }
            if (e.WinYOffsetLine < 0) {
                if (ba && e.CaretEngaged && !bf && False(e.ScrollBM) && !e.InDragDrop && False(e.TerFlags3 & 128) && e.frame[e.CurFrame].y + e.frame[e.CurFrame].SpaceTop < e.TerWinOrgY && e.frame[e.CurFrame].y + e.frame[e.CurFrame].height > e.TerWinOrgY) {
                    ax = e.frame[e.CurFrame].y + e.frame[e.CurFrame].SpaceTop;
                    av = e.frame[e.CurFrame].PageFirstLine;
                    for (; av < e.CurLine; av++) {
                        if (TableLevel(av) == e.frame[e.CurFrame].level) {
                            y = ScrLineHeight(av, true);
                            if (!az && ax + y / 2 > e.TerWinOrgY || ax > e.TerWinOrgY) {
                                break;
                            }
                            ax += y;
                        }
                    }
                    if (ax != e.TerWinOrgY) {
                        e.CurLineY -= ax - e.TerWinOrgY;
                        e.TerWinOrgY = ax;
                        SetTerWindowOrg();
                        if (e.BkPictId > 0) {
                            DeleteTextMap(true);
                        }
                    }
                }
            }
            if (e.PaintFlag == 4 && e.PaintFlag != bj) {
                ClearScrForXparentWrite(gr);
            }
            z = e.CurFrame;
            if (e.CaretEnabled && !e.CaretHidden) {
                HideCaret(e.hTerWnd);
            }
            TerSetClipRgn();
            e.BeginLine = -1;
            e.WinHeight = 0;
            if (e.WmParaFID > 0 && e.PaintFlag >= 4) {
                p = 0;
                for (; p < e.TotalFrames; p++) {
                    if (!False(e.frame[p].flags & 2097152) && e.frame[p].ScrX < e.TerWinOrgX + e.TerWinWidth && e.frame[p].ScrX + e.frame[p].ScrWidth > e.TerWinOrgX && e.frame[p].y < e.TerWinOrgY + e.TerWinHeight && e.frame[p].ScrY + e.frame[p].ScrHeight > e.TerWinOrgY) {
                        ay = e.frame[p].ParaFrameId;
                        var bn = e.ParaFrame[ay].pict;
                        if (bn > 0) {
                            PictOut(gr, e.frame[p].ScrX, e.frame[p].ScrY, e.frame[p].width, e.frame[p].height, bn, 1, 0, true);
                        }
                    }
                }
            }
            at = e.FramesSorted ? 1 : 5;
            for (n = 0; n < at; n++) {
                for (l = 0; l < e.TotalFrames; l++) {
                    p = e.frame[l].DispFrame;
                    if (!True(e.frame[p].flags & 2097152)) {
                        ay = e.frame[p].ParaFrameId;
                        if (!e.FramesSorted) {
                            if (n == 0 && ay != 0 || n > 0 && ay == 0 && False(e.frame[p].flags & 66016) || n == 1 && !e.frame[p].empty && e.CurLine >= e.frame[p].PageFirstLine && e.CurLine <= e.frame[p].PageLastLine || n > 1 && e.frame[p].empty && e.frame[p].BoxFrame == p && ay > 0 || n == 2 && !e.frame[p].empty && (e.CurLine < e.frame[p].PageFirstLine || e.CurLine > e.frame[p].PageLastLine)) {
                                continue;
                            }
                            bg = True(e.ParaFrame[ay].flags & ID_INSERT_CHECKBOX);
                            if (bg && True(e.ParaFrame[ay].flags & 512) && e.ParaFrame[ay].FillPattern > 0) {
                                bg = false;
                            }
                            if (n != 3 && bg != false || n == 3 && !bg || n != 4 && True(e.frame[p].flags & 66016) || n == 4 && False(e.frame[p].flags & 66016)) {
                                continue;
                            }
                        }
                        e.CurFrame = p;
                        e.EnableTransparent = True(e.frame[e.CurFrame].flags & 16) || True(e.TerFlags2 & 32);
                        if (True(e.TerOpFlags & 4) && !e.repaginating && e.frame[p].ParaFrameId == 0 && e.frame[p].PageFirstLine < e.frame[p].PageLastLine) {
                            var bo = e.frame[p].PageFirstLine;
                            if (bo >= 0 && bo < e.TotalLines && e.text[bo].fid > 0) {
                                e.frame[p].PageFirstLine++;
                            }
                        }
                        e.frame[p].ScrX = e.frame[p].x;
                        e.frame[p].ScrY = e.frame[p].y + e.frame[p].SpaceTop;
                        e.frame[p].ScrWidth = e.frame[p].width;
                        e.frame[p].ScrHeight = e.frame[p].height - e.frame[p].SpaceTop;
                        e.frame[p].ScrFirstLine = -1;
                        if (e.PaintFlag != 2 && e.PaintFlag != 3) {
                            e.frame[p].ScrLastLine = -1;
                        }
                        e.frame[p].flags = tc.ResetUintFlag(ref e.frame[p].flags, 4);
                        bi = e.frame[p].border;
                        bh = false;
                        if (e.frame[p].ParaFrameId > 0) {
                            bh = e.ParaFrame[e.frame[p].ParaFrameId].TextAngle > 0;
                        } else if (e.frame[p].CellId > 0) {
                            bh = e.cell[e.frame[p].CellId].TextAngle > 0;
                        }
                        if (e.frame[p].ScrX < e.TerWinOrgX + e.TerWinWidth || bh) {
                            if (e.frame[p].ScrX + e.frame[p].ScrWidth > e.TerWinOrgX || bh) {
                                if (e.frame[p].y < e.TerWinOrgY + e.TerWinHeight) {
                                    if (e.frame[p].ScrY + e.frame[p].ScrHeight > e.TerWinOrgY || bh) {
                                        if (e.frame[p].CellId <= 0 || !True(e.cell[e.frame[p].CellId].flags & 16) || !False(e.frame[p].flags & 32768)) {
                                            e.frame[p].flags |= 4;
                                            if (!e.frame[p].empty && True(e.frame[p].flags & 8)) {
                                                e.frame[p].ScrFirstLine = e.frame[p].ScrLastLine = e.frame[p].PageFirstLine;
                                                if (e.PaintFlag != 2 && e.PaintFlag != 3) {
                                                    e.frame[p].ScrFirstLine = e.frame[p].ScrLastLine = e.frame[p].PageFirstLine;
                                                    e.frame[p].RowOffset = x;
                                                    e.RowX[x] = 0;
                                                    e.RowY[x] = e.frame[p].ScrY;
                                                    e.RowHeight[x] = 0;
                                                    x += 2;
                                                    if (x >= e.MaxLinesPerWin) {
                                                        ExpandRowArrays(x);
                                                    }
                                                }
                                                if (e.PaintFlag != 2) {
                                                    if (True(e.ParaFrame[ay].flags & 256)) {
                                                        DrawLineObject(gr, p);
                                                    } else if (True(e.ParaFrame[ay].flags & 512)) {
                                                        DrawRectObject(gr, p);
                                                    }
                                                }
                                            } else if (!e.frame[p].empty && True(e.frame[p].flags & 2048)) {
                                                DrawPictFrame(gr, p);
                                            } else if (True(e.frame[p].flags & 8192)) {
                                                DrawFootnote(gr, p, true);
                                            } else {
                                                e.FrameShading = e.frame[p].shading;
                                                e.FrameBkColor = e.frame[p].BackColor;
                                                e.PaintFrameFlags = e.frame[p].flags;
                                                if (True(e.ParaFrame[ay].flags & 131200)) {
                                                    if (IsSameColor(e.FrameBkColor, tc.CLR_WHITE) || e.frame[p].CellId == 0) {
                                                        if (e.ParaFrame[ay].FillPattern > 0) {
                                                            e.FrameBkColor = e.ParaFrame[ay].BackColor;
                                                        }
                                                        e.FrameShading = -1;
                                                    }
                                                }
                                                ar = @as = 0;
                                                if (True(e.frame[p].border & 1)) {
                                                    ar = TwipsToScrY(e.frame[p].BorderWidth[0]);
                                                }
                                                if (True(e.frame[p].border & 4)) {
                                                    @as = TwipsToScrY(e.frame[p].BorderWidth[2]);
                                                }
                                                if (e.PaintFlag >= 4 && FrameToDraw(p, PaintLine) && e.frame[p].SpaceTop - ar > 0 && e.frame[p].ScrY > e.TerWinOrgY && e.frame[p].y < e.TerWinOrgY + e.TerWinHeight) {
                                                    SetRect(out var bp, e.frame[p].ScrX + @as, e.frame[p].y + ar, e.frame[p].ScrX + e.frame[p].ScrWidth - @as + 1, e.frame[p].ScrY);
                                                    SetColor(gr, 'T', 0);
                                                    if (True(e.BkPictId)) {
                                                        e.transparent = true;
                                                    }
                                                    TerTextOut(gr, bp.left, bp.top, bp, null, 0, null, 0);
                                                }
                                                e.frame[p].ScrFirstLine = e.frame[p].PageFirstLine;
                                                if (e.PaintFlag != 2 && e.PaintFlag != 3) {
                                                    e.frame[p].ScrLastLine = e.frame[p].PageLastLine;
                                                }
                                                bb = e.frame[p].ScrX;
                                                bc = e.frame[p].ScrX + e.frame[p].ScrWidth;
                                                bd = e.frame[p].y;
                                                be = bd + e.frame[p].height;
                                                if (e.frame[p].empty && e.frame[p].CellId > 0 && e.cell[e.frame[p].CellId].NextCell == -1 && True(e.frame[p].flags & 1048576)) {
                                                    if (True(e.frame[p].flags & 131072)) {
                                                        bb++;
                                                    } else {
                                                        bc--;
                                                    }
                                                }
                                                if (!e.frame[p].empty && e.frame[p].ScrY < e.TerWinOrgY && !bh) {
                                                    ax = e.frame[p].ScrY;
                                                    av = e.frame[p].ScrFirstLine;
                                                    while (true) {
                                                        if (TableLevel(av) != e.frame[p].level) {
                                                            y = 0;
                                                        } else {
                                                            y = ScrLineHeight(av, true);
                                                        }
                                                        if (ax + y > e.TerWinOrgY || av == e.frame[p].ScrLastLine) {
                                                            break;
                                                        }
                                                        ax += y;
                                                        av++;
                                                    }
                                                    e.frame[p].ScrHeight = e.frame[p].height - (ax - e.frame[p].ScrY);
                                                    e.frame[p].ScrY = ax;
                                                    e.frame[p].ScrFirstLine = av;
                                                    if (e.BeginLine < 0) {
                                                        e.BeginLine = av;
                                                    }
                                                    e.frame[p].border &= -2;
                                                }
                                                if (e.frame[p].ScrY + e.frame[p].ScrHeight > e.TerWinOrgY + e.TerWinHeight && !bh) {
                                                    e.frame[p].ScrHeight = e.TerWinOrgY + e.TerWinHeight - e.frame[p].ScrY;
                                                    e.frame[p].border &= -3;
                                                }
                                                if (p < e.TotalFrames - 1 && True(e.frame[p].flags & 1) && !bh) {
                                                    e.frame[p].ScrWidth = e.TerWinOrgX + e.TerWinWidth - e.frame[p].ScrX;
                                                }
                                                if (p == e.TotalFrames - 1 && !bh) {
                                                    e.frame[p].ScrWidth = e.TerWinOrgX + e.TerWinWidth - e.frame[p].ScrX;
                                                    e.frame[p].ScrHeight = e.TerWinOrgY + e.TerWinHeight - e.frame[p].ScrY;
                                                }
                                                e.SectLine = GetSectDisplayLine(e.CurFrame);
                                                if (e.PaintFlag == 2) {
                                                    if (!e.frame[p].empty && TableLevel(PaintLine) == e.frame[p].level && PaintLine >= e.frame[p].ScrFirstLine && PaintLine <= e.frame[p].ScrLastLine) {
                                                        PaintRows(gr, PaintLine - e.frame[p].ScrFirstLine, PaintLine - e.frame[p].ScrFirstLine);
                                                        break;
                                                    }
                                                }
                                                if (e.PaintFlag == 3) {
                                                    PaintLine = e.PaintBegLine;
                                                    for (; PaintLine <= e.PaintEndLine; PaintLine++) {
                                                        if (!e.frame[p].empty && TableLevel(PaintLine) == e.frame[p].level && PaintLine >= e.frame[p].ScrFirstLine && PaintLine <= e.frame[p].ScrLastLine) {
                                                            PaintRows(gr, PaintLine - e.frame[p].ScrFirstLine, PaintLine - e.frame[p].ScrFirstLine);
                                                        }
                                                    }
                                                    if (!e.frame[p].empty && e.PaintEndLine >= e.frame[p].ScrFirstLine && e.PaintEndLine <= e.frame[p].ScrLastLine) {
                                                        break;
                                                    }
                                                }
                                                if (e.PaintFlag != 2 && e.PaintFlag != 3) {
                                                    e.frame[e.CurFrame].RowOffset = x;
                                                    if (False(e.frame[p].flags & 65536)) {
                                                        PaintRows(gr, 0, 9999);
                                                    }
                                                    if (e.frame[e.CurFrame].CellId > 0) {
                                                        if (e.HilightType == 0 || !e.StretchHilight) {
                                                            if (False(e.frame[e.CurFrame].flags & 528384) && False(e.TerFlags3 & 2)) {
                                                                var bq = e.frame[e.CurFrame].RowId;
                                                                var br = True(e.frame[e.CurFrame].flags & 131072);
                                                                if (False(e.TerFlags5 & 1048576)) {
                                                                    if (e.TableRow[bq].FirstCell == e.frame[e.CurFrame].CellId) {
                                                                        CreateCellDragObj(10, e.frame[p].RowId, br ? bc : bb, bd, be);
                                                                    }
                                                                    CreateCellDragObj(9, e.frame[p].CellId, br ? bb : bc, bd, be);
                                                                }
                                                                if (False(e.TerFlags5 & 131072)) {
                                                                    CreateRowDragObj(11, e.frame[p].CellId, br ? bc : bb, br ? bb : bc, be);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    if (!e.frame[p].empty) {
                                                        s = e.frame[p].ScrLastLine - e.frame[p].ScrFirstLine + 1;
                                                        x += s + 1;
                                                        if (x >= e.MaxLinesPerWin) {
                                                            ExpandRowArrays(x);
                                                        }
                                                    }
                                                    if (True(e.frame[p].flags & 2) && !e.TerArg.FittedView && False(e.TerFlags2 & 8192)) {
                                                        var bs = e.frame[p].y + e.frame[p].height - 2;
                                                        if (bs >= e.TerWinOrgY && bs < e.TerWinOrgY + e.TerWinHeight) {
                                                            if (p == e.TotalFrames - 1 && e.LastFramePage + 1 < e.TotalPages) {
                                                                if (!e.BorderShowing) {
                                                                    WriteBreakLine(gr, e.MsgString[145], e.TerWinOrgX, bs, e.TerWinWidth, null);
                                                                }
                                                            } else if (p == e.FirstPage2Frame - 1) {
                                                                if (e.frame[p].height > 0 && !e.BorderShowing) {
                                                                    DrawDottedLine(gr, e.frame[p].x, bs, e.frame[p].x + e.frame[p].width, bs, Color.Black);
                                                                }
                                                            } else if (e.EditPageHdrFtr) {
                                                                DrawLightDottedLine(gr, e.frame[p].x, bs, e.frame[p].x + e.frame[p].width, bs);
                                                            }
                                                        }
                                                    }
                                                    if (True(e.frame[p].flags & FRAME_BORDER)) {
                                                        DrawPageBorder(gr, p);
                                                    }
                                                }
                                                if (True(e.frame[p].flags & 65536)) {
                                                    DrawPageBorderBox(gr, p);
                                                }
                                                e.frame[p].border = bi;
                                                if (!e.frame[p].empty) {
                                                    e.WinHeight += e.frame[p].ScrLastLine - e.frame[p].ScrFirstLine + 1;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            e.CurFrame = z;
            if (e.BeginLine < 0) {
                e.BeginLine = e.CurLine;
            }
            e.EnableTransparent = false;
        }

        internal bool FrameToDraw(int FrameNo, int PaintLine) {
            dm("FrameToDraw");
            if (e.PaintFlag == 2) {
                if (!e.frame[FrameNo].empty && TableLevel(PaintLine) == e.frame[FrameNo].level && PaintLine >= e.frame[FrameNo].ScrFirstLine && PaintLine <= e.frame[FrameNo].ScrLastLine) {
                    return true;
                }
            } else if (e.PaintFlag == 3) {
                PaintLine = e.PaintBegLine;
                for (; PaintLine <= e.PaintEndLine; PaintLine++) {
                    if (!e.frame[FrameNo].empty && TableLevel(PaintLine) == e.frame[FrameNo].level && PaintLine >= e.frame[FrameNo].ScrFirstLine && PaintLine <= e.frame[FrameNo].ScrLastLine) {
                        return true;
                    }
                }
            } else {
                return true;
            }

            return false;
        }

        internal bool ClearScrForXparentWrite(System.Drawing.Graphics gr) {
            if (True(e.TerFlags2 & 32)) {
                if (e.PaintFlag == 4 || e.PaintFlag == 6) {
                    e.CurFrame = 0;
                    ClearEOL(gr, e.TerWinOrgX, e.TerWinOrgY, e.TerWinOrgX + e.TerWinWidth, e.TerWinOrgY + e.TerWinHeight, true);
                }
            }

            return true;
        }
    }
}
