/*
 * Shows a popup where a clan message is typed and sent through MailService. Show builds the popup
 * from its resource path and registers an empty setup step. Pressing send puts up a wait screen,
 * which is hidden on both success and error; the optional onSend callback runs only after the
 * server confirms.
 */
using UnityEngine;

public class ClanMailMenu : UIMenu
{
	public UIInput					labelText;
	
	private System.Action			onSend;
	
	
	public static void Show(Clan clan, System.Action onSend = null)
	{
		GameObject		go = Create<UIRoot, ClanMailMenu>("GUI/popups/clan/ClanMailMenu");
		ClanMailMenu	menu = go.GetComponent<ClanMailMenu>();
		
		menu.onSend = onSend;
		menu.Init(menu.SetData);
	}
	
	
	private void SetData()
	{
	}
	
	public void OnBtnClickClose()
	{
		Debug.Log("OnBtnClickClose!");
		
		Close();
	}

	public void OnBtnClickSend()
	{
		Debug.Log("OnBtnClickSend!");

		ActionScreen.Show(Localization.Get("WAIT"));
		// The message text is read from the input's label at the moment of the click. The popup
		// stays open on error so the text can be resent.
		MailService.Instance.ClanMessage(Query.instance.clan.name, labelText.label.text,
											   onGet: (RequestResult result) => {
												   ActionScreen.Hide();
		                                           
		                                           FastPopup.Show(Localization.Get("clanProfileMenu.mailSent"), string.Empty);
		                                           
		                                           ProcessAction(this.onSend);
												   Close();
											   },
											   onError: (RequestResult error) => {
												   ActionScreen.Hide();
		                                           
		                                           DialogScreen.ShowInfo(Localization.Get(error.ErrorKey));
											   });
	}
}
