namespace Encryption
{
    using CpuCores.Config;
    using System;

    /// <summary>
    /// Builds affinity masks of logical processors, bit i for processor i. Hyper-thread siblings
    /// are taken to be numbered in pairs, 0/1, 2/3 and so on.
    /// </summary>
    internal static class AffinityMaskCalculator
    {
        public static IntPtr GetAllCoresMask(HyperThreadingInformation hyperThreadingInformation)
        {
            return GetGameMask(hyperThreadingInformation, true);
        }

        /// <summary>
        /// Every logical processor; without hyper-threads only the first thread of each core.
        /// </summary>
        public static IntPtr GetGameMask(HyperThreadingInformation hyperThreadingInformation, bool useHyperThreads)
        {
            long mask = 0;
            for (int i = 0; i < hyperThreadingInformation.LogicalCores; i++)
            {
                if (useHyperThreads || !hyperThreadingInformation.HyperThreading || i % 2 == 0)
                {
                    mask |= 1L << i;
                }
            }
            return new IntPtr(mask);
        }

        /// <summary>
        /// The first core (processor 0, with its sibling 1 when hyper-threads are used) takes the
        /// other processes; the game gets its mask less that core.
        /// </summary>
        public static IntPtr GetShiftedMask(bool game, HyperThreadingInformation hyperThreadingInformation, bool useHyperThreads)
        {
            long firstCore = (hyperThreadingInformation.HyperThreading && useHyperThreads) ? 3 : 1;
            if (game)
            {
                return new IntPtr(GetGameMask(hyperThreadingInformation, useHyperThreads).ToInt64() & ~firstCore);
            }
            return new IntPtr(firstCore);
        }

        public static IntPtr FromSelectedCores(int[] selectedCores)
        {
            long mask = 0;
            foreach (int core in selectedCores)
            {
                mask |= 1L << core;
            }
            return new IntPtr(mask);
        }
    }
}
