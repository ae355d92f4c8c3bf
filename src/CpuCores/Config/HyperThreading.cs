/*
 * Works out how many physical and logical processor cores the machine has, and whether each core
 * runs more than one thread, by reading the Windows logical processor table through
 * GetLogicalProcessorInformation. The nested native class queries the table in two calls and
 * marshals each record into LogicalProcessorInformation. GetHyperThreadingInformation keeps only
 * the per-core records, counts them as physical cores and estimates logical cores from the highest
 * bit set in any core's mask. The result is computed on the first call, and later calls return the
 * same object.
 */
namespace CpuCores.Config
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    public static class HyperThreading
    {
        /// <summary>
        /// Holds the result of the first GetHyperThreadingInformation call, which is reused while
        /// isCached is true.
        /// </summary>
        private static HyperThreadingInformation cachedInformation;
        private static bool isCached = false;
        public static HyperThreadingInformation GetHyperThreadingInformation()
        {
            if (!isCached)
            {
                // One entry per physical core, each entry being the bitmask of logical processors
                // that belong to that core.
                List<UIntPtr> coreMasks = new List<UIntPtr>();
                // Kept as a double because Math.Log and Math.Ceiling return doubles; it is cast to
                // int only when the result is built.
                double logicalCores = 0.0;
                ProcessorInformationNative.LogicalProcessorInformation[] processorInfo = ProcessorInformationNative.ReadLogicalProcessorInformation();
                for (int i = 0; i < processorInfo.Length; i++)
                {
                    // Only per-core records count, so cache, NUMA node and package records in the
                    // same table are skipped.
                    if (processorInfo[i].Relationship == ProcessorInformationNative.LogicalProcessorRelationship.RelationProcessorCore)
                    {
                        coreMasks.Add(processorInfo[i].ProcessorMask);
                        // The rounded-up base-2 log of a mask gives the position just above its
                        // highest set bit; for example, mask 192 (bits 6 and 7) gives log2 7.58,
                        // which rounds up to 8 logical processors.
                        if (Math.Ceiling(Math.Log((ulong)processorInfo[i].ProcessorMask, 2.0)) > logicalCores)
                        {
                            logicalCores = Math.Ceiling(Math.Log((ulong)processorInfo[i].ProcessorMask, 2.0));
                        }
                    }
                }
                // A mask that is an exact power of two gives the bit index, not the count: masks
                // 1, 2, 4 and 8 on a four-core machine without extra threads peak at log2(8) = 3.
                // Raising the estimate to the core count turns that into 4.
                if (logicalCores < coreMasks.Count)
                {
                    logicalCores = coreMasks.Count;
                }
                // HyperThreading is true only when the logical estimate exceeds the physical
                // count, as in 8 logical against 4 physical for masks 3, 12, 48 and 192.
                cachedInformation = new HyperThreadingInformation
                {
                    HyperThreading = ((int)logicalCores) > coreMasks.Count,
                    LogicalCores = (int)logicalCores,
                    PhysicalCores = coreMasks.Count
                };
                isCached = true;
            }
            return cachedInformation;
        }

        private class ProcessorInformationNative
        {
            /// <summary>
            /// The Win32 ERROR_INSUFFICIENT_BUFFER code, which the first size-query call is
            /// expected to report.
            /// </summary>
            private const int ErrorInsufficientBuffer = 122;

            /// <summary>
            /// SetLastError makes the Win32 error code available through Marshal.GetLastWin32Error
            /// after each call.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint="GetLogicalProcessorInformation", SetLastError=true)]
            public static extern bool GetLogicalProcessorInformation(IntPtr buffer, ref uint returnLength);
            /// <summary>
            /// Uses the usual two-call pattern: first ask with no buffer to learn the byte length,
            /// then allocate that many bytes and call again. Returns null if the first call does
            /// not report an insufficient buffer or if the second call fails.
            /// </summary>
            public static ProcessorInformationNative.LogicalProcessorInformation[] ReadLogicalProcessorInformation()
            {
                uint length = 0;
                ProcessorInformationNative.GetLogicalProcessorInformation(IntPtr.Zero, ref length);
                if (Marshal.GetLastWin32Error() == ErrorInsufficientBuffer)
                {
                    // Unmanaged memory is used because the native call writes raw records; the
                    // finally block frees it even if marshalling throws.
                    IntPtr buffer = Marshal.AllocHGlobal((int) length);
                    try
                    {
                        if (ProcessorInformationNative.GetLogicalProcessorInformation(buffer, ref length))
                        {
                            int structSize = Marshal.SizeOf(typeof(ProcessorInformationNative.LogicalProcessorInformation));
                            // The returned byte length is divided by the managed size of one
                            // record, so the struct layout must match the native one exactly or
                            // records are misread.
                            int count = ((int) length) / structSize;
                            ProcessorInformationNative.LogicalProcessorInformation[] result = new ProcessorInformationNative.LogicalProcessorInformation[count];
                            IntPtr current = buffer;
                            for (int i = 0; i < count; i++)
                            {
                                result[i] = (ProcessorInformationNative.LogicalProcessorInformation) Marshal.PtrToStructure(current, typeof(ProcessorInformationNative.LogicalProcessorInformation));
                                // Moves the pointer on by one record size, so each PtrToStructure
                                // reads the next record in the buffer.
                                current += structSize;
                            }
                            return result;
                        }
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(buffer);
                    }
                }
                return null;
            }

            public enum CacheType
            {
                CacheUnified = 0,
                CacheInstruction = 1,
                CacheData = 2,
                CacheTrace = 3
            }

            /// <summary>
            /// Values mirror the Win32 LOGICAL_PROCESSOR_RELATIONSHIP enumeration; only
            /// RelationProcessorCore is read in this file.
            /// </summary>
            public enum LogicalProcessorRelationship
            {
                RelationProcessorCore = 0,
                RelationNumaNode = 1,
                RelationCache = 2,
                RelationProcessorPackage = 3,
                RelationGroup = 4,
                RelationAll = 0xffff
            }

            public struct ProcessorCoreInfo
            {
                public byte Flags;
            }

            public struct NumaNodeInfo
            {
                public uint NodeNumber;
            }

            public struct CacheInfo
            {
                public byte Level;
                public byte Associativity;
                public ushort LineSize;
                public uint CacheSize;
                public ProcessorInformationNative.CacheType Type;
            }

            /// <summary>
            /// Models the native union: every view starts at offset 0, and the two reserved ulongs
            /// pin its size to 16 bytes whichever member is read.
            /// </summary>
            [StructLayout(LayoutKind.Explicit)]
            public struct ProcessorUnion
            {
                [FieldOffset(0)]
                public ProcessorInformationNative.ProcessorCoreInfo ProcessorCore;
                [FieldOffset(0)]
                public ProcessorInformationNative.NumaNodeInfo NumaNode;
                [FieldOffset(0)]
                public ProcessorInformationNative.CacheInfo Cache;
                [FieldOffset(0)]
                private ulong reserved0;
                [FieldOffset(8)]
                private ulong reserved1;
            }

            /// <summary>
            /// Field order matches the native SYSTEM_LOGICAL_PROCESSOR_INFORMATION record;
            /// ProcessorMask is pointer-sized, so the record's size depends on process bitness.
            /// </summary>
            public struct LogicalProcessorInformation
            {
                public UIntPtr ProcessorMask;
                public ProcessorInformationNative.LogicalProcessorRelationship Relationship;
                public ProcessorInformationNative.ProcessorUnion Information;
            }
        }
    }
}
