namespace CalvoTia.TE
{
    /// Window messages.
    internal enum WM
    {
        WM_KEYDOWN = 0x100,
        WM_CHAR = 0x102,
        WM_HSCROLL = 0x114,
    }

    /// Windows definitions used as plain ints.
    internal static class WinDef
    {
        internal const int TRANSPARENT = 1;
    }

    /// Background modes (SetBkMode).
    internal enum BkModes
    {
        TRANSPARENT = 1,
        OPAQUE = 2,
    }

    /// ExtTextOut options.
    internal enum ExtTextOutOptions
    {
        ETO_OPAQUE = 2,
        ETO_CLIPPED = 4,
        ETO_RTLREADING = 128,
    }

    /// Paint requests (e.PaintFlag), as COp.PAINT_*.
    internal enum PaintFlags
    {
        PAINT_NONDAMAGED = 2,
        PAINT_BETWEEN = 3,
        PAINT_ALL = 4,
    }

    /// Hilight types (e.HilightType).
    internal enum HilightEnums
    {
        HILIGHT_NORMAL = 0,     // nothing hilighted
        HILIGHT_LINE = 1,       // whole lines
        HILIGHT_COL = 2,        // character range
    }

    /// Hilight types (e.HilightType), as used by the old ruler.
    internal enum HiliteRow
    {
        NoHilite = 0,
    }

    /// Ruler drag objects (e.DragObj[].type).
    internal enum DragTypes
    {
        left_indent = 5,
        first_indent = 6,
        right_indent = 7,
        left_tab = 8,
    }

    /// Ruler drag objects (e.DragObj[].type), as DragTypes.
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
        Bar = 3,                // drawn with a dot on the ruler
        Decimal = 3,            // decimal tab (\tqdec): the stop the ruler draws with a dot
    }

    /// Editor flags (e.TerFlags).
    internal enum TFlags
    {
        TFLAG_METRIC = 4,       // metric ruler
        MetricRuler = TFLAG_METRIC,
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
    }

    /// Line flags (e.text[].flags2), as TXTF2.
    internal enum Line2Flags
    {
        BidiReadOrder = 32,
    }

    /// Line flags (e.text[].flags2).
    internal enum FLAGS2
    {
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
        GetKeyStateDown = 0x8000,
    }

    /// Global settings used as plain ints.
    internal static class Globals
    {
        internal const int TFLAGS3_NOTHERPNGEXPORT = 0x400;    // e.TerFlags3: keep PNG pictures as PNG
    }
}
