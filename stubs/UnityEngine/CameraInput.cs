// Stand-in for the Unity engine (no rendering): the orthographic camera on a fixed virtual screen,
// and input state that the host sets for each frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private static readonly List<Camera> cameras = new List<Camera>();

        public Camera() => cameras.Add(this);

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                cameras.RemoveAll(c => c.destroyed);
                return cameras.FirstOrDefault(c => c.live && c.gameObject.tag == "MainCamera");
            }
        }

        [field: SerializeField] public bool orthographic { get; set; } = true;
        [field: SerializeField] public float orthographicSize { get; set; } = 5f;
        [field: SerializeField] public float nearClipPlane { get; set; } = 0.3f;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        /// <summary>
        /// Projection is always orthographic and ignores the orthographic flag, unlike Unity, where
        /// a perspective camera's rays spread out from its position by its field of view;
        /// WorldToScreenPoint below is orthographic-only in the same way.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            var t = transform;
            var offset = new Vector3((pos.x / pixelWidth * 2 - 1) * orthographicSize * aspect,
                (pos.y / pixelHeight * 2 - 1) * orthographicSize, nearClipPlane);
            return new Ray(t.position + t.rotation * offset, t.rotation * Vector3.forward);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((local.x / (orthographicSize * aspect) + 1) / 2 * pixelWidth,
                (local.y / orthographicSize + 1) / 2 * pixelHeight, local.z);
        }
    }

    /// <summary>A fixed virtual screen of 1920x1080 pixels.</summary>
    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public static partial class Input
    {
        private static readonly HashSet<int> buttonsDown = new HashSet<int>(), buttonsUp = new HashSet<int>();
        private static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; private set; }

        public static bool GetMouseButtonDown(int button) => buttonsDown.Contains(button);
        public static bool GetMouseButtonUp(int button) => buttonsUp.Contains(button);
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        /// <summary>What the host set for this frame; else Horizontal and Vertical follow the held keys, as by the engine's default input settings.</summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var value) ? value
            : axisName == "Horizontal" ? KeyAxis(KeyCode.A, KeyCode.LeftArrow, KeyCode.D, KeyCode.RightArrow)
            : axisName == "Vertical" ? KeyAxis(KeyCode.S, KeyCode.DownArrow, KeyCode.W, KeyCode.UpArrow) : 0f;

        /// <summary>
        /// Keyboard axes jump straight to -1, 0 or 1 in the frame a key changes, unlike Unity's
        /// GetAxis, which ramps them by the input settings' sensitivity and gravity; holding A and
        /// D together gives 0.
        /// </summary>
        private static float KeyAxis(KeyCode negative, KeyCode altNegative, KeyCode positive, KeyCode altPositive) =>
            (keys.Contains(positive) || keys.Contains(altPositive) ? 1f : 0f) - (keys.Contains(negative) || keys.Contains(altNegative) ? 1f : 0f);

        // Host side: one-frame edges and axes are cleared at the end of Engine.Frame().
        public static void SetMousePosition(Vector3 screenPosition) => mousePosition = screenPosition;

        public static void PressMouseButton(int button) => buttonsDown.Add(button);

        public static void ReleaseMouseButton(int button) => buttonsUp.Add(button);

        public static void PressKey(KeyCode key)
        {
            keys.Add(key);
            keysDown.Add(key);
        }

        public static void ReleaseKey(KeyCode key) => keys.Remove(key);

        public static void SetAxis(string name, float value) => axes[name] = value;

        internal static void EndFrame()
        {
            buttonsDown.Clear();
            buttonsUp.Clear();
            keysDown.Clear();
            axes.Clear();
        }
    }

    public enum KeyCode
    {
        Escape = 27,
        Space = 32,
        A = 97,
        D = 100,
        S = 115,
        W = 119,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        LeftControl = 306
    }
}
