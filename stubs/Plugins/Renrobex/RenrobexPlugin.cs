// Stand-in for the RenrobexPlugin device plug-in: locale, currency, version, device id, keep-alive service and notifications, kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

public static class RenrobexPlugin
{
    public class ScheduledNotification
    {
        public int Id;
        public DateTime FireTime;
        public string Title, Message, Ticker, Data, SmallIcon, LargeIcon;
    }

    public static readonly List<ScheduledNotification> Notifications = new List<ScheduledNotification>();
    public static readonly List<string> ScannedMedia = new List<string>();
    public static bool KeepAliveRunning { get; private set; }
    public static string[] KeepAliveNotification { get; private set; }
    // Data of the notification the app was opened from (set when the person taps one).
    public static string LaunchNotificationData;

    private static int ms_nNextId = 1;

    // The machine's culture as language_COUNTRY ("en_US"); a culture-less machine counts as en_US.
    public static string GetLocale()
    {
        CultureInfo oCulture = CultureInfo.CurrentCulture;
        if (string.IsNullOrEmpty(oCulture.Name))
            return "en_US";
        RegionInfo oRegion = Region();
        return oCulture.TwoLetterISOLanguageName + (oRegion != null ? "_" + oRegion.TwoLetterISORegionName : "");
    }

    public static string GetCurrencyCode()
    {
        RegionInfo oRegion = Region();
        return oRegion != null ? oRegion.ISOCurrencySymbol : "USD";
    }

    public static string GetBundleVersion()
    {
        return "1.0";
    }

    // A stable id derived from the machine's id, empty where the machine has none.
    public static string GetAndroidID()
    {
        string sFile = File.Exists("/etc/machine-id") ? "/etc/machine-id" : "/var/lib/dbus/machine-id";
        if (!File.Exists(sFile))
            return string.Empty;
        byte[] aHash = SHA256.HashData(Encoding.UTF8.GetBytes(File.ReadAllText(sFile).Trim()));
        return Convert.ToHexString(aHash, 0, 8).ToLowerInvariant();
    }

    public static void StartKeepAliveService()
    {
        KeepAliveRunning = true;
        StandIn.StandInLog.Say("device", "keep-alive service started");
    }

    public static void StopKeepAliveService()
    {
        KeepAliveRunning = false;
        StandIn.StandInLog.Say("device", "keep-alive service stopped");
    }

    public static void SetKeepAliveNotificationData(string sTitle, string sText, string sSmallIcon, string sLargeIcon)
    {
        KeepAliveNotification = new[] { sTitle, sText, sSmallIcon, sLargeIcon };
    }

    public static void RunDummyMediaScannerIntent(string sPath)
    {
        ScannedMedia.Add(sPath);
        StandIn.StandInLog.Say("device", "media scanned: " + sPath);
    }

    // Returns the id the notification is kept under: nRequestCode, or a new one when it is -1.
    public static int scheduleNotification(long lSecondsFromNow, string sTitle, string sMessage, string sTicker, string sData, string sSmallIcon, string sLargeIcon, int nRequestCode)
    {
        int nId = nRequestCode != -1 ? nRequestCode : ms_nNextId++;
        cancelNotification(nId);
        Schedule(new ScheduledNotification
        {
            Id = nId, FireTime = DateTime.Now.AddSeconds(lSecondsFromNow), Title = sTitle, Message = sMessage,
            Ticker = sTicker, Data = sData, SmallIcon = sSmallIcon, LargeIcon = sLargeIcon
        });
        return nId;
    }

    // Several notifications shown as one stack under one id.
    public static void scheduleStackedNotifications(long[] aSecondsFromNow, string[] aTitles, string[] aMessages, string[] aTickers, string[] aData, string sSmallIcon, string sLargeIcon, int nId)
    {
        cancelNotification(nId);
        for (int i = 0; i < aSecondsFromNow.Length; i++)
            Schedule(new ScheduledNotification
            {
                Id = nId, FireTime = DateTime.Now.AddSeconds(aSecondsFromNow[i]), Title = aTitles[i], Message = aMessages[i],
                Ticker = aTickers[i], Data = aData[i], SmallIcon = sSmallIcon, LargeIcon = sLargeIcon
            });
    }

    public static void cancelNotification(int nId)
    {
        foreach (ScheduledNotification oNotification in Notifications.FindAll(n => n.Id == nId))
        {
            Notifications.Remove(oNotification);
            StandIn.StandInLog.Say("notifications", "cancelled " + Describe(oNotification));
        }
    }

    private static void Schedule(ScheduledNotification oNotification)
    {
        Notifications.Add(oNotification);
        TimeSpan oIn = oNotification.FireTime - DateTime.Now;
        string sIn = oIn.TotalHours >= 2 ? Math.Round(oIn.TotalHours, 1).ToString(CultureInfo.InvariantCulture) + " h" : oIn.TotalMinutes >= 1 ? Math.Round(oIn.TotalMinutes) + " min" : Math.Max(0, Math.Round(oIn.TotalSeconds)) + " s";
        StandIn.StandInLog.Say("notifications", "scheduled " + Describe(oNotification) + " in " + sIn);
    }

    // Id, title and message as the notification would show them.
    private static string Describe(ScheduledNotification oNotification)
    {
        return "#" + oNotification.Id + " \"" + oNotification.Title + ": " + oNotification.Message + "\"";
    }

    public static string getAndClearNotificationData()
    {
        string sData = LaunchNotificationData;
        LaunchNotificationData = null;
        return sData;
    }

    private static RegionInfo Region()
    {
        try { return string.IsNullOrEmpty(CultureInfo.CurrentCulture.Name) ? null : new RegionInfo(CultureInfo.CurrentCulture.Name); }
        catch (ArgumentException) { return null; }
    }
}
