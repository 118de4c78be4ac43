using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Quavarel.VividPopup.Wpf.Core
{
	/// <summary>
	/// Exception is filled in place of the other fields when fetching release data fails.
	/// </summary>
	public class ReleaseData
	{
		public Version NetVersion { get; set; }

		public string UpdateUrl { get; set; }

		public string RealeseDate { get; set; }

		public string RealeseNotes { get; set; }

		public Exception Exception { get; set; }
	}

	/// <summary>
	/// 动态Json所携带的各种属性
	/// </summary>
	public enum DynamicType
	{
		/// <summary>
		/// 普通动态
		/// </summary>
		Normal = 0,

		/// <summary>
		/// 文字动态转发动态
		/// </summary>
		TextWithRespost = 1 << 0,

		/// <summary>
		/// 图片动态或带图片转发动态
		/// </summary>
		TextWithPics = 1 << 1,

		/// <summary>
		/// 纯文字
		/// </summary>
		TextWithoutPics = 1 << 2,

		Video = 1 << 3,

		ShortVideo = 1 << 4,

		/// <summary>
		/// Values are single-bit flags and may be combined; some bits are unused.
		/// </summary>
		Article = 1 << 6,

		Bangumi = 1 << 9,

	}
}
