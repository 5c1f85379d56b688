/*
 * Nested classes mirror the JSON of a Google Directions response. RootObject holds geocoded
 * waypoints and routes. Each route holds legs, and each leg holds steps, with bounds and an
 * overview polyline at route level. RootObject also carries the origin, destination and rows
 * fields of a distance matrix response, reusing TempoDistancia.Row. That lets one object receive
 * either shape, with the unused members left null. Several classes share the same fields but stay
 * separate types.
 */
using System.Collections.Generic;

namespace VelnoZa.Models
{
    public class TempoDistanciaPontosParada
    {
        /// <summary>
        /// There is one entry per origin, waypoint and destination, each with its own geocoder
        /// status.
        /// </summary>
        public class GeocodedWaypoint
        {
            public string geocoder_status { get; set; }
            public string place_id { get; set; }
            public List<string> types { get; set; }
        }

        /// <summary>
        /// Northeast and Southwest are the corners of the rectangle enclosing the route.
        /// </summary>
        public class Northeast
        {
            public double lat { get; set; }
            public double lng { get; set; }
        }

        public class Southwest
        {
            public double lat { get; set; }
            public double lng { get; set; }
        }

        public class Bounds
        {
            public Northeast northeast { get; set; }
            public Southwest southwest { get; set; }
        }

        /// <summary>
        /// Distance and Duration are used at leg level, and Distance2 and Duration2 at step level.
        /// They have the same shape but are not interchangeable types.
        /// </summary>
        public class Distance
        {
            public string text { get; set; }
            public int value { get; set; }
        }

        public class Duration
        {
            public string text { get; set; }
            public int value { get; set; }
        }

        public class EndLocation
        {
            public double lat { get; set; }
            public double lng { get; set; }
        }

        public class StartLocation
        {
            public double lat { get; set; }
            public double lng { get; set; }
        }

        public class Distance2
        {
            public string text { get; set; }
            public int value { get; set; }
        }

        public class Duration2
        {
            public string text { get; set; }
            public int value { get; set; }
        }

        public class EndLocation2
        {
            public double lat { get; set; }
            public double lng { get; set; }
        }

        /// <summary>
        /// points is an encoded polyline string. Nothing here decodes it into coordinates.
        /// </summary>
        public class Polyline
        {
            public string points { get; set; }
        }

        public class StartLocation2
        {
            public double lat { get; set; }
            public double lng { get; set; }
        }

        /// <summary>
        /// html_instructions carries HTML markup. maneuver is absent from many steps and then stays
        /// null.
        /// </summary>
        public class Step
        {
            public Distance2 distance { get; set; }
            public Duration2 duration { get; set; }
            public EndLocation2 end_location { get; set; }
            public string html_instructions { get; set; }
            public Polyline polyline { get; set; }
            public StartLocation2 start_location { get; set; }
            public string travel_mode { get; set; }
            public string maneuver { get; set; }
        }

        /// <summary>
        /// One leg covers the travel between two consecutive stops. distance.value is in meters and
        /// duration.value is in seconds.
        /// </summary>
        public class Leg
        {
            public Distance distance { get; set; }
            public Duration duration { get; set; }
            public string end_address { get; set; }
            public EndLocation end_location { get; set; }
            public string start_address { get; set; }
            public StartLocation start_location { get; set; }
            public List<Step> steps { get; set; }
            /// <summary>
            /// Untyped lists keep these entries as raw JSON objects, without mapping them to
            /// classes.
            /// </summary>
            public List<object> traffic_speed_entry { get; set; }
            public List<object> via_waypoint { get; set; }
        }

        public class OverviewPolyline
        {
            public string points { get; set; }
        }

        public class Route
        {
            public Bounds bounds { get; set; }
            public string copyrights { get; set; }
            public List<Leg> legs { get; set; }
            public OverviewPolyline overview_polyline { get; set; }
            public string summary { get; set; }
            public List<object> warnings { get; set; }
            /// <summary>
            /// When waypoint optimization is requested, this gives the optimized visiting order as
            /// indices into the given waypoints.
            /// </summary>
            public List<int> waypoint_order { get; set; }
        }

        public class RootObject
        {
            public List<GeocodedWaypoint> geocoded_waypoints { get; set; }
            public List<Route> routes { get; set; }
            /// <summary>
            /// Read status before routes, since a status other than OK comes with an empty routes
            /// list.
            /// </summary>
            public string status { get; set; }
            public List<string> destination_addresses { get; set; }
            public List<string> origin_addresses { get; set; }
            /// <summary>
            /// Reusing TempoDistancia.Row lets distance-matrix rows be read from the same root
            /// object.
            /// </summary>
            public List<TempoDistancia.Row> rows { get; set; }
        }
    }
}
