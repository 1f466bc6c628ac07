using UnityEngine;

public class zParseSettings : MonoBehaviour 
{
	public string restApiKey;
	public string applicationID;
	
	public bool Logging;
	
	void Awake () 
	{
		ZParse.AppID = applicationID;
		ZParse.RestApiKey = restApiKey;
		ZParse.Logging = Logging;
	
		// NOTE: Deleting the parse settings file that parse automatically makes for us, because it has the
		// app id coded into it. This means if the date is after the local change date, it will overwrite a newer
		// version of it that can store app ids for live and dev app ids based on build type
		string sParseSettingsFilename = System.IO.Path.Combine(Application.persistentDataPath, "Parse.settings");
		// Runs in Awake after ZParse has its keys, so the settings file cannot override them later
		// in this session.
		ZFileUtils.DeleteFile(sParseSettingsFilename);
	}
}
