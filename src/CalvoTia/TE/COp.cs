namespace CalvoTia.TE
{
    /// Base of the op classes (CDraw, CRtfr, the print class): the editor and the shared helpers.
    internal partial class COp
    {
        internal Tern e;

        internal struct RECT { internal int left, top, right, bottom; }
        internal struct SIZE { internal int cx, cy; }
        internal struct POINT { internal int x, y; }

        /// <summary>
        /// Every op class is built on one editor; the shared helpers reach it through e.
        /// </summary>
        internal COp(Tern Tern)
        {
            e = Tern;
        }
    }
}
