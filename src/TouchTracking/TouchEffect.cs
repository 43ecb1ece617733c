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
}
