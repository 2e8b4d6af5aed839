/*
 * Shows one map encounter in a popup: the encounter is looked up by id, each of its actions
 * becomes a button built from actionPrefab, and pressing one runs SelectAction. Show stores
 * eventParameters before Init, so the button callbacks can read it later.
 */
using UnityEngine;

public class EventMapEncounterPopup : UIMenu 
{
	public GameObject actionPrefab;

	public UISprite imageObjective;
	public UILabel labelObjective;
	public UIScrollView viewActions;
	public UIGrid gridActions;
	
	private EventParameters eventParameters;
    #region Factory
    public static EventMapEncounterPopup Show(int encounterId, EventParameters eventParameters)
	{
		GameObject popupUi = Create<UIRoot, EventMapEncounterPopup>("GUI/popups/event/EventMapEncounterPopup", Vector4.zero);
		
		EventMapEncounterPopup popup = popupUi.GetComponent<EventMapEncounterPopup> ();

		popup.eventParameters = eventParameters;
		
		popup.Init(delegate {
			popup.SetData(encounterId);
		});
		return popup;
	}
    #endregion


	private void SetData(int encounterId)
	{
		PrintEncounterView(encounterId);
    }

	private void PrintEncounterView(int encounterId)
	{
		EncounterSettings encounterSettings = EventService.Instance.EncounterSettings;
		Encounter encounter;
		encounterSettings.GetEncounterSettings (encounterId, out encounter);
		
		// Clearing first means re-rendering for the next encounter replaces the old buttons
		// instead of adding to them.
		UIUtility.ClearUIGridOrTable (gridActions.transform);
		
		labelObjective.text = Localization.Get (encounter.objectiveKey);
		
		for (int i = 0; i < encounter.actions.Count; i++)
		{ 
			// The loop variable is shared by all closures in a for loop, so without this copy
			// every button would report actionIndex equal to actions.Count.
			int actionIndex = i;
			EncounterAction action = encounter.actions[i];
			
			GameObject btnAction = NGUITools.AddChild (gridActions.gameObject, actionPrefab);
			
			EventMapEncounterActionRenderer actionRenderer = btnAction.GetComponent<EventMapEncounterActionRenderer>();
			actionRenderer.SetData(action, delegate {
				SelectAction (encounterId, actionIndex, action);
			});
		}
		
		// Once the grid has laid out the new buttons, the scroll view is reset to its start
		// position.
		gridActions.onReposition = viewActions.ResetPosition;
		gridActions.Reposition ();
	}
	
	private void SelectAction(int encounterId, int actionIndex, EncounterAction encounterAction)
	{
		Debug.Log ("SelectedAction:nextEncounterId " + encounterAction.nextEncounterId);
		
		// Actions with no handlers skip the service call; a nextEncounterId of 0 or less leaves
		// the popup unchanged.
		if (encounterAction.actionHandlers == null || encounterAction.actionHandlers.Count == 0)
		{
			if (encounterAction.nextEncounterId > 0) {
				PrintEncounterView (encounterAction.nextEncounterId);
			}
			
			return;
		}
		
		ActionScreen.Show (Localization.Get ("WAIT"), string.Empty, string.Empty);
		
		EventService.Instance.EncounterAction(
			eventParameters, 
			encounterId,
			actionIndex,
			encounterAction,
			null,
			(result, handlersResult)=> {
				
				ActionScreen.Hide ();
				
				ProcessAction(eventParameters.onEncounterActions, handlersResult);
				
				// A positive next id re-renders this same popup; otherwise the encounter chain
				// ends and the popup closes.
				if (encounterAction.nextEncounterId > 0) {
					PrintEncounterView (encounterAction.nextEncounterId);
				} else {
					Close ();
				}
			},
			delegate(RequestResult errorResult) {
				// On failure the popup stays open on the current encounter, so the player can pick
				// again.
				ActionScreen.Hide ();
				DialogScreen.ShowInfo (Localization.Get (errorResult.ErrorKey), null, null, null, null);
			}
		);
	}
	
	public void OnBtnClickClose()
    {
		Debug.Log("OnBtnClickClose!");
        this.Close();
    }
}
