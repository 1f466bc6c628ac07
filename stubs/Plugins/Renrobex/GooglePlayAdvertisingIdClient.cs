// Stand-in for the device plug-in's advertising id client (Java com.renrobexplugin.GooglePlayAdvertisingIdClient), written from ZGooglePlayAdvertisingIdClient's calls.
using System;

namespace StandIn.Renrobex
{
    /// <summary>
    /// GetAdvertisingId answers on a later frame by a message to the "ZGooglePlayAdvertisingIdClient"
    /// object, as the Java side does, with the device's advertising id (one per device, made on first
    /// use); the player has not limited ad tracking.
    /// </summary>
    [JavaClass("com.renrobexplugin.GooglePlayAdvertisingIdClient")]
    public static class GooglePlayAdvertisingIdClient
    {
        public static readonly string AdvertisingId = Guid.NewGuid().ToString();

        public static void GetAdvertisingId()
        {
            StandInLog.Say("adid", "advertising id " + AdvertisingId + " given");
            VendorLoop.Send("ZGooglePlayAdvertisingIdClient", "OnGetAdvertisingId",
                "{\"GooglePlayServicesAvailable\":true,\"AdvertisingId\":\"" + AdvertisingId + "\",\"IsLimitAdTrackingEnabled\":false}");
        }
    }
}
