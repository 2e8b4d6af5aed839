/*
 * Fills one row of the friends list from a Friend record and keeps its selection highlight.
 * SetData must run first. It stores the friend and the click callback, writes the labels, and
 * shows the gold, level and rating widgets according to the activity value. It then clears the
 * selection and starts an avatar download on a coroutine hosted by Query.instance. Each downloaded
 * texture replaces and destroys the previous one, and the last is destroyed with the row.
 */
using UnityEngine;
using System.Collections;
using Tanks;
using System;

public class FriendRenderer : MonoBehaviour 
{
	public UILabel	 	ratingLabel			= null;
	public UILabel	 	rewardLabel			= null;
	public UILabel	 	placeLabel			= null;
	public UILabel	 	clanNameLabel		= null;
	public UILabel	 	nameLabel			= null;
	public UILabel	 	levelLabel			= null;
	public UILabel	 	lastSeenLabel		= null;
	public UITexture	icon				= null;
	public UISprite 	clanIcon			= null;
	public UISprite 	goldContainer		= null;
	public UISprite		leftPart			= null;
	public UISprite		topPart			 	= null;
	public UISprite 	bottomPart			= null;
	public UISprite 	levelContainer		= null;
	public UISprite 	ratingIcon			= null;

	public Color 		activeColor			;
	public Color 		inactiveColor		;
	public Color 		nonActivatedColorBottom;
	public Color 		nonActivatedColorTop;
	
	private Friend 		friend 				= null;
	private Action		onClick 			= null;
	private bool 		selected 			= false;
	private Texture		loadedTexture		= null;
	
    public void SetData(Friend friend, int index, Action onClick)
	{
		this.friend = 						friend;
		this.onClick = 						onClick;

		ratingLabel.text = 					friend.rating.ToString();
		rewardLabel.text = 					Settings.Get<JSONObject>(Def.UserFriendReward).n.ToString();
		placeLabel.text = 					index.ToString() + ".";
        clanNameLabel.text = friend.clan_name;
		nameLabel.text = 					friend.name;
		levelLabel.text = 					friend.level.ToString();
		// A negative activity marks a friend who is not activated yet. That friend gets a
		// localized text and a separate bottom colour instead of a last-seen time.
		lastSeenLabel.text = friend.activity < 0 ? Localization.Get("friendsPopup.notActivatedYet") : FormatTime(friend.days);
        clanIcon.spriteName                 = Clan.GetClanIconByLogoKey(friend.clan_logo);
		bottomPart.color = friend.activity < 0 ? nonActivatedColorBottom : inactiveColor;

		// Gold shows only for activity 1; level and rating show for any activity above -1.
		goldContainer.gameObject.SetActive(friend.activity == 1);
		levelContainer.gameObject.SetActive(friend.activity > -1);
		ratingIcon.gameObject.SetActive(friend.activity > -1);
		ratingLabel.gameObject.SetActive(friend.activity > -1);
		SetSelected(false);
		LoadPictureURL(friend.pic, OnLoad);
	}

	private string FormatTime(int minutes)
	{
		return Utility.TimeUtility.TimeAgo(TimeSpan.FromMinutes(minutes));
	}
	
	private void OnLoad(Texture texture)
	{
		// The coroutine runs on Query.instance, not on this row, so it can finish after the row is
		// destroyed; Unity's overloaded null check catches that case.
		if (this == null || icon == null)
		{
			return;
		}
		// Destroying the previous texture before replacing it keeps repeated loads from leaving
		// textures behind.
		if (loadedTexture != null) Destroy(loadedTexture);
		loadedTexture = texture;
		icon.mainTexture = texture;
	}
	
	private void OnDestroy()
	{
		if (loadedTexture != null) Destroy(loadedTexture);
	}

	public void OnClick()
	{
		if (onClick != null)
		{
			onClick();
		}
	}
	
	public void SetSelected(bool isSelected)
	{
		selected = isSelected;
		UpdateColors();
	}
	
	public Friend GetFriend()
	{
		return friend;
	}

	private IEnumerator LoadPictureEnumerator(string url, Action<Texture> callback)
	{                    
		WWW www = new WWW(url);
		yield return www;
		if(!string.IsNullOrEmpty(www.error))
		{
			Debug.Log("WWW error: "+www.error + ":"+url);	
		}
		else
        {
			callback(www.texture);
        }
		www.Dispose();
    }
	
	public void LoadPictureURL(string url, Action<Texture> callback)
	{
		Query.instance.RunCoroutine(LoadPictureEnumerator(url, callback));
	}

	private void UpdateColors()
	{
		// Selection wins. An unselected row uses the not-activated top colour when activity is
		// negative, and otherwise the inactive colour.
		var backgroundColor = selected ? activeColor : friend.activity < 0 ? nonActivatedColorTop : inactiveColor;
		topPart.color = backgroundColor;
		leftPart.color = backgroundColor;
	}
}
