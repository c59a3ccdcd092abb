// Stand-in for Unity's UI package (UnityEngine.UI) and events (UnityEngine.Events): graphics with
// a colour, Image with its radial fill, Text, Selectable, Button (onClick fires only while it can
// be pressed), Dropdown (setting a new value fires onValueChanged), Mask; UnityEvent and
// UnityEvent<T>, whose listeners on a copied object follow the copy, as persistent ones do.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<Delegate> calls = new List<Delegate>();
        public void RemoveAllListeners() => calls.Clear();

        internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            // Every listener is carried to the copy here, including ones added with AddListener;
            // Unity's Instantiate copies only the persistent listeners set in the inspector, so
            // runtime listeners stay on the original.
            foreach (var d in calls)
                copy.calls.Add(d.Target is Object o && map.TryGetValue(o, out var target) ? Delegate.CreateDelegate(d.GetType(), target, d.Method) : d);
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        public Type type;
        public FillMethod fillMethod = FillMethod.Radial360;
        /// <summary>For Radial360: 0 bottom, 1 right, 2 top, 3 left.</summary>
        public int fillOrigin;
        public bool fillClockwise = true;
        public float fillAmount = 1f;

        /// <summary>Whether the image draws the world point: inside its rect and, when filled
        /// radially, inside the filled share of the turn.</summary>
        internal bool Covers(Vector3 world)
        {
            var local = transform.InverseTransformPoint(world);
            var r = rectTransform.rect;
            if (!r.Contains(local)) return false;
            if (type != Type.Filled) return true;
            var d = (Vector2)local - r.center;
            if (fillMethod != FillMethod.Radial360) return (fillMethod == FillMethod.Vertical ? (local.y - r.yMin) / r.height : (local.x - r.xMin) / r.width) <= fillAmount;
            float originAngle = new[] { -90f, 0f, 90f, 180f }[fillOrigin & 3];
            float angle = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg - originAngle;
            float turned = Mathf.Repeat(fillClockwise ? -angle : angle, 360f);
            return turned / 360f <= fillAmount;
        }
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        /// <summary>
        /// Only the flag counts here; Unity's IsInteractable is also false when a parent
        /// CanvasGroup disallows interaction.
        /// </summary>
        public bool IsInteractable() => interactable;
        /// <summary>
        /// Empty here; Unity makes the object the EventSystem's current selection.
        /// </summary>
        public virtual void Select() { }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        int current;

        /// <summary>Kept within the options; a new value fires onValueChanged.</summary>
        public int value
        {
            get => current;
            set
            {
                value = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1));
                if (value == current) return;
                current = value;
                onValueChanged.Invoke(current);
            }
        }

        public void ClearOptions() { options.Clear(); current = 0; }
        public void AddOptions(List<string> texts) => options.AddRange(texts.Select(t => new OptionData(t)));
    }

    public class Mask : MonoBehaviour { }
}
