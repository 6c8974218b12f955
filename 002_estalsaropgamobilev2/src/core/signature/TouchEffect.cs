/*
 * Shared touch contract for signature drawing. TouchEffect is a RoutingEffect resolved by the name
 * "Talsaro.TouchEffect" to a platform implementation. That implementation reports touches as
 * TouchActionEventArgs by calling OnTouchAction, which forwards them to TouchAction subscribers.
 */
using System;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.core.signature
{
    public enum TouchActionType
    {
        Started,
        Moved,
        Released,
        Cancelled
    }

    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(long id, TouchActionType type, Point location, bool isInContact)
        {
            Id = id;
            Type = type;
            Location = location;
            IsInContact = isInContact;
        }

        public long Id { private set; get; }
        public TouchActionType Type { private set; get; }
        public Point Location { private set; get; }
        /// <summary>
        /// Setters are private, so the arguments cannot change after construction.
        /// </summary>
        public bool IsInContact { private set; get; }
    }

    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);

    public class TouchEffect : RoutingEffect
    {
        public event TouchActionEventHandler TouchAction;

        public TouchEffect() : base($"Talsaro.TouchEffect")
        {
        }

        public bool Capture { set; get; }

        public void OnTouchAction(Element element, TouchActionEventArgs args)
        {
            // Does nothing when no handler is subscribed, and the element is passed on as the
            // sender.
            TouchAction?.Invoke(element, args);
        }
    }
}
