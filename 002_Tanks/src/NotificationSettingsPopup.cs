/*
 * Popup listing one toggle row for each entry in Tanks.Heap.pushSettings. Show creates it and
 * hands SetData to Init; SetData keeps a copy of the settings and builds the rows. Each click
 * flips its entry between 0 and 1 in place. On close the settings are sent through UserService
 * only if they differ from the copy, and the popup closes whether saving succeeds or fails.
 */
using System;
using System.Linq;
using UnityEngine;

public class NotificationSettingsPopup : UIMenu
{
	public GameObject notificationPrefab;

	public UIGrid grid;

	private int[] settingsData;

	public static NotificationSettingsPopup Show()
	{
		GameObject go = UIMenu.Create<UIRoot, NotificationSettingsPopup>("GUI/popups/Settings/NotificationSettingsPopup", new Vector4?(Vector4.zero), true);
		NotificationSettingsPopup popup = go.GetComponent<NotificationSettingsPopup>();
		popup.Init(popup.SetData);
		return popup;
	}

	private void SetData()
	{
		settingsData = new int[Tanks.Heap.pushSettings.Length];
		Array.Copy(Tanks.Heap.pushSettings, settingsData, Tanks.Heap.pushSettings.Length);
		for (int i = 0; i < Tanks.Heap.pushSettings.Length; i++)
		{
			// Copied on each pass so every row's callback keeps its own index instead of sharing
			// the loop variable.
			int index = i;
			int setting = Tanks.Heap.pushSettings[i];
			string currentText = Localization.Get(string.Format("notificationSettingsPopup.notification_{0}", i));
			bool isActive = setting > 0;
			GameObject rendererGo = NGUITools.AddChild(this.grid.gameObject, this.notificationPrefab);
			NGUIToolsExt.BringForwardInParent(this.grid.gameObject, rendererGo);
			NotificationSettingsRenderer renderer;
			renderer = rendererGo.GetComponent<NotificationSettingsRenderer>();
			renderer.SetData(currentText, isActive, delegate
			{
				OnSelect(renderer, index);
			});
		}
		this.grid.Reposition();
	}

	public void OnBtnClickClose()
	{
		Debug.Log("OnBtnClickClose!");
		if (settingsData.SequenceEqual(Tanks.Heap.pushSettings))
		{
			Close();
			return;
		}
		ActionScreen.Show(Localization.Get("WAIT"));
		UserService.Instance.SaveSettings(Tanks.Heap.pushSettings, delegate(RequestResult result)
		{
			ActionScreen.Hide();
			Close();
		}, delegate(RequestResult errorResult)
		{
			ActionScreen.Hide();
			DialogScreen.ShowInfo(Localization.Get(errorResult.ErrorKey));
			Close();
		});
	}

	private void OnSelect(NotificationSettingsRenderer renderer, int index)
	{
		Debug.Log("Notification selected:" + index);
		// Values other than 1 become 1, so a stored 2 turns into 1, not 0.
		Tanks.Heap.pushSettings[index] = ((Tanks.Heap.pushSettings[index] == 1) ? 0 : 1);
		renderer.UpdateData(Tanks.Heap.pushSettings[index] == 1);
	}
}
