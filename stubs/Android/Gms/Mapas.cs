// Stand-in for Google Play services maps (Android.Gms.Maps, Android.Gms.Maps.Model): the members that the
// map renderers in src and the MapaVeiculo polyline decoder name. Nothing is drawn on the stand-in phone.
namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class MapView
    {
        readonly GoogleMap mapa = new GoogleMap();

        /// <summary>Hands the view's map to the callback (at once: there is nothing to load).</summary>
        public void GetMapAsync(IOnMapReadyCallback callback) => callback.OnMapReady(mapa);
    }

    public class GoogleMap
    {
        public interface IInfoWindowAdapter
        {
            global::Android.Views.View GetInfoContents(Model.Marker marker);
            global::Android.Views.View GetInfoWindow(Model.Marker marker);
        }

        public class InfoWindowClickEventArgs : EventArgs { }

        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;

        /// <summary>Info windows are drawn by the device; the stand-in shows none.</summary>
        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) { }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class Marker { }

    public class BitmapDescriptor { }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor();
    }

    /// <summary>A marker's settings, chained as the renderers write them; the device draws the marker.</summary>
    public class MarkerOptions
    {
        public MarkerOptions SetPosition(LatLng latlng) => this;
        public MarkerOptions SetTitle(string title) => this;
        public MarkerOptions SetSnippet(string snippet) => this;
        public MarkerOptions SetIcon(BitmapDescriptor icon) => this;
    }
}
