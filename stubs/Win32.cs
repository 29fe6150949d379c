// Stand-in for the Windows API (user32/gdi32), which Mono on Linux does not have.
// It offers only the functions the control's files call, as Win32.X or through the
// one-line COp forwarders (COp.Win32.cs), and does their work on System.Drawing and
// System.Windows.Forms objects through the handles it hands out: a device context stands
// for a Graphics (a memory DC for the bitmap selected into it), a metafile handle for its
// Metafile, a pen handle for a Pen. A few of its own functions reach those objects from
// the control's code (GetGraphicsDC, CreateCompatibleDC, GetDCBitmap, CaretHidden).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CalvoTia.TE
{
    /// A window message, as PeekMessage returns it (the stand-in's never reports one, so it has no fields).
    internal struct MSG
    {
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

        // ---------------------------------------------------------------- device contexts

        // The default mapping mode of a device context: one logical unit is one pixel.
        internal const int MM_TEXT = 1;

        /// A device context of the stand-in: the Graphics it draws on (a memory DC's is made over the
        /// bitmap selected into it), its selected bitmap and pen, its current position and the window
        /// and viewport mapping that PlayMetaFile follows; SaveDC keeps copies of the last three.
        sealed class DC
        {
            internal Graphics gr;               // drawn on; null: a memory DC without a bitmap
            internal bool memory;               // memory DC (CreateCompatibleDC)
            internal IntPtr hBitmap;            // the HBITMAP selected (memory DC), IntPtr.Zero: none
            internal Bitmap bitmap;             // the stand-in's copy of it
            internal IntPtr hPen;               // the pen handle selected, IntPtr.Zero: the default black pen
            internal Pen pen;
            internal Point pos;                 // current position (MoveToEx, LineTo)
            internal int MapMode = MM_TEXT;
            internal Point WindowOrg, ViewportOrg;
            internal Size WindowExt = new Size(1, 1), ViewportExt = new Size(1, 1);
            internal List<DC> saved = new List<DC>();   // SaveDC states

            /*****************************************************************************
                Copy:
                A copy of the state SaveDC keeps (pen, position, mapping).
            ******************************************************************************/
            internal DC Copy()
            {
                DC copy = new DC();
                copy.hPen = hPen;
                copy.pen = pen;
                copy.pos = pos;
                copy.MapMode = MapMode;
                copy.WindowOrg = WindowOrg;
                copy.ViewportOrg = ViewportOrg;
                copy.WindowExt = WindowExt;
                copy.ViewportExt = ViewportExt;
                return copy;
            }
        }

        // Releasing the native copy behind a System.Drawing HBITMAP (Bitmap.GetHbitmap): Mono's
        // libgdiplus hands out an image, Windows a GDI bitmap.
        static readonly bool OnMono = Type.GetType("Mono.Runtime") != null;
        [DllImport("gdiplus.dll", EntryPoint = "GdipDisposeImage")]
        static extern int GdipDisposeImage(IntPtr image);
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        static extern bool GdiDeleteObject(IntPtr obj);

        /*****************************************************************************
            GetDC:
            The DC record behind a handle; null when the handle is not a device context of the stand-in.
        ******************************************************************************/
        static DC GetDC(IntPtr hDC)
        {
            return HandleObject(hDC) as DC;
        }

        /*****************************************************************************
            CreateCompatibleDC:
            A memory device context (no bitmap until one is selected into it); hDC is not used.
        ******************************************************************************/
        internal static IntPtr CreateCompatibleDC(IntPtr hDC)
        {
            DC dc = new DC();
            dc.memory = true;
            return NewHandle(dc);
        }

        /*****************************************************************************
            GetGraphicsDC:
            A device context that draws on a Graphics (what Graphics.GetHdc gives under Windows);
            DeleteDC lets it go and leaves the Graphics alone.
        ******************************************************************************/
        internal static IntPtr GetGraphicsDC(Graphics gr)
        {
            DC dc;

            if (gr == null)
                return IntPtr.Zero;
            dc = new DC();
            dc.gr = gr;
            return NewHandle(dc);
        }

        /*****************************************************************************
            GetDCBitmap:
            The bitmap selected into a memory device context; null when there is none.
        ******************************************************************************/
        internal static Bitmap GetDCBitmap(IntPtr hDC)
        {
            DC dc = GetDC(hDC);
            return (dc != null) ? dc.bitmap : null;
        }

        /*****************************************************************************
            DeselectBitmap:
            Take the bitmap out of a memory device context (its Graphics goes, and the stand-in's copy).
        ******************************************************************************/
        static void DeselectBitmap(DC dc)
        {
            if (dc.gr != null && dc.memory)
                dc.gr.Dispose();
            if (dc.bitmap != null)
                dc.bitmap.Dispose();
            if (dc.memory)
                dc.gr = null;
            dc.bitmap = null;
            dc.hBitmap = IntPtr.Zero;
        }

        /*****************************************************************************
            PlayMetaFile:
            Play a metafile into a device context: its picture fills the viewport (origin and extent)
            in the anisotropic mapping mode, else it is drawn at its own size at the viewport origin
            less the window origin.
        ******************************************************************************/
        internal static bool PlayMetaFile(IntPtr hDC, IntPtr hMeta)
        {
            DC dc = GetDC(hDC);
            Metafile meta = HandleObject(hMeta) as Metafile;

            if (dc == null || dc.gr == null || meta == null)
                return false;

            if (dc.MapMode == MM_ANISOTROPIC)
                dc.gr.DrawImage(meta, new Rectangle(dc.ViewportOrg, dc.ViewportExt));
            else
                dc.gr.DrawImage(meta, dc.ViewportOrg.X - dc.WindowOrg.X, dc.ViewportOrg.Y - dc.WindowOrg.Y);
            return true;
        }

        /*****************************************************************************
            SelectObject:
            Select a pen or a bitmap into a device context; returns the handle it replaces (IntPtr.Zero:
            the default one). A bitmap goes into a memory DC only: a System.Drawing HBITMAP
            (Bitmap.GetHbitmap), of which the DC draws on a copy.
        ******************************************************************************/
        internal static IntPtr SelectObject(IntPtr hDC, IntPtr obj)
        {
            DC dc = GetDC(hDC);
            object o = HandleObject(obj);
            IntPtr old;
            Bitmap bm = null;

            if (dc == null)
                return IntPtr.Zero;

            if (o is Pen)
            {
                old = dc.hPen;
                dc.hPen = obj;
                dc.pen = (Pen)o;
                return old;
            }

            if (!dc.memory || o != null)
                return IntPtr.Zero;

            if (obj != IntPtr.Zero)
            {
                try
                {
                    bm = Image.FromHbitmap(obj);
                }
                catch (Exception)
                {
                    return IntPtr.Zero;
                }
            }

            old = dc.hBitmap;
            DeselectBitmap(dc);
            if (bm != null)
            {
                dc.hBitmap = obj;
                dc.bitmap = bm;
                dc.gr = Graphics.FromImage(bm);
            }
            return old;
        }

        /*****************************************************************************
            DeleteObject:
            Delete a pen handle of the stand-in, or a System.Drawing HBITMAP; false for a device
            context (DeleteDC) or no handle.
        ******************************************************************************/
        internal static bool DeleteObject(IntPtr obj)
        {
            object o;

            if (obj == IntPtr.Zero)
                return false;
            o = HandleObject(obj);
            if (o is DC)
                return false;
            if (o != null)
                return FreeHandle(obj);

            try
            {
                if (OnMono)
                    return GdipDisposeImage(obj) == 0;
                return GdiDeleteObject(obj);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /*****************************************************************************
            DeleteDC:
            Delete a device context of the stand-in (a memory DC's bitmap copy and Graphics go with it).
        ******************************************************************************/
        internal static bool DeleteDC(IntPtr hDC)
        {
            DC dc = GetDC(hDC);

            if (dc == null)
                return false;
            DeselectBitmap(dc);
            dc.saved.Clear();
            return FreeHandle(hDC);
        }

        /*****************************************************************************
            BitBlt:
            Copy a rectangle of pixels from a memory device context's bitmap to a device context.
        ******************************************************************************/
        internal static bool BitBlt(IntPtr hDestDC, int x, int y, int width, int height,
            IntPtr hSrcDC, int SrcX, int SrcY, int rop)
        {
            DC dest = GetDC(hDestDC), src = GetDC(hSrcDC);

            if (dest == null || dest.gr == null || src == null || src.bitmap == null || width <= 0 || height <= 0)
                return false;
            dest.gr.DrawImage(src.bitmap, new Rectangle(x, y, width, height), new Rectangle(SrcX, SrcY, width, height), GraphicsUnit.Pixel);
            return true;
        }

        /*****************************************************************************
            SaveDC:
            Save the state of a device context (pen, position, mapping); returns the saved state's
            number (from 1), 0 on failure.
        ******************************************************************************/
        internal static int SaveDC(IntPtr hDC)
        {
            DC dc = GetDC(hDC);

            if (dc == null)
                return 0;
            dc.saved.Add(dc.Copy());
            return dc.saved.Count;
        }

        /*****************************************************************************
            RestoreDC:
            Restore a device context to a state saved by SaveDC (its number, or -1 for the last); the
            states saved after it are dropped.
        ******************************************************************************/
        internal static bool RestoreDC(IntPtr hDC, int SavedDC)
        {
            DC dc = GetDC(hDC), state;
            int n;

            if (dc == null)
                return false;
            n = (SavedDC < 0) ? dc.saved.Count + SavedDC + 1 : SavedDC;
            if (n < 1 || n > dc.saved.Count)
                return false;

            state = dc.saved[n - 1];
            dc.saved.RemoveRange(n - 1, dc.saved.Count - n + 1);
            dc.hPen = state.hPen;
            dc.pen = state.pen;
            dc.pos = state.pos;
            dc.MapMode = state.MapMode;
            dc.WindowOrg = state.WindowOrg;
            dc.ViewportOrg = state.ViewportOrg;
            dc.WindowExt = state.WindowExt;
            dc.ViewportExt = state.ViewportExt;
            return true;
        }

        /*****************************************************************************
            SetMapMode:
            Set the mapping mode of a device context; returns the previous one (0 on failure).
        ******************************************************************************/
        internal static int SetMapMode(IntPtr hDC, int mode)
        {
            DC dc = GetDC(hDC);
            int old;

            if (dc == null)
                return 0;
            old = dc.MapMode;
            dc.MapMode = mode;
            return old;
        }

        /*****************************************************************************
            SetWindowExtEx:
            Set the window extents of a device context (pSize, the old extents, is not filled).
        ******************************************************************************/
        internal static bool SetWindowExtEx(IntPtr hDC, int x, int y, IntPtr pSize)
        {
            DC dc = GetDC(hDC);

            if (dc == null)
                return false;
            dc.WindowExt = new Size(x, y);
            return true;
        }

        /*****************************************************************************
            SetViewportExtEx:
            Set the viewport extents of a device context (pSize is not filled).
        ******************************************************************************/
        internal static bool SetViewportExtEx(IntPtr hDC, int x, int y, IntPtr pSize)
        {
            DC dc = GetDC(hDC);

            if (dc == null)
                return false;
            dc.ViewportExt = new Size(x, y);
            return true;
        }

        /*****************************************************************************
            SetViewportOrgEx:
            Set the viewport origin of a device context (pPoint is not filled).
        ******************************************************************************/
        internal static bool SetViewportOrgEx(IntPtr hDC, int x, int y, IntPtr pPoint)
        {
            DC dc = GetDC(hDC);

            if (dc == null)
                return false;
            dc.ViewportOrg = new Point(x, y);
            return true;
        }

        /*****************************************************************************
            SetWindowOrgEx:
            Set the window origin of a device context (pPoint is not filled).
        ******************************************************************************/
        internal static bool SetWindowOrgEx(IntPtr hDC, int x, int y, IntPtr pPoint)
        {
            DC dc = GetDC(hDC);

            if (dc == null)
                return false;
            dc.WindowOrg = new Point(x, y);
            return true;
        }

        /*****************************************************************************
            CreatePen:
            A pen handle: the stand-in's copy of a managed pen (DeleteObject disposes it).
        ******************************************************************************/
        internal static IntPtr CreatePen(Pen pen)
        {
            if (pen == null)
                return IntPtr.Zero;
            return NewHandle(pen.Clone());
        }

        /*****************************************************************************
            MoveToEx:
            Move the current position of a device context (pPoint, the old one, is not filled).
        ******************************************************************************/
        internal static bool MoveToEx(IntPtr hDC, int x, int y, IntPtr pPoint)
        {
            DC dc = GetDC(hDC);

            if (dc == null)
                return false;
            dc.pos = new Point(x, y);
            return true;
        }

        /*****************************************************************************
            LineTo:
            Draw a line with the selected pen (black by default) from the current position to a
            point, which becomes the current position.
        ******************************************************************************/
        internal static bool LineTo(IntPtr hDC, int x, int y)
        {
            DC dc = GetDC(hDC);
            Point to = new Point(x, y);

            if (dc == null || dc.gr == null)
                return false;
            dc.gr.DrawLine((dc.pen != null) ? dc.pen : Pens.Black, dc.pos, to);
            dc.pos = to;
            return true;
        }

        // ---------------------------------------------------------------- windows

        // Window attributes set through SetWindowLong, per window and index.
        static readonly Dictionary<long, int> WindowLongs = new Dictionary<long, int>();

        // Window style bits (GWL_STYLE = -16).
        const int GWL_STYLE = -16;
        const int WS_CHILD = 0x40000000, WS_VISIBLE = 0x10000000, WS_CLIPCHILDREN = 0x02000000;

        // How many times the caret of each window is hidden (HideCaret less ShowCaret).
        static readonly Dictionary<IntPtr, int> CaretHides = new Dictionary<IntPtr, int>();

        /*****************************************************************************
            GetWindowLong:
            Read a window attribute: the value SetWindowLong gave it; a control's style (-16) is
            WS_CHILD | WS_CLIPCHILDREN, with WS_VISIBLE while it is visible, until one is set.
        ******************************************************************************/
        internal static int GetWindowLong(IntPtr hWnd, int index)
        {
            Control ctl;
            int value;

            if (hWnd == IntPtr.Zero)
                return 0;
            lock (HandleLock)
            {
                if (WindowLongs.TryGetValue(WindowLongKey(hWnd, index), out value))
                    return value;
            }
            if (index != GWL_STYLE || (ctl = Control.FromHandle(hWnd)) == null)
                return 0;
            return WS_CHILD | WS_CLIPCHILDREN | (ctl.Visible ? WS_VISIBLE : 0);
        }

        /*****************************************************************************
            SetWindowLong:
            Set a window attribute (-16: the window style); returns the previous value.
        ******************************************************************************/
        internal static int SetWindowLong(IntPtr hWnd, int index, int value)
        {
            int old;

            if (hWnd == IntPtr.Zero)
                return 0;
            old = GetWindowLong(hWnd, index);
            lock (HandleLock)
                WindowLongs[WindowLongKey(hWnd, index)] = value;
            return old;
        }

        /*****************************************************************************
            WindowLongKey:
            The key of a window attribute in WindowLongs.
        ******************************************************************************/
        static long WindowLongKey(IntPtr hWnd, int index)
        {
            return ((long)hWnd << 8) ^ (index & 0xFF);
        }

        /*****************************************************************************
            ValidateRect:
            Remove a rectangle from the area of the window that waits to be painted: System.Windows.Forms
            keeps no such area that can be shrunk, so nothing is removed; false when there is no window.
        ******************************************************************************/
        internal static bool ValidateRect(IntPtr hWnd, ref COp.RECT rect)
        {
            return hWnd != IntPtr.Zero && Control.FromHandle(hWnd) != null;
        }

        /*****************************************************************************
            HideCaret:
            Hide the caret of a window: each call must be undone by a ShowCaret before it shows again.
        ******************************************************************************/
        internal static bool HideCaret(IntPtr hWnd)
        {
            int count;

            if (hWnd == IntPtr.Zero)
                return false;
            lock (HandleLock)
            {
                CaretHides.TryGetValue(hWnd, out count);
                CaretHides[hWnd] = count + 1;
            }
            return true;
        }

        /*****************************************************************************
            ShowCaret:
            Undo one HideCaret of a window; false when the caret is not hidden.
        ******************************************************************************/
        internal static bool ShowCaret(IntPtr hWnd)
        {
            int count;

            lock (HandleLock)
            {
                if (!CaretHides.TryGetValue(hWnd, out count) || count <= 0)
                    return false;
                if (count == 1)
                    CaretHides.Remove(hWnd);
                else
                    CaretHides[hWnd] = count - 1;
            }
            return true;
        }

        /*****************************************************************************
            CaretHidden:
            True while HideCaret calls on a window wait for their ShowCaret (the caret is not drawn).
        ******************************************************************************/
        internal static bool CaretHidden(IntPtr hWnd)
        {
            lock (HandleLock)
                return CaretHides.ContainsKey(hWnd);
        }

        /*****************************************************************************
            SetTimer:
            Start a timer that sends its id to the window; non-zero on success.
        ******************************************************************************/
        internal static int SetTimer(IntPtr hWnd, int id, int interval)
        {
            System.Windows.Forms.Timer timer;
            long key = TimerKey(hWnd, id);

            if (hWnd == IntPtr.Zero || id == 0 || !(Control.FromHandle(hWnd) is Tern))
                return 0;

            lock (HandleLock)
            {
                if (!Timers.TryGetValue(key, out timer))
                {
                    timer = new System.Windows.Forms.Timer();
                    timer.Tick += delegate
                    {
                        Tern ter = Control.FromHandle(hWnd) as Tern;
                        if (ter == null || ter.IsDisposed)
                            KillTimer(hWnd, id);
                        else
                            ter.TerTimer(id);
                    };
                    Timers[key] = timer;
                }
            }

            // as in Windows, setting a running timer again restarts it with the new interval
            timer.Stop();
            timer.Interval = Math.Max(interval, 1);
            timer.Start();
            return id;
        }

        // The running timers of SetTimer: window and id -> its System.Windows.Forms timer.
        static readonly Dictionary<long, System.Windows.Forms.Timer> Timers = new Dictionary<long, System.Windows.Forms.Timer>();

        /*****************************************************************************
            TimerKey:
            The key of a window's timer in Timers.
        ******************************************************************************/
        static long TimerKey(IntPtr hWnd, int id)
        {
            return ((long)hWnd << 32) ^ (uint)id;
        }

        /*****************************************************************************
            KillTimer:
            Stop a timer started by SetTimer.
        ******************************************************************************/
        internal static bool KillTimer(IntPtr hWnd, int id)
        {
            System.Windows.Forms.Timer timer;

            lock (HandleLock)
            {
                if (!Timers.TryGetValue(TimerKey(hWnd, id), out timer))
                    return false;
                Timers.Remove(TimerKey(hWnd, id));
            }
            timer.Stop();
            timer.Dispose();
            return true;
        }

        /*****************************************************************************
            GetKeyState:
            State of a mouse button or modifier key as it really is; the high bit is set while it is
            down. Other keys are not known here and read as up.
        ******************************************************************************/
        internal static short GetKeyState(int VirtKey)
        {
            bool down;

            if (VirtKey == 0x01 || VirtKey == 0x02 || VirtKey == 0x04)      // VK_LBUTTON, VK_RBUTTON, VK_MBUTTON
                down = (Control.MouseButtons & (VirtKey == 0x01 ? MouseButtons.Left : VirtKey == 0x02 ? MouseButtons.Right : MouseButtons.Middle)) != 0;
            else if (VirtKey >= 0x10 && VirtKey <= 0x12)                    // VK_SHIFT, VK_CONTROL, VK_MENU
                down = (Control.ModifierKeys & (VirtKey == 0x10 ? Keys.Shift : VirtKey == 0x11 ? Keys.Control : Keys.Alt)) != 0;
            else
                down = false;
            return down ? unchecked((short)0x8000) : (short)0;
        }

        /*****************************************************************************
            PeekMessage:
            Look for a waiting message of the window in a message range.
        ******************************************************************************/
        internal static bool PeekMessage(out MSG msg, IntPtr hWnd, int MsgFilterMin, int MsgFilterMax, int RemoveMsg)
        {
            // A plain stand-in for the window's message queue, which Mono does not expose:
            // it never reports a waiting message, so callers go on as with an empty queue.
            msg = new MSG();
            return false;
        }
    }
}
