// Stand-in for the Unity engine's scene objects: game objects, components, transforms, scripts,
// the camera and box-collider physics.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public static T FindObjectOfType<T>() where T : Object => Engine.Current.All<T>().FirstOrDefault();

        // Copies the object with its components and children under parent, keeping local positions.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = original.Copy();
            copy.transform.SetParent(parent);
            if (parent.gameObject.activeInHierarchy)
                Engine.Current.Wake(copy);
            return copy;
        }
    }

    public class Material : Object { }

    public class GameObject : Object
    {
        public string name;
        public string tag = "Untagged";
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes in this stub; Unity also calls OnEnable or OnDisable on the
        /// scripts whose activity in the hierarchy changes.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            // No Awake or OnEnable runs in this stub; Unity calls them at once on an active
            // object.
            var c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        // This object first, then its children depth first, active or not.
        public T GetComponentInChildren<T>() where T : class =>
            GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);

        // This object and its descendants that are active in the hierarchy, depth first.
        internal IEnumerable<GameObject> Active()
        {
            if (!active) yield break;
            yield return this;
            foreach (var child in transform.children)
                foreach (var o in child.gameObject.Active())
                    yield return o;
        }

        internal GameObject Copy()
        {
            // The copy keeps the original's name; Unity's Instantiate appends "(Clone)".
            var copy = new GameObject(name) { tag = tag, active = active };
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            foreach (var c in components.Where(c => !(c is Transform)))
                copy.components.Add(c.CopyTo(copy));
            foreach (var child in transform.children)
                child.gameObject.Copy().transform.SetParent(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public bool CompareTag(string tag) => gameObject.tag == tag;

        internal Component CopyTo(GameObject owner)
        {
            // The clone is shallow and keeps the started flag, so references into the copied
            // hierarchy still point at the originals and a copy of a started script gets no Start;
            // Unity remaps such references and starts each clone.
            var c = (Component)MemberwiseClone();
            c.gameObject = owner;
            return c;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }

        // Keeps the local position and rotation.
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
        }

        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
    }

    // A perspective camera looking along its local +z, with +y up on the screen.
    public class Camera : Component
    {
        public float fieldOfView = 60;
        public int pixelWidth = 1280, pixelHeight = 720;

        public static Camera main => Engine.Current.All<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        float Focal => pixelHeight / 2f / MathF.Tan(fieldOfView * MathF.PI / 360);

        public Ray ScreenPointToRay(Vector3 pos) =>
            new Ray(transform.position, transform.rotation * new Vector3(pos.x - pixelWidth / 2f, pos.y - pixelHeight / 2f, Focal));

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3(pixelWidth / 2f + v.x / v.z * Focal, pixelHeight / 2f + v.y / v.z * Focal, v.z);
        }
    }

    public class BoxCollider : Component
    {
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public static class Physics
    {
        // The nearest box collider in front of the ray's origin, tested in the box's own frame.
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = default;
            float best = float.MaxValue;
            foreach (var box in Engine.Current.All<BoxCollider>())
            {
                Quaternion inverse = Quaternion.Inverse(box.transform.rotation);
                Vector3 o = inverse * (ray.origin - box.transform.position);
                Vector3 d = inverse * ray.direction;
                // near starts at 0, so a ray that starts inside a box hits it; Unity's Raycast
                // ignores colliders that contain the ray's origin.
                float near = 0, far = float.MaxValue;
                float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, half = { box.size.x / 2, box.size.y / 2, box.size.z / 2 };
                for (int i = 0; i < 3; i++)
                {
                    if (ds[i] == 0)
                    {
                        if (Math.Abs(os[i]) > half[i]) far = -1;
                        continue;
                    }
                    float t1 = (-half[i] - os[i]) / ds[i], t2 = (half[i] - os[i]) / ds[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far && near < best)
                {
                    best = near;
                    hit = new RaycastHit { transform = box.transform, point = ray.origin + ray.direction * near };
                }
            }
            return hit.transform != null;
        }
    }
}
