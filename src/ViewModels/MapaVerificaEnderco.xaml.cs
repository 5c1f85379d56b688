/*
 * Shows a full-page street map with pins for a transported person's origin and destination, or a
 * single pin for an institution. The constructor passes all coordinates to MarcarPontoMapa, which
 * builds the Map in code, replaces the page Content with it and moves the camera to the first
 * coordinate pair.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.GoogleMaps;
using Plugin.Messaging;
using Plugin.Geolocator;
using VelnoZa.Service;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapaVerificaEnderco : ContentPage
    {
   
        Geocoder geoCoder;
        private double atual_latitude = 0.0;
        private double atual_longitude = 0.0;
        private double velocidade_atual = 0.0;


        public MapaVerificaEnderco(double _latitude, double _longitude, string _nomeTransportado, double _lat_destino, double lng_destino, string _destino, bool blnEscola)
        {
            InitializeComponent();
            MarcarPontoMapa(_latitude, _longitude, _nomeTransportado, _lat_destino, lng_destino, _destino, blnEscola);
        }
       
        /// <summary>
        /// Returning true consumes the hardware back press, so this page can only be left through
        /// other navigation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Disable the back key for this page
            return true;
        }
       

        public async void MarcarPontoMapa(double _latitude, double _longitude, string _nomeTransportado, double _lat_destino, double lng_destino, string _destino, bool blnEscola)
        {
            geoCoder = new Geocoder();
       
            var locator = CrossGeolocator.Current;

            Map Mapa = new Map
            {
                MapType = MapType.Street
            };
         
            // A zero latitude counts as no coordinate, and that pin is skipped.
            if (blnEscola == false)
            {
                if (_latitude != 0)
                {
                    Mapa.Pins.Add(new Pin
                    {

                        Type = PinType.Generic,
                        Position = new Position(_latitude, _longitude),
                        Label = "Origem : " + _nomeTransportado
                    });
                }

                if (_lat_destino != 0)
                {
                    // The destination uses a blue marker, so it stands apart from the default
                    // origin pin.
                    Mapa.Pins.Add(new Pin
                    {
                        Icon = BitmapDescriptorFactory.DefaultMarker(Color.Blue),
                        Type = PinType.Generic,
                        Position = new Position(_lat_destino, lng_destino),
                        Label = "Destino : " + _destino
                    });
                }
            }
            else
            {

                // In institution mode the first coordinate pair is drawn with a blue marker
                // without any zero check.
                Mapa.Pins.Add(new Pin
                {
                    Icon = BitmapDescriptorFactory.DefaultMarker(Color.Blue),
                    Type = PinType.Generic,
                    Position = new Position(_latitude, _longitude),
                    Label = "Instituição : " + _nomeTransportado
                });
            }

            var stackLayout = new StackLayout();
            stackLayout.Children.Add(Mapa);
            Content = stackLayout;

            // The camera always centers on the first coordinate pair with a one-mile radius,
            // narrowed by WithZoom(5), and animates there, whether or not an origin pin was added.
            Mapa.MoveToRegion(MapSpan.FromCenterAndRadius(
             new Position(_latitude, _longitude), Distance.FromMiles(1)).WithZoom(5), true);
        }
    }
}
