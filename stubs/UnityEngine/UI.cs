// Stand-in for the Unity engine: the UI components and events that the scripts call, holding their
// values only (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = new Color(1, 1, 1, 1);
        public float fillAmount = 1;
    }

    public class Text : MonoBehaviour
    {
        public string text = string.Empty;
        public TextAnchor alignment;
    }

    public class InputField : MonoBehaviour
    {
        public string text = string.Empty;
    }

    public class ScrollRect : MonoBehaviour
    {
        public Vector2 normalizedPosition = new Vector2(0, 1);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);

        public void Invoke() => calls.ForEach(call => call());
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Has no behaviour in this stub; Unity's EventSystem sends pointer and keyboard input to UI
    /// objects.
    /// </summary>
    public class EventSystem : MonoBehaviour
    {
    }
}
