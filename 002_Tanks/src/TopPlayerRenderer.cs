/*
 * Fills one row of a player ranking either from a UserBattle (the arena list) or from a
 * DeathMatchTop entry, and passes clicks to an optional callback. The arena overload also stores
 * the UserBattle that click handlers read back through GetUserBattle. The death-match overload
 * leaves that field as it was, hides the power column and takes the place from the entry itself.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Tanks;
using UnityEngine;

public class TopPlayerRenderer : MonoBehaviour
{
    public UILabel levelLabel;
    public UILabel nameLabel;
    public UILabel clanNameLabel;
    public UILabel powerLabel;
    public UILabel placeLabel;
    public UILabel ratingLabel;
    public UISprite clanIcon;
    public UISprite placeIcon;
    public UISprite bg;
    public UISprite powerIcon;
    public List<Color> colors;
    private UserBattle userBattle;
    /// <summary>
    /// Callback set by SetData. When it is null, clicking the row does nothing.
    /// </summary>
    private Action<TopPlayerRenderer> onClick;

    /// <summary>
    /// colors needs at least four entries: index 1 to 3 for the podium and index 0 for every other
    /// place.
    /// </summary>
    private Color GetPlaceColor(int place)
    {
        if ((place > 0) && (place <= 3))
        {
            return this.colors[place];
        }
        return this.colors[0];
    }

    /// <summary>
    /// Returns the entry passed to the arena overload of SetData. The death-match overload does not
    /// set it.
    /// </summary>
    public UserBattle GetUserBattle()
    {
        return this.userBattle;
    }

    private void OnClick()
    {
        if (this.onClick != null)
        {
            this.onClick(this);
        }
    }

    public void SetData(DeathMatchTop deathMatchInfo, Action<TopPlayerRenderer> onClick = null)
    {
        this.onClick = onClick;
        this.levelLabel.text = deathMatchInfo.lvl.ToString();
        this.nameLabel.text = deathMatchInfo.playerName;
        this.clanNameLabel.text = deathMatchInfo.clanName;
        this.clanIcon.spriteName = Clan.GetClanIconByLogoKey(deathMatchInfo.clanLogo);
        // Clan name and icon are shown only when the entry has a clan logo key. A null or empty
        // key hides both.
        this.clanNameLabel.gameObject.SetActive(!string.IsNullOrEmpty(deathMatchInfo.clanLogo));
        this.clanIcon.gameObject.SetActive(!string.IsNullOrEmpty(deathMatchInfo.clanLogo));
        // Death-match rows have no power value, so the label is emptied and the power icon is
        // hidden below.
        this.powerLabel.text = string.Empty;
        // Place 3 shows "3" and place 40 shows "40.".
        this.placeLabel.text = (deathMatchInfo.place <= 3) ? string.Empty + deathMatchInfo.place : deathMatchInfo.place + ".";
        this.placeLabel.color = this.GetPlaceColor(deathMatchInfo.place);
        this.placeIcon.gameObject.SetActive(deathMatchInfo.place <= 3);
        this.placeIcon.spriteName = deathMatchInfo.place + "_place_01";
        // In this overload the rating column holds the battles count.
        this.ratingLabel.text = deathMatchInfo.battles.ToString();
        this.powerIcon.gameObject.SetActive(false);
    }

    public void SetData(int place, UserBattle userBattle, Action<TopPlayerRenderer> onClick = null)
    {
        this.userBattle = userBattle;
        this.onClick = onClick;
        this.levelLabel.text = string.Empty + userBattle.userProfile.level;
        this.nameLabel.text = userBattle.userProfile.name;
        // With no clan, the labels keep whatever text they held before, but the next two lines
        // hide them.
        if (userBattle.userProfile.clan != null)
        {
            this.clanNameLabel.text = userBattle.userProfile.clan.name;
            this.clanIcon.spriteName = Clan.GetClanIconByLogoKey(userBattle.userProfile.clan.logo);
        }
        this.clanNameLabel.gameObject.SetActive(userBattle.userProfile.clan != null);
        this.clanIcon.gameObject.SetActive(userBattle.userProfile.clan != null);
        // Shows the squad power, and the power icon is switched back on at the end.
        this.powerLabel.text = string.Empty + userBattle.squadPower;
        this.placeLabel.text = (place <= 3) ? (string.Empty + place) : (place + ".");
        this.placeLabel.color = this.GetPlaceColor(place);
        this.placeIcon.gameObject.SetActive(place <= 3);
        this.placeIcon.spriteName = place + "_place_01";
        this.ratingLabel.text = userBattle.rating.ToString();
        this.powerIcon.gameObject.SetActive(true);
    }

    public void SetSelected(bool selected)
    {
        this.bg.color = !selected ? ((Color) new Color32(0x6f, 0x72, 0x45, 0xff)) : ((Color) new Color32(0x71, 0x8d, 0x20, 0xff));
    }
}
