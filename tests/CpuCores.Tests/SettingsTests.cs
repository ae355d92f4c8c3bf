/*
 * Checks that settings saved through ConfigManager and PersistableObject load back unchanged. It
 * also checks that another key, or a failed save, leaves the stored data untouched, and that core
 * detection matches the runtime. Parallel runs are turned off because the tests share the
 * ConfigManager singleton and its saved files.
 */
using System;
using System.IO;
using System.Text;
using CpuCores.Config;
using Encryption;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CpuCores.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsComeBackWithTheSameKeyOnly()
        {
            ConfigManager configManager = ConfigManager.getInstance();
            configManager.Internal.StreamProcessName = "obs64";
            configManager.Internal.LocationTop = 123;
            // The accented name checks that non-ASCII text survives saving and loading.
            configManager.Internal.ProcessWhiteList = new System.Collections.Generic.List<string> { "discord", "jeu-café" };
            configManager.Save();

            Internal loaded = Internal.Load(configManager.wpid, configManager.HyperThreadingInformation);
            Assert.Equal("obs64", loaded.StreamProcessName);
            Assert.Equal(123, loaded.LocationTop);
            Assert.Equal(new[] { "discord", "jeu-café" }, loaded.ProcessWhiteList);

            // Loading under a key that was never saved gives the defaults: StreamProcessName "obs"
            // and one CoreOverride entry per logical processor.
            Internal other = Internal.Load(configManager.wpid + "-other", configManager.HyperThreadingInformation);
            Assert.Equal("obs", other.StreamProcessName);
            Assert.Equal(Environment.ProcessorCount, other.CoreOverride.Length);
        }

        [Fact]
        public void AFailedSaveKeepsTheOldFileAndAWrongKeyReadsNothing()
        {
            Internal settings = new Internal(HyperThreading.GetHyperThreadingInformation()) { StreamProcessName = "kept" };
            settings.Save<Internal>("plain.xml");
            settings.StreamProcessName = "lost";
            // Saving the same object as PersistableObject is expected to fail, and the file from
            // the first save must still read back "kept".
            settings.Save<PersistableObject>("plain.xml");
            Assert.Equal("kept", PersistableObject.Load<Internal>("plain.xml").StreamProcessName);

            string path = PersistableObject.getFullPath("wrongkey.data");
            Assert.True(FileEncryption.SaveEncryptedFile("right key", path, new MemoryStream(Encoding.UTF8.GetBytes(new string('x', 100)))));
            // Decrypting with a different key must give an empty result.
            Assert.Empty(FileEncryption.LoadDecryptedFile("wrong key", path));
        }

        [Fact]
        public void CoreDetectionReportsThisMachinesLogicalProcessors()
        {
            HyperThreadingInformation information = HyperThreading.GetHyperThreadingInformation();

            Assert.Equal(Environment.ProcessorCount, information.LogicalCores);
            // Hyper-threading must be reported exactly when there are more logical cores than
            // physical ones.
            Assert.Equal(information.LogicalCores > information.PhysicalCores, information.HyperThreading);
        }
    }
}
