// Stand-in for Unity's rendering and audio components: Camera, SpriteRenderer, Sprite, SortingGroup, AudioSource.
// Nothing is drawn or played; the components keep their state for the host to print.
namespace UnityEngine
{
    public class Sprite : Object
    {
        Sprite() { }
    }

    public class AudioClip : Object
    {
        AudioClip() { }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    /// <summary>An orthographic camera looking along +z; its pixel size is the Screen's.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)pixelWidth / pixelHeight; } }

        /// <summary>The first active camera tagged "MainCamera", else the first active camera.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (GameObject go in Engine.objects)
                {
                    if (!go.activeInHierarchy) continue;
                    Camera c = go.GetComponent<Camera>();
                    if (c == null || !c.enabled) continue;
                    if (go.tag == "MainCamera") return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            return new Vector3(
                p.x + (position.x / pixelWidth - 0.5f) * 2f * orthographicSize * aspect,
                p.y + (position.y / pixelHeight - 0.5f) * 2f * orthographicSize,
                p.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            return new Vector3(
                ((position.x - p.x) / (2f * orthographicSize * aspect) + 0.5f) * pixelWidth,
                ((position.y - p.y) / (2f * orthographicSize) + 0.5f) * pixelHeight,
                position.z - p.z);
        }
    }

    /// <summary>Plays nothing: a looping Play counts as playing until Stop, a one-shot ends at once.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;

        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = loop; }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { isPlaying = false; }
    }
}

namespace UnityEngine.Rendering
{
    public class SortingGroup : Behaviour
    {
        public int sortingOrder;
    }
}
