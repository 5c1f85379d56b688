/*
 * Nested classes mirror the JSON of a Google Distance Matrix response. RootObjectcl holds origin
 * and destination address lists and rows. Each row holds elements, and each element holds a
 * distance, a duration and its own status.
 */
using System.Collections.Generic;

namespace VelnoZa.Models
{
    public class TempoDistancia
    {
        public class Distance
        {
            public string text { get; set; }
            /// <summary>
            /// In that response, value is the number (meters for distance, seconds for duration)
            /// and text is its display form.
            /// </summary>
            public int value { get; set; }
        }

        public class Duration
        {
            public string text { get; set; }
            public int value { get; set; }
        }

        public class Element
        {
            public Distance distance { get; set; }
            public Duration duration { get; set; }
            public string status { get; set; }
        }

        public class Row
        {
            /// <summary>
            /// Elements follow the order of the destination addresses.
            /// </summary>
            public List<Element> elements { get; set; }
        }

        public class RootObjectcl
        {
            public List<string> destination_addresses { get; set; }
            public List<string> origin_addresses { get; set; }
            public List<Row> rows { get; set; }
            public string status { get; set; }
        }
    }
}
