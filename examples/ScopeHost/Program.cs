/*
 * Starts a WPF window and, once its native handle exists, opens the oscilloscope inside it. With
 * no arguments it opens an online frame that samples a VirtualDrive; otherwise it opens an offline
 * frame for the file named by the first argument.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using MotionStudio.OscilloScope;
using MotionStudio.OscilloScope.Stubs;

namespace ScopeHost
{
    /// <summary>
    /// 宿主程序示例：不带参数时以替身驱动器在线采样；带.opz或.lscsf文件路径时离线查看
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var application = new Application();
            var window = new Window { Title = "MotionStudio Oscilloscope", Width = 1260, Height = 820 };
            // The handle is read in SourceInitialized because a window has no HWND before that
            // event.
            window.SourceInitialized += (sender, e) => Open(new WindowInteropHelper(window).Handle, args);
            application.Run(window);
        }

        private static void Open(IntPtr parent, string[] args)
        {
            if (args.Length == 0)
            {
                OscilloScopeManager.OpenOnlineFrame(parent, 0, 0, 1240, 780, new VirtualDrive());
                return;
            }
            string scopePath = args[0];
            // An .opz path is unpacked first. scopePath is passed by reference so the extraction
            // can supply the file that is then opened offline.
            if (string.Equals(Path.GetExtension(scopePath), ".opz", StringComparison.OrdinalIgnoreCase))
            {
                string paramPath = null;
                OscilloScopeManager.ExtractScopeFile(args[0], ref scopePath, ref paramPath);
            }
            OscilloScopeManager.OpenOfflineFrame(parent, scopePath, null, null, IntPtr.Zero);
        }
    }
}
