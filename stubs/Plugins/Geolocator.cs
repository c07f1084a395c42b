// Stand-in for the Xam.Plugin.Geolocator NuGet plugin, which is not served here. Only the members
// that the app calls; the GPS position is a value that the phone stand-in sets (null: no fix).
using System;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static Geolocator Current { get; } = new Geolocator();
    }

    public class Geolocator
    {
        /// <summary>Set by the phone's gps command.</summary>
        public Position Position { get; set; }

        public Task<Position> GetPositionAsync(TimeSpan timeout) => Task.FromResult(Position);
    }
}
