using UnityEngine;
using UnityEngine.UI;

namespace Scenes
{
    /// <summary>
    /// A prefab's persistent click listener: Instantiate copies fields but not runtime listeners,
    /// so each clone of a template hooks its own Button to the named method of its own component.
    /// </summary>
    public class ClickHook : MonoBehaviour
    {
        public Button Button;
        public MonoBehaviour Target;
        public string Method;

        private void Awake()
        {
            var method = Target.GetType().GetMethod(Method);
            Button.onClick.AddListener(() => method.Invoke(Target, null));
        }
    }
}
