/*
 * Sits on a unit and, when Execute is called, counts that unit toward a shared static counter in
 * EventExecutor for its event type. When the counter reaches zero it triggers the mission result
 * or the scenario resume. Start seeds the counter from count, but only for an enabled trigger
 * whose GameObject also has a UnitTower. Each TriggerUnit counts once, because runned latches
 * after its first Execute. Respawn works differently: it raises the tier and ability level of the
 * SpawnUnitBox registered under taskId and fires that box again.
 */
using Assets.Scripts.Global;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;


namespace Assets.Scripts.MapTriggers
{
	public class TriggerUnit : Trigger, ITriggerUnit
	{
        /// <summary>
        /// While false, both the counter seeding in Start and all of Execute are skipped.
        /// </summary>
        public bool _enabled;
        public TriggerClass.EventType eventType;
        /// <summary>
        /// Written into the shared counter by Init. All enabled units with the same event type
        /// overwrite one another, so the last value set is the number of Execute calls needed to
        /// reach zero.
        /// </summary>
        public int count = 1;
        public bool showTimer;
        public int time;
        public ITriggerObject[] spawnUnits;
        public string[] speechId;
        public int taskId;
		/// <summary>
		/// Latches after the first handled Execute, so a repeated call does not decrement the
		/// shared counter again.
		/// </summary>
		private bool runned;

        [JsonIgnore]
        public bool Enabled
	    {
	        get { return _enabled; }
	        set { _enabled = value; }
	    }

        [JsonIgnore]
        public TriggerClass.EventType EventType
	    {
	        get { return eventType; }
	        set { eventType = value; }
	    }

        [JsonIgnore]
        public int Count
	    {
	        get { return count; }
	        set { count = value; }
	    }

        [JsonIgnore]
        public bool ShowTimer
	    {
	        get { return showTimer; }
	        set { showTimer = value; }
	    }

        [JsonIgnore]
        public int Time
	    {
	        get { return time; }
	        set { time = value; }
	    }

        [JsonIgnore]
        public ITriggerObject[] SpawnUnits
	    {
	        get { return spawnUnits; }
            set { spawnUnits = value; }
	    }

        [JsonIgnore]
        public string[] SpeechId
	    {
	        get { return speechId; }
	        set { speechId = value; }
	    }

        [JsonIgnore]
        public int TaskId
	    {
	        get { return taskId; }
	        set { taskId = value; }
	    }

		/// <summary>
		/// Example: three tanks each with MissionWin and count = 3 leave unitCounterWin at 3 after
		/// Start. Their three Execute calls take it to 2, 1 and 0, and the third call runs
		/// WinLoseScenario(true).
		/// </summary>
		public void Execute()
		{
			if (_enabled && !runned)
			{
				switch (eventType)
				{
					case TriggerClass.EventType.Spawn:
						EventExecutor.unitCounterSpawn--;
						if (EventExecutor.unitCounterSpawn == 0)
						{
							
						}
						runned = true;
						break;
					case TriggerClass.EventType.MissionWin:
						EventExecutor.unitCounterWin--;
						if (EventExecutor.unitCounterWin == 0)
						{
							EventExecutor.WinLoseScenario(true);
						}
						runned = true;
						break;
					case TriggerClass.EventType.MissionLose:
						EventExecutor.unitCounterLose--;
						if (EventExecutor.unitCounterLose == 0)
						{
							EventExecutor.WinLoseScenario(false);
						}
						runned = true;
						break;
					case TriggerClass.EventType.Text:
						EventExecutor.unitCounterText--;
						if (EventExecutor.unitCounterText == 0)
						{

						}
						runned = true;
						break;
					case TriggerClass.EventType.ResumeScenario:
						EventExecutor.unitCounterResume--;
						Debug.Log("ResumeScenario = " + EventExecutor.unitCounterResume);
						if (EventExecutor.unitCounterResume == 0)
						{
							// At zero this event type sets the shared IsTriggered flag instead of
							// calling a method.
							IsTriggered.triggered = true;
						}
						runned = true;
						break;
					case TriggerClass.EventType.Respawn:
						Debug.Log("unit respawned");
						SpawnUnitBox sb;
						// If no SpawnUnitBox is registered under taskId, nothing respawns, but
						// runned still latches.
						if (AI.spawnObjects.TryGetValue(taskId, out sb))
						{
							// Tier stops at Heap.MAX_TIER. A box one below the cap is raised to
							// the cap, and later respawns keep both tier and ability level
							// unchanged.
							if (sb.tier < Tanks.Heap.MAX_TIER)
							{
								sb.tier++;
								sb.abilityLVL++;
							}
							sb.Execute(TriggerClass.EventCondition.onRemoteCall);
						}
						runned = true;
						break;
				}
			}
		}

        /// <summary>
        /// Counters are seeded only when a UnitTower shares the GameObject. An enabled TriggerUnit
        /// without one leaves the counter as other units set it.
        /// </summary>
        void Start()
        {
            if (_enabled && gameObject.GetComponent<UnitTower>() != null)
            {
                Init();
            }
        }

        public override TriggerView GetView()
        {
            return new TriggerUnitView(this);
        }

        public override string GetScriptViewName()
        {
            return typeof(TriggerUnitView).Name;
        }

        /// <summary>
        /// Restores only the five view fields; spawnUnits, speechId and taskId keep their current
        /// values.
        /// </summary>
        public void SetData(TriggerUnitView tu)
        {
            _enabled = tu.enabled;
            eventType = tu.eventType;
            count = tu.count;
            showTimer = tu.showTimer;
            time = tu.time;
        }

        /// <summary>
        /// Respawn sets no counter. The _enabled check repeats the one Start already made.
        /// </summary>
        private void Init()
        {
            if (_enabled)
            {
                switch (eventType)
                {
                    case TriggerClass.EventType.Spawn:
                        EventExecutor.unitCounterSpawn = count;
                        break;
                    case TriggerClass.EventType.MissionWin:
                        EventExecutor.unitCounterWin = count;
                        Debug.Log("uc=" + EventExecutor.unitCounterWin);
                        break;
                    case TriggerClass.EventType.MissionLose:
                        EventExecutor.unitCounterLose = count;
                        break;
                    case TriggerClass.EventType.Text:
                        EventExecutor.unitCounterText = count;
                        break;
                    case TriggerClass.EventType.ResumeScenario:
                        EventExecutor.unitCounterResume = count;
                        break;
                }
            }
        }
    }
}
