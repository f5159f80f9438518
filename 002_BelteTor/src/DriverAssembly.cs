/*
 * Two process-wide strings, an assembly name and a pack, that any code can set and read; both are
 * null until assigned.
 */
namespace BelteTor
{
    public static class DriverAssembly
    {
        private static string s_assemblyName;
        private static string s_assemblyPack;

        public static string AssemblyName {
            get => s_assemblyName;
            set => s_assemblyName = value;
        }

        public static string AssemblyPack {
            get => s_assemblyPack;
            set => s_assemblyPack = value;
        }
    }
}
