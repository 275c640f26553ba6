// Stands in for SimpleJSON's JSONArray: a JSON array.
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public class JSONArray : JSONNode
    {
        public JSONArray() : base(new JArray())
        {
        }

        internal JSONArray(JArray token) : base(token)
        {
        }

        public void Add(JSONNode item)
        {
            ((JArray)Token).Add(item.Token);
        }
    }
}
