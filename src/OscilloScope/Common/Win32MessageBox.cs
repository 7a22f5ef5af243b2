/*
 * Shows a native message box through MessageBoxEx so its button text follows a given language id.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace MotionStudio.OscilloScope.Common
{
    /// <summary>
    /// 以指定语言显示按钮文字的系统消息框
    /// </summary>
    public static class Win32MessageBox
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int MessageBoxEx(IntPtr hWnd, string text, string caption, uint type, ushort languageId);

        public static MessageBoxResult Show(IntPtr owner, string text, string caption, MessageBoxButton button, MessageBoxImage image, int langId)
        {
            // WPF button, image and result enums use the Win32 flag and return values, so they are
            // combined with OR and cast straight back.
            return (MessageBoxResult)MessageBoxEx(owner, text, caption, (uint)button | (uint)image, (ushort)langId);
        }
    }
}
