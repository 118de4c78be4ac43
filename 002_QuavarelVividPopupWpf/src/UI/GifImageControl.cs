using System;
using System.IO;
using System.Net;
using System.Windows;

namespace Quavarel.VividPopup.Wpf.UI
{
    /// <summary>
    /// GifImageExceptionRoutedEventArgs.
    /// </summary>
    public class GifImageExceptionRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The error exception.
        /// </summary>
        public Exception ErrorException;

        /// <summary>
        /// Initializes a new instance of the System.Windows.RoutedEventArgs class, using the supplied RoutedEvent identifier as the event identifier to report for this instance of the RoutedEventArgs class.
        /// </summary>
        /// <param name="routedEvent">The event identifier associated with this instances of RoutedEventArgs.</param>
        public GifImageExceptionRoutedEventArgs(RoutedEvent routedEvent, object obj) : base(routedEvent, obj)
        {
        }
    }

    /// <summary>
    /// WebReadState.
    /// </summary>
    public class WebReadState
    {
        /// <summary>
        /// The buffer.
        /// </summary>
        public byte[] Buffer;

        /// <summary>
        /// The memory stream.
        /// </summary>
        public MemoryStream MemoryStream;

        /// <summary>
        /// The read stream.
        /// </summary>
        public Stream ReadStream;

        /// <summary>
        /// The web request.
        /// </summary>
        public WebRequest WebRequest;
    }

}
