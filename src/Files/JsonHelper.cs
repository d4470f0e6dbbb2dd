/*
 * Loads a JSON file and returns its root as a JObject; the cast throws InvalidCastException when
 * the root is not an object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;

namespace RalvaVio.Automation.Library.HxDriverLib.Files
{
    public class JsonHelper
    {
        public static JObject ReadFile(string path)
        {
            using StreamReader sReader = File.OpenText(path);
            JsonTextReader jReader = new JsonTextReader(sReader);
            JObject json = (JObject)JToken.ReadFrom(jReader);
            sReader.Close();

            return json;

        }
    }
}
