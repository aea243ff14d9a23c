// Stand-in for Unity's UI (UnityEngine.UI), event system, audio mixer and TextMeshPro, which
// can't run here. Only the members the game's scripts call; text is measured for real.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<Action> calls = new List<Action>();

        public void AddListener(Action call) => calls.Add(call);

        public void Invoke()
        {
            foreach (var call in calls.ToArray()) call();
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<Action<T0>> calls = new List<Action<T0>>();

        public void AddListener(Action<T0> call) => calls.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (var call in calls.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color = new Color(1, 1, 1, 1);
        public Sprite sprite;
        /// <summary>
        /// Unity's Image clamps fillAmount to 0 to 1 through a property; here it is a plain field
        /// that keeps any value.
        /// </summary>
        public float fillAmount = 1;
    }

    public class Button : Component
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Slider : Component
    {
        private float current;

        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float value
        {
            get => current;
            // Unity's Slider clamps a new value to its minValue to maxValue range, 0 to 1 by
            // default, before comparing and notifying; this stub has no range, so settings such as
            // -20 reach onValueChanged unchanged.
            set
            {
                if (current == value) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 delta;
    }

    public interface IBeginDragHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : UnityEngine.Object
    {
        private readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        public AudioMixer(params string[] exposedParameters)
        {
            foreach (var parameter in exposedParameters) exposed[parameter] = 0;
        }

        public bool SetFloat(string name, float value)
        {
            if (!exposed.ContainsKey(name)) return false;
            exposed[name] = value;
            // Unity's AudioMixer logs nothing; this stub prints each accepted change to the
            // console.
            Console.WriteLine($"mixer {name} = {value}");
            return true;
        }

        public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Component
    {
        public string text;
        public float fontSize = 36;

        public Bounds textBounds { get; private set; }
        public RectTransform rectTransform => (RectTransform)transform;

        // Lays the text out in the width of its RectTransform: a wide (CJK) character advances
        // fontSize, any other half of it, and '\n' or a full line starts a new one.
        public void ForceMeshUpdate()
        {
            float width = rectTransform.rect.width, x = 0, widest = 0;
            int lines = string.IsNullOrEmpty(text) ? 0 : 1;
            foreach (char c in text ?? "")
            {
                if (c == '\n')
                {
                    lines++;
                    x = 0;
                    continue;
                }
                float advance = c >= '\u2E80' ? fontSize : fontSize / 2;
                if (x > 0 && x + advance > width)
                {
                    lines++;
                    x = 0;
                }
                x += advance;
                widest = Math.Max(widest, x);
            }
            textBounds = new Bounds { size = new Vector3(widest, lines * fontSize, 0) };
        }
    }
}
