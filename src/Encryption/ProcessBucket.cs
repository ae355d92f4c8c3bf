namespace Encryption
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// Processes that share one affinity mask and priority. A zero mask leaves affinity alone and
    /// an unset priority leaves priority alone.
    /// </summary>
    internal class ProcessBucket
    {
        public List<int> Ids { get; } = new List<int>();
        public IntPtr AffinityMask { get; set; }
        public ProcessPriorityClass? PriorityClass { get; set; }

        /// <summary>
        /// A process that has ended or refuses a setting is skipped.
        /// </summary>
        public void ApplySettings()
        {
            foreach (int id in Ids)
            {
                try
                {
                    using (Process process = Process.GetProcessById(id))
                    {
                        if (AffinityMask != IntPtr.Zero)
                        {
                            try
                            {
                                process.ProcessorAffinity = AffinityMask;
                            }
                            catch
                            {
                            }
                        }
                        if (PriorityClass.HasValue)
                        {
                            process.PriorityClass = PriorityClass.Value;
                        }
                    }
                }
                catch
                {
                }
            }
        }
    }
}
