// Stand-in for the maker's base controls (Devart.Shell, Devart.Shell.Controls) and its Win32
// declarations (Devart.Common), as the application uses them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Devart.Shell
{
    /// <summary>
    /// The look the shell gives its tool windows.
    /// </summary>
    public interface IVisualStyleService
    {
    }

    /// <summary>
    /// A control the shell shows as a tool window; it hears when the shell's default style changes.
    /// </summary>
    public class ToolWindowControl : UserControl
    {
        protected virtual void OnDefaultStyleChanged(IVisualStyleService service)
        {
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            IVisualStyleService styles = ServiceManager.TryGetService<IVisualStyleService>();
            if (styles != null)
                OnDefaultStyleChanged(styles);
        }
    }
}

namespace Devart.Shell.Controls
{
    public class SizeableDialog : Form
    {
    }

    public class LinkLabel : System.Windows.Forms.LinkLabel
    {
    }
}

namespace Devart.Common
{
    public static class NativeMethods
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left, top, right, bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PAINTSTRUCT
        {
            public IntPtr hdc;
            public int fErase;
            public RECT rcPaint;
            public int fRestore;
            public int fIncUpdate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] rgbReserved;
        }
    }

    /// <summary>
    /// The Win32 calls the application makes. Mono's Windows Forms has no user32, so the paint calls
    /// are served by its own paint cycle with their Win32 meaning: GetUpdateRect gives the area to
    /// paint, BeginPaint erases the background through WM_ERASEBKGND and returns a device context,
    /// and EndPaint validates the area.
    /// </summary>
    public static class UnsafeNativeMethods
    {
        const int WM_PAINT = 0x000F, WM_ERASEBKGND = 0x0014;
        static readonly Type xplatUI = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
        static readonly Dictionary<IntPtr, KeyValuePair<Message, PaintEventArgs>> painting = new Dictionary<IntPtr, KeyValuePair<Message, PaintEventArgs>>();

        public static int GetUpdateRect(IntPtr hWnd, ref Rectangle rect, int bErase)
        {
            Control control = Control.FromHandle(hWnd);
            rect = control == null ? Rectangle.Empty : control.ClientRectangle;
            return rect.IsEmpty ? 0 : 1;
        }

        public static IntPtr BeginPaint(IntPtr hWnd, ref NativeMethods.PAINTSTRUCT ps)
        {
            object[] arguments = { Message.Create(hWnd, WM_PAINT, IntPtr.Zero, IntPtr.Zero), hWnd, true };
            PaintEventArgs paint = (PaintEventArgs)xplatUI.GetMethod("PaintEventStart", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(null, arguments);
            IntPtr hdc = paint.Graphics.GetHdc();
            painting[hdc] = new KeyValuePair<Message, PaintEventArgs>((Message)arguments[0], paint);
            Rectangle clip = paint.ClipRectangle;
            ps.hdc = hdc;
            ps.fErase = 1;
            ps.rcPaint = new NativeMethods.RECT { left = clip.Left, top = clip.Top, right = clip.Right, bottom = clip.Bottom };
            Message erase = Message.Create(hWnd, WM_ERASEBKGND, hdc, IntPtr.Zero);
            typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Control.FromHandle(hWnd), new object[] { erase });
            return hdc;
        }

        public static bool EndPaint(IntPtr hWnd, ref NativeMethods.PAINTSTRUCT ps)
        {
            KeyValuePair<Message, PaintEventArgs> paint;
            if (!painting.TryGetValue(ps.hdc, out paint))
                return false;
            painting.Remove(ps.hdc);
            paint.Value.Graphics.ReleaseHdc(ps.hdc);
            object[] arguments = { paint.Key, hWnd, true, paint.Value };
            xplatUI.GetMethod("PaintEventEnd", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(null, arguments);
            return true;
        }

        public static IntPtr GetCurrentProcess()
        {
            return System.Diagnostics.Process.GetCurrentProcess().Handle;
        }

        /// <summary>
        /// Ends this process; other processes are not this stand-in's to end.
        /// </summary>
        public static int TerminateProcess(IntPtr hProcess, int exitCode)
        {
            if (hProcess != GetCurrentProcess())
                return 0;
            Environment.Exit(exitCode);
            return 1;
        }
    }
}
