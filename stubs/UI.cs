// Stand-in for uGUI (Image, Button, Toggle, Slider), TextMeshPro text and the EventSystems
// pointer interfaces. Nothing is drawn: the components keep the state the scripts set and read,
// and the host calls the pointer handlers as the event system would.
using System.Globalization;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Image : MonoBehaviour
    {
        private float fill = 1f;
        public Color color { get; set; } = Color.white;
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        public RectTransform rectTransform => (RectTransform)transform;
    }

    [RequireComponent(typeof(RectTransform))]
    public class Button : MonoBehaviour, IPointerClickHandler
    {
        public UnityEvent onClick { get; } = new UnityEvent();
        /// <summary>
        /// This stub invokes onClick on any click while the component is active and enabled. uGUI's
        /// Button also requires interactable to be true and ignores clicks from any pointer button
        /// other than the left one.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) { if (isActiveAndEnabled) onClick.Invoke(); }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Toggle : MonoBehaviour, IPointerClickHandler
    {
        private bool on;
        public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();

        public bool isOn
        {
            get => on;
            set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
        }

        public void SetIsOnWithoutNotify(bool value) => on = value;
        public void OnPointerClick(PointerEventData eventData) { if (isActiveAndEnabled) isOn = !isOn; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Slider : MonoBehaviour
    {
        private float current, min, max = 1f;
        private bool whole;
        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        /// <summary>
        /// Here a change of a bound or of wholeNumbers re-clamps the value without a notification.
        /// uGUI's Slider re-sets the value through its notifying path, so it fires onValueChanged
        /// when the value moves.
        /// </summary>
        public float minValue { get => min; set { min = value; current = Clamp(current); } }
        public float maxValue { get => max; set { max = value; current = Clamp(current); } }
        public bool wholeNumbers { get => whole; set { whole = value; current = Clamp(current); } }

        public float value
        {
            get => current;
            set { float v = Clamp(value); if (v == current) return; current = v; onValueChanged.Invoke(v); }
        }

        public void SetValueWithoutNotify(float input) => current = Clamp(input);

        private float Clamp(float v)
        {
            v = Mathf.Clamp(v, min, max);
            return whole ? Mathf.RoundToInt(v) : v;
        }
    }
}

namespace TMPro
{
    using UnityEngine;

    [RequireComponent(typeof(RectTransform))]
    public abstract class TMP_Text : MonoBehaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public void SetText(string sourceText) => text = sourceText;
        /// <summary>.NET composite formatting ("{0:000}" of 90 is "090").</summary>
        public void SetText(string format, float arg0) => text = string.Format(CultureInfo.InvariantCulture, format, arg0);
    }

    public class TextMeshProUGUI : TMP_Text { }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position { get; set; }
        public Camera pressEventCamera { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
}
