using System;

namespace CalvoTia.TE
{
    /// Static helpers that reach the editor without an op object (the RTF reader calls them).
    internal class InitTer
    {
        // The editor that is reading RTF on this thread, null when none: Tern.InRtfRead sets and
        // clears it, so it is the editor of ImportRtfData(1), which sets InRtfRead and then frees the lines.
        [ThreadStatic] internal static Tern reader;

        /*****************************************************************************
            FreeLine:
            Free the storage of a line of the editor that is reading RTF (the slot becomes an empty line).
        ******************************************************************************/
        internal static void FreeLine(int line)
        {
            Tern e = reader;
            // No editor reading RTF on this thread, or a line out of range: nothing happens.
            if (e == null || line < 0 || line >= e.text.Length)
                return;

            // The slot gets a new empty StrLine rather than null.
            e.text[line] = new tc.StrLine();
        }
    }
}
