// Stand-in for the Unity engine: AnalyticsSessionInfo, a user id made once and kept in a file.
using System;
using System.IO;

namespace UnityEngine.Analytics
{
    public static class AnalyticsSessionInfo
    {
        private const string FileName = "analytics-user-id.txt";

        private static string _folder;
        private static string _userId;

        /// <summary>
        /// A random id made on first use and kept in the PlayerPrefs folder (not among the
        /// PlayerPrefs keys), so it is the same in every run that uses that folder.
        /// </summary>
        public static string userId
        {
            get
            {
                string folder = PlayerPrefs.Folder();
                if (_userId == null || _folder != folder)
                {
                    _folder = folder;
                    _userId = LoadOrMake(Path.Combine(folder, FileName));
                }
                return _userId;
            }
        }

        private static string LoadOrMake(string file)
        {
            if (File.Exists(file))
            {
                string stored = File.ReadAllText(file).Trim();
                if (stored.Length > 0)
                {
                    return stored;
                }
            }

            string id = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, id);
            return id;
        }
    }
}
