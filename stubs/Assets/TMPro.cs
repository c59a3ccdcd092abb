// Stand-in for the TextMesh Pro asset (TMPro): the text components, the input field (setting its
// text fires onValueChanged, its content type masks what it shows) and the skew example script.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        public string text = "";
        public void SetText(string sourceText) { text = sourceText; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public ContentType contentType;
        string value = "";
        string label = "";

        public string text
        {
            get => value;
            set
            {
                value ??= "";
                if (value == this.value) return;
                this.value = value;
                ForceLabelUpdate();
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>What the field shows: the text, or dots for a password.</summary>
        public string shownText => label;

        public void ForceLabelUpdate() { label = contentType == ContentType.Password ? new string('*', value.Length) : value; }

        public override void Select() => Engine.Report($"[ui] {name}: selected");
    }
}

namespace TMPro.Examples
{
    /// <summary>Curves its text in the asset; the stand-in draws nothing, so there is nothing to bend.</summary>
    public class SkewTextExample : MonoBehaviour
    {
        public void Skew() { }
    }
}
