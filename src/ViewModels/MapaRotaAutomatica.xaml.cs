/*
 * Shows one automatic route on a street map: the constructor stores the route's centre coordinates
 * and student list, builds a CustomMap, centres it, then calls LerLista. LerLista turns the centre
 * and every student into a MarcadoresMapa entry through GerarListaPinos, and MarcarPontos converts
 * those entries into CustomPin objects on the map. On Android, the nested CustomMapRenderer draws
 * each pin and picks its icon from the pin's Address, which carries the position string. Tapping
 * anywhere on the map opens a popup listing the same students, and the hardware back button is
 * swallowed.
 */
#pragma warning disable 1591

using VelnoZa.Service;
namespace VelnoZa.ViewModels {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MapaRotaAutomatica : global::Xamarin.Forms.ContentPage, global::System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Accumulates marker data in the order GerarListaPinos is called; MarcarPontos reads it to
        /// rebuild the pins.
        /// </summary>
        public global::System.Collections.ObjectModel.ObservableCollection<global::VelnoZa.Models.MarcadoresMapa> lstmarcadoresmapa;
        /// <summary>
        /// The caller's list is kept as given, not copied, and is also handed to the popup opened
        /// on a map tap.
        /// </summary>
        private global::System.Collections.Generic.List<global::WebApiAplication.Models.Rota_Automatica_Dados> escola_Alunos_lista;
        private string str_latitude;
        private string str_longitude;
        /// <summary>
        /// Changed only by mostrar and retirar, which assign it directly without raising
        /// PropertyChanged.
        /// </summary>
        public bool IsLoading { get; private set; }
        /// <summary>
        /// The field initializer's instance is replaced in the constructor, so only the
        /// constructor's map is placed on the page.
        /// </summary>
        private VelnoZa.ViewModels.MapaRotaAutomatica.CustomMap customMap = new VelnoZa.ViewModels.MapaRotaAutomatica.CustomMap();
        public MapaRotaAutomatica(global::System.Collections.Generic.List<global::WebApiAplication.Models.Rota_Automatica_Dados> lista_aluno, string _strlatitude_0, string _strlongitude_0, int _numrota) {
            try {
                InitializeComponent();
                Title = "Rota " + _numrota.ToString();
                str_latitude = _strlatitude_0;
                str_longitude = _strlongitude_0;
                escola_Alunos_lista = lista_aluno;
                lstmarcadoresmapa = new global::System.Collections.ObjectModel.ObservableCollection<global::VelnoZa.Models.MarcadoresMapa>();
                // The fixed 390 by 960 size request is what the StackLayout below gets, since the
                // map is its only child.
                customMap = new VelnoZa.ViewModels.MapaRotaAutomatica.CustomMap {
                    MapType = global::Xamarin.Forms.Maps.MapType.Street,
                    HeightRequest = 390,
                    WidthRequest = 960
                };
                // The page is its own binding context, which is why it implements
                // INotifyPropertyChanged.
                BindingContext = this;
                var layout = new global::Xamarin.Forms.StackLayout { Spacing = 0 };
                layout.Children.Add(customMap);
                Content = layout;
                // Subscribed before the pins exist; any tap opens the list, whether or not it
                // lands on a pin.
                customMap.MapClicked += mapaClick;
                // Centres a one-mile span on the route's starting coordinates, then applies a zoom
                // factor of 3 to that span.
                customMap.MoveToRegion(global::Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(
                    new global::Xamarin.Forms.Maps.Position(global::System.Convert.ToDouble(str_latitude), global::System.Convert.ToDouble(str_longitude)),
                    global::Xamarin.Forms.Maps.Distance.FromMiles(1)).WithZoom(3));
                // Runs last because it needs the list, the collection and the map all assigned;
                // any earlier exception skips it and leaves the map empty.
                LerLista();
            } catch (global::System.Exception) {
            }
        }
        /// <summary>
        /// The popup is pushed animated and not awaited, so the handler returns at once.
        /// </summary>
        private void mapaClick(object sender, global::Xamarin.Forms.Maps.MapClickedEventArgs e) {
            global::Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Navigation, new MapaRotaAutomaticaLista(escola_Alunos_lista), true);
        }
        /// <summary>
        /// The centre marker is always added first with position "0", then one marker per student
        /// in list order, and finally the pins are built in one pass.
        /// </summary>
        private void LerLista() {
            double latitude, longitude;
            string descricao = string.Empty;
            try {
                // The centre point gets an empty description, so its pin has an empty label.
                GerarListaPinos(global::System.Convert.ToDouble(str_latitude), global::System.Convert.ToDouble(str_longitude), "0", null, false, false, false, descricao);
                foreach (global::WebApiAplication.Models.Rota_Automatica_Dados aluno in escola_Alunos_lista) {
                    // Home coordinates win; the transport address is used only when the home
                    // latitude is null, and the longitude is taken from the same source as the
                    // latitude.
                    if (aluno.LATITUDE_ENDERECO != null) {
                        latitude = global::System.Convert.ToDouble(aluno.LATITUDE_ENDERECO);
                        longitude = global::System.Convert.ToDouble(aluno.LONGITUDE_ENDERECO);
                    } else {
                        latitude = global::System.Convert.ToDouble(aluno.LATITUDE_ENDERECO_TRANSPORTE);
                        longitude = global::System.Convert.ToDouble(aluno.LONGITUDE_ENDERECO_TRANSPORTE);
                    }
                    // A student with an empty name keeps the description of the previous student,
                    // because descricao is not reset between iterations.
                    if (aluno.NOME_ALUNO != "") {
                        descricao = aluno.NOME_ALUNO;
                    }
                    // The student's SEQUENCIA becomes the marker's position string, which the
                    // renderer later uses as the icon key.
                    GerarListaPinos(latitude, longitude, aluno.SEQUENCIA, null, false, false, false, descricao);
                }
                // If any student's coordinates fail to parse, the loop is left through the catch
                // and this call never runs, so no pins at all appear.
                MarcarPontos();
            } catch {
            }
        }
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Checks for subscribers first, since invoking a null event would throw.
        /// </summary>
        public void RaisePropertyChanged(string name) {
            if (PropertyChanged != null) {
                PropertyChanged.Invoke(this, new global::System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// Returning true marks the back press as handled, so the hardware button never pops this
        /// page.
        /// </summary>
        protected override bool OnBackButtonPressed() {
            return true;
        }
        protected override void OnAppearing() {
        }
        private void lvAluno_ItemSelected(object sender, global::Xamarin.Forms.SelectedItemChangedEventArgs e) {
        }
        /// <summary>
        /// Polls the connection check in a loop with no delay. With blnAguarda false it gives up
        /// after the third failed check, so three misses return false. With blnAguarda true the
        /// counter passes 3 and the loop only ends once the check succeeds.
        /// </summary>
        public async global::System.Threading.Tasks.Task<bool> AguardaConexao(bool blnAguarda) {
            try {
                InternetDisponivel internetAcesso = new InternetDisponivel();
                int intAviso = 0;
                while (!await internetAcesso.ChecarInternetDisponivel()) {
                    intAviso++;
                    // The exact comparison means the limit is hit once; beyond 3 the condition can
                    // no longer be true.
                    if (intAviso == 3 && !blnAguarda) {
                        return false;
                    }
                }
                return true;
            } catch {
                return false;
            }
        }
        /// <summary>
        /// Rebuilds every pin from lstmarcadoresmapa, so calling it again replaces the whole set
        /// rather than adding to it.
        /// </summary>
        public void MarcarPontos() {
            try {
                customMap.Pins.Clear();
                // A new list is assigned on every call; a renderer that already captured the
                // previous list keeps that one.
                customMap.CustomPins = new global::System.Collections.Generic.List<VelnoZa.ViewModels.MapaRotaAutomatica.CustomPin>();
                foreach (global::VelnoZa.Models.MarcadoresMapa marcador in lstmarcadoresmapa) {
                    var pin = new VelnoZa.ViewModels.MapaRotaAutomatica.CustomPin {
                        In_Veiculo = false,
                        Type = global::Xamarin.Forms.Maps.PinType.Place,
                        Position = new global::Xamarin.Forms.Maps.Position(marcador.Latitude, marcador.Longitude),
                        Label = marcador.Aluno_Escola,
                        Address = marcador.Posicao,
                        Aluno_Escola = marcador.Aluno_Escola
                    };
                    // Each pin goes into both collections: Pins makes the map draw it, CustomPins
                    // keeps the typed objects for the renderer.
                    customMap.CustomPins.Add(pin);
                    customMap.Pins.Add(pin);
                }
            } catch (global::System.Exception) {
            }
        }
        /// <summary>
        /// Only the coordinates, position and description reach the pins later; the status and the
        /// three flags are stored but not read by MarcarPontos.
        /// </summary>
        public void GerarListaPinos(double _Latitude, double _Longitude, string _posicao, string _status, bool _pinaluno, bool _pinoveiculo, bool _pinescola, string _descricao) {
            try {
                lstmarcadoresmapa.Add(new global::VelnoZa.Models.MarcadoresMapa {
                    Latitude = _Latitude,
                    Longitude = _Longitude,
                    Posicao = _posicao,
                    Status = _status,
                    Pinaluno = _pinaluno,
                    Pinescola = _pinescola,
                    Pinoveiculo = _pinoveiculo,
                    Aluno_Escola = _descricao
                });
            } catch (global::System.Exception) {
            }
        }
        /// <summary>
        /// mostrar sets IsLoading and retirar clears it; neither touches the UI itself.
        /// </summary>
        public void mostrar() {
            IsLoading = true;
        }
        public void retirar() {
            IsLoading = false;
        }
        /// <summary>
        /// CustomPins stays null until MarcarPontos assigns it, while RouteCoordinates starts as an
        /// empty list.
        /// </summary>
        public class CustomMap : global::Xamarin.Forms.Maps.Map {
            public global::System.Collections.Generic.List<VelnoZa.ViewModels.MapaRotaAutomatica.CustomPin> CustomPins { get; set; }
            public global::System.Collections.Generic.List<global::Xamarin.Forms.Maps.Position> RouteCoordinates { get; set; }
            public CustomMap() {
                try {
                    RouteCoordinates = new global::System.Collections.Generic.List<global::Xamarin.Forms.Maps.Position>();
                } catch {
                }
            }
        }
        /// <summary>
        /// Adds the extra fields the page fills in when building pins; Id and Url are not set
        /// there.
        /// </summary>
        public class CustomPin : global::Xamarin.Forms.Maps.Pin {
            public string Id { get; set; }
            public string Url { get; set; }
            public bool In_Veiculo { get; set; }
            public string Aluno_Escola { get; set; }
        }
        /// <summary>
        /// Android renderer that builds native markers for CustomMap pins and uses Google Maps'
        /// default info window, since both adapter methods return null.
        /// </summary>
        [global::System.ObsoleteAttribute]
        public class CustomMapRenderer : global::Xamarin.Forms.Maps.Android.MapRenderer, global::Android.Gms.Maps.GoogleMap.IInfoWindowAdapter {
            /// <summary>
            /// Maps a pin's Address string to an Android drawable resource id for its icon; keys
            /// cover "0" to "60" plus one fixed text, and any other value gets the default marker.
            /// </summary>
            private static readonly global::System.Collections.Generic.Dictionary<string, int> IconesPorPosicao = new global::System.Collections.Generic.Dictionary<string, int> {
                { "Clique para maiores informações", 2131165288 },
                { "0", 2131165598 },
                { "1", 2131165599 },
                { "2", 2131165610 },
                { "3", 2131165621 },
                { "4", 2131165632 },
                { "5", 2131165643 },
                { "6", 2131165654 },
                { "7", 2131165656 },
                { "8", 2131165657 },
                { "9", 2131165658 },
                { "10", 2131165600 },
                { "11", 2131165601 },
                { "12", 2131165602 },
                { "13", 2131165603 },
                { "14", 2131165604 },
                { "15", 2131165605 },
                { "16", 2131165606 },
                { "17", 2131165607 },
                { "18", 2131165608 },
                { "19", 2131165609 },
                { "20", 2131165611 },
                { "21", 2131165612 },
                { "22", 2131165613 },
                { "23", 2131165614 },
                { "24", 2131165615 },
                { "25", 2131165616 },
                { "26", 2131165617 },
                { "27", 2131165618 },
                { "28", 2131165619 },
                { "29", 2131165620 },
                { "30", 2131165622 },
                { "31", 2131165623 },
                { "32", 2131165624 },
                { "33", 2131165625 },
                { "34", 2131165626 },
                { "35", 2131165627 },
                { "36", 2131165628 },
                { "37", 2131165629 },
                { "38", 2131165630 },
                { "39", 2131165631 },
                { "40", 2131165633 },
                { "41", 2131165634 },
                { "42", 2131165635 },
                { "43", 2131165636 },
                { "44", 2131165637 },
                { "45", 2131165638 },
                { "46", 2131165639 },
                { "47", 2131165640 },
                { "48", 2131165641 },
                { "49", 2131165642 },
                { "50", 2131165644 },
                { "51", 2131165645 },
                { "52", 2131165646 },
                { "53", 2131165647 },
                { "54", 2131165648 },
                { "55", 2131165649 },
                { "56", 2131165650 },
                { "57", 2131165651 },
                { "58", 2131165652 },
                { "59", 2131165653 },
                { "60", 2131165655 }
            };
            /// <summary>
            /// Captured from the map element when the renderer attaches; the methods shown here do
            /// not read it.
            /// </summary>
            private global::System.Collections.Generic.List<VelnoZa.ViewModels.MapaRotaAutomatica.CustomPin> customPins;
            /// <summary>
            /// Returning null from both adapter methods makes Google Maps fall back to its standard
            /// info window.
            /// </summary>
            public global::Android.Views.View GetInfoContents(global::Android.Gms.Maps.Model.Marker marker) {
                return null;
            }
            public global::Android.Views.View GetInfoWindow(global::Android.Gms.Maps.Model.Marker marker) {
                return null;
            }
            /// <summary>
            /// Unhooks the click handler from the previous element before taking the new one, so a
            /// reused renderer does not fire twice.
            /// </summary>
            protected override void OnElementChanged(global::Xamarin.Forms.Platform.Android.ElementChangedEventArgs<global::Xamarin.Forms.Maps.Map> e) {
                try {
                    base.OnElementChanged(e);
                    // This relies on NativeMap still being set for the old element; if it is null,
                    // the exception is caught and the rest of the method is skipped.
                    if (e.OldElement != null) {
                        NativeMap.InfoWindowClick -= OnInfoWindowClick;
                    }
                    if (e.NewElement != null) {
                        var mapa = (VelnoZa.ViewModels.MapaRotaAutomatica.CustomMap)e.NewElement;
                        customPins = mapa.CustomPins;
                        // Asks for the native map asynchronously; the click handler and adapter
                        // are wired only once OnMapReady is called back.
                        Control.GetMapAsync(this);
                    }
                } catch (global::System.Exception) {
                }
            }
            /// <summary>
            /// Subscribing here, after the native map exists, pairs with the unsubscribe in
            /// OnElementChanged.
            /// </summary>
            protected override void OnMapReady(global::Android.Gms.Maps.GoogleMap map) {
                try {
                    base.OnMapReady(map);
                    NativeMap.InfoWindowClick += OnInfoWindowClick;
                    NativeMap.SetInfoWindowAdapter(this);
                } catch (global::System.Exception) {
                }
            }
            private void OnInfoWindowClick(object sender, global::Android.Gms.Maps.GoogleMap.InfoWindowClickEventArgs e) {
            }
            /// <summary>
            /// The pin's label becomes the marker title and its Address becomes the snippet, so a
            /// student pin with SEQUENCIA "3" shows "3" as its snippet and gets the icon stored
            /// under key "3".
            /// </summary>
            protected override global::Android.Gms.Maps.Model.MarkerOptions CreateMarker(global::Xamarin.Forms.Maps.Pin pin) {
                try {
                    var opcoes = new global::Android.Gms.Maps.Model.MarkerOptions();
                    opcoes.SetPosition(new global::Android.Gms.Maps.Model.LatLng(pin.Position.Latitude, pin.Position.Longitude));
                    opcoes.SetTitle(pin.Label);
                    opcoes.SetSnippet(pin.Address);
                    int icone;
                    // The null check comes first because Dictionary lookups throw on a null key; a
                    // value such as "61" is not found and keeps the default icon.
                    if (pin.Address != null && IconesPorPosicao.TryGetValue(pin.Address, out icone)) {
                        opcoes.SetIcon(global::Android.Gms.Maps.Model.BitmapDescriptorFactory.FromResource(icone));
                    }
                    return opcoes;
                } catch (global::System.Exception) {
                    // A null result means that pin gets no marker options when building them
                    // throws.
                    return null;
                }
            }
        }
    }
}

#pragma warning restore 1591
