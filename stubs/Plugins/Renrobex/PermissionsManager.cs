// Stand-in for the device plug-in's runtime permissions (Java com.renrobexplugin.PermissionsManager), written from ZAndroidPermissionsManager's calls.
using System.Collections.Generic;

namespace StandIn.Renrobex
{
    /// <summary>
    /// checkOrRequestPermission asks the player for a permission the app does not hold yet; the
    /// player allows it, and the app holds it from then on.
    /// </summary>
    [JavaClass("com.renrobexplugin.PermissionsManager")]
    public static class PermissionsManager
    {
        private static readonly HashSet<string> Granted = new HashSet<string>();

        public static bool checkOrRequestPermission(string sPermission)
        {
            if (Granted.Add(sPermission))
                StandInLog.Say("device", "permission " + sPermission + " granted");
            return true;
        }
    }
}
