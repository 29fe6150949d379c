using System;

namespace CalvoTia.TE
{
    /// Change tracking: the op classes reach the editor's tracking object as trk.
    internal partial class COp
    {
        // The editor's tracking object.
        internal CTrack trk
        {
            get { return e.trk; }
        }
    }

    /// Change tracking of the editor: reviewers and their changes.
    internal partial class CTrack : COp
    {
        internal CTrack(Tern Tern) : base(Tern)
        {
        }

        /*****************************************************************************
            GetReviewerSlot:
            A free entry in the reviewer table; -1 when none can be had.
        ******************************************************************************/
        internal int GetReviewerSlot()
        {
            throw new NotImplementedException("#4");
        }
    }
}
