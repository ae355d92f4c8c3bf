/*
 * Plain struct pairing a hyper-threading flag with physical and logical core counts.
 */
namespace CpuCores.Config {
    public struct HyperThreadingInformation {

        public bool HyperThreading;

        public int PhysicalCores;

        public int LogicalCores;
    }
}
