using System;

namespace CalvoTia.TE
{
    /// Paragraph formats, styles, tabs, bullets and lists.
    internal partial class COp
    {
        /*****************************************************************************
            NewParaId2:
            The id of a paragraph format with these attributes (indents in twips; their pixel values are
            worked out here): an equal entry in e.PfmtId or a new one at the end. 'pfmt' when para is null.
        ******************************************************************************/
        internal int NewParaId2(int pfmt, tc.StrPfmt para)
        {
            int i;

            if (para == null)
                return pfmt;

            // The pixel indents are derived from the twips before the search because IsSamePfmt
            // compares both.
            para.LeftIndent = TwipsToUnitX(para.LeftIndentTwips);
            para.RightIndent = TwipsToUnitX(para.RightIndentTwips);
            para.FirstIndent = TwipsToUnitX(para.FirstIndentTwips);

            // The first equal entry is returned, so equal formats always share one id.
            for (i = 0; i < e.TotalPfmts; i++)
            {
                if (IsSamePfmt(e.PfmtId[i], para))
                    return i;
            }

            if (e.TotalPfmts >= e.PfmtId.Length)
            {
                int OldMax = e.PfmtId.Length;
                // The table grows by half plus 10: 20 entries become 40.
                e.PfmtId = ReAlloc(e.PfmtId, OldMax + OldMax / 2 + 10);
                for (i = OldMax; i < e.PfmtId.Length; i++)
                    e.PfmtId[i] = new tc.StrPfmt();
            }

            // A copy is stored, so later changes to para do not reach the table.
            e.PfmtId[e.TotalPfmts] = para.Copy();
            return e.TotalPfmts++;
        }

        /*****************************************************************************
            IsSamePfmt:
            True when two paragraph formats have the same attributes.
        ******************************************************************************/
        internal bool IsSamePfmt(tc.StrPfmt p1, tc.StrPfmt p2)
        {
            return p1.LeftIndentTwips == p2.LeftIndentTwips && p1.RightIndentTwips == p2.RightIndentTwips
                && p1.FirstIndentTwips == p2.FirstIndentTwips && p1.LeftIndent == p2.LeftIndent
                && p1.RightIndent == p2.RightIndent && p1.FirstIndent == p2.FirstIndent
                && p1.TabId == p2.TabId && p1.BltId == p2.BltId && p1.StyId == p2.StyId
                && p1.shading == p2.shading && p1.flags == p2.flags && p1.pflags == p2.pflags
                && p1.SpaceBefore == p2.SpaceBefore && p1.SpaceAfter == p2.SpaceAfter
                && p1.SpaceBetween == p2.SpaceBetween && p1.LineSpacing == p2.LineSpacing
                && IsSameColor(p1.BkColor, p2.BkColor) && IsSameColor(p1.BorderColor, p2.BorderColor)
                && p1.BorderSpace == p2.BorderSpace && p1.flow == p2.flow;
        }

        /*****************************************************************************
            SetParaParam:
            The id of a paragraph format like a given one with one attribute changed:
            tc.fLATE_PARTOFCELL sets pflags to value. Other types leave it as it is.
        ******************************************************************************/
        internal int SetParaParam(int pfmt, int type, int value)
        {
            tc.StrPfmt para;

            if (pfmt < 0 || pfmt >= e.TotalPfmts)
                pfmt = 0;

            // The format is copied so lines that share pfmt keep it unchanged.
            para = e.PfmtId[pfmt].Copy();
            // Only tc.fLATE_PARTOFCELL is handled; any other type returns pfmt unchanged.
            if (type == tc.fLATE_PARTOFCELL)
                para.pflags = value;
            else
                return pfmt;

            return NewParaId2(pfmt, para);
        }

