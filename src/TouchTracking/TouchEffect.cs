using Xamarin.Essentials;
using Xamarin.Forms;

namespace TouchTracking
{
    public enum TouchActionType
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Exited,
        Cancelled
    }
    /// <summary>
    /// Handlers receive the sender and the touch details in args.
    /// </summary>
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);

    /// <summary>
    /// What happened to a touch, and where in the element it is.
    /// </summary>
    public class TouchActionEventArgs : System.EventArgs
    {
        public TouchActionEventArgs(TouchActionType type, Point location)
        {
            Type = type;
            Location = location;
        }

        public TouchActionType Type { get; }
        public Point Location { get; }
    }

    /// <summary>
    /// The platform's touch effect reports each touch of the element it is attached to through
    /// OnTouchAction; with Capture the element keeps the touch while the finger moves outside it.
    /// </summary>
    public class TouchEffect : RoutingEffect
    {
        public TouchEffect() : base("SomeoneLikeMe.TouchEffect")
        {
        }

        public event TouchActionEventHandler TouchAction;

        public bool Capture { get; set; }

        public void OnTouchAction(Element element, TouchActionEventArgs args)
        {
            TouchAction?.Invoke(element, args);
        }
    }
}
