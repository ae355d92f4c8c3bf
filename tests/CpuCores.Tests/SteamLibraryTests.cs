/*
 * Tests three parts of the Steam handling. The first is the parser for Steam's quoted key-value
 * files. The second is the search for Steam libraries and their app manifests. The third is how
 * GameList, GameInfo and ConfigManager keep game entries in the saved settings. Files are written
 * under a fresh temporary directory. Settings are checked by loading them back from disk, so each
 * assertion sees what was saved, not the objects in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CpuCores.Config;
using CpuCores.Steam;
using Xunit;

namespace CpuCores.Tests
{
    public class SteamLibraryTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own directory, named
        /// by a fresh GUID.
        /// </summary>
        private readonly string scratch = Path.Combine(Path.GetTempPath(), "cpucores-" + Guid.NewGuid().ToString("N"));

        private string Write(string relativePath, string text)
        {
            string path = Path.Combine(scratch, relativePath);
            // Creates the parent folders, so a path such as steam/config/config.vdf can be written
            // into an empty scratch directory.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Loads the settings again under the singleton's wpid key and core information, the same
        /// way SettingsTests does.
        /// </summary>
        private static Internal Saved()
        {
            ConfigManager configManager = ConfigManager.getInstance();
            return Internal.Load(configManager.wpid, configManager.HyperThreadingInformation);
        }

        [Fact]
        public void SerializeFileReadsSectionsEscapesAndComments()
        {
            // The text has a comment before the root, a doubled backslash and an escaped quote
            // inside values, a trailing comment, and a section opened on the same line as its key.
            string path = Write("test.vdf", "// leading comment\n\"Root\"\n{\n\t\"Path\"\t\t\"c:\\\\games\\\\\"\n\t\"Quote\" \"say \\\"hi\\\"\" // trailing\n\t\"Inner\" { \"Key\" \"v\" }\n}\n");

            Node root = SteamConfigSerializer.SerializeFile(path);

            // Names come back lower-cased, so Root becomes root.
            Assert.Equal("root", root.Name);
            Assert.Equal(new[] { "path", "quote", "inner" }, root.Childeren.Select(n => n.Name));
            // Escapes are resolved: a doubled backslash becomes one, and an escaped quote becomes
            // a plain quote.
            Assert.Equal("c:\\games\\", root.Childeren[0].Value);
            Assert.Equal("say \"hi\"", root.Childeren[1].Value);
            Assert.Equal("v", root.Childeren[2].Childeren.Single(n => n.Name == "key").Value);
            // A missing file must throw rather than return an empty node.
            Assert.ThrowsAny<Exception>(() => SteamConfigSerializer.SerializeFile(Path.Combine(scratch, "missing.vdf")));
        }

        [Fact]
        public void EnumerateLibrariesFindsEveryLibraryAndItsGames()
        {
            string steam = Path.Combine(scratch, "steam"), second = Path.Combine(scratch, "second"), user = Path.Combine(scratch, "user");
            // Sets up three libraries: the Steam folder itself, one listed as BaseInstallFolder_1
            // in its config.vdf, and one from the user library paths in the settings, given with a
            // trailing slash.
            Write("steam/config/config.vdf", "\"InstallConfigStore\" { \"Software\" { \"Valve\" { \"Steam\" { \"BaseInstallFolder_1\" \"" + second + "\" } } } }");
            Write("steam/SteamApps/appmanifest_10.acf", "\"AppState\" { \"appid\" \"10\" \"installdir\" \"Ten\" \"UserConfig\" { \"name\" \"Game Ten\" } }");
            Write("second/SteamApps/appmanifest_20.acf", "\"AppState\" { \"appid\" \"20\" \"installdir\" \"Twenty\" }");
            Write("user/SteamApps/appmanifest_30.acf", "\"AppState\" { \"appid\" \"30\" \"installdir\" \"Thirty\" \"UserConfig\" { \"name\" \"Game Thirty\" } }");
            ConfigManager.getInstance().Internal.userLibraryPaths = new[] { user + "/" };

            List<SteamLibrary> libraries = SteamGameLocationSerializer.EnumerateLibraries(steam);

            // Exactly three, so no folder may be counted twice.
            Assert.Equal(3, libraries.Count);
            SteamGameLocation[] games = libraries.SelectMany(library => library.games).OrderBy(game => game.AppId).ToArray();
            Assert.Equal(new[] { "10", "20", "30" }, games.Select(game => game.AppId));
            // The name comes from UserConfig; app 20 has none, so its Name stays null.
            Assert.Equal(new[] { "Game Ten", null, "Game Thirty" }, games.Select(game => game.Name));
            // Location ends with the manifest's installdir.
            Assert.EndsWith("Twenty", games[1].Location);
        }

        [Fact]
        public void GameListsKeepTheirGamesInTheSavedSettings()
        {
            GameInfo game = new GameInfo { AppID = "4000", DisplayName = "Garry's Mod" };
            GameInfo program = new GameInfo { AppID = "", DisplayName = "notepad", FilePath = "/bin/notepad" };
            // Both lists start empty, and each Add or RemoveItem on them must show up in the saved
            // settings right away.
            GameList steamGames = new GameList(new List<GameInfo>(), GameListType.Steam, true);
            GameList programs = new GameList(new List<GameInfo>(), GameListType.NonSteam, true);

            steamGames.Add(game);
            programs.Add(program);
            // Items passed to the constructor are not saved, so app 4001 must not appear in the
            // saved list.
            new GameList(new List<GameInfo> { new GameInfo { AppID = "4001", DisplayName = "Unsaved" } }, GameListType.Steam, true);

            Assert.Single(Saved().SteamGameList, application => application.AppID == "4000" && application.DisplayName == "Garry's Mod");
            Assert.DoesNotContain(Saved().SteamGameList, application => application.AppID == "4001");
            // A non-Steam program has an empty AppID and is found by its display name and file
            // path.
            Assert.Single(Saved().NonSteamGameList, application => application.DisplayName == "notepad" && application.FilePath == "/bin/notepad");

            steamGames.RemoveItem(game);
            programs.RemoveItem(program);

            // Removing an item must also remove it from the saved lists.
            Assert.DoesNotContain(Saved().SteamGameList, application => application.AppID == "4000");
            Assert.DoesNotContain(Saved().NonSteamGameList, application => application.DisplayName == "notepad");
        }

        [Fact]
        public void FavoriteCommandStoresTheFlag()
        {
            GameInfo game = new GameInfo { AppID = "5000", DisplayName = "Favourite" };
            new GameList(new List<GameInfo>(), GameListType.Steam, true).Add(game);

            // Running the command with no parameter must set Favorite and save it.
            game.FavoriteCommand.Execute(null);

            Assert.True(game.Favorite);
            Assert.True(Saved().SteamGameList.Single(application => application.AppID == "5000").Favorite);
        }

        [Fact]
        public void UpdateStoredGameReplacesTheMatchingEntryOnly()
        {
            ConfigManager configManager = ConfigManager.getInstance();
            new GameList(new List<GameInfo>(), GameListType.Steam, true).Add(new GameInfo { AppID = "6000", DisplayName = "Old name" });
            new GameList(new List<GameInfo>(), GameListType.NonSteam, true).Add(new GameInfo { AppID = "", DisplayName = "tool", LargeImageLocation = "old.png" });

            // A Steam entry is matched by AppID and a non-Steam entry by its display name, and
            // each update replaces the stored entry.
            configManager.UpdateStoredGame(new GameInfo { AppID = "6000", DisplayName = "New name" });
            configManager.UpdateStoredGame(new GameInfo { AppID = "", DisplayName = "tool", LargeImageLocation = "new.png" });
            // Set only in memory, after the two updates that saved. The following update names no
            // stored game, and since 77 never reaches the disk, an update that matches nothing
            // saves nothing.
            configManager.Internal.LocationLeft = 77;
            configManager.UpdateStoredGame(new GameInfo { AppID = "", DisplayName = "unknown" });

            Internal saved = Saved();
            Assert.Equal("New name", saved.SteamGameList.Single(application => application.AppID == "6000").DisplayName);
            Assert.Equal("new.png", saved.NonSteamGameList.Single(application => application.DisplayName == "tool").LargeImageLocation);
            Assert.NotEqual(77, saved.LocationLeft);
        }

        [Fact]
        public void HideByFilterHidesNamesWithoutTheTextCaseIgnored()
        {
            GameList games = new GameList(new List<GameInfo> { new GameInfo { DisplayName = "Portal 2" }, new GameInfo { DisplayName = "Half-Life" } }, GameListType.Steam, true);

            // "PORT" matches "Portal 2" whatever the case, so only Half-Life is hidden; the
            // results follow the order given to the constructor.
            games.HideByFilter("PORT");
            Assert.Equal(new[] { false, true }, games.Select(game => game.hiddenByFilter));

            // An empty filter hides nothing.
            games.HideByFilter("");
            Assert.Equal(new[] { false, false }, games.Select(game => game.hiddenByFilter));
        }
    }
}
