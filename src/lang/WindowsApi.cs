/*
 * Declares Win32 functions from user32 and OLEACC for finding windows, sending messages, mouse
 * capture, hot keys and input idle time. Two managed helpers wrap the calls that need a buffer or
 * a structure: GetClassName fills a fixed buffer, and GetLastInputTime turns the last input tick
 * into elapsed milliseconds.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace MidaLia.lang
{
	public static class WindowsApi
	{
		/// <summary>
		/// Callback for EnumChildWindows, called once per child window; returning false stops the
		/// enumeration.
		/// </summary>
		public delegate bool CallBack(IntPtr hwnd, int lParam);

		[DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
		public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		[DllImport("user32.dll", EntryPoint = "FindWindowEx", SetLastError = true)]
		public static extern IntPtr FindWindowEx(IntPtr hwndParent, uint hwndChildAfter, string lpszClass, string lpszWindow);

		[DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern int SendMessage(
		IntPtr hwnd,
		uint wMsg,
		int wParam,
		int lParam
		);

		[DllImport("user32.dll", EntryPoint = "SetForegroundWindow", SetLastError = true)]
		public static extern void SetForegroundWindow(IntPtr hwnd);

		[DllImport("user32.dll", EntryPoint = "EnumChildWindows")]
		public static extern int EnumChildWindows(IntPtr hWndParent, CallBack lpfn, int lParam);

		[DllImport("user32.dll", EntryPoint = "GetCursorPos")]
		public static extern bool GetCursorPos(out Point lpPoint);

		[DllImport("user32.dll", EntryPoint = "SetCapture")]
		public static extern int SetCapture(IntPtr hwnd);

		[DllImport("user32.dll", EntryPoint = "WindowFromPoint")]
		public static extern IntPtr WindowFromPoint(Point Point);

		[DllImport("User32.dll", EntryPoint = "GetWindowRect")]
		public static extern bool GetWindowRect(IntPtr hWnd, out Rect rect);

		[DllImport("User32.dll", EntryPoint = "GetClassName", CharSet = CharSet.Auto)]
		public static extern int GetClassName(
		IntPtr hWnd, //Handle to the window
		StringBuilder ClassName, //Class name string
		int nMaxCount //Max length of the string
		);


		/// <summary>
		/// Uses a 128-character buffer, so longer class names come back truncated; the returned
		/// count is ignored, and a failed call leaves the builder empty.
		/// </summary>
		public static string GetClassName(IntPtr hWnd)
		{
			StringBuilder ClassName = new StringBuilder(128);
			GetClassName(
			hWnd, ClassName, ClassName.Capacity
			);
			return ClassName.ToString();
		}

		[DllImport("User32.dll", EntryPoint = "ReleaseCapture")]
		public static extern void ReleaseCapture();

		[DllImport("user32.dll", EntryPoint = "SendMessageTimeoutA", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern int SendMessageTimeoutA(
		int hwnd,
		int MSG, //消息
		int wParam, //附加信息1
		int lParam, //附加信息2
		int fuFlags, //执行方式
		int uTimeout,
		out int lpdwResult
		);

		/// <summary>
		/// This overload passes lParam by reference, for messages that write a value back through
		/// it.
		/// </summary>
		[DllImport("user32")]
		public static extern int SendMessage(
		IntPtr hwnd,
		int wMsg,
		int wParam,
		ref int lParam
		);

		[DllImport("user32")]
		public static extern int RegisterWindowMessage(
		string lpString
		);



		/// <summary>
		/// Turns an LRESULT from a registered message into a COM interface pointer for the
		/// requested riid; lResult is declared as int here.
		/// </summary>
		[DllImport("OLEACC.DLL")]
		public static extern int ObjectFromLresult(
		int lResult,
		ref Guid riid,
		int wParam,
		[In, Out, MarshalAs(UnmanagedType.Interface)]
		ref object ppvObject
		);

		/// <summary>
		/// Returns false if the key combination is already registered; UnregisterHotKey with the
		/// same window and id releases it.
		/// </summary>
		[DllImport("User32.dll")]
		public static extern bool RegisterHotKey(
		IntPtr hWnd,   // 要定义热键的窗口的句柄
		int id,      // 定义热键ID（不能与其它ID重复）           
		int fsModifiers,   // 标识热键是否在按Alt、Ctrl、Shift、Windows等键时才会生效
		int vk       // 定义热键的内容
		);

		[DllImport("User32.dll")]
		public static extern bool UnregisterHotKey(
		IntPtr hWnd,  // 要取消热键的窗口的句柄
		int id     // 要取消热键的ID
		);

		[DllImport("User32.dll")]
		public static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

		/// <summary>
		/// 获取用户最后操作离现在有多久啦
		/// </summary>
		/// <returns>返回离现在多少毫秒，如果0表示获取失败</returns>
		public static long GetLastInputTime()
		{
			// cbSize must hold the structure size before the call, or GetLastInputInfo fails; a
			// failure returns 0, so 0 also stands for a failed call. For example, a TickCount of
			// 5000 and a dwTime of 3000 give 2000 ms.
			LASTINPUTINFO vLastInputInfo = new LASTINPUTINFO();
			vLastInputInfo.cbSize = Marshal.SizeOf(vLastInputInfo);
			// 获取系统最后输入时间
			if (!GetLastInputInfo(ref vLastInputInfo))
				return 0;
			// Both tick counts wrap after 49.7 days, so they are subtracted as unsigned values.
			return unchecked((uint)Environment.TickCount - vLastInputInfo.dwTime);
		}
	}
}
