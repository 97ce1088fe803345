// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Transform,
// Behaviour, MonoBehaviour), not the engine: a plain object tree with parents, children, local and
// world transforms, components, activity and destruction, enough for the plug-in to run on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Q = System.Numerics.Quaternion;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; } = "";
        public HideFlags hideFlags;

        // Unity's rule: a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other && this == other;
        public override int GetHashCode() => base.GetHashCode();

        // Il2CppInterop's checked cast.
        public T TryCast<T>() where T : class => this as T;

        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            // Destruction happens at once, as with DestroyImmediate, whereas Unity's Destroy waits
            // until after the current Update loop.
            obj.DestroyNow();
        }

        internal virtual void DestroyNow() => destroyed = true;

        /// <summary>
        /// The body is empty, whereas Unity moves the object's root into a scene that is kept
        /// across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) { }

        /// <summary>
        /// Only a GameObject can be copied: any other original fails the cast with
        /// InvalidCastException, whereas Unity also copies a component's object and returns the
        /// matching component.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)(Object)GameObject.Clone((GameObject)(Object)original);

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.InScene().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        internal object Copy() => MemberwiseClone();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new();
        internal readonly List<Component> components = new();
        // Registered as an asset (a prefab): out of the scene, only a source for Instantiate.
        internal bool isAsset;

        public Transform transform { get; }
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.activeInHierarchy);
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform(this);
            components.Add(transform);
            all.Add(this);
        }

        internal static IEnumerable<GameObject> InScene() => all.Where(g => !g.isAsset).ToList();

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Il2CppInterop.Runtime.Injection.ClassInjector.CheckRegistered(type);
            var component = (Component)Activator.CreateInstance(type);
            Attach(component);
            Frame.Call(component, "Awake");
            return component;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() where T : class => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() where T : class => Tree().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        public T GetComponentInParent<T>() where T : class
        {
            for (var t = transform; t is not null; t = t.parent)
            {
                var found = t.gameObject is { activeInHierarchy: true } g ? g.GetComponent<T>() : null;
                if (found != null) return found;
            }
            return null;
        }

        // This object and its descendants, depth first.
        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (var child in transform.children.ToList())
                if (child.gameObject is not null)
                    foreach (var g in child.gameObject.Tree()) yield return g;
        }

        internal override void DestroyNow()
        {
            // Each object in the tree is only flagged and unlisted, and unlike Unity, no OnDisable
            // or OnDestroy is sent to its scripts.
            foreach (var g in Tree().ToList())
            {
                g.destroyed = true;
                g.components.ForEach(c => c.destroyed = true);
                all.Remove(g);
            }
            transform.parent?.children.Remove(transform);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            // The collider is a bare Collider with no shape, and the MeshFilter's mesh is empty,
            // whereas Unity gives each primitive its own mesh and a matching collider such as
            // BoxCollider.
            go.AddComponent<Collider>();
            return go;
        }

        // Copies the object with its components and children; references among them point to the
        // copies, as in Unity's Instantiate. The copy is in the scene even when the original is an asset.
        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(original, map);
            foreach (var component in map.Values.OfType<Component>())
                for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (field.GetValue(component) is Object value && map.TryGetValue(value, out var mapped))
                            field.SetValue(component, mapped);
            foreach (var component in map.Values.OfType<Component>().ToList())
                Frame.Call(component, "Awake");
            return copy;
        }

        private static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
            // The copy keeps the original's name, whereas Unity appends "(Clone)" to the root
            // copy's name.
            var copy = new GameObject(original.name) { layer = original.layer, activeSelf = original.activeSelf, hideFlags = original.hideFlags };
            copy.transform.CopyLocal(original.transform);
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var component in original.components.Where(c => c is not Transform))
            {
                // MemberwiseClone copies every field, private ones too, and leaves arrays and
                // lists shared with the original, whereas Unity copies serialized fields and gives
                // the copy its own arrays and lists.
                var clone = (Component)component.Copy();
                copy.Attach(clone);
                map[component] = clone;
            }
            foreach (var child in original.transform.children.Where(c => c.gameObject is not null))
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public virtual Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject?.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() where T : class => gameObject.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() where T : class => gameObject.GetComponentInParent<T>();

        internal override void DestroyNow()
        {
            destroyed = true;
            gameObject?.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new();
        private Vector3 localPos;
        private Q localRot = Q.Identity;

        public Vector3 localScale = Vector3.one;

        // A transform on no object, as the plug-in makes for a placeholder.
        public Transform() { }

        internal Transform(GameObject owner) => gameObject = owner;

        public override Transform transform => this;

        internal bool activeInHierarchy => gameObject?.activeInHierarchy ?? parent?.activeInHierarchy ?? true;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value);
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var (pos, rot, scale) = (position, rotation, lossyScale);
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            var parentScale = newParent?.lossyScale ?? Vector3.one;
            localScale = new Vector3(scale.x / parentScale.x, scale.y / parentScale.y, scale.z / parentScale.z);
        }

        internal void CopyLocal(Transform other) => (localPos, localRot, localScale) = (other.localPos, other.localRot, other.localScale);

        public Vector3 localPosition
        {
            get => localPos;
            set => localPos = value;
        }

        public Vector3 localEulerAngles
        {
            get => Vector3.ToEuler(localRot);
            set => localRot = Vector3.ToRotation(value);
        }

        internal Q rotation
        {
            get => parent is null ? localRot : parent.rotation * localRot;
            set => localRot = parent is null ? value : Q.Inverse(parent.rotation) * value;
        }

        /// <summary>
        /// Scales multiply axis by axis and ignore rotation, whereas Unity derives lossyScale from
        /// the full matrix, so the two differ for a rotated child under a parent with unequal
        /// scale.
        /// </summary>
        public Vector3 lossyScale => parent is null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent is null ? localPos : parent.TransformPoint(localPos);
            set => localPos = parent is null ? value : parent.InverseTransformPoint(value);
        }

        public Vector3 eulerAngles
        {
            get => Vector3.ToEuler(rotation);
            set => rotation = Vector3.ToRotation(value);
        }

        public Vector3 forward
        {
            get => Rotate(Vector3.forward);
            set
            {
                var d = value.normalized;
                eulerAngles = new Vector3(-MathF.Asin(d.y) * Mathf.Rad2Deg, MathF.Atan2(d.x, d.z) * Mathf.Rad2Deg, 0);
            }
        }

        public Vector3 up => Rotate(Vector3.up);

        private Vector3 Rotate(Vector3 v) => Vector3.From(System.Numerics.Vector3.Transform(v.N, rotation));

        /// <summary>
        /// The whole chain's scale is applied before this transform's rotation, whereas Unity
        /// applies each ancestor's scale after the rotations below it, so the results agree when
        /// every ancestor's scale is uniform.
        /// </summary>
        public Vector3 TransformPoint(Vector3 local) => position + Rotate(Vector3.Scale(lossyScale, local));

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            var v = Vector3.From(System.Numerics.Vector3.Transform((world - position).N, Q.Inverse(rotation)));
            var s = lossyScale;
            return new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
        }
    }
}
