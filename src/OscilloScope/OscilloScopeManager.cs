/*
 * Puts the WPF oscilloscope view inside native windows. OpenOnlineFrame embeds a host bound to a
 * live client in a child HwndSource and returns its handle. OpenOfflineFrame shows an owned
 * top-level window with a MockClient and loads a recorded file through an adapter chosen by
 * extension. ExtractScopeFile unpacks two archive entries into temporary files.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Interop;
using MotionStudio.OscilloScope.Common;
using MotionStudio.OscilloScope.DataBase;
using MotionStudio.Resource;
using System.IO;

namespace MotionStudio.OscilloScope
{
	public static class OscilloScopeManager
	{
		public static IntPtr OpenOnlineFrame(IntPtr parent, int x, int y, int width, int height, IOscilloScopeClient client)
		{
			HwndSource mainWindowSrc = new HwndSource(new HwndSourceParameters("Oscillo Scope")
			{
				PositionX = x,
				PositionY = y,
				Width = width,
				Height = height,
				ParentWindow = parent,
				WindowStyle = 0x50000000,
			});

			// The source then sizes itself to its content, so width and height act only as the
			// starting size.
			mainWindowSrc.SizeToContent = SizeToContent.WidthAndHeight;
			OscilloScopeHost oscilloScope = new OscilloScopeHost(client);
			oscilloScope.ParentWindow = parent;
			// HwndSource has no adorner layer of its own, so the decorator supplies one for
			// adorners inside the host.
			var decorator = new AdornerDecorator();
			decorator.Child = oscilloScope;
			mainWindowSrc.RootVisual = decorator;
			// The hook returns zero and leaves handled false, so every message continues to normal
			// processing.
			mainWindowSrc.AddHook(new HwndSourceHook(WndProc));
			return mainWindowSrc.Handle;
		}

		private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			return IntPtr.Zero;
		}

		/// <summary>
		/// 根据文件名，创建相应的IDbAdapter对象
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static IntPtr OpenOfflineFrame(IntPtr parent, string path, string connect, string languagePostfix, IntPtr proc)
		{
			Window window = null;
			try
			{
				window = new Window();
				WindowInteropHelper wih = new WindowInteropHelper(window);
				wih.Owner = parent;
				// Offline viewing uses a MockClient in place of a device connection.
				OscilloScopeHost scope = new OscilloScopeHost(new MockClient());
				window.Title = Path.GetFileName(path);
				window.Content = scope;
				window.Show();
				// The handle is read after Show, once the native window exists.
				scope.ParentWindow = wih.Handle;
				scope.InitializeLanguage();
				scope.ConnectString = connect;
				scope.MutilLangDbPostfix = languagePostfix;
				// The adapter is chosen by extension without its dot, so "run.db" gives "db".
				IDbAdapter adapter = DbAdapterFactory.Create(Path.GetExtension(path).TrimStart('.'));
				adapter.Path = path;
				adapter.ConnectString = connect;
				adapter.LanguagePostfix = languagePostfix;
				DbModel model = adapter.Load();
				scope.DbModel = model;
				return wih.Handle;
			}
			catch (Exception)
			{
				// On any failure the partly built window is closed, a warning is shown over parent
				// and IntPtr.Zero is returned.
				window?.Close();
				Win32MessageBox.Show(parent, StringResource.OpenFileFail, StringResource.Tips, MessageBoxButton.OK, MessageBoxImage.Warning, StringResource.LangId);
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// 解压示波器文件以供配置或查看
		/// </summary>
		/// <param name="path"></param>
		/// <param name="scopePath"></param>
		/// <param name="paramPath"></param>
		public static void ExtractScopeFile(string path, ref string scopePath, ref string paramPath)
		{
			using (var opzArchive = new OpzArchive(path, false))
			{
				// Both targets get random names in the temp folder with fixed extensions; the ref
				// arguments are set only after both entries extract, so a failure leaves them
				// unchanged.
				string scopeFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
				scopeFilePath = Path.ChangeExtension(scopeFilePath, "lscsf");

				//解压配置文件  
				string paramFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
				paramFilePath = Path.ChangeExtension(paramFilePath, "lsr");

				opzArchive.Extract(scopeFilePath, "osc");
				opzArchive.Extract(paramFilePath, "par");
				scopePath = scopeFilePath;
				paramPath = paramFilePath;
			}
		}
	}
}
