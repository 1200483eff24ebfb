// Stand-in for the Unity engine: placeholder art and sound assets, renderers, particles, animator, audio, video, 2D colliders and gizmos.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // ---------------------------------------------------------------- placeholder assets

    public class Sprite : Object
    {
        public Sprite() { }
        public Sprite(string name) { this.name = name; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Material() { }
        public Material(string name) { this.name = name; }
        public void SetFloat(string propertyName, float value) => floats[propertyName] = value;
        public float GetFloat(string propertyName) => floats.TryGetValue(propertyName, out var v) ? v : 0f;
    }

    public class AudioClip : Object
    {
        public float length;
        public AudioClip() { }
        public AudioClip(string name, float length = 1f) { this.name = name; this.length = length; }
    }

    // ---------------------------------------------------------------- renderers

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        Material[] _materials;
        /// <summary>Always holds at least one material.</summary>
        public Material[] materials
        {
            get { if (_materials == null || _materials.Length == 0) _materials = new[] { new Material("Default") }; return _materials; }
            set => _materials = value;
        }
    }

    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public SpriteMaskInteraction maskInteraction;
    }

    public class SpriteMask : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = { Vector3.zero, new Vector3(0, 0, 1) };
        public Gradient colorGradient = new Gradient();
        public int positionCount
        {
            get => positions.Length;
            set { var p = new Vector3[Math.Max(0, value)]; Array.Copy(positions, p, Math.Min(p.Length, positions.Length)); positions = p; }
        }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public void SetPositions(Vector3[] newPositions) { for (int i = 0; i < Math.Min(newPositions.Length, positions.Length); i++) positions[i] = newPositions[i]; }
        public int GetPositions(Vector3[] output) { int n = Math.Min(output.Length, positions.Length); Array.Copy(positions, output, n); return n; }
    }

    /// <summary>Draws nothing; keeps whether it plays and how many particles were emitted.</summary>
    public class ParticleSystem : Component
    {
        bool playing;
        public bool isPlaying => playing;
        public int emittedCount { get; private set; }
        /// <summary>
        /// Play only sets a flag here, so no particles appear, whereas Unity's Play starts the
        /// system emitting.
        /// </summary>
        public void Play() => playing = true;
        /// <summary>
        /// Emit only adds to a count and creates no particles, whereas Unity's Emit spawns that
        /// many particles at once.
        /// </summary>
        public void Emit(int count) => emittedCount += count;
    }

    // ---------------------------------------------------------------- audio

    /// <summary>Plays nothing; PlayOneShot keeps the last clip and volume scale.</summary>
    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public float pitch = 1f;
        public AudioClip clip;
        AudioClip _lastPlayedClip;
        public AudioClip lastPlayedClip => _lastPlayedClip;
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        /// <summary>
        /// Only the clip is recorded; volumeScale is ignored and nothing is heard, whereas Unity
        /// plays the clip once at volume times volumeScale.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { _lastPlayedClip = clip; }
    }

    // ---------------------------------------------------------------- animator

    public sealed class AnimationEvent
    {
        public string functionName;
        public float time;
        public AnimationEvent() { }
        public AnimationEvent(string functionName, float time) { this.functionName = functionName; this.time = time; }
    }

    public struct AnimatorStateInfo
    {
        public float length { get; internal set; }
    }

    /// <summary>
    /// Plays named clips the host gives it (AddClip): a clip runs once from 0 to its length and fires its events
    /// (methods called by name, no arguments, on the object's MonoBehaviours) as its time crosses them.
    /// </summary>
    public class Animator : Behaviour
    {
        sealed class Clip { public string name; public float length; public AnimationEvent[] events; }

        Dictionary<string, Clip> clips = new Dictionary<string, Clip>();
        /// <summary>The clip started when the object becomes active, the animator is enabled again, or on its first frame.</summary>
        public string defaultState;
        public float speed = 1f;
        Clip current;
        double clipTime;
        bool playing, firstStep, pendingDefault = true;
        int playToken;

        /// <summary>Host: the clip of a state (its length in seconds and its events).</summary>
        public void AddClip(string state, float length, params AnimationEvent[] events)
            => clips[state] = new Clip { name = state, length = length, events = (events ?? new AnimationEvent[0]).OrderBy(e => e.time).ToArray() };

        /// <summary>Starts that state's clip from time 0; unknown names are ignored.</summary>
        public void Play(string stateName)
        {
            if (stateName == null || !clips.TryGetValue(stateName, out var c)) return;
            current = c;
            clipTime = 0;
            playing = true; firstStep = true; pendingDefault = false;
            playToken++;
        }
        /// <summary>A trigger starts the clip of that name.</summary>
        public void SetTrigger(string name) => Play(name);
        /// <summary>Leaves playback mode (a recorder feature); nothing to do here.</summary>
        public void StopPlayback() { }

        /// <summary>Length of the current clip (the default one if it is about to start); 0 if none.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // layerIndex is ignored in this stub, whereas Unity reads the state of the given
            // layer.
            var c = current;
            if (pendingDefault && defaultState != null) clips.TryGetValue(defaultState, out c);
            return new AnimatorStateInfo { length = c?.length ?? 0f };
        }

        internal void ResetToDefault() { pendingDefault = true; playing = false; }
        internal override void EnabledChanged() { if (enabled) ResetToDefault(); }

        internal void Advance(float dt)
        {
            if (pendingDefault)
            {
                pendingDefault = false;
                if (defaultState != null) Play(defaultState);
            }
            if (!playing || current == null) return;
            double prev = clipTime;
            clipTime += dt * speed;
            bool first = firstStep;
            firstStep = false;
            int token = playToken;
            var clip = current;
            double end = Math.Min(clipTime, clip.length) + 1e-5;
            foreach (var e in clip.events)
            {
                bool crossed = (first ? e.time >= prev - 1e-5 : e.time > prev + 1e-5) && e.time <= end;
                if (!crossed) continue;
                FireEvent(e.functionName);
                if (token != playToken || destroyed || !gameObject.activeInHierarchy || !enabled) return;
            }
            if (clipTime >= clip.length - 1e-5) { clipTime = clip.length; playing = false; }
        }

        void FireEvent(string fn)
        {
            bool any = false;
            foreach (var c in gameObject.comps.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && Engine.HasMessage(mb, fn)) { any = true; Engine.Send(mb, fn); }
            if (!any) Debug.LogError($"'{name}' AnimationEvent '{fn}' has no receiver! Are you missing a component?");
        }
    }

    // ---------------------------------------------------------------- 2D colliders

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        internal virtual Vector2 HalfSize(Vector3 scale) => Vector2.zero;
        /// <summary>Axis-aligned box from the transform position, offset and size times lossy scale.</summary>
        internal (Vector2 min, Vector2 max) Bounds()
        {
            Vector3 s = transform.lossyScale;
            Vector3 p = transform.position;
            Vector2 c = new Vector2(p.x + offset.x * s.x, p.y + offset.y * s.y);
            Vector2 h = HalfSize(s);
            return (c - h, c + h);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2 HalfSize(Vector3 s) => new Vector2(Math.Abs(size.x * s.x) / 2, Math.Abs(size.y * s.y) / 2);
    }

    /// <summary>Overlaps as its bounding box.</summary>
    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override Vector2 HalfSize(Vector3 s) { float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); return new Vector2(r, r); }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// DrawLine and DrawWireSphere draw nothing here, whereas Unity draws them in the Scene
        /// view while gizmos are drawn.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}

