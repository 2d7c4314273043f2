/*
 * Shared side of a platform touch effect. The base constructor resolves the platform effect
 * registered under the given name. Platform code reads Capture and calls OnTouchAction, which
 * raises TouchAction with the touch id, action type, location and contact state.
 */
using System;
using Xamarin.Forms;

namespace JallaTia.Forms.Controls
{
    public class TouchEffect : RoutingEffect
    {
        public event TouchActionEventHandler TouchAction;

        public TouchEffect() : base("XamarinDocs.TouchEffect")
        {
        }

        public bool Capture { set; get; }

        public void OnTouchAction(Element element, TouchActionEventArgs args)
        {
            TouchAction?.Invoke(element, args);
        }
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
        public bool IsInContact { private set; get; }
    }
}
