namespace CalvoTia.TE
{
    /// Hilight types (e.HilightType).
    internal enum HilightEnums
    {
        /// <summary>
        /// HilightType is an int field and the code compares it with (int)HILIGHT_NORMAL, so these
        /// numbers are the stored values.
        /// </summary>
        HILIGHT_NORMAL = 0,     // nothing hilighted
        HILIGHT_LINE = 1,       // whole lines
        HILIGHT_COL = 2,        // character range
    }

    /// Ruler drag objects (e.DragObj[].type).
    internal enum DragObjectType
    {
        DOT_LeftIndent = 5,
        DOT_FirstIndent = 6,
        DOT_RightIndent = 7,
        DOT_TabPos = 8,
    }

    /// Tab stop types (StrTab.type[]).
    internal enum TabType
    {
        Left = 0,
        Right = 1,
        Center = 2,
        Decimal = 3,            // decimal tab (\tqdec): the stop the ruler draws with a dot
    }

    /// Editor flags (e.TerFlags).
    internal enum TFlags
    {
        TFLAG_METRIC = 4,       // metric ruler
    }

    /// Editor flags (e.TerFlags2).
    internal enum TerFlags2
    {
        TF2_PERM_BUBBLE_SELECT = 0x1000,
    }

    /// Editor flags (e.TerFlags5).
    internal enum TFlags5
    {
        DontUseRulerArg = 0x400,    // draw the old ruler
    }

    /// Line flags (e.text[].flags2).
    internal enum TXTF2
    {
        PARA_IS_RTL = 32,
        PAGEHEADER_FOOTER = 64,
    }

    /// Picture types (e.TerFont[].PictType).
    internal enum PictTypes
    {
        PICT_TYPE_LINE = 11,
    }

    /// Paragraph frame flags (e.ParaFrame[].flags).
    internal enum PfrmFlagsEnum
    {
        PFLAG_DASH_LINE = 2048,
    }

    /// Virtual keys.
    internal enum VKey
    {
        VK_SHIFT = 0x10,
    }

    /// GetKeyState results.
    internal enum KeyState
    {
        /// <summary>
        /// GetKeyState sets the high bit of its result while the key is down, so a down key is
        /// tested with this mask.
        /// </summary>
        GetKeyStateDown = 0x8000,
    }

    /// Global settings used as plain ints.
    internal static class Globals
    {
        /// <summary>
        /// The same bit as TFlags5.DontUseRulerArg, but it is tested on TerFlags3, a separate flags
        /// word.
        /// </summary>
        internal const int TFLAGS3_NOTHERPNGEXPORT = 0x400;    // e.TerFlags3: keep PNG pictures as PNG
    }
}
