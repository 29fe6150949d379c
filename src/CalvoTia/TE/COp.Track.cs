using System.Drawing;

namespace CalvoTia.TE
{
    /// Change tracking: the op classes reach the editor's tracking object as trk.
    internal partial class COp
    {
        // The editor's tracking object.
        internal CTrack trk
        {
            // Every op object reaches the one tracking object through its editor.
            get { return e.trk; }
        }
    }

    /// Change tracking of the editor: reviewers and their changes.
    internal partial class CTrack : COp
    {
        internal CTrack(Tern Tern) : base(Tern)
        {
        }

        // Colours given to the reviewers in turn (reviewer 0, "nobody", keeps its own).
        static readonly Color[] ReviewerColors = { Color.Red, Color.Blue, Color.Green, Color.DarkMagenta,
            Color.DarkCyan, Color.DarkOrange, Color.Brown, Color.DarkBlue };

        /*****************************************************************************
            GetReviewerSlot:
            A new entry at the end of the reviewer table (from 1), with no name, its own RTF id
            and insert/delete colours of its own; the table grows when full. -1 when none can be had.
        ******************************************************************************/
        internal int GetReviewerSlot()
        {
            // Slot 0 is kept for "nobody", so a count below 1 is raised to 1 and real reviewers
            // are numbered from 1.
            int i = e.TotalReviewers;

            if (i < 1)
                i = e.TotalReviewers = 1;
            // The table grows by half plus 5. A table of 10 entries becomes 20 (10 + 5 + 5) when
            // slot 10 is asked for.
            if (i >= e.reviewer.Length)
                e.reviewer = ReAlloc(e.reviewer, i + i / 2 + 5);

            e.reviewer[i] = new tc.StrReviewer();
            e.reviewer[i].name = "";
            e.reviewer[i].RtfId = i;
            // Reviewer 1 takes the first colour. After eight reviewers the colours repeat, so
            // reviewer 9 gets the same colour as reviewer 1.
            e.reviewer[i].InsColor = e.reviewer[i].DelColor = ReviewerColors[(i - 1) % ReviewerColors.Length];
            e.TotalReviewers++;
            return i;
        }
    }
}
