// Stand-in for the Unity engine (no rendering): renderers, meshes, materials and sprites only hold
// their data; Animator plays the states its scene gives it; canvas parts hold their settings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private Material sharedMaterial;
        private bool ownMaterial;

        public bool enabled
        {
            get => enabledState;
            set => enabledState = value;
        }

        /// <summary>This renderer's own material (copied from the shared one on first use, as in Unity).</summary>
        public Material material
        {
            get
            {
                if (!ownMaterial) sharedMaterial = sharedMaterial ? new Material(sharedMaterial) : new Material();
                ownMaterial = true;
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                ownMaterial = true;
            }
        }

        /// <summary>World-space bounds; an empty box at the object's position when there is nothing to draw.</summary>
        public Bounds bounds => LocalBounds is Bounds local ? Box.Of(transform, local).Bounds : new Bounds(transform.position, Vector3.zero);

        internal virtual Bounds? LocalBounds => null;
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds? LocalBounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh) return mesh.bounds;
                var text = GetComponent<TMPro.TMP_Text>();
                return text ? text.textBounds : null;
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        [field: SerializeField] public Sprite sprite { get; set; }
        [field: SerializeField] public Color color { get; set; } = Color.white;
        [field: SerializeField] public bool flipX { get; set; }
        [field: SerializeField] public Vector2 size { get; set; } = new Vector2(1, 1);

        internal override Bounds? LocalBounds => sprite ? new Bounds(Vector3.zero, new Vector3(size.x, size.y, 0)) : null;
    }

    public class MeshFilter : Component
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get => sharedMesh;
            set => sharedMesh = value;
        }
    }

    public class Material : Object
    {
        internal Material()
        {
        }

        public Material(Material source) => color = source.color;

        public Color color { get; set; } = Color.white;
    }

    public class Mesh : Object
    {
        private Vector3[] vertexArray = Array.Empty<Vector3>();
        private int[] triangleArray = Array.Empty<int>();
        private Color[] colorArray = Array.Empty<Color>();

        public Vector3[] vertices
        {
            get => (Vector3[])vertexArray.Clone();
            set
            {
                vertexArray = (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public int[] triangles
        {
            get => (int[])triangleArray.Clone();
            set => triangleArray = (int[])value.Clone();
        }

        public Color[] colors
        {
            get => (Color[])colorArray.Clone();
            set => colorArray = (Color[])value.Clone();
        }

        public Bounds bounds { get; set; }

        public void Clear()
        {
            vertexArray = Array.Empty<Vector3>();
            triangleArray = Array.Empty<int>();
            colorArray = Array.Empty<Color>();
            RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (vertexArray.Length == 0)
            {
                bounds = default;
                return;
            }
            var b = new Bounds(vertexArray[0], Vector3.zero);
            foreach (var v in vertexArray.Skip(1)) b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateNormals()
        {
        }
    }

    public sealed class Sprite : Object
    {
        internal Sprite(string name) => this.name = name;
    }

    public class Animator : Behaviour
    {
        internal string state;
        private readonly Dictionary<string, (float length, Action clip, string endEvent)> states = new Dictionary<string, (float, Action, string)>();
        private string endEvent;
        private float endTime;

        /// <summary>A controller's state: its clip's length, what the clip sets, and the method an event at its end calls (or null).</summary>
        public void AddState(string stateName, float length, Action clip, string endEvent) => states[stateName] = (length, clip, endEvent);

        /// <summary>Starts the state, as Unity does, unless it is already the current one; its clip applies at once.</summary>
        public void Play(string stateName)
        {
            if (stateName == state) return;
            state = stateName;
            endEvent = null;
            if (!states.TryGetValue(stateName, out var found)) return;
            found.clip();
            (endEvent, endTime) = (found.endEvent, Time.time + found.length);
        }

        // The animation event at the clip's end calls the method on every script of this object.
        private void Update()
        {
            if (endEvent == null || Time.time < endTime) return;
            var methodName = endEvent;
            endEvent = null;
            foreach (var script in gameObject.GetComponents<MonoBehaviour>())
                Engine.Call(script, script.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null));
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [field: SerializeField] public float alpha { get; set; } = 1f;
        [field: SerializeField] public bool interactable { get; set; } = true;
        [field: SerializeField] public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class Canvas : Behaviour
    {
    }
}
