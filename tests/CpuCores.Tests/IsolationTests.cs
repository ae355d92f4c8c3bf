/*
 * Checks the affinity masks that AffinityMaskCalculator builds for a hyper-threaded CPU and for a
 * plain four-core CPU. Both CPUs are given as fixed HyperThreadingInformation values, not read
 * from this machine. Also checks that ProcessBucket.ApplySettings sets the priority of processes
 * that are still running.
 */
using System;
using System.Diagnostics;
using CpuCores.Config;
using Encryption;
using Xunit;

namespace CpuCores.Tests
{
    public class IsolationTests
    {
        /// <summary>
        /// Four physical cores with two logical processors each give eight mask bits, while Plain
        /// gives four.
        /// </summary>
        private static readonly HyperThreadingInformation HyperThreaded = new HyperThreadingInformation { HyperThreading = true, PhysicalCores = 4, LogicalCores = 8 };
        private static readonly HyperThreadingInformation Plain = new HyperThreadingInformation { HyperThreading = false, PhysicalCores = 4, LogicalCores = 4 };

        [Fact]
        public void MasksForAHyperThreadedCpu()
        {
            Assert.Equal(0xFF, AffinityMaskCalculator.GetAllCoresMask(HyperThreaded).ToInt64());
            Assert.Equal(0xFF, AffinityMaskCalculator.GetGameMask(HyperThreaded, true).ToInt64());
            // With false, only bits 0, 2, 4 and 6 remain: 0x55 has one logical processor per
            // physical core.
            Assert.Equal(0x55, AffinityMaskCalculator.GetGameMask(HyperThreaded, false).ToInt64());
            // With true, the first physical core (logical processors 0 and 1) is dropped from
            // 0xFF, leaving 0xFC, and with false only those two remain, 0x03. With one processor
            // per core, 0x55 without bit 0 gives 0x54, and bit 0 alone gives 0x01.
            Assert.Equal(0xFC, AffinityMaskCalculator.GetShiftedMask(true, HyperThreaded, true).ToInt64());
            Assert.Equal(0x03, AffinityMaskCalculator.GetShiftedMask(false, HyperThreaded, true).ToInt64());
            Assert.Equal(0x54, AffinityMaskCalculator.GetShiftedMask(true, HyperThreaded, false).ToInt64());
            Assert.Equal(0x01, AffinityMaskCalculator.GetShiftedMask(false, HyperThreaded, false).ToInt64());
        }

        [Fact]
        public void MasksForAPlainCpu()
        {
            Assert.Equal(0x0F, AffinityMaskCalculator.GetAllCoresMask(Plain).ToInt64());
            Assert.Equal(0x0F, AffinityMaskCalculator.GetGameMask(Plain, false).ToInt64());
            Assert.Equal(0x0E, AffinityMaskCalculator.GetShiftedMask(true, Plain, true).ToInt64());
            Assert.Equal(0x01, AffinityMaskCalculator.GetShiftedMask(false, Plain, true).ToInt64());
            // Core indices become bit positions: cores 1 and 3 give 2 + 8 = 0x0A.
            Assert.Equal(0x0A, AffinityMaskCalculator.FromSelectedCores(new[] { 1, 3 }).ToInt64());
        }

        [Fact]
        public void ApplySettingsLowersAChildAndSkipsAnEndedProcess()
        {
            // Starts a process and waits until it has exited, so that ApplySettings has to pass
            // over its id and still reach the child. The test needs the true and sleep commands.
            Process ended = Process.Start(new ProcessStartInfo("true") { UseShellExecute = false });
            ended.WaitForExit();
            using (Process child = Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false }))
            {
                try
                {
                    ProcessBucket bucket = new ProcessBucket { PriorityClass = ProcessPriorityClass.BelowNormal };
                    bucket.Ids.Add(ended.Id);
                    bucket.Ids.Add(child.Id);

                    bucket.ApplySettings();

                    // Refresh drops anything the Process object has cached, so PriorityClass is
                    // read again.
                    child.Refresh();
                    Assert.Equal(ProcessPriorityClass.BelowNormal, child.PriorityClass);
                }
                finally
                {
                    // Ends the sleep even when an assertion fails, so it does not outlive the
                    // test.
                    child.Kill();
                }
            }
        }
    }
}
