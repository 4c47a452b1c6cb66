// Stand-in for Unity's UI (UnityEngine.UI: Image, Button, Slider) and TextMesh Pro (TMPro: TMP_Text,
// TextMeshProUGUI): a plain replacement of the members that the project calls, with no rendering.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color = Color.white;
    }

    public class Button : Component
    {
        public Image image;
    }

    public class Slider : Component
    {
        public class SliderEvent
        {
            private readonly List<Action<float>> listeners = new List<Action<float>>();

            public void AddListener(Action<float> call) => listeners.Add(call);
            public void RemoveListener(Action<float> call) => listeners.Remove(call);

            internal void Invoke(float value)
            {
                foreach (Action<float> listener in listeners.ToArray())
                    listener(value);
            }
        }

        private float current;

        public float minValue;
        public float maxValue = 1f;
        public SliderEvent onValueChanged { get; } = new SliderEvent();

        /// <summary>Clamped to minValue..maxValue; a change calls the onValueChanged listeners.</summary>
        public float value
        {
            get { return current; }
            set
            {
                float old = current;
                SetValueWithoutNotify(value);
                if (current != old)
                    onValueChanged.Invoke(current);
            }
        }

        public void SetValueWithoutNotify(float input)
        {
            current = Mathf.Clamp(input, minValue, maxValue);
        }
    }
}

namespace TMPro
{
    public class TMP_Text : Component
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
