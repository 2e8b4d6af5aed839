/*
 * Client calls for the mailbox. Each method packs its arguments into a small string dictionary and
 * sends it as JSON through NetworkHelper.SendReceiveData under a named request. In the reply
 * callback it runs onComplete first, and only when a result came back does it update the
 * Query.instance mail data and run onGet. onError and onFail are handed straight to NetworkHelper.
 * HasUnreadMail reads the list that GetMail last stored.
 */
using System;
using System.Collections.Generic;

public class MailService : AbstractService
{
	private static MailService instance;
	protected MailService()
	{
	}
	
	public static MailService Instance
    {
        // Creates the single instance on first access and returns it afterwards.
        get { return instance ?? (instance = new MailService()); }
	}

	public void UserMessage(int toUserId, string subject, string message, Action onComplete = null, Action<RequestResult> onGet = null,
		Action<RequestResult> onError = null, Action<string> onFail = null)
	{
		Dictionary<string, string> data = new Dictionary<string, string>();
		// Keys u, s and p carry the recipient id, the message text and the subject. Values are
		// built by string concatenation, so a null message or subject is sent as an empty string.
		data.Add("u", "" + toUserId);
		data.Add("s", "" + message);
        data.Add("p", "" + subject);
        NetworkHelper.SendReceiveData<RequestResult>("UserMessage", JsonHelper.ToJson(data), (result, str) =>
            {
                ProcessAction(onComplete);
                if (result != null)
                {
                    ProcessAction(onGet, result);
                }
		    }, onError, onFail);
	}
	
	public void ClanMessage(string subject, string message, Action onComplete = null, Action<RequestResult> onGet = null,
		Action<RequestResult> onError = null, Action<string> onFail = null)
	{
		Dictionary<string, string> data = new Dictionary<string, string>();
        // Uses the same s and p keys as UserMessage but sends no recipient key.
        data.Add("s", "" + message);
        data.Add("p", "" + subject);
        NetworkHelper.SendReceiveData<RequestResult>("ClanMail", JsonHelper.ToJson(data), (result, str) =>
		{
			ProcessAction(onComplete);
            if (result != null)
            {
				ProcessAction(onGet, result);
            }
		}, onError, onFail);
	}
	
	public void DeleteMail(int mailId, Action onComplete = null, Action onGet = null,
		Action<RequestResult> onError = null, Action<string> onFail = null)
	{
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("n", "" + mailId);
        NetworkHelper.SendReceiveData<RequestResult>("DeleteMail", JsonHelper.ToJson(data), (receivedData, str) =>
        {
            ProcessAction(onComplete);
            if (receivedData != null)
            {
            	// The local copy is removed only after a non-null reply, and before onGet runs.
            	Query.instance.onDeleteMail(mailId);
				ProcessAction(onGet);
            }
        }, onError, onFail);
	}
	
	public void ReadMail(int mailId, Action onComplete = null, Action<RequestResult> onGet = null,
		Action<RequestResult> onError = null, Action<string> onFail = null)
	{
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("n", "" + mailId);
        NetworkHelper.SendReceiveData<RequestResult>("ReadMail", JsonHelper.ToJson(data), (receivedData, str) =>
        {
            ProcessAction(onComplete);
            if (receivedData != null)
            {
				// Marks the mail as read locally on a non-null reply; this method never invokes
				// onGet.
				Query.instance.onReadMail(mailId);
            }
        }, onError, onFail);
	}
	
	public void GetMail(Action onComplete = null, Action<RequestResult> onGet = null,
		Action<RequestResult> onError = null, Action<string> onFail = null)
	{
        NetworkHelper.SendReceiveData<RequestResult>("GetMail", JsonHelper.EmptyParameters, (receivedData, str) =>
        {
            ProcessAction(onComplete);
            if (receivedData != null)
            {
            	// Replaces the whole mailboxItems list with the list GetUMM parses from the reply
            	// data.
            	JSONObject d = new JSONObject(receivedData.Data, false);
				Query.instance.mailboxItems = Query.instance.GetUMM(d);
				ProcessAction(onGet, receivedData);
            }
        }, onError, onFail);
	}
	
	public void ClaimReward(Tanks.MailboxItem mail, Action onComplete = null, Action<Tanks.Bonus[]> onGet = null,
		Action<RequestResult> onError = null, Action<string> onFail = null)
	{
		Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("id", "" + mail.id);
        NetworkHelper.SendReceiveData<RequestResult>("ClaimMailReward", JsonHelper.ToJson(data), (receivedData, str) =>
		{
			ProcessAction(onComplete);
            if (receivedData != null)
            {
				Tanks.User user = Query.instance.CurrentUser;
				Tanks.Bonus[] bonuses = JsonHelper.JsonTo<Tanks.Bonus[]>(receivedData.Data);
				// Each returned bonus is added to the current user before MoneyChanged fires. A
				// Multi mail stays in the box with its rewards cleared, and any other type is
				// deleted locally.
				foreach (Tanks.Bonus bonus in bonuses)
				{
					user.AddNowBonus(bonus);
				}
				Query.instance.MoneyChanged();
				if (mail.type != Tanks.MailType.Multi)
				{
					Query.instance.onDeleteMail(mail.id);
				}
				else
				{
					mail.rewards = null;
				}
				ProcessAction(onGet, bonuses);
            }
		}, onError, onFail);
	}
	
	public bool HasUnreadMail()
	{
		// Returns false until GetMail has stored a list, and true as soon as one item is unread.
		if (Query.instance.mailboxItems == null) return false;
		foreach (Tanks.MailboxItem item in Query.instance.mailboxItems)
			if (!item.isRead)
				return true;
		return false;
	}
}
