namespace CalvoTia.TE
{
    /// Header and footer blocks in the text store: their delimiter characters and line flags.
    /// A section's header/footer blocks are lines at the start of the section: an opening delimiter line
    /// (one of the four characters below, alone), the block's paragraphs (paragraph flags tc.PARA_HDR
    /// header, tc.PARA_FTR footer), and a closing delimiter line with the same character.
    internal partial class COp
    {
        /*****************************************************************************
            IsHdrFtrChar:
            True for a header or footer delimiter character (header, footer,
            first-page header, first-page footer).
        ******************************************************************************/
        internal bool IsHdrFtrChar(char c)
        {
            // Any of the four counts; a first-page header or footer delimiter is tested the same
            // way as the plain one.
            return c == tc.HDR_CHAR || c == tc.FTR_CHAR || c == tc.FHDR_CHAR || c == tc.FFTR_CHAR;
        }

        /*****************************************************************************
            SetHdrFtrLineFlags:
            Set the delimiter flag of a line from its character: LINE_HDR for a
            header delimiter, LINE_FTR for a footer delimiter, neither otherwise.
        ******************************************************************************/
        internal bool SetHdrFtrLineFlags(int line, char c)
        {
            // A line outside the text returns false, and no flag changes.
            if (line < 0 || line >= e.TotalLines)
                return false;

            // Both delimiter flags are cleared first, so a line whose character changes, or stops
            // being a delimiter, keeps no stale flag.
            e.text[line].flags &= ~LFLAG_HDRS_FTRS;

            // First-page delimiters share LINE_HDR and LINE_FTR with the plain ones; only the
            // character tells the two kinds apart.
            if (c == tc.HDR_CHAR || c == tc.FHDR_CHAR)
                e.text[line].flags |= tc.LINE_HDR;
            else if (c == tc.FTR_CHAR || c == tc.FFTR_CHAR)
                e.text[line].flags |= tc.LINE_FTR;

            return true;
        }
    }
}
