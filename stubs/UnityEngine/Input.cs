// Stand-in for the Unity engine's Input (mouse buttons and axes, touches) and the phone's location
// service behind Input.location. The host sets what the input holds; axes last one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Touch
    {
        public Vector2 position;
    }

    public static class Input
    {
        static readonly bool[] buttons = new bool[3];
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] touches = new Touch[0];
        public static LocationService location { get; private set; } = new LocationService();

        public static bool GetMouseButton(int button) => buttons[button];
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];

        /// <summary>Host side: holds a mouse button down or lets it go.</summary>
        public static void SetMouseButton(int button, bool down) => buttons[button] = down;
        /// <summary>Host side: an axis value for the next frame.</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        /// <summary>Host side: the fingers on the screen.</summary>
        public static void SetTouches(params Vector2[] positions)
        {
            touches = new Touch[positions.Length];
            for (int i = 0; i < positions.Length; i++) touches[i].position = positions[i];
        }

        internal static void EndFrame() => axes.Clear();
        internal static void Reset()
        {
            axes.Clear(); touches = new Touch[0];
            for (int i = 0; i < buttons.Length; i++) buttons[i] = false;
            location = new LocationService();
        }
    }

    public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

    public struct LocationInfo
    {
        public float latitude, longitude, altitude, horizontalAccuracy, verticalAccuracy;
    }

    /// <summary>The phone's location service: the user may have it off; once started it initializes
    /// for a few seconds, then runs or fails, or never leaves initializing, as the host sets.</summary>
    public class LocationService
    {
        public enum Outcome { Running, Failed, Never }

        /// <summary>Host side.</summary>
        public bool enabledByUser = true;
        public Outcome outcome = Outcome.Running;
        public float startupSeconds = 2f;

        float startedAt = -1;
        LocationInfo reading;

        public bool isEnabledByUser => enabledByUser;
        public LocationInfo lastData => status == LocationServiceStatus.Running ? reading : default;

        public LocationServiceStatus status
        {
            get
            {
                if (startedAt < 0) return LocationServiceStatus.Stopped;
                if (outcome == Outcome.Never || Time.time < startedAt + startupSeconds) return LocationServiceStatus.Initializing;
                return outcome == Outcome.Running ? LocationServiceStatus.Running : LocationServiceStatus.Failed;
            }
        }

        public void Start(float desiredAccuracyInMeters = 10f, float updateDistanceInMeters = 10f)
        {
            if (enabledByUser && startedAt < 0) startedAt = Time.time;
        }

        public void Stop() { startedAt = -1; }

        /// <summary>Host side: the device's position.</summary>
        public void SetReading(float latitude, float longitude, float altitude)
        {
            reading = new LocationInfo { latitude = latitude, longitude = longitude, altitude = altitude, horizontalAccuracy = 5, verticalAccuracy = 8 };
        }
    }
}
