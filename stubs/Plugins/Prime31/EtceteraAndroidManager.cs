// Stand-in for Prime31's EtceteraAndroidManager: the events the device plug-in answers through.
using System;

namespace Prime31
{
    public static class EtceteraAndroidManager
    {
        public static event Action albumChooserCancelledEvent;
        public static event Action<string> albumChooserSucceededEvent;
        public static event Action photoChooserCancelledEvent;
        public static event Action<string> photoChooserSucceededEvent;
        public static event Action<string> notificationReceivedEvent;

        /// <summary>
        /// A null path stands for cancelling; Prime31's manager gets the native plug-in's cancel
        /// and success answers as separate messages.
        /// </summary>
        internal static void AlbumChooserAnswered(string sPath)
        {
            if (sPath == null) { if (albumChooserCancelledEvent != null) albumChooserCancelledEvent(); }
            else if (albumChooserSucceededEvent != null) albumChooserSucceededEvent(sPath);
        }

        internal static void PhotoChooserAnswered(string sPath)
        {
            if (sPath == null) { if (photoChooserCancelledEvent != null) photoChooserCancelledEvent(); }
            else if (photoChooserSucceededEvent != null) photoChooserSucceededEvent(sPath);
        }

        internal static void NotificationReceived(string sData)
        {
            if (notificationReceivedEvent != null)
                notificationReceivedEvent(sData);
        }
    }
}
