/*
 * Reports Flurry events whose names come from the FlurryEvent enum. The static overloads let code
 * send an event with string parameters or as a timed or untimed event. The instance methods take a
 * plain string so UI callbacks can fire events. They convert that string to the enum and log an
 * error tagged with the GameObject's name when it matches no member.
 */
namespace Analytics
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class AnalyticsEventTracker : MonoBehaviour
    {
        public static void Track(FlurryEvent e, params KeyValuePair<string, string>[] args)
        {
            // A key repeated in the arguments keeps its last value; with no arguments an empty
            // dictionary is still sent.
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> arg in args)
            {
                parameters[arg.Key] = arg.Value;
            }
            Flurry.Instance.LogEvent(e.ToString(), parameters);
        }

        public static void Track(FlurryEvent e, bool isTimed)
        {
            Flurry.Instance.LogEvent(e.ToString(), isTimed);
        }

        //for UI stuff
        public void Track(string eventName)
        {
            Track(eventName, false);
        }

        public void TrackTimed(string eventName)
        {
            Track(eventName, true);
        }

        private void Track(string eventName, bool timed)
        {
            // IsDefined matches member names exactly and case-sensitively, so the Parse below
            // cannot throw; a differently cased name goes to the error branch.
            if (Enum.IsDefined(typeof(FlurryEvent), eventName))
            {
                var e = Enum.Parse(typeof(FlurryEvent), eventName);
                // Untimed events go through the parameter overload with no arguments, not through
                // the bool overload.
                if (timed)
                    Track((FlurryEvent)e, true);
                else
                    Track((FlurryEvent)e);
            }
            else
            {
                Debug.LogError(gameObject.name + " : AnalyticsEventTracker : Cannot Parse eventName - " + eventName);
            }
        }
    }
}
