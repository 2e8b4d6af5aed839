/*
 * Popup for editing the clan statement. Show stores the clan and callback, and Init copies the
 * current statement into the input. Confirming sends the text; on success it is written to the
 * clan and onEdit runs, which ClanProfileMenu uses to refresh its label.
 */
using System;
using UnityEngine;

public class ClanStatementMenu : UIMenu
{
	public UIInput		labelText;
	
	private Clan		clan;
	private Action		onEdit;
	
	
	public static void Show(Clan clan, Action onEdit = null)
	{
		GameObject			go = Create<UIRoot, ClanStatementMenu>("GUI/popups/clan/ClanStatementMenu");
		ClanStatementMenu	menu = go.GetComponent<ClanStatementMenu>();
		
		menu.clan = clan;
		menu.onEdit = onEdit;
		menu.Init(menu.SetData);
	}
	
	private void SetData()
	{
		labelText.text = clan.statement;
	}
	
	public void OnBtnClickClose()
	{
		Close();
	}
	
	public void OnBtnClickChange()
	{
		// Text equal to the localized default statement closes the popup without sending a
		// request.
		if (labelText.label.text == Localization.Get("clanProfileMenu.defaultStatement"))
		{
			Close();
			return;
		}

		ActionScreen.Show(Localization.Get("WAIT"));
		ClanService.Instance.ChangeClanStatement(labelText.label.text,
		                                         onChange: (RequestResult result) => {
													// The clan object is updated only after the server
													// confirms, so a failed request leaves the old
													// statement in place.
													clan.statement = labelText.label.text;
													
													ActionScreen.Hide();
													FastPopup.Show(Localization.Get("clanStatementMenu.statementChangedSuccessfully"), string.Empty);
													
													ProcessAction(this.onEdit);
													Close();
												},
		                                         onError: (RequestResult error) => {
		                                             ActionScreen.Hide();
		                                             DialogScreen.ShowInfo(Localization.Get(error.ErrorKey));
		                                         });
	}
}