        /*****************************************************************************
            NewTabId:
            The id of a tab table like a given one in e.TerTab: an equal entry or a copy at the end;
            0 (no tab stops) for an empty or missing table.
        ******************************************************************************/
        internal int NewTabId(int TabId, tc.StrTab tab)
        {
            int i, j;

            // Id 0 stands for no tab stops; that is why the search below starts at 1.
            if (tab == null || tab.count <= 0)
                return 0;

            for (i = 1; i < e.TotalTabs; i++)
            {
                tc.StrTab t = e.TerTab[i];
                if (t.count != tab.count)
                    continue;
                for (j = 0; j < tab.count; j++)
                {
                    // Tab tables are equal only when every stop matches in order: position, type
                    // and flags.
                    if (t.pos[j] != tab.pos[j] || t.type[j] != tab.type[j] || t.flags[j] != tab.flags[j])
                        break;
                }
                if (j == tab.count)
                    return i;
            }

            if (e.TotalTabs >= e.TerTab.Length)
            {
                int OldMax = e.TerTab.Length;
                e.TerTab = ReAlloc(e.TerTab, OldMax + OldMax / 2 + 10);
                for (i = OldMax; i < e.TerTab.Length; i++)
                    e.TerTab[i] = new tc.StrTab();
            }

            e.TerTab[e.TotalTabs] = tab.Copy();
            return e.TotalTabs++;
        }

        /*****************************************************************************
            NewBltId:
            The id of a bullet/numbering entry like a given one in e.TerBlt: an equal entry or a new one at the end.
        ******************************************************************************/
        internal int NewBltId(int BltId, tc.StrBlt blt)
        {
            int i;

            // Unlike tab tables, the search starts at 0, so entry 0 can be returned.
            for (i = 0; i < e.TotalBlts; i++)
            {
                tc.StrBlt b = e.TerBlt[i];
                if (b.IsBullet == blt.IsBullet && b.NumberType == blt.NumberType && b.level == blt.level
                    && b.start == blt.start && (b.BefText ?? "") == (blt.BefText ?? "") && b.AftChar == blt.AftChar
                    && b.BulletChar == blt.BulletChar && b.font == blt.font && b.flags == blt.flags
                    && b.ls == blt.ls && b.lvl == blt.lvl)
                    return i;
            }

            if (e.TotalBlts >= e.TerBlt.Length)
            {
                int OldMax = e.TerBlt.Length;
                e.TerBlt = ReAlloc(e.TerBlt, OldMax + OldMax / 2 + 10);
                for (i = OldMax; i < e.TerBlt.Length; i++)
                    e.TerBlt[i] = e.TerBlt[i].init();
            }

            e.TerBlt[e.TotalBlts] = blt;
            return e.TotalBlts++;
        }

        /*****************************************************************************
            NewStyleId:
            A new, empty style record.
        ******************************************************************************/
        internal tc.StrStyleId NewStyleId()
        {
            return new tc.StrStyleId();
        }

        /*****************************************************************************
            GetStyleIdSlot:
            A free slot in the style table (an unused one, or a new one at the end: e.TotalSID grows);
            less than 0 when none can be had.
        ******************************************************************************/
        internal int GetStyleIdSlot()
        {
            int i;

            // The first unused slot is reused before the table grows.
            for (i = 0; i < e.TotalSID; i++)
            {
                if (!e.StyleId[i].InUse)
                    return i;
            }

            if (e.TotalSID >= e.StyleId.Length)
            {
                int OldMax = e.StyleId.Length;
                e.StyleId = ReAlloc(e.StyleId, OldMax + OldMax / 2 + 10);
                for (i = OldMax; i < e.StyleId.Length; i++)
                    e.StyleId[i] = new tc.StrStyleId();
            }

            // A new slot takes the next index and e.TotalSID counts it at once.
            return e.TotalSID++;
        }

        /*****************************************************************************
            GetListSlot:
            A slot in the list table from 1 on (an unused one, or a new one at the end), holding a new
            record marked in use; less than 0 when none can be had.
        ******************************************************************************/
        internal int GetListSlot()
        {
            int i;

            // Slot 0 is never handed out. i stops at the first unused slot, else at TotalLists.
            for (i = 1; i < e.TotalLists; i++)
            {
                if (!e.list[i].InUse)
                    break;
            }

            // i equals TotalLists only when no slot is free, so a new slot is added at the end.
            if (i == e.TotalLists)
            {
                if (e.TotalLists >= e.list.Length)
                {
                    int OldMax = e.list.Length;
                    e.list = ReAlloc(e.list, OldMax + OldMax / 2 + 10);
                    for (int j = OldMax; j < e.list.Length; j++)
                        e.list[j] = new tc.StrList();
                }
                e.TotalLists++;
            }

            // A reused slot also gets a fresh record, so nothing of its former list is left in it.
            e.list[i] = new tc.StrList();
            e.list[i].InUse = true;
            return i;
        }

