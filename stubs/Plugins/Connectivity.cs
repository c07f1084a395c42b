// Stand-in for the Xam.Plugin.Connectivity NuGet plugin, which is not served here. Only the
// members that the app calls; the network state is a value that the phone stand-in sets.
namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static bool IsSupported => true;
        public static Connectivity Current { get; } = new Connectivity();
    }

    public class Connectivity
    {
        /// <summary>Set by the phone's online / offline commands.</summary>
        public bool IsConnected { get; set; } = true;
    }
}
