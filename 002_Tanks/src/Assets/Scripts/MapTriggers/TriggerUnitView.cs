/*
 * Serializable form of a TriggerUnit's five settings. It can be built from the namespaced type or
 * the global-namespace type with the same name, and TriggerUnit.SetData restores it.
 */
using System;
using Assets.Scripts.Global;
using UnityEngine;

namespace Assets.Scripts.MapTriggers
{
    [Serializable]
    public class TriggerUnitView : TriggerView
    {
        public bool enabled;
        public TriggerClass.EventType eventType;
        public int count = 1;
        public bool showTimer;
        public int time;

        public TriggerUnitView() { }

        /// <summary>
        /// Reads enabled through the Enabled property, which returns _enabled.
        /// </summary>
        public TriggerUnitView(TriggerUnit tu)
        {
            enabled = tu.Enabled;
            eventType = tu.eventType;
            count = tu.count;
            showTimer = tu.showTimer;
            time = tu.time;
        }

        public TriggerUnitView(global::TriggerUnit tu)
        {
            enabled = tu.enabled;
            eventType = tu.eventType;
            count = tu.count;
            showTimer = tu.showTimer;
            time = tu.time;
        }
    }
}
