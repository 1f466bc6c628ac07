using System.Collections.Generic;
using UnityEngine;
using Wellezo.Core.JsonUtil;

namespace Wellezo.Dravalin.Services.Common
{
    /// <summary>
    /// The app's id with the services and the services' base URL. A settings file
    /// Resources/Settings/Services ({"BaseUrl": "..."}) takes the place of the given URL when it is
    /// there.
    /// </summary>
    public class ServicesSettings
    {
        private const string SettingsResource = "Settings/Services";

        public ServicesSettings(string wellezoAppId, string baseUrl)
        {
            WellezoAppId = wellezoAppId;
            BaseUrl = baseUrl;

            TextAsset settingsFile = Resources.Load<TextAsset>(SettingsResource);
            var json = settingsFile == null ? null : Json.Deserialize(settingsFile.text) as Dictionary<string, object>;
            object url;
            if (json != null && json.TryGetValue("BaseUrl", out url) && url is string)
            {
                BaseUrl = (string)url;
            }
        }

        public string WellezoAppId { get; private set; }

        public string BaseUrl { get; private set; }
    }
}