namespace UnityEngine.Video
{
    public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    public class VideoClip : Object
    {
        /// <summary>Length in seconds (set by the host).</summary>
        public double length;
        public VideoClip() { }
        public VideoClip(string name, double length) { this.name = name; this.length = length; }
    }

    /// <summary>Shows nothing. Prepare() is done on the next frame; Play() raises loopPointReached once the clip's length has passed.</summary>
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;

        public VideoClip clip;
        public bool playOnAwake = true;
        public bool waitForFirstFrame = true;
        public VideoAspectRatio aspectRatio = VideoAspectRatio.FitHorizontally;
        public VideoRenderMode renderMode;
        public Camera targetCamera;

        bool preparing, prepared, playing;
        long prepareFrame;
        double elapsed;
        public bool isPrepared => prepared;
        public bool isPlaying => playing;

        public void Prepare()
        {
            if (prepared || preparing) return;
            preparing = true;
            prepareFrame = Engine.frameCount;
        }
        public void Play()
        {
            // Play counts the player as prepared at once here, whereas Unity first prepares an
            // unprepared clip and starts playback once that is done.
            prepared = true; preparing = false;
            if (playing) return;
            playing = true;
            elapsed = 0;
        }

        internal override void EnabledChanged() { if (!enabled) playing = false; }

        internal void Tick()
        {
            if (!enabled) { playing = false; return; }
            if (preparing && Engine.frameCount > prepareFrame) { preparing = false; prepared = true; }
            if (!playing) return;
            elapsed += Engine.Step;
            if (elapsed + 1e-6 >= (clip != null ? clip.length : 0))
            {
                playing = false;
                try { loopPointReached?.Invoke(this); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
