/*
 * Modal dialog built from a prefab, either yes/no (Show) or single-button info (ShowInfo). Both
 * factories create the screen, set which button containers are active, re-lay the grid, fill
 * labels, store callbacks and then call Init. Each button handler clears Heap.popUpDialogShown and
 * removes the DialogScreen entry from PopupManager by type. It then runs its stored callback and
 * closes. Escape in Update is treated as the No button.
 */
using System;
using Tanks;
using UnityEngine;

public class DialogScreen : UIMenu
{
	public GameObject yesButtonDefaultContainer;
	public GameObject yesButtonPaidContainer;
	
	public UILabel titleLabel;
	public UILabel textLabel;
	public UILabel additionalLabel;
	public UILabel yesButtonDefaultLabel;
	public UILabel yesButtonPaidLabel;
	public UILabel yesButtonPaidLabelPrice;
	public UILabel noButtonLabel;
	public UIWidget yesButtonContainer;
	public UIWidget noButtonContainer;
	public UIGrid buttonsGrid;
	
	private Action yesCallback;
	private Action noCallback;
	private Action closeCallback;
	
	public static DialogScreen Show(string text, string title = "", Action yesCallback = null, Action noCallback = null, string yesLabel = null, string noLabel = null, int? price = null, string additionalText = null)
	{
		GameObject isnt = Create<UIRoot, DialogScreen>("GUI/popups/Dialog screen", Vector4.zero, true);
		DialogScreen screen = isnt.GetComponent<DialogScreen>();
		
		screen.yesButtonContainer.gameObject.SetActive(true);
		screen.noButtonContainer.gameObject.SetActive(true);
		// Re-lays the grid after the button containers' active state changes.
		screen.buttonsGrid.Reposition();
		
		// A price selects the paid yes container. For example, price 50 shows the paid container
		// with "50" as its price text, while null shows the default one.
		screen.yesButtonDefaultContainer.SetActive(!price.HasValue);
		screen.yesButtonPaidContainer.SetActive(price.HasValue);
		screen.additionalLabel.gameObject.SetActive(additionalText != null);
		screen.titleLabel.text = title;
		screen.textLabel.text = text;
		// Both yes labels get the same text, so whichever container is visible reads correctly.
		screen.yesButtonDefaultLabel.text = screen.yesButtonPaidLabel.text = yesLabel ?? Localization.Get("YES");
		screen.noButtonLabel.text = noLabel ?? Localization.Get("NO");
		screen.yesCallback = yesCallback;
		screen.noCallback = noCallback;
		screen.additionalLabel.text = additionalText;
		// Concatenating with string.Empty turns the int into text; with no price the field is
		// blank.
		screen.yesButtonPaidLabelPrice.text = price.HasValue ? (string.Empty + price.Value) : string.Empty;

		screen.Init();
		
		// Only Show sets this flag, while every button handler clears it.
		Tanks.Heap.popUpDialogShown = true;

		return screen;
	}
	
	public static DialogScreen ShowInfo(string text, string title = null, string label = null, Action onOk = null, Action onClose = null)
	{
		GameObject isnt = Create<UIRoot, DialogScreen>("GUI/popups/Dialog screen", Vector4.zero, true);
		DialogScreen screen = isnt.GetComponent<DialogScreen>();
		
		screen.yesButtonDefaultContainer.SetActive(true);
		screen.yesButtonPaidContainer.SetActive(false);
		screen.yesButtonContainer.gameObject.SetActive(true);
		screen.noButtonContainer.gameObject.SetActive(false);
		screen.buttonsGrid.Reposition();
		
		// A null or empty title falls back to the localized "ACTION" text.
		screen.titleLabel.text = (!string.IsNullOrEmpty(title)) ? title : Localization.Get("ACTION");
		screen.yesButtonDefaultLabel.text = (!string.IsNullOrEmpty(label)) ? label : Localization.Get("OK");
		screen.additionalLabel.gameObject.SetActive(false);
		screen.textLabel.text = text;
		screen.yesCallback = onOk;
		// Only ShowInfo assigns closeCallback; in a Show dialog it stays null.
		screen.closeCallback = onClose;

		screen.Init();


		return screen;
	}
	
	public void OnYesButton()
	{
		Tanks.Heap.popUpDialogShown = false;
		PopupManager.RemovePopup(GetType());
		ProcessAction(yesCallback);
		Close();
	}
	
	public void OnNoButton()
	{
		Tanks.Heap.popUpDialogShown = false;
		PopupManager.RemovePopup(GetType());
		ProcessAction(noCallback);
		Close();
	}
	
	public void OnCloseButton()
	{
		Tanks.Heap.popUpDialogShown = false;
		PopupManager.RemovePopup(GetType());
		ProcessAction(closeCallback);
		Close();
	}

	void Update()
	{
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			// Escape always goes through the No path, so in an info dialog it runs neither onOk
			// nor onClose.
			OnNoButton();
		}
	}
}
