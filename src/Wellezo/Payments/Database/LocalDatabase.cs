using System.IO;
using UnityEngine;

namespace Wellezo.Payments.Database
{
    /// <summary>
    /// Keeps small named records of the purchase client as text files in the app's data folder,
    /// so they outlive a restart.
    /// </summary>
    public static class LocalDatabase
    {
        private const string Folder = "payments";

        private static string PathOf(string name)
        {
            return Path.Combine(Path.Combine(Application.persistentDataPath, Folder), name + ".json");
        }

        /// <summary>
        /// The record's text, or null when there is none.
        /// </summary>
        public static string Read(string name)
        {
            string path = PathOf(name);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public static void Write(string name, string text)
        {
            string path = PathOf(name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }
    }
}
