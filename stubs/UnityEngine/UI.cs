// Stand-in for the Unity engine (no rendering): UnityEvent, the EventSystem, UI controls that hold their
// values, and TextMeshPro texts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Listeners added at run time are not copied by Instantiate, as in Unity.</summary>
    [Serializable]
    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (var listener in listeners.ToList()) listener();
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (var listener in listeners.ToList()) listener(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    /// <summary>No UI raycasting: the pointer is never over a UI object.</summary>
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public bool IsPointerOverGameObject() => false;

        private void OnEnable() => current = this;

        private void OnDisable()
        {
            if (current == this) current = null;
        }
    }

    public class StandaloneInputModule : UIBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [field: SerializeField] public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        [field: SerializeField] public Sprite sprite { get; set; }
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] private Image targetImage;

        [field: SerializeField] public bool interactable { get; set; } = true;

        /// <summary>The target image; the Image on the same object unless one was set.</summary>
        public Image image
        {
            get => targetImage ? targetImage : GetComponent<Image>();
            set => targetImage = value;
        }

        /// <summary>Interactable, and no CanvasGroup above it forbids interaction.</summary>
        public bool IsInteractable()
        {
            for (var t = transform; t; t = t.parent)
                if (t.gameObject.components.OfType<CanvasGroup>().Any(g => !g.destroyed && !g.interactable)) return false;
            return interactable;
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [field: SerializeField] public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool m_IsOn = true;

        [field: SerializeField] public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        /// <summary>Setting a new value invokes onValueChanged.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        [SerializeField] private float m_Value;

        [field: SerializeField] public float minValue { get; set; }
        [field: SerializeField] public float maxValue { get; set; } = 1f;

        public float value
        {
            get => Math.Max(minValue, Math.Min(maxValue, m_Value));
            set => m_Value = value;
        }
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft,
        BottomLeft,
        BottomRight
    }

    public abstract class TMP_Text : Graphic
    {
        // Text has no font here: its bounds assume characters half as wide as a line is high.
        private const float LineHeight = 36f;

        [field: SerializeField] public string text { get; set; } = "";
        [field: SerializeField] public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        /// <summary>Local bounds of the visible text (rich-text tags left out); empty text has zero size.</summary>
        public Bounds textBounds
        {
            get
            {
                var lines = Regex.Replace(text ?? "", "<[^>]*>", "").Split('\n');
                int longest = lines.Max(l => l.Length);
                return longest == 0
                    ? new Bounds()
                    : new Bounds(Vector3.zero, new Vector3(longest * LineHeight / 2, lines.Length * LineHeight, 0));
            }
        }

        public void SetText(string sourceText) => text = sourceText;

        /// <summary>TMP's format: {0} is the value, {0:N} the value with N decimals.</summary>
        public void SetText(string sourceText, float arg0) =>
            text = Regex.Replace(sourceText, @"\{0(?::(\d+))?\}", m =>
                arg0.ToString("F" + (m.Groups[1].Success ? m.Groups[1].Value : "0"), CultureInfo.InvariantCulture));

        public void ForceMeshUpdate()
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
    }
}
