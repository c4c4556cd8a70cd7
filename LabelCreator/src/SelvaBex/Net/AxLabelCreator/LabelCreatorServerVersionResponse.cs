/*
 * Carries the client version, the server version and per-version release notes exchanged as JSON.
 * The property names are lower case because JavaScriptSerializer maps them directly to the JSON
 * keys in both directions.
 */
using System;
using System.Collections.Generic;

namespace SelvaBex.Net.AxLabelCreator
{
    public class LabelCreatorServerVersionResponse
    {
        public string clientVersion { get; set; }
        public string serverVersion { get; set; }

        public List<VersionWhatsNew> whatsNew { get; set; }

        public string GetJson()
        {
            var s = new System.Web.Script.Serialization.JavaScriptSerializer();
            
            return s.Serialize(this);
        }

        public static LabelCreatorServerVersionResponse GetFromJsonString(string json)
        {
            try
            {
                var s = new System.Web.Script.Serialization.JavaScriptSerializer();

                return s.Deserialize<LabelCreatorServerVersionResponse>(json);
            }
            catch
            {
                // Any deserializer failure, such as malformed JSON, yields null instead of an
                // exception, so callers must check for null.
                return null;
            }
        }
    }

    public class VersionWhatsNew
    {
        public string version { get; set; }
        public DateTime releaseDate { get; set; }
        public IEnumerable<string> whatsNew { get; set; }
    }
}
