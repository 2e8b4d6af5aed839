/*
 * Fills one top-list row with a clan's name, logo sprite and points from a TournamentDivisionTop
 * record.
 */
using UnityEngine;

public class TournamentTopElementRenderer : MonoBehaviour
{

    public UILabel clanNameLabel;
    public UISprite clanIcon;
    public UILabel pointsLabel;

    public void SetData(TournamentDivisionTop record)
    {
        clanNameLabel.text = record.clanName;
        clanIcon.spriteName = Clan.GetClanIconByLogoKey(record.clanLogo);
        pointsLabel.text = record.points.ToString();
    }
}
