using System;
using System.Collections.Generic;

namespace CalvoTia.TE
{
    /// Static helpers that reach the editor without an op object (the RTF reader calls them as init.X).
    internal class InitTer
    {
        // The editors alive (Tern registers itself in its constructor and leaves in Dispose);
        // FreeLine works on the one that is reading RTF (e.InRtfRead).
        static readonly List<Tern> editors = new List<Tern>();

        /*****************************************************************************
            AddEditor:
            Register a new editor.
        ******************************************************************************/
        internal static void AddEditor(Tern ter)
        {
            editors.Add(ter);
        }

        /*****************************************************************************
            RemoveEditor:
            Forget an editor that is disposed.
        ******************************************************************************/
        internal static void RemoveEditor(Tern ter)
        {
            editors.Remove(ter);
        }

        /*****************************************************************************
            ReadingEditor:
            The editor that is reading RTF, or null.
        ******************************************************************************/
        internal static Tern ReadingEditor()
        {
            for (int i = editors.Count - 1; i >= 0; i--)
            {
                if (editors[i].InRtfRead)
                    return editors[i];
            }
            return null;
        }

        /*****************************************************************************
            FreeLine:
            Free the storage of a line of the editor that is reading RTF.
        ******************************************************************************/
        internal static void FreeLine(int line)
        {
            throw new NotImplementedException("#3");
        }
    }
}
