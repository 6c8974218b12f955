/*
 * Converts between objects and JSON text with DataContractJsonSerializer, going through UTF-8
 * bytes in a MemoryStream and using the same date format in both directions, so dates appear as
 * readable timestamps rather than the serializer's default form.
 */
using System.IO;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace es.talsaro.utils.serialize
{
    public static class JSon
    {
        /// <summary>
        /// The as cast yields null when the read object is not a T; malformed JSON makes ReadObject
        /// throw instead.
        /// </summary>
        public static T deserializeJSON<T>(string json) where T : class
        {
            T obj = null;

            var _by = Encoding.UTF8.GetBytes(json);

            // Seconds precision only; K adds Z for UTC values, an offset for local ones and
            // nothing for unspecified ones.
            DataContractJsonSerializerSettings jsonSettings = new DataContractJsonSerializerSettings
            {
                DateTimeFormat = new System.Runtime.Serialization.DateTimeFormat("yyyy-MM-ddTHH:mm:ssK")
            };

            using (var ms = new MemoryStream(_by))
            {
                obj = new DataContractJsonSerializer(typeof(T), jsonSettings).ReadObject(ms) as T;
            }
            return obj;
        }

        public static string serializeJSON<T>(T obj) where T : class
        {
            DataContractJsonSerializerSettings jsonSettings = new DataContractJsonSerializerSettings
            {
                DateTimeFormat = new System.Runtime.Serialization.DateTimeFormat("yyyy-MM-ddTHH:mm:ssK")
            };

            using (var ms = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T), jsonSettings).WriteObject(ms, obj);
                // ToArray copies the whole buffer regardless of position, so the stream need not
                // be rewound before decoding.
                var jsonArray = ms.ToArray();
                return Encoding.UTF8.GetString(jsonArray, 0, jsonArray.Length);
            }
        }
    }
}
