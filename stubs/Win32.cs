// Stand-in for the Windows API (user32/gdi32), which Mono on Linux does not have.
// It offers only the functions the control's files call, as Win32.X or through the
// one-line COp forwarders (COp.Win32.cs), and does their work on System.Drawing and
// System.Windows.Forms objects through the handles it hands out.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalvoTia.TE
{
    /// A window message, as PeekMessage returns it.
    internal struct MSG
    {
        internal IntPtr hwnd;
        internal int message;
        internal IntPtr wParam;
        internal IntPtr lParam;
        internal int time;
        internal Point pt;
    }

    internal static class Win32
    {
        // Mapping mode: logical units map to arbitrary units with arbitrarily scaled axes.
        internal const int MM_ANISOTROPIC = 8;

        /*****************************************************************************
            SetMetaFileBitsEx:
            Make a metafile handle from the bits of a Windows metafile.
        ******************************************************************************/
        internal static IntPtr SetMetaFileBitsEx(int size, byte[] data)
        {
            throw new NotImplementedException("#4");
        }

        /*****************************************************************************
            PlayMetaFile:
            Play a metafile into a device context.
        ******************************************************************************/
        internal static bool PlayMetaFile(IntPtr hDC, IntPtr hMeta)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            SelectObject:
            Select an object into a device context; returns the object it replaces.
        ******************************************************************************/
        internal static IntPtr SelectObject(IntPtr hDC, IntPtr obj)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            DeleteObject:
            Delete a pen, brush, font or bitmap handle.
        ******************************************************************************/
        internal static bool DeleteObject(IntPtr obj)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            DeleteDC:
            Delete a device context.
        ******************************************************************************/
        internal static bool DeleteDC(IntPtr hDC)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            BitBlt:
            Copy a rectangle of pixels from one device context to another.
        ******************************************************************************/
        internal static bool BitBlt(IntPtr hDestDC, int x, int y, int width, int height,
            IntPtr hSrcDC, int SrcX, int SrcY, int rop)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            SaveDC:
            Save the state of a device context; returns the saved state's id.
        ******************************************************************************/
        internal static int SaveDC(IntPtr hDC)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            RestoreDC:
            Restore a device context to a state saved by SaveDC.
        ******************************************************************************/
        internal static bool RestoreDC(IntPtr hDC, int SavedDC)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            SetMapMode:
            Set the mapping mode of a device context; returns the previous one.
        ******************************************************************************/
        internal static int SetMapMode(IntPtr hDC, int mode)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            SetWindowExtEx:
            Set the window extents of a device context.
        ******************************************************************************/
        internal static bool SetWindowExtEx(IntPtr hDC, int x, int y, IntPtr pSize)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            SetViewportExtEx:
            Set the viewport extents of a device context.
        ******************************************************************************/
        internal static bool SetViewportExtEx(IntPtr hDC, int x, int y, IntPtr pSize)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            SetViewportOrgEx:
            Set the viewport origin of a device context.
        ******************************************************************************/
        internal static bool SetViewportOrgEx(IntPtr hDC, int x, int y, IntPtr pPoint)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            SetWindowOrgEx:
            Set the window origin of a device context.
        ******************************************************************************/
        internal static bool SetWindowOrgEx(IntPtr hDC, int x, int y, IntPtr pPoint)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            CreatePen:
            Make a pen handle from a managed pen.
        ******************************************************************************/
        internal static IntPtr CreatePen(Pen pen)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            MoveToEx:
            Move the current position of a device context.
        ******************************************************************************/
        internal static bool MoveToEx(IntPtr hDC, int x, int y, IntPtr pPoint)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            LineTo:
            Draw a line with the selected pen from the current position to a point.
        ******************************************************************************/
        internal static bool LineTo(IntPtr hDC, int x, int y)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            GetWindowLong:
            Read a window attribute (-16: the window style).
        ******************************************************************************/
        internal static int GetWindowLong(IntPtr hWnd, int index)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            SetWindowLong:
            Set a window attribute (-16: the window style); returns the previous value.
        ******************************************************************************/
        internal static int SetWindowLong(IntPtr hWnd, int index, int value)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            ValidateRect:
            Remove a rectangle from the area of the window that waits to be painted.
        ******************************************************************************/
        internal static bool ValidateRect(IntPtr hWnd, ref COp.RECT rect)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            HideCaret:
            Hide the caret of a window.
        ******************************************************************************/
        internal static bool HideCaret(IntPtr hWnd)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            ShowCaret:
            Show the caret of a window again.
        ******************************************************************************/
        internal static bool ShowCaret(IntPtr hWnd)
        {
            throw new NotImplementedException("#5");
        }

        /*****************************************************************************
            SetTimer:
            Start a timer that sends its id to the window; non-zero on success.
        ******************************************************************************/
        internal static int SetTimer(IntPtr hWnd, int id, int interval)
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            KillTimer:
            Stop a timer started by SetTimer.
        ******************************************************************************/
        internal static bool KillTimer(IntPtr hWnd, int id)
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            GetKeyState:
            State of a key or mouse button; the high bit is set while it is down.
        ******************************************************************************/
        internal static short GetKeyState(int VirtKey)
        {
            throw new NotImplementedException("#6");
        }

        /*****************************************************************************
            PeekMessage:
            Look for a waiting message of the window in a message range.
        ******************************************************************************/
        internal static bool PeekMessage(out MSG msg, IntPtr hWnd, int MsgFilterMin, int MsgFilterMax, int RemoveMsg)
        {
            throw new NotImplementedException("#6");
        }
    }
}
