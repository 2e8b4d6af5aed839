/*
 * Fills one row of the clan ranking from a Clan and its place, and opens that clan's remote
 * profile when the row is clicked. SetData has to run before any click, because OnClick reads the
 * clan that SetData stores.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class TopClanRenderer : MonoBehaviour
{
    public UILabel leaderNameLabel;
    public UILabel clanNameLabel;
    public UILabel powerLabel;
    public UILabel placeLabel;
    public UILabel membersLabel;
    public UISprite clanIcon;
    public UISprite placeIcon;
    public UISprite bg;
    public List<Color> colors;
    private Clan clan;

    /// <summary>
    /// colors must hold at least four entries. Places 1 to 3 use their own index, and every other
    /// place, including zero or negative ones, uses index 0.
    /// </summary>
    private Color GetPlaceColor(int place)
    {
        if ((place > 0) && (place <= 3))
        {
            return this.colors[place];
        }
        return this.colors[0];
    }

    private void OnClick()
    {
        ClanRemoteProfileMenu.Show(this.clan, true, null);
    }

    public void SetData(int place, Clan clan)
    {
        this.clan = clan;
        this.leaderNameLabel.text = clan.leaderName;
        this.clanNameLabel.text = clan.name;
        this.clanIcon.spriteName = Clan.GetClanIconByLogoKey(clan.logo);
        this.powerLabel.text = string.Empty + clan.power;
        // Podium places show a bare number and the rest get a trailing dot: place 2 shows "2", and
        // place 12 shows "12.".
        this.placeLabel.text = (place <= 3) ? (string.Empty + place) : (place + ".");
        this.placeLabel.color = this.GetPlaceColor(place);
        this.placeIcon.gameObject.SetActive(place <= 3);
        // The sprite name is set even when the icon is hidden, for example "12_place_01" for place
        // 12.
        this.placeIcon.spriteName = place + "_place_01";
        // Shows players over places, so 18 and 25 give "18/25".
        this.membersLabel.text = clan.players + "/" + clan.places;
    }

    public void SetSelected(bool selected)
    {
        // Switches the background between two fixed colors, one for the selected row and one for
        // the others.
        this.bg.color = !selected ? ((Color) new Color32(0x6f, 0x72, 0x45, 0xff)) : ((Color) new Color32(0x71, 0x8d, 0x20, 0xff));
    }
}
