// Stand-in for the Unity engine: time, input, screen, camera, application, logging and the phone (vibration).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Fixed 0.02 s frames.</summary>
    public static class Time
    {
        public static float time => (float)Engine.time;
        public static float deltaTime => Engine.Step;
        public static float fixedDeltaTime => Engine.Step;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>Input state the host sets; read back as Unity returns it.</summary>
    public static class Input
    {
        static Touch[] current = new Touch[0];
        static readonly bool[] held = new bool[3], heldBefore = new bool[3];
        static bool anyKeyHeld;

        public static Vector3 mousePosition { get; private set; }
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static Touch[] touches => (Touch[])current.Clone();
        public static int touchCount => current.Length;
        public static Touch GetTouch(int index) => current[index];
        /// <summary>A key or a mouse button is held.</summary>
        public static bool anyKey => anyKeyHeld || held.Any(h => h);
        public static bool GetMouseButton(int button) => held[button];
        public static bool GetMouseButtonDown(int button) => held[button] && !heldBefore[button];
        public static bool GetMouseButtonUp(int button) => !held[button] && heldBefore[button];

        /// <summary>Host: the current touches (kept until set again).</summary>
        public static void SetTouches(params Touch[] touches) => current = touches ?? new Touch[0];
        /// <summary>Host: mouse position and whether buttons 0 (left) and 1 (right) are held now.</summary>
        public static void SetMouse(Vector3 position, bool leftHeld, bool rightHeld)
        {
            mousePosition = position;
            held[0] = leftHeld; held[1] = rightHeld;
        }
        /// <summary>Host: whether any key is held.</summary>
        public static void SetAnyKey(bool value) => anyKeyHeld = value;

        internal static void EndFrame() => Array.Copy(held, heldBefore, held.Length);
        internal static void ResetState()
        {
            current = new Touch[0];
            Array.Clear(held, 0, 3); Array.Clear(heldBefore, 0, 3);
            anyKeyHeld = false; mousePosition = Vector3.zero; simulateMouseWithTouches = true;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static int sleepTimeout { get; set; }
        internal static void ResetState() { width = 1080; height = 1920; sleepTimeout = 0; }
    }

    /// <summary>Orthographic camera: screen pixels map to world units by 2*orthographicSize/Screen.height around its position.</summary>
    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public float farClipPlane = 1000f;
        public int cullingMask = -1;

        /// <summary>The first active, enabled camera whose GameObject is tagged "MainCamera".</summary>
        public static Camera main =>
            (Camera)Engine.FindAll(typeof(Camera)).FirstOrDefault(c => ((Camera)c).enabled && ((Camera)c).gameObject.CompareTag("MainCamera"));

        float UnitsPerPixel => 2f * orthographicSize / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            float k = UnitsPerPixel;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * k, c.y + (p.y - Screen.height / 2f) * k, p.z + c.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 c = transform.position;
            float k = UnitsPerPixel;
            return new Vector3((w.x - c.x) / k + Screen.width / 2f, (w.y - c.y) / k + Screen.height / 2f, w.z - c.z);
        }
        /// <summary>Translation by the camera position (MultiplyVector ignores it).</summary>
        public Matrix4x4 cameraToWorldMatrix => Matrix4x4.Translate(transform.position);
    }

    public static class Application
    {
        static string dataPath = System.IO.Path.GetTempPath();
        /// <summary>The save folder; the host sets it.</summary>
        public static string persistentDataPath { get => dataPath; set => dataPath = value; }
        public static bool isEditor => false;
        /// <summary>The stand-in plays a phone.</summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static string version => "1.0";
    }

    public enum RuntimePlatform { Android }

    /// <summary>Log lines go to stderr, one line each.</summary>
    public static class Debug
    {
        static void Write(string kind, object message) =>
            Console.Error.WriteLine($"[{kind}] {(message?.ToString() ?? "Null").Replace("\r", " ").Replace("\n", " ")}");
        public static void Log(object message) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogException(Exception exception)
        {
            string at = exception?.StackTrace?.Split('\n').FirstOrDefault()?.Trim() ?? "";
            Write("Exception", $"{exception?.GetType().Name}: {exception?.Message} {at}");
        }
    }

    /// <summary>The phone's own vibration call; the stand-in has no motor to run.</summary>
    public static class Handheld
    {
        public static void Vibrate() { }
    }

    /// <summary>
    /// Stands for the phone through Java: UnityPlayer.currentActivity.getSystemService("vibrator") gives the
    /// vibrator, whose vibrate(duration) calls are recorded in <see cref="vibrations"/>. Nothing else is faked.
    /// </summary>
    public class AndroidJavaObject
    {
        /// <summary>Durations passed to vibrator.vibrate, in call order.</summary>
        public static readonly List<long> vibrations = new List<long>();
        internal readonly string className;
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        public T GetStatic<T>(string fieldName)
        {
            if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" && typeof(T).IsAssignableFrom(typeof(AndroidJavaObject)))
                return (T)(object)new AndroidJavaObject("android.app.Activity");
            return default;
        }
        public T Call<T>(string methodName, params object[] args)
        {
            if (className == "android.app.Activity" && methodName == "getSystemService" && args.Length == 1 && (args[0] as string) == "vibrator"
                && typeof(T).IsAssignableFrom(typeof(AndroidJavaObject)))
                return (T)(object)new AndroidJavaObject("android.os.Vibrator");
            return default;
        }
        public void Call(string methodName, params object[] args)
        {
            if (className == "android.os.Vibrator" && methodName == "vibrate" && args.Length == 1 && args[0] is IConvertible)
                vibrations.Add(Convert.ToInt64(args[0]));
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    /// <summary>Stand-in for the outside analytics service: events are recorded in <see cref="sent"/> and printed to stdout.</summary>
    public static class AnalyticsEvent
    {
        /// <summary>Every event sent: its name and a copy of its data.</summary>
        public static readonly List<KeyValuePair<string, Dictionary<string, object>>> sent = new List<KeyValuePair<string, Dictionary<string, object>>>();

        public static AnalyticsResult Custom(string customEventName, IDictionary<string, object> eventData = null)
        {
            var data = eventData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventData);
            sent.Add(new KeyValuePair<string, Dictionary<string, object>>(customEventName, data));
            Console.Out.WriteLine("analytics: " + customEventName + (data.Count > 0 ? " " : "") + string.Join(", ", data.Select(kv => $"{kv.Key}={kv.Value}")));
            return AnalyticsResult.Ok;
        }
    }
}
