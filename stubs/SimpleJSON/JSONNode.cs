// Stands in for SimpleJSON's JSONNode, handing on to Newtonsoft.Json. A missing key reads as null,
// and writing through it creates it.
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public class JSONNode
    {
        private readonly JObject _owner;
        private readonly string _key;
        internal JToken Token;

        internal JSONNode(JToken token)
        {
            Token = token;
        }

        private JSONNode(JObject owner, string key)
        {
            _owner = owner;
            _key = key;
        }

        public JSONNode this[string key]
        {
            get
            {
                var obj = Token as JObject;
                var value = obj == null ? null : obj[key];
                return value == null ? new JSONNode(obj, key) : Wrap(value);
            }
            set { ((JObject)Token)[key] = value.Token; }
        }

        public JSONNode this[int index]
        {
            get { return Wrap(Token[index]); }
        }

        public int Count
        {
            get { return Token is JContainer ? ((JContainer)Token).Count : 0; }
        }

        public int AsInt
        {
            // A token that isn't a number makes Value<int> throw in this stub, while SimpleJSON's
            // AsInt parses the text and returns 0 when that fails.
            get { return Token == null ? 0 : Token.Value<int>(); }
            set { Set(value); }
        }

        public bool AsBool
        {
            get { return Token != null && Token.Value<bool>(); }
            set { Set(value); }
        }

        public JSONArray AsArray
        {
            get { return this as JSONArray; }
        }

        public JSONClass AsObject
        {
            get { return this as JSONClass; }
        }

        public static implicit operator string(JSONNode node)
        {
            return ReferenceEquals(node, null) || node.Token == null ? null : Convert(node.Token);
        }

        public static implicit operator JSONNode(string value)
        {
            return new JSONNode(new JValue(value));
        }

        public static bool operator ==(JSONNode a, object b)
        {
            return b == null && !ReferenceEquals(a, null) && a.Token == null || ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return Token == null ? string.Empty : Token.ToString(Formatting.None);
        }

        internal static JSONNode Wrap(JToken token)
        {
            if (token is JObject)
            {
                return new JSONClass((JObject)token);
            }
            return token is JArray ? new JSONArray((JArray)token) : new JSONNode(token);
        }

        private static string Convert(JToken token)
        {
            var value = token as JValue;
            return value == null ? token.ToString(Formatting.None) : System.Convert.ToString(value.Value, CultureInfo.InvariantCulture);
        }

        private void Set(object value)
        {
            var jValue = Token as JValue;
            if (jValue != null)
            {
                jValue.Value = value;
                return;
            }
            Token = new JValue(value);
            _owner[_key] = Token;
        }
    }
}
