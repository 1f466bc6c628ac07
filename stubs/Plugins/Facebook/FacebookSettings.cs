// Stand-in for Facebook.Unity's FacebookSettings: the app ids the build carries and the one selected.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public static class FacebookSettings
    {
        // One stand-in app id by default; the Boot prefab's zpackages.GameAppIds lists it.
        public static List<string> AppIds = new List<string> { "123456789012345" };
        public static int SelectedAppIndex = 0;

        public static string AppId
        {
            get { return AppIds[SelectedAppIndex]; }
        }
    }
}
