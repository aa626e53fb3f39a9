// Stand-in for the Unity engine (not the real engine): UI components, UnityEvent, pointer events, CanvasGroup.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void Invoke() { foreach (var call in calls.ToArray()) call(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void Invoke(T0 arg0) { foreach (var call in calls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
    }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
}

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite, pressedSprite, disabledSprite;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public SpriteState spriteState;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public enum ToggleTransition { None }
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleTransition toggleTransition;
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool m_IsOn;
        public bool isOn
        {
            get { return m_IsOn; }
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }
    }

    // Stand-in for the event system's drag: a moving touch drags the content. verticalNormalizedPosition is 1
    // at the top and 0 at the bottom, so (content height - view height) pixels cross the whole list.
    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public float verticalNormalizedPosition = 1;
        public Vector2 velocity;

        void Update()
        {
            var range = content == null ? 0 : content.sizeDelta.y - ((RectTransform)transform).sizeDelta.y;
            var dragged = false;
            // Only moving touches drag the list, so a mouse drag does nothing, unlike Unity, whose
            // event system delivers mouse drags too.
            foreach (var t in Input.touches)
            {
                if (t.phase != TouchPhase.Moved || range <= 0) continue;
                verticalNormalizedPosition = Mathf.Clamp01(verticalNormalizedPosition - t.deltaPosition.y / range);
                velocity = t.deltaPosition / Mathf.Max(t.deltaTime, 1 / 60f);
                dragged = true;
            }
            // The velocity only shrinks by a tenth each frame and never moves the list, unlike
            // Unity's ScrollRect, whose inertia keeps scrolling after release.
            if (!dragged) velocity *= 0.9f;
        }
    }

    public class CanvasScaler : MonoBehaviour
    {
        public float scaleFactor = 1;
    }
}
