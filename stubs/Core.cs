// Stand-in for Unity's object model: Object (with Unity's null semantics for destroyed objects),
// GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject, Transform and RectTransform.
// Messages (Awake, OnEnable, Start, Update, ...) are found by name on the type and its bases and
// called by the frame loop in EngineHost. Written from Unity's documented behaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum PrimitiveType { Plane, Cube }
    public enum Space { World, Self }

    public class Object
    {
        internal bool isDestroyed;
        private string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }

        // A destroyed object equals null; two objects are otherwise equal only when they are one.
        public static bool operator ==(Object a, Object b)
        {
            if (a is null) return b is null || b.isDestroyed;
            if (b is null) return a.isDestroyed;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.isDestroyed;
        public override bool Equals(object o) => o is Object other ? this == other : o == null && isDestroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        /// <summary>Destroys at the end of the current frame, or after <paramref name="t"/> seconds.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj is null || obj.isDestroyed) return;
            World.pendingDestroy.Add((obj, t > 0f ? Time.time + t : -1f));
        }

        /// <summary>Clones the original's GameObject, its components' fields and its children.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Component, Component>();
            GameObject clone = GameObject.CloneTree(source, null, map);
            clone.name = source.name + "(Clone)";
            clone.transform.SetPositionAndRotation(position, rotation);
            clone.ActivateIfNeeded();
            if (original is Component oc) return (T)(Object)map[oc];
            return (T)(Object)clone;
        }

        public static T FindAnyObjectByType<T>() where T : Object
        {
            T[] all = FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>
        /// sortMode is ignored in this stub, and results come in object creation order; Unity sorts
        /// by instance ID when InstanceID is asked for.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findInactive, FindObjectsSortMode sortMode) where T : Object
        {
            var result = new List<T>();
            foreach (GameObject go in World.objects.ToArray())
            {
                if (go.isDestroyed) continue;
                if (findInactive == FindObjectsInactive.Exclude && !go.activeInHierarchy) continue;
                if (go is T g) { result.Add(g); continue; }
                foreach (Component comp in go.components)
                    if (comp is T t && !comp.isDestroyed) result.Add(t);
            }
            return result.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool activeSelfValue = true;
        private Transform transformValue;

        public int layer { get; set; }
        public Transform transform => transformValue;
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy =>
            activeSelfValue && !isDestroyed && (transformValue.parent == null || transformValue.parent.gameObject.activeInHierarchy);

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.Exists(components, t => t == typeof(RectTransform) || NeedsRect(t));
            transformValue = rect ? new RectTransform() : new Transform();
            transformValue.gameObject = this;
            this.components.Add(transformValue);
            World.objects.Add(this);
            foreach (Type t in components)
                if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        private static bool NeedsRect(Type t)
        {
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.type == typeof(RectTransform)) return true;
            return false;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // In this stub both primitives get only a BoxCollider, the plane's with zero height.
            // Unity also adds a MeshFilter and a MeshRenderer and gives the plane a MeshCollider.
            var box = go.AddComponent<BoxCollider>();
            // A plane is a flat 10 x 10 surface in local X/Z; a cube is a unit box.
            if (type == PrimitiveType.Plane) box.size = new Vector3(10f, 0f, 10f);
            return go;
        }

        /// <summary>
        /// This stub matches the whole name only, while Unity's GameObject.Find also accepts a
        /// slash-separated path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in World.objects)
                if (!go.isDestroyed && go.activeInHierarchy && go.name == name) return go;
            return null;
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            bool now = activeInHierarchy;
            if (!was && now) ActivateTree();
            else if (was && !now) DeactivateTree();
        }

        internal void ActivateIfNeeded() { if (activeInHierarchy) ActivateTree(); }

        internal void ActivateTree()
        {
            foreach (Component c in components.ToArray()) c.BecameActive();
            foreach (Transform child in transformValue.children.ToArray())
                if (child.gameObject.activeSelfValue) child.gameObject.ActivateTree();
        }

        internal void DeactivateTree()
        {
            foreach (Component c in components.ToArray()) c.BecameInactive();
            foreach (Transform child in transformValue.children.ToArray())
                if (child.gameObject.activeSelfValue) child.gameObject.DeactivateTree();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (r.type == typeof(RectTransform)) { EnsureRectTransform(); continue; }
                if (r.type == typeof(Transform) || GetComponent(r.type) != null) continue;
                AddComponent(r.type);
            }
            if (type == typeof(RectTransform)) { EnsureRectTransform(); return transformValue; }
            var comp = (Component)Activator.CreateInstance(type, true);
            comp.gameObject = this;
            components.Add(comp);
            comp.Registered();
            if (activeInHierarchy) comp.BecameActive();
            return comp;
        }

        private void EnsureRectTransform()
        {
            if (transformValue is RectTransform) return;
            var rt = new RectTransform { gameObject = this };
            transformValue.CopyInto(rt);
            components[components.IndexOf(transformValue)] = rt;
            transformValue = rt;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.isDestroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components) if (!c.isDestroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            Collect(this, includeInactive, result);
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (go.isDestroyed || (!includeInactive && !go.activeInHierarchy)) return;
            foreach (Component c in go.components)
                if (!c.isDestroyed && c is T t) result.Add(t);
            foreach (Transform child in go.transformValue.children) Collect(child.gameObject, includeInactive, result);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transformValue; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        internal static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Component, Component> map)
        {
            var go = new GameObject(source.name) { layer = source.layer };
            go.activeSelfValue = false;
            if (source.transformValue is RectTransform) go.EnsureRectTransform();
            source.transformValue.CopyInto(go.transformValue);
            go.transformValue.SetParent(parent, false);
            foreach (Component c in source.components)
            {
                if (c is Transform) { map[c] = go.transformValue; continue; }
                Component copy = c.CloneFor(go);
                go.components.Add(copy);
                copy.Registered();
                map[c] = copy;
            }
            foreach (Transform child in source.transformValue.children) CloneTree(child.gameObject, go.transformValue, map);
            go.activeSelfValue = source.activeSelfValue;
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject gameObjectValue;
        internal bool awoken;

        public GameObject gameObject { get => gameObjectValue; internal set => gameObjectValue = value; }
        public Transform transform => gameObjectValue.transform;
        public override string name { get => gameObjectValue.name; set => gameObjectValue.name = value; }

        public T GetComponent<T>() => gameObjectValue.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObjectValue.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObjectValue.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObjectValue.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => gameObjectValue.GetComponentsInChildren(includeInactive, result);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObjectValue.GetComponentInParent<T>(includeInactive);

        internal virtual void Registered() { }
        internal virtual void Unregistered() { }
        internal virtual void BecameActive() { awoken = true; }
        internal virtual void BecameInactive() { }

        /// <summary>
        /// Every field is copied shallowly here, so a field that refers to another object in the
        /// cloned hierarchy still points at the original. Unity's Instantiate redirects such
        /// references to the matching clones.
        /// </summary>
        internal virtual Component CloneFor(GameObject go)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObjectValue = go;
            copy.awoken = false;
            return copy;
        }
    }

    public class Behaviour : Component
    {
        private bool enabledValue = true;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (isDestroyed || !gameObject.activeInHierarchy) return;
                if (value) Enabled(); else Disabled();
            }
        }

        public bool isActiveAndEnabled => enabledValue && !isDestroyed && gameObject.activeInHierarchy;

        internal override void BecameActive()
        {
            bool first = !awoken;
            awoken = true;
            if (first) Awoke();
            if (enabledValue && !isDestroyed) Enabled();
        }

        internal override void BecameInactive() { if (enabledValue) Disabled(); }
        internal virtual void Awoke() { }
        internal virtual void Enabled() { }
        internal virtual void Disabled() { }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal override void Registered() => World.behaviours.Add(this);
        internal override void Unregistered() => World.behaviours.Remove(this);
        internal override void Awoke() => Messages.Send(this, "Awake");
        internal override void Enabled() => Messages.Send(this, "OnEnable");
        internal override void Disabled() => Messages.Send(this, "OnDisable");

        internal override Component CloneFor(GameObject go)
        {
            var copy = (MonoBehaviour)base.CloneFor(go);
            copy.started = false;
            return copy;
        }

        /// <summary>Runs the routine to its first yield at once; see EngineHost for the resume points.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T instance = (T)Activator.CreateInstance(typeof(T), true);
            instance.name = typeof(T).Name;
            return instance;
        }
    }

    /// <summary>Finds Unity messages by name (public or not, on the type or a base) and calls them.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1) { found = m; break; }
                if (found != null) break;
            }
            cache[(type, name)] = found;
            return found;
        }

        internal static void Send(MonoBehaviour target, string name, object arg = null)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) return;
            try
            {
                object result = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (result is IEnumerator routine) target.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal static void SendToObject(GameObject go, string name, object arg)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour b && b.isActiveAndEnabled) Send(b, name, arg);
        }
    }

    public class Transform : Component
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 localPositionValue;
        private Quaternion localRotationValue = Quaternion.identity;
        private Vector3 localScaleValue = Vector3.one;

        public Transform parent => parentValue;
        public Transform GetChild(int index) => children[index];

        public virtual Vector3 localPosition { get => localPositionValue; set => localPositionValue = value; }
        public Quaternion localRotation { get => localRotationValue; set => localRotationValue = Quaternion.Normalize(value); }
        public Vector3 localScale { get => localScaleValue; set => localScaleValue = value; }

        public Vector3 position
        {
            get => parentValue == null ? localPosition : parentValue.TransformPoint(localPosition);
            set => localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue;
            set => localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }

        /// <summary>Component-wise product of the scales up the chain (rotated shear is ignored).</summary>
        public Vector3 lossyScale => parentValue == null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue);

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotationValue.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 inParent = localPosition + localRotationValue * Vector3.Scale(localScaleValue, p);
            return parentValue == null ? inParent : parentValue.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentValue == null ? p : parentValue.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotationValue) * (inParent - localPosition);
            return new Vector3(Div(v.x, localScaleValue.x), Div(v.y, localScaleValue.y), Div(v.z, localScaleValue.z));
        }

        private static float Div(float a, float b) => b != 0f ? a / b : 0f;

        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public void SetPositionAndRotation(Vector3 p, Quaternion q)
        {
            rotation = q;
            position = p;
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotation = localRotationValue * q;
            else rotation = q * rotation;
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parentValue) if (t == other) return true;
            return false;
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            if (newParent == parentValue) return;
            bool was = gameObject.activeInHierarchy;
            Vector3 p = position; Quaternion q = rotation; Vector3 s = lossyScale;
            parentValue?.children.Remove(this);
            parentValue = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
                rotation = q;
                position = p;
                localScale = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
            }
            bool now = gameObject.activeInHierarchy;
            if (!was && now) gameObject.ActivateTree();
            else if (was && !now) gameObject.DeactivateTree();
        }

        internal virtual void CopyInto(Transform target)
        {
            target.localRotationValue = localRotationValue;
            target.localScaleValue = localScaleValue;
            if (parentValue != null && target.gameObject == gameObject)
            {
                int i = parentValue.children.IndexOf(this);
                target.parentValue = parentValue;
                parentValue.children[i] = target;
            }
            if (target.gameObject == gameObject)
                foreach (Transform c in children) { c.parentValue = target; target.children.Add(c); }
            target.localPosition = localPosition;
        }
    }

    /// <summary>
    /// Rect layout: the local position is the parent's anchor reference point plus
    /// anchoredPosition. A RectTransform without a RectTransform parent lays out against the
    /// screen (0,0 bottom-left to width,height), as a screen-space canvas does, so world space
    /// is screen pixels.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        private float z;
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        private Rect ParentRect => parentValue is RectTransform p ? p.rect : new Rect(0f, 0f, Screen.width, Screen.height);

        private Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                float ax = Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), ay = Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y);
                return new Vector2(pr.x + ax * pr.width, pr.y + ay * pr.height);
            }
        }

        public override Vector3 localPosition
        {
            get { Vector2 a = AnchorReference; return new Vector3(a.x + anchoredPosition.x, a.y + anchoredPosition.y, z); }
            set { anchoredPosition = (Vector2)value - AnchorReference; z = value.z; }
        }

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 size = sizeDelta + new Vector2((anchorMax.x - anchorMin.x) * pr.width, (anchorMax.y - anchorMin.y) * pr.height);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += new Vector2(d.x * (1f - pivot.x), d.y * (1f - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + new Vector2(sizeDelta.x * (1f - pivot.x), sizeDelta.y * (1f - pivot.y));
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += new Vector2(d.x * pivot.x, d.y * pivot.y);
            }
        }

        internal override void CopyInto(Transform target)
        {
            base.CopyInto(target);
            if (target is RectTransform r)
            {
                r.anchorMin = anchorMin; r.anchorMax = anchorMax; r.anchoredPosition = anchoredPosition;
                r.sizeDelta = sizeDelta; r.pivot = pivot; r.z = z;
            }
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>Screen-space canvas: world space is screen pixels, so this is the inverse transform.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // This stub ignores the camera and always returns true. Unity uses the camera to cast
            // a ray for camera-space and world-space canvases and returns false when the ray
            // misses the rectangle's plane.
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return true;
        }
    }

    /// <summary>Everything alive in the stand-in's one static world.</summary>
    internal static class World
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<(Object obj, float time)> pendingDestroy = new List<(Object, float)>();

        internal static void ProcessDestroys(bool all)
        {
            var due = new List<Object>();
            for (int i = pendingDestroy.Count - 1; i >= 0; i--)
            {
                if (all || pendingDestroy[i].time < 0f || pendingDestroy[i].time <= Time.time)
                {
                    due.Add(pendingDestroy[i].obj);
                    pendingDestroy.RemoveAt(i);
                }
            }
            due.Reverse();
            foreach (Object o in due) DestroyNow(o);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.isDestroyed) return;
            // A Transform passed here is only marked destroyed and its GameObject stays. Unity
            // refuses to destroy a Transform component and logs an error instead.
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                bool active = go.activeInHierarchy;
                foreach (Component c in go.components.ToArray()) DestroyComponent(c, active);
                go.transform.parentValue?.children.Remove(go.transform);
                go.isDestroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                DestroyComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            else obj.isDestroyed = true;
        }

        private static void DestroyComponent(Component c, bool active)
        {
            if (c.isDestroyed) return;
            if (active) c.BecameInactive();
            if (c is MonoBehaviour b && c.awoken) Messages.Send(b, "OnDestroy");
            c.Unregistered();
            c.isDestroyed = true;
        }
    }
}
