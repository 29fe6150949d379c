using System;

namespace CalvoTia.TE
{
    /// Sections, pages, headers and footers, word wrap and pagination.
    internal partial class COp
    {
        /*****************************************************************************
            GetSection:
            The section that holds a line.
        ******************************************************************************/
        internal int GetSection(int line)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            ExpandSectArray:
            Grow the section table (-1: by a step).
        ******************************************************************************/
        internal bool ExpandSectArray(int NewMax)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            RecreateSections:
            Rebuild the section ranges from the section breaks.
        ******************************************************************************/
        internal bool RecreateSections()
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            SetSectPageSize:
            Set the page and text sizes of the sections.
        ******************************************************************************/
        internal bool SetSectPageSize()
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            WordWrap:
            Break the paragraphs from a line into lines at the text width of their section or cell.
        ******************************************************************************/
        internal bool WordWrap(int FirstLine, int count)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            Repaginate:
            Lay out the pages (PageInfo[] and each line's page) from the line heights.
        ******************************************************************************/
        internal bool Repaginate(bool repaint, bool partial, int FirstLine, bool update)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            RequestPagination:
            Mark the document as needing pagination.
        ******************************************************************************/
        internal bool RequestPagination(bool repaint)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            ReposPageHdrFtr:
            Position the header and footer lines of the pages.
        ******************************************************************************/
        internal bool ReposPageHdrFtr(bool repaint)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            ToggleViewHdrFtr:
            Switch the view of headers and footers.
        ******************************************************************************/
        internal bool ToggleViewHdrFtr()
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            UpdateToolBar:
            Bring the toolbar in line with the current formatting.
        ******************************************************************************/
        internal bool UpdateToolBar(bool repaint)
        {
            throw new NotImplementedException("#3");
        }

        /*****************************************************************************
            GetCurPage:
            The page that holds a line.
        ******************************************************************************/
        internal int GetCurPage(int line)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            SumPageScrHeight:
            The screen height of a run of pages.
        ******************************************************************************/
        internal int SumPageScrHeight(int FirstPage, int count)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            GetScrPageHt:
            The screen height of a page.
        ******************************************************************************/
        internal int GetScrPageHt(int page)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            DocFitsInWindow:
            True when the whole document fits in the window.
        ******************************************************************************/
        internal bool DocFitsInWindow()
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            PageHdrSect:
            The section of a page's header and footer with their line range; less than 0 when there is none.
        ******************************************************************************/
        internal int PageHdrSect(int page, out tc.StrHdrFtr HdrFtr)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            PageTextWidth:
            The width of the document's text in pixels.
        ******************************************************************************/
        internal int PageTextWidth()
        {
            throw new NotImplementedException("#5");
        }
    }
}
