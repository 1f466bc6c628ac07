/*
 * Typed get and set for int, float and string values by string key, plus key checks, deletion and
 * Save. The fallback of each getter defaults to zero or to empty.
 */
namespace Wellezo.Core.Util
{
    public interface IPreferences
	{
        int GetInt(string key, int defaultVal = 0);

        float GetFloat(string key, float defaultVal = 0);

        string GetString(string key, string defaultVal = "");

		void SetInt(string key, int val);

        void SetFloat(string key, float val);

        void SetString(string key, string val);

        bool HasKey(string key);

        void DeleteKey(string key);

        void DeleteAll();

        void Save();
	}
}
