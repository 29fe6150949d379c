using System;
using System.Drawing;

namespace CalvoTia.TE
{
    /// Windows API functions on handles (timers, caret, keys, messages, pens, lines): each forwards to Win32.
    internal partial class COp
    {
        /*****************************************************************************
            SetTimer:
            Start a timer that reaches the window with its id (Win32.SetTimer).
        ******************************************************************************/
        internal int SetTimer(IntPtr hWnd, int id, int interval)
        {
            // Calling again with the same window and id replaces that timer. Its WM_TIMER messages
            // carry the id.
            return Win32.SetTimer(hWnd, id, interval);
        }

        /*****************************************************************************
            KillTimer:
            Stop a timer started by SetTimer (Win32.KillTimer).
        ******************************************************************************/
        internal bool KillTimer(IntPtr hWnd, int id)
        {
            // Only the timer with this window and id is stopped.
            return Win32.KillTimer(hWnd, id);
        }

        /*****************************************************************************
            HideCaret:
            Hide the window's caret (Win32.HideCaret).
        ******************************************************************************/
        internal bool HideCaret(IntPtr hWnd)
        {
            // Hides add up. Each HideCaret needs its own ShowCaret before the caret shows again.
            return Win32.HideCaret(hWnd);
        }

        /*****************************************************************************
            ShowCaret:
            Show the window's caret again (Win32.ShowCaret).
        ******************************************************************************/
        internal bool ShowCaret(IntPtr hWnd)
        {
            // A single ShowCaret undoes only one HideCaret.
            return Win32.ShowCaret(hWnd);
        }

        /*****************************************************************************
            GetKeyState:
            State of a key (Win32.GetKeyState).
        ******************************************************************************/
        internal short GetKeyState(int VirtKey)
        {
            // A negative result (high bit set) means the key is down. The low bit holds the toggle
            // state of keys such as Caps Lock.
            return Win32.GetKeyState(VirtKey);
        }

        /*****************************************************************************
            PeekMessage:
            Look for a waiting window message in a range (Win32.PeekMessage).
        ******************************************************************************/
        internal bool PeekMessage(out MSG msg, IntPtr hWnd, int MsgFilterMin, int MsgFilterMax, int RemoveMsg)
        {
            // With PM_REMOVE in RemoveMsg the message leaves the queue. With 0 it stays, so the
            // window still gets it.
            return Win32.PeekMessage(out msg, hWnd, MsgFilterMin, MsgFilterMax, RemoveMsg);
        }

        /*****************************************************************************
            CreatePen:
            Make a pen handle from a managed pen (Win32.CreatePen).
        ******************************************************************************/
        internal IntPtr CreatePen(Pen pen)
        {
            // The pen handle is a GDI object that lives until DeleteObject. It must be selected
            // out of any device context before it is deleted.
            return Win32.CreatePen(pen);
        }

        /*****************************************************************************
            SelectObject:
            Select an object into a device context, returning the old one (Win32.SelectObject).
        ******************************************************************************/
        internal IntPtr SelectObject(IntPtr hDC, IntPtr obj)
        {
            // Keep the returned handle. Selecting it back before deleting the object selected here
            // is what frees that object from the device context.
            return Win32.SelectObject(hDC, obj);
        }

        /*****************************************************************************
            DeleteObject:
            Delete a GDI object handle (Win32.DeleteObject).
        ******************************************************************************/
        internal bool DeleteObject(IntPtr obj)
        {
            // Fails on an object still selected into a device context.
            return Win32.DeleteObject(obj);
        }

        /*****************************************************************************
            MoveToEx:
            Move the current position of a device context (Win32.MoveToEx).
        ******************************************************************************/
        internal bool MoveToEx(IntPtr hDC, int x, int y, IntPtr pPoint)
        {
            // pPoint may be IntPtr.Zero when the old position is not wanted.
            return Win32.MoveToEx(hDC, x, y, pPoint);
        }

        /*****************************************************************************
            LineTo:
            Draw a line to a point with the selected pen (Win32.LineTo).
        ******************************************************************************/
        internal bool LineTo(IntPtr hDC, int x, int y)
        {
            // The end point itself is not drawn. The current position moves there, so calls chain
            // into a polyline.
            return Win32.LineTo(hDC, x, y);
        }
    }
}
