// Stand-in for the Windows API (user32/gdi32), which Mono on Linux does not have.
// It offers only the functions the control's files call, as Win32.X or through the
// one-line COp forwarders (COp.Win32.cs), and does their work on System.Drawing and
// System.Windows.Forms objects through the handles it hands out.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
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

        // The handles this stand-in hands out: handle -> the System.Drawing object behind it.
        static readonly Dictionary<IntPtr, object> Handles = new Dictionary<IntPtr, object>();
        static int LastHandle;
        static readonly object HandleLock = new object();

        /*****************************************************************************
            NewHandle:
            A new handle for an object.
        ******************************************************************************/
        internal static IntPtr NewHandle(object obj)
        {
            lock (HandleLock)
            {
                IntPtr handle = (IntPtr)(++LastHandle);
                Handles[handle] = obj;
                return handle;
            }
        }

        /*****************************************************************************
            HandleObject:
            The object behind a handle; null when the handle is unknown.
        ******************************************************************************/
        internal static object HandleObject(IntPtr handle)
        {
            lock (HandleLock)
            {
                object obj;
                return Handles.TryGetValue(handle, out obj) ? obj : null;
            }
        }

        /*****************************************************************************
            FreeHandle:
            Forget a handle and dispose the object behind it; false when the handle is unknown.
        ******************************************************************************/
        internal static bool FreeHandle(IntPtr handle)
        {
            object obj;

            lock (HandleLock)
            {
                if (!Handles.TryGetValue(handle, out obj))
                    return false;
                Handles.Remove(handle);
            }

            IDisposable disposable = obj as IDisposable;
            if (disposable != null)
                disposable.Dispose();
            return true;
        }

        /*****************************************************************************
            SetMetaFileBitsEx:
            A handle to the Metafile made from the bits of a Windows metafile (no placeable
            header, as RTF \wmetafile data and GetMetaFileBitsEx have them); 0 when the bits are
            not a metafile.
        ******************************************************************************/
        internal static IntPtr SetMetaFileBitsEx(int size, byte[] data)
        {
            Metafile meta;

            if (data == null || size < 18 || size > data.Length)
                return IntPtr.Zero;

            try
            {
                meta = new Metafile(new MemoryStream(PlaceableMetaFile(data, size)));
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }

            return NewHandle(meta);
        }

        /*****************************************************************************
            PlaceableMetaFile:
            The metafile bits as System.Drawing reads and plays them the way PlayMetaFile plays
            them into the painter's MM_ANISOTROPIC device context: behind an Aldus placeable
            header whose bounds are the metafile's window origin and extent (SETWINDOWORG and
            SETWINDOWEXT records, 1440 units an inch), with a SETMAPMODE(MM_ANISOTROPIC) record
            first when the bits set no mapping mode. The bits alone when they set no window extent.
        ******************************************************************************/
        internal static byte[] PlaceableMetaFile(byte[] data, int size)
        {
            const int META_SETMAPMODE = 0x0103, META_SETWINDOWORG = 0x020B, META_SETWINDOWEXT = 0x020C;
            int HeaderSize, pos, RecSize, function, OrgX = 0, OrgY = 0, ExtX = 0, ExtY = 0, i, sum, extra, words;
            bool MapMode = false;
            byte[] result;

            HeaderSize = 2 * (data[2] | (data[3] << 8));
            for (pos = HeaderSize; pos + 6 <= size; pos += 2 * RecSize)
            {
                RecSize = data[pos] | (data[pos + 1] << 8) | (data[pos + 2] << 16) | (data[pos + 3] << 24);
                function = data[pos + 4] | (data[pos + 5] << 8);
                if (function == 0 || RecSize < 3 || pos + 2 * RecSize > size)
                    break;
                if (function == META_SETMAPMODE)
                    MapMode = true;
                if ((function == META_SETWINDOWORG || function == META_SETWINDOWEXT) && RecSize >= 5)
                {
                    int y = (short)(data[pos + 6] | (data[pos + 7] << 8));
                    int x = (short)(data[pos + 8] | (data[pos + 9] << 8));
                    if (function == META_SETWINDOWORG)
                    {
                        OrgX = x;
                        OrgY = y;
                    }
                    else
                    {
                        ExtX = x;
                        ExtY = y;
                    }
                }
            }

            if (ExtX == 0 || ExtY == 0 || HeaderSize < 18 || HeaderSize > size)
            {
                result = new byte[size];
                Array.Copy(data, result, size);
                return result;
            }

            // the placeable header
            short[] header = { unchecked((short)0xCDD7), unchecked((short)0x9AC6), 0,
                (short)Math.Min(OrgX, OrgX + ExtX), (short)Math.Min(OrgY, OrgY + ExtY),
                (short)Math.Max(OrgX, OrgX + ExtX), (short)Math.Max(OrgY, OrgY + ExtY), 1440, 0, 0 };
            extra = MapMode ? 0 : 8;
            result = new byte[22 + size + extra];
            sum = 0;
            for (i = 0; i < header.Length; i++)
            {
                result[2 * i] = (byte)header[i];
                result[2 * i + 1] = (byte)(header[i] >> 8);
                sum ^= (ushort)header[i];
            }
            result[20] = (byte)sum;
            result[21] = (byte)(sum >> 8);

            // the metafile header (its size in words grows by the record put in), the record, the rest
            Array.Copy(data, 0, result, 22, HeaderSize);
            if (!MapMode)
            {
                words = (data[6] | (data[7] << 8) | (data[8] << 16) | (data[9] << 24)) + extra / 2;
                result[22 + 6] = (byte)words;
                result[22 + 7] = (byte)(words >> 8);
                result[22 + 8] = (byte)(words >> 16);
                result[22 + 9] = (byte)(words >> 24);
                byte[] record = { 4, 0, 0, 0, META_SETMAPMODE & 0xFF, META_SETMAPMODE >> 8, MM_ANISOTROPIC, 0 };
                Array.Copy(record, 0, result, 22 + HeaderSize, extra);
            }
            Array.Copy(data, HeaderSize, result, 22 + HeaderSize + extra, size - HeaderSize);
            return result;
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
