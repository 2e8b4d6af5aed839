/*
 * A map area that, when Execute is called with the unit that touched it, runs one scripted event.
 * The event can spawn units, end the mission, show dialog, or start or advance a scenario task. A
 * positive time first shows a countdown and defers the work to the EventTimer coroutine, which
 * calls Execute again with time set to zero for the moment. The touching unit's side is checked
 * against onContact, and a null unit passes every side check. runned makes the zone fire once
 * unless loop is set. SetData and GetView move the five basic settings to and from
 * TriggerZoneView.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using Assets.Scripts.Global;
using Random = UnityEngine.Random;

namespace Assets.Scripts.MapTriggers
{
    public class TriggerZone : Trigger, ITriggerZone
    {
		/// <summary>
		/// Player and Ally both accept SideA units; Enemy accepts SideB units.
		/// </summary>
		public TriggerClass.Side onContact = TriggerClass.Side.Player;
		public TriggerClass.EventType eventType;
        public bool loop;
        public bool showTimer;
        /// <summary>
        /// Seconds of delay before the event runs; 0 or less runs it at once.
        /// </summary>
        public int time = 1;
        [HideInInspector]
        public ITriggerObject[] spawnUnits;
        public string[] spawnUnitsList;
        public string[] speechId;
        public ArrowPointer arrow;
        public GameObject scenarioExecute;
        public int taskID;

		/// <summary>
		/// Set once an event has run. With loop true it is ignored, so the zone fires on every
		/// contact.
		/// </summary>
		private bool runned;

        /// <summary>
        /// Unit from the latest Execute call, kept for EventTimer; a second contact during the
        /// delay replaces it.
        /// </summary>
        private UnitTower cachedTower;

		public TriggerClass.Side OnContact
		{
			get
			{
				return onContact;
			}
			set
			{
				onContact = value;
			}
		}

		public TriggerClass.EventType EventType
		{
			get
			{
				return eventType;
			}
			set
			{
				eventType = value;
			}
		}

		public bool Loop
		{
			get
			{
				return loop;
			}
			set
			{
				loop = value;
			}
		}

        public bool ShowTimer
	    {
	        get { return showTimer; }
	        set { showTimer = value; }
	    }

		public int Time
		{
			get
			{
				return time;
			}
			set
			{
				time = value;
			}
		}

        public ITriggerObject[] SpawnUnits
	    {
	        get { return spawnUnits; }
            set { spawnUnits = value; }
	    }

        public string[] SpeechId
	    {
	        get { return speechId; }
	        set { speechId = value; }
	    }

        public ArrowPointer Arrow
	    {
	        get { return arrow; }
	        set { arrow = value; }
	    }

        public GameObject ScenarioExecute
	    {
	        get { return scenarioExecute; }
            set { scenarioExecute = value; }
	    }

        public int TaskID
	    {
	        get { return taskID; }
	        set { taskID = value; }
	    }


		/// <summary>
		/// With no unit there is no side filter, because every onContact branch accepts a null
		/// tower.
		/// </summary>
		public void Execute()
		{
			Execute(null);
		}

		public void Execute(UnitTower ut)
		{
			cachedTower = ut;
			if (!runned || loop)
			{
				// Example: time = 5 shows a 5-second timer. EventTimer waits 5 s, sets time to 0,
				// and calls Execute again, which takes the else path; then it puts 5 back.
				if (time > 0)
				{
					EventExecutor.ShowTimer(time, showTimer);
					StartCoroutine("EventTimer");
				}
				else
				{
					// Event types with no matching block, and calls whose side check fails, leave
					// runned false, so a later contact can still fire.
					if (onContact == TriggerClass.Side.Player && (ut == null || ut.side == Tanks._PlayerSide.SideA))
					{
						Debug.Log("OnContact!");
						if (eventType == TriggerClass.EventType.Spawn)
						{
							foreach (TriggerObject to in spawnUnits)
							{
								// Zone spawns send only the prefab, transform and side, with
								// changeRange false; the TriggerObject's other stats are not
								// passed.
								var dict = new Dictionary<string, object>
								{
									{"tankToSpawn", to.unit.prefabName},
									{"transform", to.transform},
									{"side", to.side},
									{"changeRange", false}
								};
								EventExecutor.SpawnEvent(dict);
							}
							runned = true;
						}

						if (eventType == TriggerClass.EventType.MissionWin)
						{
							EventExecutor.WinLoseScenario(true);
							runned = true;
						}

						if (eventType == TriggerClass.EventType.MissionLose)
						{
							EventExecutor.WinLoseScenario(false);
							runned = true;
						}

						if (eventType == TriggerClass.EventType.Text)
						{
							EventExecutor.ShowDialog(speechId, arrow, 1);
							runned = true;
						}

						if (eventType == TriggerClass.EventType.ScenarioExecute)
						{
							ExecuteScenario(taskID);
							runned = true;
						}

						// Advances the tutorial and the scenario to taskID when their singletons
						// exist, then raises the shared IsTriggered flag.
						if (eventType == TriggerClass.EventType.ResumeScenario)
						{
							if (TriggerTutor.instance != null)
							{
								TriggerTutor.instance.NextTask(taskID);
							}

							if (TriggerScenario.instance != null)
							{
                                Debug.Log("ResumeScenario");
								TriggerScenario.instance.NextTask(taskID);
							}

							runned = true;
							IsTriggered.triggered = true;
						}
					}


					// Handles events like the Player branch but without the log line, using the
					// same SideA test.
					if (onContact == TriggerClass.Side.Ally && (ut == null || ut.side == Tanks._PlayerSide.SideA))
					{
						if (eventType == TriggerClass.EventType.Spawn)
						{
							foreach (TriggerObject to in spawnUnits)
							{
								var dict = new Dictionary<string, object>
								{
									{"tankToSpawn", to.unit.prefabName},
									{"transform", to.transform},
									{"side", to.side},
									{"changeRange", false}
								};
								EventExecutor.SpawnEvent(dict);
							}
							runned = true;
						}

						if (eventType == TriggerClass.EventType.MissionWin)
						{
							EventExecutor.WinLoseScenario(true);
							runned = true;
						}

						if (eventType == TriggerClass.EventType.MissionLose)
						{
							EventExecutor.WinLoseScenario(false);
							runned = true;
						}

						if (eventType == TriggerClass.EventType.Text)
						{
							EventExecutor.ShowDialog(speechId, arrow, 1);
							runned = true;
						}

						if (eventType == TriggerClass.EventType.ScenarioExecute)
						{
							ExecuteScenario(taskID);
							runned = true;
						}

						if (eventType == TriggerClass.EventType.ResumeScenario)
						{
							if (TriggerTutor.instance != null)
							{
								TriggerTutor.instance.NextTask(taskID);
							}

							if (TriggerScenario.instance != null)
							{
								TriggerScenario.instance.NextTask(taskID);
							}
							runned = true;

							IsTriggered.triggered = true;
						}
					}

					// Repeats the branches above for SideB units.
					if (onContact == TriggerClass.Side.Enemy && (ut == null || ut.side == Tanks._PlayerSide.SideB))
					{
						if (eventType == TriggerClass.EventType.Spawn)
						{
							foreach (TriggerObject to in spawnUnits)
							{
								var dict = new Dictionary<string, object>
								{
									{"tankToSpawn", to.unit.prefabName},
									{"transform", to.transform},
									{"side", to.side},
									{"changeRange", false}
								};
								EventExecutor.SpawnEvent(dict);
							}
							runned = true;
						}

						if (eventType == TriggerClass.EventType.MissionWin)
						{
							EventExecutor.WinLoseScenario(true);
							runned = true;
						}

						if (eventType == TriggerClass.EventType.MissionLose)
						{
							EventExecutor.WinLoseScenario(false);
							runned = true;
						}

						if (eventType == TriggerClass.EventType.Text)
						{
							EventExecutor.ShowDialog(speechId, arrow, 1);
							runned = true;
						}

						if (eventType == TriggerClass.EventType.ScenarioExecute)
						{
							ExecuteScenario(taskID);
							runned = true;
						}

						if (eventType == TriggerClass.EventType.ResumeScenario)
						{
							if (TriggerTutor.instance != null)
							{
								TriggerTutor.instance.NextTask(taskID);
							}

							if (TriggerScenario.instance != null)
							{
								TriggerScenario.instance.NextTask(taskID);
							}
							runned = true;

							IsTriggered.triggered = true;
						}
					}
				}
			}
		}

        /// <summary>
        /// Saves time before zeroing it, so the re-entered Execute skips the delay branch, and
        /// restores it afterwards. With loop set, the next contact waits again.
        /// </summary>
        IEnumerator EventTimer()
        {
            int delay = time;
            yield return new WaitForSeconds(time);
            time = 0;

			Execute(cachedTower);
            time = delay;
        }

        /// <summary>
        /// Does nothing beyond logging when no TriggerScenario instance exists.
        /// </summary>
        public void ExecuteScenario(int tID)
        {
            Debug.Log("Run Scenario!");
            
            if (TriggerScenario.instance != null)
            {
                TriggerScenario.instance.Execute(tID);
            }
        }

        /// <summary>
        /// Builds a new view from the current values.
        /// </summary>
        public override TriggerView GetView()
        {
            return new TriggerZoneView(this);
        }

        public override string GetScriptViewName()
        {
            return typeof(TriggerZoneView).Name;
        }

        /// <summary>
        /// Restores only the five view fields; the spawn list, speech, arrow, scenario object and
        /// taskID stay as they are.
        /// </summary>
        public void SetData(TriggerZoneView tz)
        {
            onContact = tz.onContact;
            eventType = tz.eventType;
            loop = tz.loop;
            showTimer = tz.showTimer;
            time = tz.time;
        }
	}
}
