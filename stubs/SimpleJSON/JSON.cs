// Stands in for SimpleJSON's JSON.Parse, handing on to Newtonsoft.Json.
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            return JSONNode.Wrap(JToken.Parse(text));
        }
    }
}
