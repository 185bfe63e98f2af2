// Stand-in for the Unity engine: Social and UnityEngine.SocialPlatforms. A plain stand-in of the
// platform sign-in service (the service itself is not rebuilt): sign-in and reports answer false,
// LoadAchievements answers an empty array.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        bool underage { get; }
        string userName { get; }
        string id { get; }

        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; }
        double percentCompleted { get; }
        DateTime lastReportedDate { get; }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private static readonly SignedOutUser _localUser = new SignedOutUser();

        public static ILocalUser localUser => _localUser;

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            callback?.Invoke(false);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            callback?.Invoke(false);
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback?.Invoke(new IAchievement[0]);
        }

        private sealed class SignedOutUser : ILocalUser
        {
            public bool authenticated => false;
            public bool underage => false;
            public string userName => "";
            public string id => "";

            public void Authenticate(Action<bool> callback)
            {
                callback?.Invoke(false);
            }
        }
    }
}
