// Stand-in for Prime31's EtceteraAndroid device plug-in: photo pickers, image tools, gallery, e-mail composer, notifications.
using System;
using System.Collections.Generic;
using System.IO;
using BigGustave;
using UnityEngine;

namespace Prime31
{
    public static class EtceteraAndroid
    {
        public class Email
        {
            public string To, Subject, Body, AttachmentPath;
            public bool IsHtml;
        }

        // What the person at the device does: the PNG picked in the album or camera prompt (null
        // cancels), and the data of a notification the app was opened from.
        public static string ChosenImagePath;
        public static string ReceivedNotificationData;

        public static int AlertDialogTheme { get; private set; }
        public static readonly List<Email> ComposedEmails = new List<Email>();
        public static readonly List<string> GalleryImages = new List<string>();

        // The gallery: a folder under the app's data folder unless set.
        public static string GalleryPath;

        public static void setAlertDialogTheme(int theme)
        {
            AlertDialogTheme = theme;
        }

        // The picked image is copied to the app's data folder under the asked name; the answer
        // comes on the next frame through EtceteraAndroidManager.
        public static void promptForPictureFromAlbum(string name)
        {
            string sPath = CopyChosenImage(name);
            StandIn.VendorLoop.Post(() => EtceteraAndroidManager.AlbumChooserAnswered(sPath));
        }

        public static void promptToTakePhoto(string name)
        {
            string sPath = CopyChosenImage(name);
            StandIn.VendorLoop.Post(() => EtceteraAndroidManager.PhotoChooserAnswered(sPath));
        }

        public static Vector2 getImageSizeAtPath(string imagePath)
        {
            Png oPng = Png.Open(imagePath);
            return new Vector2(oPng.Width, oPng.Height);
        }

        // Rescales the PNG in place (nearest pixel); a scale of 1 or more leaves it as it is.
        public static void scaleImageAtPath(string imagePath, float scale)
        {
            if (scale >= 1f)
                return;
            Png oPng = Png.Open(imagePath);
            int nWidth = Math.Max(1, (int)(oPng.Width * scale)), nHeight = Math.Max(1, (int)(oPng.Height * scale));
            PngBuilder oOut = PngBuilder.Create(nWidth, nHeight, oPng.HasAlphaChannel);
            for (int y = 0; y < nHeight; y++)
                for (int x = 0; x < nWidth; x++)
                    oOut.SetPixel(oPng.GetPixel(Math.Min(oPng.Width - 1, (int)(x / scale)), Math.Min(oPng.Height - 1, (int)(y / scale))), x, y);
            File.WriteAllBytes(imagePath, oOut.Save());
        }

        // Copies the image into the gallery folder; false when it cannot.
        public static bool saveImageToGallery(string pathToPhoto, string title)
        {
            if (!File.Exists(pathToPhoto))
                return false;
            string sDir = GalleryPath ?? Path.Combine(Application.persistentDataPath, "Gallery");
            Directory.CreateDirectory(sDir);
            string sTarget = Path.Combine(sDir, title + "_" + (GalleryImages.Count + 1) + Path.GetExtension(pathToPhoto));
            File.Copy(pathToPhoto, sTarget, true);
            GalleryImages.Add(sTarget);
            return true;
        }

        public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML, string attachmentFilePath)
        {
            ComposedEmails.Add(new Email { To = toAddress, Subject = subject, Body = text, IsHtml = isHTML, AttachmentPath = attachmentFilePath });
        }

        // Tells, through notificationReceivedEvent, of the notification the app was opened from.
        public static void checkForNotifications()
        {
            string sData = ReceivedNotificationData;
            ReceivedNotificationData = null;
            if (sData != null)
                EtceteraAndroidManager.NotificationReceived(sData);
        }

        private static string CopyChosenImage(string sName)
        {
            if (ChosenImagePath == null || !File.Exists(ChosenImagePath))
                return null;
            string sTarget = Path.Combine(Application.persistentDataPath, sName);
            File.Copy(ChosenImagePath, sTarget, true);
            return sTarget;
        }
    }
}
