// Stand-in for the Unity engine (UnityEngine): an orthographic Camera, box colliders and Physics.Raycast.
// Not Unity's code: written from the callers and Unity's public API documentation.
using System;
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public float aspect => (float)Screen.width / Screen.height;

        // Viewport (0..1, 0..1, distance along the view) to the world.
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Transform t = transform;
            return t.position + t.right * ((v.x * 2f - 1f) * orthographicSize * aspect)
                + t.up * ((v.y * 2f - 1f) * orthographicSize) + t.forward * v.z;
        }

        /// <summary>
        /// Pixels are spread over the whole screen here, while Unity maps them through the camera's
        /// pixelRect.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z));

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Transform t = transform;
            Vector3 d = w - t.position;
            float vx = (Vector3.Dot(d, t.right) / (orthographicSize * aspect) + 1f) / 2f;
            float vy = (Vector3.Dot(d, t.up) / orthographicSize + 1f) / 2f;
            return new Vector3(vx * Screen.width, vy * Screen.height, Vector3.Dot(d, t.forward));
        }

        /// <summary>
        /// The ray starts on the camera's own plane here, while Unity starts it on the near clip
        /// plane.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, 0f)), transform.forward);
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float best = float.MaxValue;
            foreach (GameObject g in Player.sceneObjects)
            {
                if (g.destroyed || (layerMask & (1 << g.layer)) == 0 || !g.activeInHierarchy)
                {
                    continue;
                }
                // Only BoxColliders are tested in this stub, while Unity's Raycast also hits
                // sphere, capsule and mesh colliders.
                foreach (BoxCollider box in g.components.OfType<BoxCollider>())
                {
                    if (!box.enabled)
                    {
                        continue;
                    }
                    Bounds b = Renderer.Box(box.transform, box.center, box.size);
                    if (Hit(ray, b, out float d) && d <= maxDistance && d < best)
                    {
                        best = d;
                        hitInfo = new RaycastHit { collider = box, point = ray.origin + ray.direction * d };
                    }
                }
            }
            return best != float.MaxValue;
        }

        // Slab test; a ray starting inside a box does not hit it (as in Unity).
        static bool Hit(Ray ray, Bounds b, out float distance)
        {
            float near = float.MinValue, far = float.MaxValue;
            Vector3 min = b.min, max = b.max;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = axis == 0 ? ray.origin.x : axis == 1 ? ray.origin.y : ray.origin.z;
                float d = axis == 0 ? ray.direction.x : axis == 1 ? ray.direction.y : ray.direction.z;
                float lo = axis == 0 ? min.x : axis == 1 ? min.y : min.z;
                float hi = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < lo || o > hi)
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = near;
            return near <= far && near >= 0f;
        }
    }
}
