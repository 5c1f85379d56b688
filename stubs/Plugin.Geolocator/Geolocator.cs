// Stand-in for Plugin.Geolocator: the position is the stand-in phone's last "gps lat lng" (Telefone.Tela.Gps).
using Plugin.Geolocator.Abstractions;
using Telefone;

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new GeolocatorImplementation();
    }

    class GeolocatorImplementation : IGeolocator
    {
        // Location is off on the phone until the screen gives it a position ("gps lat lng").
        public bool IsGeolocationEnabled => Tela.Gps != null;

        public double DesiredAccuracy { get; set; }

        public async Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            // Like a GPS without a fix: waits for one, and gives up when the timeout (if any) runs out.
            var limite = timeout.HasValue ? DateTime.UtcNow + timeout.Value : DateTime.MaxValue;
            while (Tela.Gps == null)
            {
                if (DateTime.UtcNow >= limite)
                    throw new TaskCanceledException("No GPS fix within the timeout.");
                await Task.Delay(100, token ?? CancellationToken.None).ConfigureAwait(false);
            }
            var gps = Tela.Gps.Value;
            return new Position { Latitude = gps.Latitude, Longitude = gps.Longitude };
        }
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        bool IsGeolocationEnabled { get; }
        double DesiredAccuracy { get; set; }
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
    }
}
