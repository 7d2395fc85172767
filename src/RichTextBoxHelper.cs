using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// In-place, flicker-free RichTextBox restyle that preserves scroll position, caret and selection.
///
/// Render strategy: the caller re-applies colors/fonts without touching the text.
/// The work is wrapped in:
///   EM_SETEVENTMASK(0)   - suppress change notifications while restyling
///   EM_HIDESELECTION     - hide the moving selection during the restyle
///   WM_SETREDRAW(false)  - batch the repaint; one paint at the end
///   EM_GETSCROLLPOS / EM_SETSCROLLPOS - restore the exact top-left scroll position
///   WM_VSCROLL(SB_TOP) / WM_HSCROLL(SB_LEFT) - force top-left when the position was (0,0)
/// </summary>
public static class RichTextBoxHelper
{
    private const int WM_SETREDRAW = 0x000B;
    private const int WM_HSCROLL = 0x0114;
    private const int WM_VSCROLL = 0x0115;
    private const int SB_TOP = 6;
    private const int SB_LEFT = 6;
    private const int WM_USER = 0x0400;
    private const int EM_GETEVENTMASK = WM_USER + 59;
    private const int EM_SETEVENTMASK = WM_USER + 69;
    private const int EM_HIDESELECTION = WM_USER + 63;
    private const int EM_GETSCROLLPOS = WM_USER + 221;
    private const int EM_SETSCROLLPOS = WM_USER + 222;

    [DllImport("user32.dll", EntryPoint = "SendMessage")]
    private static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, ref Point lParam);
    [DllImport("user32.dll", EntryPoint = "SendMessage")]
    private static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Checks IsHandleCreated before Handle is read, because reading Handle on a box without one
    /// would create it.
    /// </summary>
    private static bool IsUsable(RichTextBox box)
    {
        return box != null && !box.IsDisposed && box.IsHandleCreated;
    }

    /// <summary>Scroll position of the box (Point.Empty when unusable).</summary>
    public static Point GetScrollPosition(RichTextBox box)
    {
        var pt = Point.Empty;
        if (IsUsable(box))
            SendMessage(box.Handle, EM_GETSCROLLPOS, IntPtr.Zero, ref pt);
        return pt;
    }

    /// <summary>Restore scroll position; a (0,0) position is additionally forced to top-left.</summary>
    public static void SetScrollPosition(RichTextBox box, Point pos)
    {
        if (!IsUsable(box))
            return;

        var pt = pos;
        SendMessage(box.Handle, EM_SETSCROLLPOS, IntPtr.Zero, ref pt);

        if (pos.X == 0 && pos.Y == 0)
        {
            // Some controls keep an offset even after EM_SETSCROLLPOS(0,0); force the native
            // top-left via the scroll-bar messages.
            SendMessage(box.Handle, WM_VSCROLL, (IntPtr)SB_TOP, IntPtr.Zero);
            SendMessage(box.Handle, WM_HSCROLL, (IntPtr)SB_LEFT, IntPtr.Zero);
        }
    }

    /// <summary>
    /// Run <paramref name="body"/> as one batched, non-flickering re-render.
    /// Caret, selection and scroll position are restored too.
    /// </summary>
    public static void Update(RichTextBox box, Action body)
    {
        if (body == null)
            return;

        // Without a usable handle the body still runs, just without batching, event suppression or
        // caret and scroll restore.
        if (!IsUsable(box))
        {
            body();
            return;
        }

        IntPtr handle = box.Handle;
        Point originalScroll = GetScrollPosition(box);
        int originalSelectionStart = box.SelectionStart;
        int originalSelectionLength = box.SelectionLength;

        // The current mask is saved so the exact previous value is put back later instead of a
        // guessed default.
        IntPtr originalEventMask = SendMessage(handle, EM_GETEVENTMASK, IntPtr.Zero, IntPtr.Zero);

        // Events are switched off first, so no change notification fires while the selection is
        // hidden and redraw is frozen.
        SendMessage(handle, EM_SETEVENTMASK, IntPtr.Zero, IntPtr.Zero);
        SendMessage(handle, EM_HIDESELECTION, (IntPtr)1, IntPtr.Zero);
        SendMessage(handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);

        try
        {
            body();
        }
        finally
        {
            // The body may have changed the text, so the saved selection is clamped to the current
            // length.
            int textLength = box.TextLength;
            if (originalSelectionStart < 0)
                originalSelectionStart = 0;
            if (originalSelectionStart > textLength)
                originalSelectionStart = textLength;

            // A selection running past the end collapses to a caret: start 10, length 5, text
            // length 12 gives start 10, length 0.
            if (originalSelectionLength < 0 || originalSelectionStart + originalSelectionLength > textLength)
                originalSelectionLength = 0;

            // The selection is restored while events are still masked and redraw is off, so this
            // move is neither reported nor painted.
            box.Select(originalSelectionStart, originalSelectionLength);

            SendMessage(handle, EM_HIDESELECTION, IntPtr.Zero, IntPtr.Zero);
            SendMessage(handle, EM_SETEVENTMASK, IntPtr.Zero, originalEventMask);
            // Redraw is re-enabled before the scroll is restored, and Invalidate then forces the
            // single repaint.
            SendMessage(handle, WM_SETREDRAW, (IntPtr)1, IntPtr.Zero);
            SetScrollPosition(box, originalScroll);
            box.Invalidate();
        }
    }
}
