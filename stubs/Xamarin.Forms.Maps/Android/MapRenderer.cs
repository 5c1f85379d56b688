// Stand-in for Xamarin.Forms.Maps' Android renderer (namespace Xamarin.Forms.Maps.Android): the base class of
// the custom map renderers in src. Renderers belong to the device; the stand-in phone draws no map and
// creates no renderer, so this only gives the members the subclasses override and use.
using Android.Gms.Maps;
using Android.Gms.Maps.Model;

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : IOnMapReadyCallback
    {
        protected MapView Control { get; } = new MapView();

        protected GoogleMap NativeMap { get; private set; }

        protected virtual void OnElementChanged(global::Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Map> e) { }

        protected virtual void OnMapReady(GoogleMap map) => NativeMap = map;

        void IOnMapReadyCallback.OnMapReady(GoogleMap googleMap) => OnMapReady(googleMap);

        protected virtual MarkerOptions CreateMarker(Pin pin) =>
            new MarkerOptions().SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude)).SetTitle(pin.Label).SetSnippet(pin.Address);
    }
}
