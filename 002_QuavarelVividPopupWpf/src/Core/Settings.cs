/*
 * Holds the popup appearance, theme, topmost, refresh-interval and feed-account settings as
 * change-notifying properties, and writes them to a JSON file. Every setter goes through SetField,
 * which stores the value and raises PropertyChanged only when the value differs from the current
 * one. The dark-theme setter also swaps a resource dictionary in the running application before
 * storing its value. SaveToJsonFile serializes the whole object with Json.NET and overwrites the
 * settings file at AppRes.AppSettingJsonFilePath.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Quavarel.VividPopup.Wpf.Core
{
    /// <summary>
    /// 配置
    /// </summary>
    public class Settings : INotifyPropertyChanged
    {
        /// <summary>
        /// 弹窗位置
        /// </summary>
        public PopupWindowPositionEnum PopupWindowPosition
        {
            get
            {
                return _popupWindowPosition;
            }
            set
            {
                SetField(ref _popupWindowPosition, value);
            }
        }

        /// <summary>
        /// 使用的皮肤
        /// </summary>
        public string UsingSkin
        {
            get
            {
                return _usingSkin;
            }
            set
            {
                SetField(ref _usingSkin, value);
            }
        }

        /// <summary>
        /// 文本字体大小
        /// </summary>
        public double TextFontSize
        {
            get
            {
                return _textFontSize;
            }
            set
            {
                SetField(ref _textFontSize, value);
            }
        }

        /// <summary>
        /// 弹窗窗口宽度
        /// </summary>
        public double PopupWindowWidth
        {
            get
            {
                return _popupWindowWidth;
            }
            set
            {
                SetField(ref _popupWindowWidth, value);
            }
        }

        /// <summary>
        /// 弹窗窗口不透明度
        /// </summary>
        public double PopupWindowOpacity
        {
            get
            {
                return _popupWindowOpacity;
            }
            set
            {
                SetField(ref _popupWindowOpacity, value);
            }
        }
        /// <summary>
        /// 弹窗内容不透明度
        /// </summary>
        public double ContentOpacity
        {
            get
            {
                return _contentOpacity;
            }
            set
            {
                SetField(ref _contentOpacity, value);
            }
        }
        /// <summary>
        /// 弹窗窗口的四周空白
        /// </summary>
        public Thickness PopupWindowMargin
        {
            get
            {
                return _popupWindowMargin;
            }
            set
            {
                SetField(ref _popupWindowMargin, value);
            }
        }

        /// <summary>
        /// 弹窗流转时间
        /// </summary>
        public double PopupFlowTime
        {
            get
            {
                return _popupFlowTime;
            }
            set
            {
                SetField(ref _popupFlowTime, value);
            }
        }

        /// <summary>
        /// 是否使用暗黑主题
        /// </summary>
        public bool? IsUseDarkTheme
        {
            get
            {
                return _isUseDarkTheme;
            }
            set
            {
                // The theme is applied before SetField, so this swap runs on every assignment,
                // even when the stored value is unchanged and no change event follows.
                var darkThemeStyleSource = new Uri("../Resource/DarkStyle.xaml", UriKind.Relative);
                // Slot 2 of the merged dictionaries must already exist, or the indexer throws.
                // Both false and null put an empty dictionary there, so any theme styles that slot
                // held are dropped.
                Application.Current.Resources.MergedDictionaries[2] = value == true ? new ResourceDictionary() { Source = darkThemeStyleSource } : new ResourceDictionary();
                // The field is updated only after the dictionary swap succeeds. If the swap
                // throws, the old value stays stored and no event is raised.
                SetField(ref _isUseDarkTheme, value);
            }
        }

        /// <summary>
        /// 播放弹窗提示音
        /// </summary>
        public bool? IsPlayPopupSound
        {
            get
            {
                return _isPlayPopupSound;
            }
            set
            {
                SetField(ref _isPlayPopupSound, value);
            }
        }

        /// <summary>
        /// 窗口置顶状态
        /// </summary>
        /// <remarks>
        /// <para>0：不置顶</para>
        /// <para>1：显示文本时弹置顶，其它时候非置顶</para>
        /// <para>2：一直置顶</para>
        /// </remarks>
        public int TopmostMode
        {
            get
            {
                return _topmostMode;
            }
            set
            {
                SetField(ref _topmostMode, value);
            }
        }

        /// <summary>
        /// 检查数据刷新的时间间隔（分钟）
        /// </summary>
        public double WeiboRefreshTime
        {
            get
            {
                return _weiboRefreshTime;
            }
            set
            {
                SetField(ref _weiboRefreshTime, value);
            }
        }

        /// <summary>
        /// 源账户列表
        /// </summary>
        public List<FeedAccount> FeedAccounts
        {
            get
            {
                return _feedAccounts;
            }
            set
            {
                SetField(ref _feedAccounts, value);
            }
        }

        /// <summary>
        /// 弹窗位置类型
        /// </summary>
        public enum PopupWindowPositionEnum
        {
            /// <summary>
            /// Json.NET writes enums as their numbers by default: 0 to 3 in this order. Reordering
            /// these members would change which position a saved number stands for.
            /// </summary>
            LeftBottom,
            LeftTop,
            RightTop,
            RightBottom
        }

        /// <summary>
        /// Defaults to the bottom-right corner.
        /// </summary>
        private PopupWindowPositionEnum _popupWindowPosition = PopupWindowPositionEnum.RightBottom;

        private string _usingSkin;
        private double _textFontSize = 16;
        private double _popupWindowWidth = 340;
        private double _popupWindowOpacity = 0.8;
        private double _contentOpacity = 1;
        private Thickness _popupWindowMargin = new Thickness(4);
        private double _popupFlowTime = 12;
        /// <summary>
        /// Nullable, yet the theme setter treats null the same as false.
        /// </summary>
        private bool? _isUseDarkTheme = false;
        private bool? _isPlayPopupSound = true;
        /// <summary>
        /// Defaults to 0, the not-topmost mode in the remarks above. The setter does no range
        /// check, so values outside 0 to 2 are stored as given.
        /// </summary>
        private int _topmostMode;
        /// <summary>
        /// Five minutes, using the unit given in the property's doc comment.
        /// </summary>
        private double _weiboRefreshTime = 5;
        /// <summary>
        /// Starts empty rather than null, so code reading FeedAccounts before any assignment gets a
        /// list.
        /// </summary>
        private List<FeedAccount> _feedAccounts = new List<FeedAccount>();


        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // The default comparer uses value equality for doubles and Thickness. For the account
            // list it compares references, so assigning the same list instance, or adding to it,
            // raises no event. For example, setting TextFontSize to 16 while it is 16 returns
            // false.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;

            field = value;
            // CallerMemberName supplies the calling property's name, e.g. "TextFontSize", as the
            // changed property.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        /// <summary>
        /// 保存到Json文件
        /// </summary>
        public void SaveToJsonFile()
        {
            // Serializes every public readable property, including the nested accounts with their
            // cookie, token and URL strings.
            var appSettingJsonStr = JsonConvert.SerializeObject(this);
            // WriteAllText creates the file or replaces its whole content. It throws if the
            // containing directory does not exist.
            File.WriteAllText(AppRes.AppSettingJsonFilePath, appSettingJsonStr);
        }

        /// <summary>
        /// 源账户
        /// </summary>
        public class FeedAccount
        {
            public AccountEnum AccountKind { get; set; }
            public string BilibiliCookie { get; set; }
            public string WeiboAccessToken { get; set; }
            public string RssUrl { get; set; }

            /// <summary>
            /// Json.NET saves these as 0, 1 and 2 in declared order. Nothing in this class checks
            /// that the string property filled in matches AccountKind.
            /// </summary>
            public enum AccountEnum { Rss, Weibo, Bilibili }
        }

    }


}
