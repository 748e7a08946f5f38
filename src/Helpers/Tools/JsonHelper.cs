using Newtonsoft.Json;
using System.IO;

namespace CMSMobile.Helpers.Tools
{
    /// <summary>
    /// Reads the JSON that the web services send.
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// Reads one value of type T from the stream; an empty stream gives default.
        /// </summary>
        public static T JsonDeserialize<T>(Stream stream)
        {
            using (StreamReader streamReader = new StreamReader(stream))
            using (JsonTextReader jsonReader = new JsonTextReader(streamReader))
            {
                return JsonSerializer.CreateDefault().Deserialize<T>(jsonReader);
            }
        }
    }
}
