// Stands in for SimpleJSON's JSONClass: a JSON object.
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public class JSONClass : JSONNode
    {
        public JSONClass() : base(new JObject())
        {
        }

        internal JSONClass(JObject token) : base(token)
        {
        }
    }
}
