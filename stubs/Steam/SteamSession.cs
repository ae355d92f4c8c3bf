// Stand-in for the Steam client (no Steam client library is served here): the signed-in user
// owns no app, and achievements are kept in memory for the running process only.
using System;
using System.Collections.Generic;

namespace SteamClient
{
    public static class SteamSession
    {
        private static readonly HashSet<string> setAchievements = new HashSet<string>();
        private static readonly HashSet<string> storedAchievements = new HashSet<string>();

        public static ulong UserId { get { return 0; } }

        public static string UserName { get { return Environment.UserName; } }

        /// <summary>
        /// Whether the signed-in user owns the app: always "not owned" here.
        /// </summary>
        public static bool OwnsApp(uint appId)
        {
            return false;
        }

        public static void SetAchievement(string name)
        {
            lock (setAchievements)
                setAchievements.Add(name);
        }

        /// <summary>
        /// Keeps the achievements set so far as stored.
        /// </summary>
        public static void StoreStats()
        {
            lock (setAchievements)
                storedAchievements.UnionWith(setAchievements);
        }
    }
}
