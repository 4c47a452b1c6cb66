/*
 * Wraps a raw native window handle so it can be passed wherever Windows Forms expects an
 * IWin32Window.
 */
using System;
using System.Windows.Forms;

namespace SFB
{
    public class WindowWrapper : IWin32Window
    {
        private IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
