/*
 * Serializable copy of a TriggerZone's contact side, event type, loop, timer flag and delay. Its
 * defaults match the zone's (Player contact, one second), and it can be built from either the
 * namespaced or the global-namespace TriggerZone.
 */
using System;
using Assets.Scripts.Global;
using UnityEngine;

namespace Assets.Scripts.MapTriggers
{
    [Serializable]
    public class TriggerZoneView : TriggerView
    {
	    public TriggerClass.Side onContact = TriggerClass.Side.Player;
	    public TriggerClass.EventType eventType;
	    public bool loop;
	    public bool showTimer;
	    public int time = 1;

        public TriggerZoneView() { }

        public TriggerZoneView(TriggerZone tz)
        {
            onContact = tz.onContact;
            eventType = tz.eventType;
            loop = tz.loop;
            showTimer = tz.showTimer;
            time = tz.time;
        }

        public TriggerZoneView(global::TriggerZone tz)
        {
            onContact = tz.onContact;
            eventType = tz.eventType;
            loop = tz.loop;
            showTimer = tz.showTimer;
            time = tz.time;
        }
    }
}
