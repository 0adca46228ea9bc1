// Stand-in for the Unity engine (UnityEngine): renderers, TextMesh, materials, sprites, audio, particles,
// Animator. Nothing is drawn or heard: each keeps its state. Not Unity's code: written from the callers and
// Unity's public API documentation.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public Vector2 mainTextureOffset { get; set; }

        public Material()
        {
        }

        public Material(Material source)
        {
            objectName = source.objectName;
            color = source.color;
            mainTextureOffset = source.mainTextureOffset;
        }
    }

    public sealed class Sprite : Object
    {
        internal Sprite(string name)
        {
            objectName = name;
        }
    }

    public class Renderer : Component
    {
        Material ownMaterial;

        public bool enabled { get; set; } = true;

        /// <summary>
        /// Unlike Unity, which copies the renderer's shared material on first access, this stub
        /// makes a fresh white Material that copies nothing.
        /// </summary>
        public Material material => ownMaterial ??= new Material { objectName = name + " (Instance)" };

        public virtual Bounds bounds => Box(transform, Vector3.zero, Vector3.one);

        // Axis-aligned world box around a local box (centre, size) of a transform, rotation included.
        internal static Bounds Box(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 s = t.lossyScale;
            Vector3 e = new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)) * 0.5f;
            Quaternion q = t.rotation;
            Vector3 ax = q * Vector3.right, ay = q * Vector3.up, az = q * Vector3.forward;
            Vector3 ext = new Vector3(
                Math.Abs(ax.x) * e.x + Math.Abs(ay.x) * e.y + Math.Abs(az.x) * e.z,
                Math.Abs(ax.y) * e.x + Math.Abs(ay.y) * e.y + Math.Abs(az.y) * e.z,
                Math.Abs(ax.z) * e.x + Math.Abs(ay.z) * e.y + Math.Abs(az.z) * e.z);
            return new Bounds(t.TransformPoint(center), ext * 2f);
        }
    }

    public class MeshRenderer : Renderer
    {
        // A TextMesh's box grows with its text: 0.1 a character wide, 0.2 a line high, anchored upper-left.
        public override Bounds bounds
        {
            get
            {
                TextMesh text = GetComponent<TextMesh>();
                if (text == null)
                {
                    return base.bounds;
                }
                string[] lines = (text.text ?? "").Split('\n');
                float w = lines.Max(l => l.Length) * 0.1f * Math.Abs(transform.lossyScale.x);
                float h = (text.text ?? "") == "" ? 0f : lines.Length * 0.2f * Math.Abs(transform.lossyScale.y);
                Vector3 p = transform.position;
                return new Bounds(new Vector3(p.x + w / 2f, p.y - h / 2f, p.z), new Vector3(w, h, 0f));
            }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public override Bounds bounds => Box(transform, Vector3.zero, new Vector3(1f, 1f, 0f));
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    public sealed class AudioClip : Object
    {
        public float length { get; }

        internal AudioClip(string name, float length)
        {
            objectName = name;
            this.length = length;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        float playTime;

        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public AudioClip clip { get; set; }

        public float time
        {
            get => playTime;
            set => playTime = Mathf.Clamp(value, 0f, clip == null ? 0f : clip.length);
        }

        /// <summary>
        /// Play and Stop here only set time to zero and nothing is heard, whereas Unity's Play
        /// starts the clip.
        /// </summary>
        public void Play()
        {
            playTime = 0f;
        }

        public void Stop()
        {
            playTime = 0f;
        }

        /// <summary>
        /// Empty in this stub: the clip and volumeScale are ignored and nothing is heard, unlike
        /// Unity.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
        }
    }

    public sealed class ParticleSystem : Component
    {
        /// <summary>
        /// Empty body: no particles are emitted, unlike Unity's ParticleSystem.Play.
        /// </summary>
        public void Play()
        {
        }
    }

    public sealed class Animator : Behaviour
    {
    }
}
