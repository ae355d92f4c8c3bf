namespace Encryption
{
    using SteamClient;

    internal static class AchievementUnlocker
    {
        /// <summary>
        /// Sets the Steam achievement and stores it.
        /// </summary>
        public static void addAchievement(string name)
        {
            SteamSession.SetAchievement(name);
            SteamSession.StoreStats();
        }

        public static void Unlock(int days)
        {
            addAchievement("CPUCORES_ACHIEVEMENT_DAYS_" + days);
        }
    }
}
