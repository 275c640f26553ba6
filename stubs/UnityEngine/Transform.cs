// Stands in for UnityEngine.Transform: a place in the hierarchy; a child's position is its parent's plus its own.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> Children = new List<Transform>();

        public Transform()
        {
            localScale = Vector3.one;
        }

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; }

        public Vector3 eulerAngles { get; set; }

        public Vector3 position
        {
            // The world position is the parent's position plus localPosition, ignoring the
            // parent's rotation and scale, unlike Unity.
            get { return _parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent == null ? value : value - _parent.position; }
        }

        internal Vector3 lossyScale
        {
            get
            {
                var scale = _parent == null ? Vector3.one : _parent.lossyScale;
                return new Vector3(scale.x * localScale.x, scale.y * localScale.y, scale.z * localScale.z);
            }
        }

        public Transform parent
        {
            get { return _parent; }
            set
            {
                var world = position;
                if (_parent != null)
                {
                    _parent.Children.Remove(this);
                }
                _parent = value;
                if (_parent != null)
                {
                    _parent.Children.Add(this);
                }
                position = world;
            }
        }

        public Transform root
        {
            get { return _parent == null ? this : _parent.root; }
        }

        public Transform Find(string name)
        {
            // Only direct children are matched by exact name, whereas Unity's Find also accepts a
            // slash-separated path.
            return Children.FirstOrDefault(c => c.gameObject.name == name);
        }

        public Transform GetChild(int index)
        {
            return Children[index];
        }
    }
}
