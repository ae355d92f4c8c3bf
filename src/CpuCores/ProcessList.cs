/*
 * Holds running processes as rows of a bindable list that notifies views as rows change. Each row
 * starts with one process's id and name, plus its executable path and file description when they
 * can be read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace CpuCores
{
    public class ProcessList : ObservableCollection<ProcessListObject>
    {
        public ProcessList()
        {
        }

        public ProcessList(List<ProcessListObject> processes)
            : base(processes)
        {
        }
    }

    /// <summary>
    /// One row of the processes tab: every running process of one name.
    /// </summary>
    public class ProcessListObject
    {
        public ProcessListObject(Process process)
        {
            ProcessName = process.ProcessName;
            DisplayName = ProcessName;
            Path = "";
            Ids = new List<int>() { process.Id };
            // Reading MainModule or the version info can throw for a process this one can't open
            // or one that has ended; the row then keeps the process name and an empty Path.
            try
            {
                Path = process.MainModule.FileName;
                string description = FileVersionInfo.GetVersionInfo(Path).FileDescription;
                if (!string.IsNullOrWhiteSpace(description))
                    DisplayName = description;
            }
            catch { }
        }

        public string ProcessName { get; set; }
        public string DisplayName { get; set; }
        public string Path { get; set; }
        public List<int> Ids { get; set; }
        /// <summary>
        /// The constructor leaves Icon null.
        /// </summary>
        public string Icon { get; set; }
    }
}
