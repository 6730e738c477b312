// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject, Transform, RectTransform) and the script attributes. Lifecycle
// calls go through StandIn.Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model for running game code outside the engine. Every object gets an
    /// id from a shared counter, and a destroyed object compares equal to null, as in Unity. A
    /// GameObject keeps its components in a list whose first entry is its Transform. Creation,
    /// activation, enabling, parenting and destruction are reported to StandIn.Engine, which runs
    /// the lifecycle calls and holds the scene lists.
    /// </summary>
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        private static int nextId;
        private readonly int id = ++nextId;
        internal bool isDestroyed;
        private string objectName = "";

        public string name { get => objectName; set => objectName = value ?? ""; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.isDestroyed, bn = ReferenceEquals(b, null) || b.isDestroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.isDestroyed;
        public override bool Equals(object o) => o is Object other ? this == other : o == null && isDestroyed;
        public override int GetHashCode() => id;
        public override string ToString() => $"{name} ({GetType().Name})";

        /// <summary>Deferred to the end of the frame (or after t seconds of scaled time).</summary>
        public static void Destroy(Object obj, float t = 0f) { if (obj) Engine.ScheduleDestroy(obj, t); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.transform.root.gameObject.sceneHandle = Engine.DontDestroyScene;
        }

        internal virtual void OnDestroyedInternal() { }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, false);

        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID).FirstOrDefault();
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindObjectsByType<T>(inactive, FindObjectsSortMode.InstanceID).FirstOrDefault();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
        /// <summary>
        /// The sortMode argument is never passed to Engine.FindAll, so the order is whatever
        /// FindAll yields; Unity sorts by instance ID when InstanceID is asked for.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object
        {
            return Engine.FindAll(typeof(T), inactive == FindObjectsInactive.Include).Cast<T>().ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Engine.SendMessage(so, "Awake");
            Engine.SendMessage(so, "OnEnable");
            return so;
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(data);
        public override string ToString() => text;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal int sceneHandle;
        private Transform transformComponent;

        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            sceneHandle = Engine.ActiveSceneHandle;
            Type transformType = types.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transformComponent = (Transform)Activator.CreateInstance(transformType, true);
            transformComponent.gameObjectRef = this;
            components.Add(transformComponent);
            Engine.Register(this);
            foreach (Type t in types) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal GameObject(string name, Transform transform)
        {
            this.name = name;
            sceneHandle = Engine.ActiveSceneHandle;
            transformComponent = transform;
            transform.gameObjectRef = this;
            components.Add(transform);
            Engine.Register(this);
        }

        public Transform transform => transformComponent;
        internal void ReplaceTransform(Transform t) { components[components.IndexOf(transformComponent)] = t; transformComponent = t; t.gameObjectRef = this; }
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws when a tag that is not
        /// defined in the project is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            bool now = activeInHierarchy;
            if (was != now) Engine.HierarchyActiveChanged(this, now);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (isDestroyed) return null;
            if (typeof(Transform).IsAssignableFrom(type))
            {
                // Adding a RectTransform to a plain object replaces its Transform.
                if (type == typeof(RectTransform) && !(transformComponent is RectTransform)) { var rt = new RectTransform(); rt.CopyFrom(transformComponent); ReplaceTransform(rt); return rt; }
                return transformComponent;
            }
            foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && GetComponent(t) == null) AddComponent(t);
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObjectRef = this;
            components.Add(c);
            c.OnAddedInternal();
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.isDestroyed && type.IsInstanceOfType(c));
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && !(component is Object o && !o); }
        public T[] GetComponents<T>() => components.Where(c => !c.isDestroyed && c is T).Cast<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);

        public static GameObject Find(string name) => Engine.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        /// <summary>A primitive carries a MeshRenderer and a MeshCollider; the stand-in keeps no mesh.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type) => new GameObject(type.ToString(), typeof(MeshRenderer), typeof(MeshCollider));
    }

    public class Component : Object
    {
        internal GameObject gameObjectRef;
        public GameObject gameObject => gameObjectRef;
        public Transform transform => gameObjectRef?.transform;
        public new string name { get => gameObjectRef.name; set => gameObjectRef.name = value; }
        public string tag { get => gameObjectRef.tag; set => gameObjectRef.tag = value; }
        /// <summary>
        /// A plain string comparison, so an undefined tag simply gives false; Unity reports an
        /// error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string t) => gameObjectRef.tag == t;

        /// <summary>Called by the stand-in right after the component is attached (before Awake).</summary>
        internal virtual void OnAddedInternal() { }

        public T GetComponent<T>() => gameObjectRef.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObjectRef.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObjectRef.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => transform.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        internal bool awoken, started, onEnableCalled;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                Engine.BehaviourEnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => enabledFlag && gameObjectRef != null && gameObjectRef.activeInHierarchy && !isDestroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform parentRef;
        internal Vector3 localPos;
        private Quaternion localRot = Quaternion.identity;
        private Vector3 localScl = Vector3.one;

        internal void CopyFrom(Transform t)
        {
            localPos = t.localPos; localRot = t.localRot; localScl = t.localScl;
            parentRef = t.parentRef; children.AddRange(t.children);
            foreach (Transform c in children) c.parentRef = this;
            if (parentRef != null) parentRef.children[parentRef.children.IndexOf(t)] = this;
        }

        public Transform parent { get => parentRef; set => SetParent(value, true); }
        public Transform root => parentRef == null ? this : parentRef.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public virtual Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value.normalized; }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentRef == null ? localPosition : parentRef.TransformPoint(localPosition);
            set => localPosition = parentRef == null ? value : parentRef.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentRef == null ? localRot : parentRef.rotation * localRot;
            set => localRotation = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentRef == null ? localScl : Vector3.Scale(parentRef.lossyScale, localScl);
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localRot * Vector3.Scale(localScl, p) + localPosition;
            return parentRef == null ? local : parentRef.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentRef == null ? p : parentRef.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRot) * (inParent - localPosition);
            return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
        }
        private static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public void Rotate(Vector3 euler, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(euler);
            if (relativeTo == Space.Self) localRotation = localRot * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentRef) return;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            parentRef?.children.Remove(this);
            parentRef = p;
            p?.children.Add(this);
            if (p != null && gameObject.sceneHandle != p.gameObject.sceneHandle) Engine.SetSceneRecursive(this, p.gameObject.sceneHandle);
            if (worldPositionStays)
            {
                rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScl = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
                position = wp;
            }
            bool nowActive = gameObject.activeInHierarchy;
            if (wasActive != nowActive) Engine.HierarchyActiveChanged(gameObject, nowActive);
        }

        public int GetSiblingIndex() => parentRef == null ? Engine.RootIndex(this) : parentRef.children.IndexOf(this);
        /// <summary>
        /// A root transform is left where it is in this stub, while Unity reorders root objects
        /// within their scene.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            if (parentRef == null) return;
            parentRef.children.Remove(this);
            parentRef.children.Insert(Mathf.Clamp(index, 0, parentRef.children.Count), this);
        }
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.parentRef) if (t == p) return true; return false; }

        /// <summary>Finds a child by name, or by a path such as "A/B".</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => !c.isDestroyed && c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }

        internal IEnumerable<Transform> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform c in children.ToList())
                foreach (Transform d in c.SelfAndDescendants()) yield return d;
        }

        public new T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public new T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }
        private static void Collect<T>(Transform t, bool includeInactive, List<T> result)
        {
            if (t.isDestroyed || (!includeInactive && !t.gameObject.activeInHierarchy)) return;
            result.AddRange(t.gameObject.GetComponents<T>());
            foreach (Transform c in t.children) Collect(c, includeInactive, result);
        }
        public new T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            for (Transform t = this; t != null; t = t.parentRef)
            {
                if (includeInactive || t.gameObject.activeInHierarchy) result.AddRange(t.gameObject.GetComponents<T>());
            }
            return result.ToArray();
        }
    }

    /// <summary>
    /// Anchors, pivot and offsets as Unity keeps them; rect follows from the parent's rect. A root
    /// canvas covers the screen divided by its scale factor, so world space is screen pixels.
    /// </summary>
    public class RectTransform : Transform
    {
        private Vector2 anchorMinValue = new Vector2(0.5f, 0.5f), anchorMaxValue = new Vector2(0.5f, 0.5f);
        private Vector2 anchoredPos, sizeDeltaValue = new Vector2(100, 100), pivotValue = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get => anchorMinValue; set => anchorMinValue = value; }
        public Vector2 anchorMax { get => anchorMaxValue; set => anchorMaxValue = value; }
        public Vector2 anchoredPosition { get => anchoredPos; set => anchoredPos = value; }
        public Vector3 anchoredPosition3D { get => new Vector3(anchoredPos.x, anchoredPos.y, localPos.z); set { anchoredPos = value; localPos.z = value.z; } }
        public Vector2 sizeDelta { get => sizeDeltaValue; set => sizeDeltaValue = value; }
        public Vector2 pivot { get => pivotValue; set => pivotValue = value; }

        public Vector2 offsetMin
        {
            get => anchoredPos - Vector2.Scale(sizeDeltaValue, pivotValue);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDeltaValue -= offset;
                anchoredPos += Vector2.Scale(offset, Vector2.one - pivotValue);
            }
        }
        public Vector2 offsetMax
        {
            get => anchoredPos + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue);
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDeltaValue += offset;
                anchoredPos += Vector2.Scale(offset, pivotValue);
            }
        }

        private bool IsScreenRoot(out Canvas canvas)
        {
            canvas = null;
            if (parentRef is RectTransform) return false;
            canvas = gameObject.GetComponent<Canvas>();
            return canvas != null && canvas.renderMode != RenderMode.WorldSpace;
        }

        private Rect ParentRect => parentRef is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

        public Rect rect
        {
            get
            {
                Vector2 size;
                if (IsScreenRoot(out Canvas canvas))
                {
                    float s = canvas.scaleFactor <= 0 ? 1f : canvas.scaleFactor;
                    size = new Vector2(Screen.width / s, Screen.height / s);
                }
                else size = Vector2.Scale(ParentRect.size, anchorMaxValue - anchorMinValue) + sizeDeltaValue;
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                if (IsScreenRoot(out _)) return new Vector3(Screen.width * pivotValue.x, Screen.height * pivotValue.y, 0);
                Rect pr = ParentRect;
                Vector2 anchorRef = pr.position + Vector2.Scale(pr.size, anchorMinValue + Vector2.Scale(anchorMaxValue - anchorMinValue, pivotValue));
                return new Vector3(anchorRef.x + anchoredPos.x, anchorRef.y + anchoredPos.y, localPos.z);
            }
            set
            {
                Vector3 current = localPosition;
                anchoredPos += new Vector2(value.x - current.x, value.y - current.y);
                localPos.z = value.z;
            }
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }

        /// <summary>Screen-space rectangle (for overlay canvases world space is screen pixels).</summary>
        internal Rect ScreenRect
        {
            get
            {
                var c = new Vector3[4];
                GetWorldCorners(c);
                float x0 = Math.Min(c[0].x, c[2].x), x1 = Math.Max(c[0].x, c[2].x), y0 = Math.Min(c[0].y, c[2].y), y1 = Math.Max(c[0].y, c[2].y);
                foreach (Vector3 v in c) { x0 = Math.Min(x0, v.x); x1 = Math.Max(x1, v.x); y0 = Math.Min(y0, v.y); y1 = Math.Max(y1, v.y); }
                return Rect.MinMaxRect(x0, y0, x1, y1);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    /// <summary>
    /// These attributes discard their constructor arguments, while Unity's keep them in public
    /// fields (tooltip, header, min, minLines and maxLines).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order) { this.order = order; }
        public int order { get; }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
        public RuntimeInitializeLoadType loadType { get; }
    }
}
