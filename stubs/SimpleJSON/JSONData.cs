// Stands in for SimpleJSON's JSONData: a plain JSON value.
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public class JSONData : JSONNode
    {
        public JSONData(int value) : base(new JValue(value))
        {
        }
    }
}
