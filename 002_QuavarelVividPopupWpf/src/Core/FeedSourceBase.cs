using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace Quavarel.VividPopup.Wpf.Core
{
    /// <summary>
    /// One signed-in feed (Weibo, Bilibili or RSS): polls on its own and is shown in the account list.
    /// </summary>
    public abstract class FeedSourceBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Fetches once at once, then on a timer.
        /// </summary>
        public abstract void StartReceive();

        /// <summary>
        /// Stops polling and forgets the sign-in.
        /// </summary>
        public abstract void Destroy();

        private string _feedInfo;

        /// <summary>
        /// The account's name or the feed's title, shown in the account list.
        /// </summary>
        public virtual string FeedInfo
        {
            get => _feedInfo;
            set => SetField(ref _feedInfo, value);
        }

        private bool _isLogon;

        public virtual bool IsLogon
        {
            get => _isLogon;
            set => SetField(ref _isLogon, value);
        }

        private BitmapImage _userImage;

        public virtual BitmapImage UserImage
        {
            get => _userImage;
            set => SetField(ref _userImage, value);
        }

        /// <summary>
        /// What the settings file keeps of this source.
        /// </summary>
        public abstract Settings.FeedAccount GetAccountSetting();

        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
