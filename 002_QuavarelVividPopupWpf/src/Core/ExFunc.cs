/*
 * Helpers for reading XML attributes, hiding a window from the taskbar, parsing thickness strings
 * and writing timed debug messages; GetThicknessFromString reports conversion errors through Log.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Xml;

namespace Quavarel.VividPopup.Wpf.Core
{
	public static class ExFunc
	{
		public static DateTime StartUpTime { get; set; } = DateTime.Now;

		public static StringBuilder LoggerBuilder { get; set; } = new StringBuilder();

		/// <summary>
		/// XmlNode扩展：获取指定特性的值
		/// </summary>
		/// <param name="node"></param>
		/// <param name="attribute">特性名</param>
		/// <param name="defaultValue">找不到要获取的元素时的默认值</param>
		/// <returns></returns>
		public static string GetAttributeString(this XmlNode node, string attribute, string defaultValue = null)
			=> node?.Attributes?[attribute]?.Value ?? defaultValue;

		/// <summary>
		/// Window扩展：使Window不会显示在TaskBar上
		/// </summary>
		/// <param name="wnd"></param>
		public static void RemoveTaskWindow(this Window wnd)
		{
			IntPtr handle = new WindowInteropHelper(wnd).Handle;
			// Reads the window's style value at index -20 and writes it back with bit 0x80 added,
			// keeping every bit already set.
			int exStyle = GetWindowLong(handle, -20);
			SetWindowLong(handle, -20, exStyle | 0x80);
		}

		/// <summary>
		/// 指定size来设定Padding和Margin的size
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static Thickness GetThicknessFromString(string str)
		{
			if (str == null) return new Thickness();

			try
			{
				// ThicknessConverter takes one, two or four comma-separated numbers, so "5,10"
				// gives 5 left and right and 10 top and bottom; unparsable input is logged and
				// yields a zero Thickness.
				var thickness = new ThicknessConverter().ConvertFrom(str);
				if (thickness == null) return new Thickness();
				else return (Thickness)thickness;
			}
			catch (Exception ex)
			{
				Log(ex.Message);
				return new Thickness();
			}
		}

		[DllImport("user32.dll", EntryPoint = "SetWindowLong")]
		private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

		[DllImport("user32.dll", EntryPoint = "GetWindowLong")]
		private static extern int GetWindowLong(IntPtr hwnd, int index);

		public static void Log(params object[] messages)
		{
			// Each message is followed by one space, and the line is prefixed with the time since
			// StartUpTime in general short format, so Log("a", 3) after 1.5 s writes "▶0:00:01.5▶
			// a 3 ".
			var str = messages.Aggregate(string.Empty, (current, message) => current + $"{message} ");
			var date = DateTime.Now - StartUpTime;
			var dateString = "▶" + date.ToString("g") + "▶ ";
			Debug.WriteLine(dateString + str);
		}
	}
}
