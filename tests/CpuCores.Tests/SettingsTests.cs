using System;
using CpuCores.Config;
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
            configManager.Internal.ProcessWhiteList = new System.Collections.Generic.List<string> { "discord" };
            configManager.Save();

            Internal loaded = Internal.Load(configManager.wpid, configManager.HyperThreadingInformation);
            Assert.Equal("obs64", loaded.StreamProcessName);
            Assert.Equal(123, loaded.LocationTop);
            Assert.Equal(new[] { "discord" }, loaded.ProcessWhiteList);

            Internal other = Internal.Load(configManager.wpid + "-other", configManager.HyperThreadingInformation);
            Assert.Equal("obs", other.StreamProcessName);
            Assert.Equal(Environment.ProcessorCount, other.CoreOverride.Length);
        }

        [Fact]
        public void CoreDetectionReportsThisMachinesLogicalProcessors()
        {
            HyperThreadingInformation information = HyperThreading.GetHyperThreadingInformation();

            Assert.Equal(Environment.ProcessorCount, information.LogicalCores);
            Assert.Equal(information.LogicalCores > information.PhysicalCores, information.HyperThreading);
        }
    }
}
