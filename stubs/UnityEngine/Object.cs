// Stands in for UnityEngine.Object: a name, cloning, destruction, and a destroyed object that equals null.
namespace UnityEngine
{
    public class Object
    {
        internal bool Destroyed;

        public string name { get; set; }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // The rotation is ignored, and only a GameObject can be cloned. Unity applies the
            // rotation, and when given a component it clones that component's object.
            return (T)(Object)Engine.Clone((GameObject)(Object)original, position);
        }

        public static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null))
            {
                Engine.Destroy(obj);
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var go in Engine.ActiveObjects)
            {
                var found = go.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static bool operator ==(Object a, Object b)
        {
            var aIsNull = ReferenceEquals(a, null) || a.Destroyed;
            var bIsNull = ReferenceEquals(b, null) || b.Destroyed;
            return aIsNull && bIsNull || ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object ? this == (Object)other : other == null && Destroyed;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
