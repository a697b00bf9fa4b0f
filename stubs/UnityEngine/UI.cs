// Stand-in for Unity's UI, events and TextMeshPro (not Unity): widgets as plain components that hold
// their text and value, with only the members that the game's scripts call.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);

        public void Invoke()
        {
            foreach (var call in calls.ToArray()) call();
        }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => calls.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (var call in calls.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Selectable : Component
    {
        public bool interactable = true;

        public void Select() { }
    }

    public class Text : Component
    {
        public string text = "";
    }

    public class Image : Component
    {
        public Color color;
    }

    public class InputField : Selectable
    {
        public string text = "";

        /// <summary>
        /// ActivateInputField does nothing here, and Select does nothing either.
        /// </summary>
        public void ActivateInputField() { }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Slider : Selectable
    {
        float current;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        /// <summary>onValueChanged fires only when the value changes.</summary>
        public float value
        {
            get => current;
            // This stub has no minimum or maximum, so the value is never clamped as Unity's Slider
            // clamps it.
            set
            {
                if (current == value) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ScrollRect : Component
    {
        public float verticalNormalizedPosition;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text = "";
    }

    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        public enum CharacterValidation { None }

        public string text = "";
        public CharacterValidation characterValidation;
        public UnityEvent<string> onSubmit = new UnityEvent<string>();

        public void ActivateInputField() { }
    }
}
