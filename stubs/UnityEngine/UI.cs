// Stand-in for the Unity engine's UI and events: buttons, texts and images as plain state.
using UnityEngine.Events;

namespace UnityEngine.Events
{
    /// <summary>
    /// Events and UI widgets held as plain fields: nothing is drawn, and a button is clicked only
    /// by invoking onClick.
    /// </summary>
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private UnityAction calls;

        public void AddListener(UnityAction call)
        {
            calls += call;
        }

        public void Invoke()
        {
            calls?.Invoke();
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();

        internal override void OnCloned()
        {
            onClick = new ButtonClickedEvent();
        }

        public class ButtonClickedEvent : UnityEvent
        {
        }
    }

    public class Text : Behaviour
    {
        public string text { get; set; }
    }

    public class RawImage : Behaviour
    {
        public Texture2D texture { get; set; }
    }

    public class Image : Behaviour
    {
        public Sprite sprite { get; set; }
    }
}
