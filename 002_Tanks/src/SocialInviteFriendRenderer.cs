/*
 * Shows one invitable social-network contact with its place, full name and a downloaded photo, and
 * tracks whether the player selected it. SetData resets the selection and starts the photo
 * download on a coroutine run by Query.instance. Each loaded texture replaces and destroys the
 * previous one, and the last is destroyed with the row.
 */
using UnityEngine;
using System.Collections;
using Tanks;
using System;

public class SocialInviteFriendRenderer : MonoBehaviour 
{
	public UILabel	 			placeLabel			= null;
	public UILabel	 			nameLabel			= null;
	public UITexture			icon				= null;
	public UISprite				check				= null;
	public UISprite				bg				    = null;
	
	public Color 				activeColor			;
	public Color 				inactiveColor		;
	
	private SocialFriend 		friend 				= null;
	private Action				onClick 			= null;
	private bool 				selected 			= false;
	private Texture				loadedTexture		= null;
	
    public void SetData(SocialFriend friend, int index, Action onClick)
	{
		this.friend 			= friend;
		this.onClick 			= onClick;

		placeLabel.text 		= 				index.ToString() + ".";
		nameLabel.text 			= 				friend.name + " " + friend.surname;
		
		SetSelected(false);
			
		LoadPictureURL(friend.photo, OnLoad);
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
		// Only the background colour marks selection; IsSelected is what OnSendInviteClick reads.
		bg.color = selected ? activeColor : inactiveColor;
	}
	
	public bool IsSelected()
	{
		return selected;
	}
	
	
	public SocialFriend GetFriend()
	{
		return friend;
	}
	
	private void LoadPictureURL(string url, Action<Texture> callback)
	{
        Query.instance.RunCoroutine(LoadPictureEnumerator(url, OnLoad));
	}
	
	private IEnumerator LoadPictureEnumerator(string url, Action<Texture> callback)
	{
		WWW www = new WWW(url);
		yield return www;
		
		// Errors are only logged. On success, the texture is applied only while the row still
		// exists, because the coroutine runs on Query.instance and can outlive it.
		if(!string.IsNullOrEmpty(www.error))
		{
			Debug.Log("WWW error: "+www.error + ":"+url);	
		}
		else if (this != null)
		{
			callback(www.texture);
		}
		www.Dispose();
	}
	
	private void OnLoad(Texture texture)
	{
		if (loadedTexture != null) Destroy(loadedTexture);
		loadedTexture = texture;
		icon.mainTexture = texture;
	}
	
	private void OnDestroy()
	{
		if (loadedTexture != null) Destroy(loadedTexture);
	}
}