        /*****************************************************************************
            GetListOrSlot:
            A slot in the list-override table from 1 on (an unused one, or a new one at the end), holding a new
            record marked in use; less than 0 when none can be had.
        ******************************************************************************/
        internal int GetListOrSlot()
        {
            int i;

            for (i = 1; i < e.TotalListOr; i++)
            {
                if (!e.ListOr[i].InUse)
                    break;
            }

            if (i == e.TotalListOr)
            {
                if (e.TotalListOr >= e.ListOr.Length)
                {
                    int OldMax = e.ListOr.Length;
                    e.ListOr = ReAlloc(e.ListOr, OldMax + OldMax / 2 + 10);
                    for (int j = OldMax; j < e.ListOr.Length; j++)
                        e.ListOr[j] = new tc.StrListOr();
                }
                e.TotalListOr++;
            }

            e.ListOr[i] = new tc.StrListOr();
            e.ListOr[i].InUse = true;
            return i;
        }

        /*****************************************************************************
            FreeList:
            Free a list-table slot (it holds an unused, empty record).
        ******************************************************************************/
        internal bool FreeList(int list)
        {
            // Slot 0 cannot be freed, and TotalLists is not reduced.
            if (list <= 0 || list >= e.TotalLists)
                return false;

            e.list[list] = new tc.StrList();
            return true;
        }

        /*****************************************************************************
            FreeListOr:
            Free a list-override slot (it holds an unused, empty record).
        ******************************************************************************/
        internal bool FreeListOr(int ListOr)
        {
            if (ListOr < 0 || ListOr >= e.TotalListOr)
                return false;

            e.ListOr[ListOr] = new tc.StrListOr();
            return true;
        }

        /*****************************************************************************
            IsSameListOr:
            True when two list overrides are the same: same list, same level overrides (the RTF \ls
            number is not compared).
        ******************************************************************************/
        internal bool IsSameListOr(tc.StrListOr ListOr1, tc.StrListOr ListOr2)
        {
            int i, j;

            // List and level count must match before any level is compared.
            if (ListOr1.ListIdx != ListOr2.ListIdx || ListOr1.LevelCount != ListOr2.LevelCount)
                return false;

            for (i = 0; i < ListOr1.LevelCount; i++)
            {
                // This is reached only when LevelCount > 0. With a missing level array on either
                // side, the two are equal only when both are missing.
                if (ListOr1.level == null || ListOr2.level == null)
                    return ListOr1.level == ListOr2.level;
                tc.StrListLevel l1 = ListOr1.level[i], l2 = ListOr2.level[i];
                if (l1.start != l2.start || l1.NumType != l2.NumType || l1.CharAft != l2.CharAft
                    || l1.MinIndent != l2.MinIndent || l1.flags != l2.flags || l1.FontId != l2.FontId
                    || l1.FontStylesOff != l2.FontStylesOff)
                    return false;

                // the level texts up to their terminating '\0'
                int n1 = (l1.text == null) ? 0 : l1.text.Length, n2 = (l2.text == null) ? 0 : l2.text.Length;
                // The texts are compared up to the first '\0' or the end of the array. A missing
                // text equals one that starts with '\0', and "a\0x" equals "a".
                for (j = 0; ; j++)
                {
                    char c1 = (j < n1) ? l1.text[j] : '\0', c2 = (j < n2) ? l2.text[j] : '\0';
                    if (c1 != c2)
                        return false;
                    if (c1 == '\0')
                        break;
                }
            }
            return true;
        }

