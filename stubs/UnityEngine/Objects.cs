// Stand-in for UnityEngine's object model: objects, game objects, components, transforms and
// cameras. Destroyed objects compare equal to null, as in Unity; Destroy(o, t) happens when
// Time.Step passes t.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube }

    public class Object
    {
        private static int _nextId;
        internal static readonly List<Object> Live = new();
        private static readonly List<(Object o, float at)> Later = new();
        private int _id = ++_nextId;
        internal bool Destroyed;
        public virtual string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        public Object() { Live.Add(this); }

        public int GetInstanceID() => _id;

        internal Object Copy()
        {
            var o = (Object)MemberwiseClone();
            o._id = ++_nextId;
            Live.Add(o);
            return o;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.Destroyed, bn = b is null || b.Destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u && this == u;
        public override int GetHashCode() => _id;

        /// <summary>
        /// Here the object compares equal to null and leaves Live at once, whereas Unity destroys
        /// it only after the current frame's update loop, so there it still compares unequal to
        /// null until then.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is null || o.Destroyed) return;
            o.Destroyed = true;
            Live.Remove(o);
            o.OnDestroyed();
        }

        public static void Destroy(Object o, float t) => Later.Add((o, Time.time + t));

        internal virtual void OnDestroyed() { }

        internal static void RunLater()
        {
            foreach (var d in Later.Where(d => d.at <= Time.time).ToList()) { Later.Remove(d); Destroy(d.o); }
        }

        /// <summary>
        /// Empty here, since the stub has no scenes, whereas Unity moves the object's root to a
        /// scene kept across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }

        public static T FindObjectOfType<T>() where T : Component => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Component =>
            Live.OfType<T>().Where(c => c.gameObject.activeInHierarchy).ToArray();

        public static GameObject Instantiate(GameObject src) => Instantiate(src, null, true);

        public static GameObject Instantiate(GameObject src, Transform parent, bool worldPositionStays)
        {
            // Clone copies components without calling Awake, whereas Unity runs Awake on the
            // scripts of an instantiated active object.
            GameObject go = src.Clone(null);
            go.name = src.name + "(Clone)";
            if (parent == null)
            {
                go.transform.localPosition = src.transform.position;
                go.transform.localRotation = src.transform.rotation;
            }
            else go.transform.SetParent(parent, worldPositionStays);
            return go;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Comps = new();
        private bool _active = true;
        public int layer;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            AddComponent<Transform>();
        }

        private GameObject(bool _) { }

        public Transform transform => (Transform)Comps[0];
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool on) => _active = on;

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            Attach(c);
            c.Awake();
            return c;
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            Comps.Add(c);
        }

        public T GetComponent<T>() => Comps.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            void Walk(GameObject g)
            {
                if (!includeInactive && !g.activeInHierarchy) return;
                found.AddRange(g.Comps.OfType<T>());
                foreach (Transform k in g.transform) Walk(k.gameObject);
            }
            Walk(this);
            return found.ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>();
            // Every primitive gets an empty mesh and a box collider here, whereas Unity gives each
            // a real mesh, a SphereCollider for a sphere and a CapsuleCollider for a capsule or
            // cylinder.
            go.AddComponent<BoxCollider>();
            return go;
        }

        // A deep copy: each component is cloned field by field, each child in turn.
        internal GameObject Clone(Transform parent)
        {
            var go = new GameObject(true) { name = name, layer = layer, _active = _active };
            foreach (Component c in Comps)
            {
                var copy = (Component)c.Copy();
                if (copy is Transform t) t.Reset();
                go.Attach(copy);
            }
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (Transform k in transform) k.gameObject.Clone(go.transform);
            return go;
        }

        internal override void OnDestroyed()
        {
            foreach (Transform k in transform) Destroy(k.gameObject);
            transform.SetParent(null, false);
            foreach (Component c in Comps.ToList()) Destroy(c);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        internal virtual void Awake() { }

        internal override void OnDestroyed()
        {
            gameObject.Comps.Remove(this);
        }
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }

    public sealed class Transform : Component, IEnumerable
    {
        private Transform _parent;
        private List<Transform> _kids = new();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal void Reset() { _parent = null; _kids = new(); }

        public Transform parent { get => _parent; set => SetParent(value, true); }

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p) => InverseTransformVector(p - position);

        public Vector3 InverseTransformVector(Vector3 v)
        {
            Vector3 s = lossyScale, l = Quaternion.Inverse(rotation) * v;
            return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            _parent?._kids.Remove(this);
            _parent = p;
            p?._kids.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
        }

        public bool IsChildOf(Transform t)
        {
            for (Transform x = this; x != null; x = x._parent) if (x == t) return true;
            return false;
        }

        // A copy, so children may be destroyed while they are walked.
        public IEnumerator GetEnumerator() => _kids.ToArray().GetEnumerator();
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Any active camera can be returned here, whereas Unity's Camera.main is the first enabled
        /// camera tagged MainCamera, or null.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();
    }
}
