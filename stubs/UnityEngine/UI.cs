// Stand-in for the Unity engine (not the engine itself): UI widgets that hold their values and draw nothing.
using UnityEngine.Events;

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool blocksRaycasts = true;
        public bool interactable = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
    }

    public class Text : Graphic
    {
        public string text;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;

        public Image image => GetComponent<Image>();

        /// <summary>
        /// Interactable itself and under no canvas group that forbids it.
        /// </summary>
        public bool IsInteractable()
        {
            // Unity stops climbing at a CanvasGroup whose ignoreParentGroups is set. This stub has
            // no such flag, so it checks every ancestor up to the root.
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.gameObject.GetComponent<CanvasGroup>();
                if (group != null && !group.interactable)
                {
                    return false;
                }
            }

            return interactable;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private UnityAction listeners;

        public void AddListener(UnityAction call)
        {
            listeners += call;
        }

        public void Invoke()
        {
            listeners?.Invoke();
        }
    }

    public class UnityEvent<T0>
    {
        private UnityAction<T0> listeners;

        public void AddListener(UnityAction<T0> call)
        {
            listeners += call;
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            listeners -= call;
        }

        public void Invoke(T0 arg0)
        {
            listeners?.Invoke(arg0);
        }
    }
}

namespace UnityEngine.Analytics
{
    /// <summary>
    /// Stands in for Unity's analytics service: each event is printed, nothing is sent.
    /// </summary>
    public static class AnalyticsEvent
    {
        public static void LevelStart(string levelName)
        {
            Debug.Log("Analytics: level start " + levelName);
        }

        public static void LevelComplete(string levelName, System.Collections.Generic.IDictionary<string, object> eventData)
        {
            Debug.Log("Analytics: level complete " + levelName + string.Concat(System.Linq.Enumerable.Select(eventData, pair => " " + pair.Key + "=" + pair.Value)));
        }

        public static void LevelFail(string levelName)
        {
            Debug.Log("Analytics: level fail " + levelName);
        }
    }
}