        /*****************************************************************************
            FixNegativeIndents:
            Keep paragraph text inside the margins: in every paragraph format a negative left or right indent
            becomes 0 and a first-line indent that would start left of the margin starts at it (pixel
            values follow).
        ******************************************************************************/
        internal bool FixNegativeIndents(tc.ClsRtf rtf)
        {
            int i;

            dm("FixNegativeIndents");

            for (i = 0; i < e.TotalPfmts; i++)
            {
                tc.StrPfmt p = e.PfmtId[i];
                // Formats already inside the margins are left as they are, pixel indents included.
                if (p.LeftIndentTwips >= 0 && p.RightIndentTwips >= 0 && p.LeftIndentTwips + p.FirstIndentTwips >= 0)
                    continue;

                if (p.LeftIndentTwips < 0)
                    p.LeftIndentTwips = 0;
                if (p.RightIndentTwips < 0)
                    p.RightIndentTwips = 0;
                if (p.LeftIndentTwips + p.FirstIndentTwips < 0)
                    p.FirstIndentTwips = -p.LeftIndentTwips;

                // The pixel indents follow the corrected twips.
                p.LeftIndent = TwipsToUnitX(p.LeftIndentTwips);
                p.RightIndent = TwipsToUnitX(p.RightIndentTwips);
                p.FirstIndent = TwipsToUnitX(p.FirstIndentTwips);
            }
            return true;
        }

        /*****************************************************************************
            GetTabPos:
            The tab stop of a paragraph that follows a position x (pixels from the text area's left
            edge, as WordWrap measures tabs: NextTabStop), with its position, type and leader
            (tab.flags: TAB_LEADER_DOT ...; 0 for the hanging indent and the default stops). The index
            of the stop in tab, -1 when it is not one of tab's stops. Screen and printer positions are
            the same (layout units are pixels).
        ******************************************************************************/
        internal int GetTabPos(int pfmt, tc.StrTab tab, int x, out int TabPos, out int StopType, out byte TabFlags, bool screen)
        {
            int i, stop, type;

            // (TabPos and StopType may be one variable, tc.SkipInt: the stop is found in locals first)
            NextTabStop(pfmt, x, out stop, out type);
            TabPos = stop;
            StopType = type;
            TabFlags = 0;

            if (tab == null || tab.pos == null)
                return -1;
            for (i = 0; i < tab.count && i < tab.pos.Length; i++)
            {
                // A decimal stop is never reported as found, so a match on its position returns -1
                // with TabFlags 0.
                if (tab.type != null && i < tab.type.Length && tab.type[i] == (int)TabType.Decimal)
                    continue;
                // Stops are compared in pixels. When two stops round to the same pixel, the first
                // one wins.
                if (TwipsToScrX(tab.pos[i]) == stop)
                {
                    if (tab.flags != null && i < tab.flags.Length)
                        TabFlags = tab.flags[i];
                    return i;
                }
            }
            return -1;
        }

        /*****************************************************************************
            GetListLevelPtr:
            The level record of a list override (its own, or its list's); false when there is none.
        ******************************************************************************/
        internal bool GetListLevelPtr(int ls, int lvl, out tc.StrListLevel level)
        {
            level = default(tc.StrListLevel);
            // ls 0 is not a list override; override slots start at 1.
            if (ls <= 0 || ls >= e.TotalListOr || ls >= e.ListOr.Length || e.ListOr[ls] == null || !e.ListOr[ls].InUse || lvl < 0)
                return false;

            tc.StrListOr ListOr = e.ListOr[ls];
            // The override's own level comes first; the list's level is used only when the
            // override has none at lvl.
            if (ListOr.level != null && lvl < ListOr.LevelCount && lvl < ListOr.level.Length)
            {
                level = ListOr.level[lvl];
                return true;
            }

            int l = ListOr.ListIdx;
            if (l <= 0 || l >= e.TotalLists || l >= e.list.Length || e.list[l] == null)
                return false;
            tc.StrList list = e.list[l];
            if (list.level == null || lvl >= list.LevelCount || lvl >= list.level.Length)
                return false;

            level = list.level[lvl];
            return true;
        }
    }
}
