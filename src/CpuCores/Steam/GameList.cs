using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CpuCores.Config;

namespace CpuCores.Steam
{
    /// <summary>
    /// A shown list of games. A list kept in the settings stores what Add and RemoveItem change;
    /// making one from a list stores nothing.
    /// </summary>
    public class GameList : ObservableCollection<GameInfo>
    {
        private readonly GameListType gameListType;
        private readonly bool persistent;

        public GameList(List<GameInfo> games, GameListType gameListType, bool persistent)
            : base(games)
        {
            this.gameListType = gameListType;
            this.persistent = persistent;
        }

        public new void Add(GameInfo gameInfo)
        {
            base.Add(gameInfo);
            if (persistent)
            {
                if (gameListType == GameListType.Steam)
                    ConfigManager.getInstance().AddSteamGame(gameInfo);
                else
                    ConfigManager.getInstance().AddNonSteamGame(gameInfo);
            }
        }

        public void RemoveItem(GameInfo gameInfo)
        {
            Remove(gameInfo);
            if (persistent)
            {
                if (gameListType == GameListType.Steam)
                    ConfigManager.getInstance().RemoveSteamGame(gameInfo);
                else
                    ConfigManager.getInstance().RemoveNonSteamGame(gameInfo);
            }
        }

        /// <summary>
        /// Hides each game whose name does not contain the text, case ignored; an empty text shows
        /// all.
        /// </summary>
        public void HideByFilter(string text)
        {
            foreach (GameInfo gameInfo in this)
            {
                gameInfo.hiddenByFilter = !string.IsNullOrEmpty(text) && (gameInfo.DisplayName ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0;
            }
        }
    }
}
