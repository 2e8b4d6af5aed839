/*
 * Fills one row of the tournament division ranking from a TournamentDivisionTop entry and its
 * place, showing the leader, clan name, clan icon and points. The place label, place icon and
 * selection background follow the same rules as the clan and player rows.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class TopTournamentRenderer : MonoBehaviour
{
    public UILabel leaderNameLabel;
    public UILabel clanNameLabel;
    public UILabel ratingLabel;
    public UILabel placeLabel;
    public UISprite clanIcon;
    public UISprite placeIcon;
    public UISprite bg;
    public List<Color> colors;
    private TournamentDivisionTop top;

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

    public void SetData(int place, TournamentDivisionTop top)
    {
        this.top = top;
        this.leaderNameLabel.text = top.clanLeaderName;
        this.clanNameLabel.text = top.clanName;
        this.clanIcon.spriteName = Clan.GetClanIconByLogoKey(top.clanLogo);
        // The entry's points go in the rating column.
        this.ratingLabel.text = top.points.ToString();
        // Place 1 shows "1" and place 7 shows "7.".
        this.placeLabel.text = (place <= 3) ? (string.Empty + place) : (place + ".");
        this.placeLabel.color = this.GetPlaceColor(place);
        this.placeIcon.gameObject.SetActive(place <= 3);
        this.placeIcon.spriteName = place + "_place_01";
    }

    public void SetSelected(bool selected)
    {
        // Switches the background between two fixed colors, one for selected and one for
        // unselected.
        this.bg.color = !selected ? ((Color) new Color32(0x6f, 0x72, 0x45, 0xff)) : ((Color) new Color32(0x71, 0x8d, 0x20, 0xff));
    }
}
