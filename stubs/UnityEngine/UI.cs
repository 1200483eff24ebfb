// Stand-in for the Unity engine: UnityEvents, event-system click handling, uGUI widgets, Canvas and TextMeshPro text.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Listener list. Instantiate copies it, pointing listeners on the cloned hierarchy at the clone's objects.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> listeners = new List<Delegate>();

        /// <summary>
        /// Copies every listener, including ones added by AddListener, unlike Unity, where
        /// Instantiate keeps only the listeners set in the editor.
        /// </summary>
        internal UnityEventBase CloneRemapped(Func<object, object> mapTarget)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var d in listeners)
            {
                var target = d.Target == null ? null : mapTarget(d.Target);
                copy.listeners.Add(target != null && !ReferenceEquals(target, d.Target) && !d.Method.IsStatic
                    ? Delegate.CreateDelegate(d.GetType(), target, d.Method)
                    : d);
            }
            return copy;
        }
        protected void Add(Delegate d) { if (d != null) listeners.Add(d); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour { }
    public class EventSystem : UIBehaviour { }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }
}

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera;
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }
    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool m_IsOn;
        /// <summary>Setting a different value fires onValueChanged.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        float m_Value;
        float m_Min = 0f, m_Max = 1f;
        public float minValue { get => m_Min; set { m_Min = value; Set(m_Value); } }
        public float maxValue { get => m_Max; set { m_Max = value; Set(m_Value); } }
        /// <summary>Clamped to minValue..maxValue; a change fires onValueChanged.</summary>
        public float value { get => m_Value; set => Set(value); }
        void Set(float v)
        {
            float c = Mathf.Clamp(v, Math.Min(m_Min, m_Max), Math.Max(m_Min, m_Max));
            if (m_Value == c) return;
            m_Value = c;
            onValueChanged.Invoke(c);
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        public string text = "";
        public void SetText(string sourceText) => text = sourceText;
    }
    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }
}
