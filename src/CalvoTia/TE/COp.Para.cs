using System;

namespace CalvoTia.TE
{
    /// Paragraph formats, styles, tabs, bullets and lists.
    internal partial class COp
    {
        /*****************************************************************************
            NewParaId2:
            The id of a paragraph format with these attributes: an existing entry or a new one.
        ******************************************************************************/
        internal int NewParaId2(int pfmt, tc.StrPfmt para)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            SetParaParam:
            The id of a paragraph format like a given one with one attribute changed.
        ******************************************************************************/
        internal int SetParaParam(int pfmt, int type, int value)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            NewTabId:
            The id of a tab table like a given one: an existing entry or a new one.
        ******************************************************************************/
        internal int NewTabId(int TabId, tc.StrTab tab)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            NewBltId:
            The id of a bullet/numbering entry like a given one: an existing entry or a new one.
        ******************************************************************************/
        internal int NewBltId(int BltId, tc.StrBlt blt)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            NewStyleId:
            A new, empty style record.
        ******************************************************************************/
        internal tc.StrStyleId NewStyleId()
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            GetStyleIdSlot:
            A free slot in the style table; less than 0 when none can be had.
        ******************************************************************************/
        internal int GetStyleIdSlot()
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            GetListSlot:
            A free slot in the list table (its record made); less than 0 when none can be had.
        ******************************************************************************/
        internal int GetListSlot()
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            GetListOrSlot:
            A free slot in the list-override table (its record made); less than 0 when none can be had.
        ******************************************************************************/
        internal int GetListOrSlot()
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            FreeList:
            Free a list-table slot.
        ******************************************************************************/
        internal bool FreeList(int list)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            FreeListOr:
            Free a list-override slot.
        ******************************************************************************/
        internal bool FreeListOr(int ListOr)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            IsSameListOr:
            True when two list overrides are the same.
        ******************************************************************************/
        internal bool IsSameListOr(tc.StrListOr ListOr1, tc.StrListOr ListOr2)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            FixNegativeIndents:
            Make the indents of the imported paragraphs non-negative.
        ******************************************************************************/
        internal bool FixNegativeIndents(tc.ClsRtf rtf)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            GetTabPos:
            The tab stop that follows a position, with its type and leader.
        ******************************************************************************/
        internal int GetTabPos(int pfmt, tc.StrTab tab, int x, out int TabPos, out int TabType, out byte TabFlags, bool screen)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            GetListLevelPtr:
            The level record of a list override (its own, or its list's); false when there is none.
        ******************************************************************************/
        internal bool GetListLevelPtr(int ls, int lvl, out tc.StrListLevel level)
        {
            level = default(tc.StrListLevel);
            if (ls <= 0 || ls >= e.TotalListOr || ls >= e.ListOr.Length || e.ListOr[ls] == null || !e.ListOr[ls].InUse || lvl < 0)
                return false;

            tc.StrListOr ListOr = e.ListOr[ls];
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
