// Stand-in for the Unity engine's rendering, audio, animation and particles, plain. Textures hold
// pixels; what a camera renders into its render texture is drawn, when read, from the UI images
// on the layers it sees (colour and radial fill). AudioSource, Animator and ParticleSystem report
// what they are asked.
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }

        /// <summary>The colour the camera drawing into this texture puts at the pixel.</summary>
        internal Color Pixel(float x, float y)
        {
            var cam = Engine.AllObjects.SelectMany(g => g.GetComponents<Camera>()).FirstOrDefault(c => c.targetTexture == this);
            return cam == null ? Color.clear : cam.Draw(x / width, y / height);
        }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }

        /// <summary>Copies pixels from the active render texture.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    if (destX + x < width && destY + y < height)
                        pixels[(destY + y) * width + destX + x] = RenderTexture.active.Pixel(source.x + x + 0.5f, source.y + y + 0.5f);
        }

        public void Apply() { }
        public Color GetPixel(int x, int y) => pixels[y * width + x];
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
        public int cullingMask = -1;
        public float orthographicSize = 5f;
        public Color backgroundColor = Color.black;

        public static Camera main => Engine.AllObjects.Where(g => g.activeInHierarchy && g.CompareTag("MainCamera"))
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        float PixelsPerUnit => Screen.height / (2 * orthographicSize);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = transform.InverseTransformPoint(position);
            return new Vector3(Screen.width / 2f + local.x * PixelsPerUnit, Screen.height / 2f + local.y * PixelsPerUnit, local.z);
        }

        /// <summary>What the camera sees at (u, v) of its view: the last image drawn there.</summary>
        internal Color Draw(float u, float v)
        {
            float aspect = targetTexture.width / (float)targetTexture.height;
            var world = transform.TransformPoint(new Vector3((u - 0.5f) * 2 * orthographicSize * aspect, (v - 0.5f) * 2 * orthographicSize, 0));
            var color = backgroundColor;
            foreach (var image in Engine.AllObjects.Where(g => g.activeInHierarchy && (cullingMask & (1 << g.layer)) != 0)
                         .SelectMany(g => g.GetComponents<UI.Image>()).Where(i => i.enabled))
                if (image.Covers(world)) color = image.color;
            return color;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        bool playing;
        float startedAt;

        public bool isPlaying => playing && (loop || clip == null || Time.time < startedAt + clip.length / Mathf.Max(0.01f, pitch));

        public void Play()
        {
            playing = true; startedAt = Time.time;
            Engine.Report($"[audio] {name}: play {clip?.name ?? "nothing"} (volume {volume:F2}, pitch {pitch:F2}{(loop ? ", loop" : "")})");
        }

        public void Stop()
        {
            if (playing) Engine.Report($"[audio] {name}: stop {clip?.name}");
            playing = false;
        }

        public void PlayOneShot(AudioClip oneShot) =>
            Engine.Report($"[audio] {name}: one shot {oneShot?.name} (volume {volume:F2}, pitch {pitch:F2})");
    }

    public class Animator : Behaviour
    {
        public void SetTrigger(string name) => Engine.Report($"[animator] {this.name}: trigger {name}");
    }

    public class ParticleSystem : Component
    {
        public void Play() => Engine.Report($"[particles] {name}: play");
    }

    /// <summary>Fades a panel and its children as a whole.</summary>
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object { }
}
