// Stands in for Unity: time, camera, renderer, audio and debug drawing. Nothing is drawn and no
// sound is heard: they keep only the state that the game's scripts set and read.
namespace UnityEngine {
    public static class Time {
        /// <summary>
        /// Seconds since the game started; the host advances it each frame.
        /// </summary>
        public static float time;

        /// <summary>
        /// Seconds that the current frame lasts; set by the host.
        /// </summary>
        public static float deltaTime;
    }

    public static class Debug {
        public static void DrawRay(Vector3 start, Vector3 direction, Color color) {
        }
    }

    public class Camera : Behaviour {
        /// <summary>
        /// The Camera on the object tagged "MainCamera".
        /// </summary>
        public static Camera main { get { return GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>(); } }

        public static Camera mainCamera { get { return main; } }
    }

    public class Renderer : Component {
        public bool enabled = true;
    }

    public class AudioClip {
        public string name;
    }

    public class AudioSource : Behaviour {
        public AudioClip clip;
        public float volume = 1;
        public float pitch = 1;
        public bool loop;
        public bool isPlaying { get; private set; }

        public void Play() {
            isPlaying = clip != null;
        }

        public void Stop() {
            isPlaying = false;
        }
    }
}
