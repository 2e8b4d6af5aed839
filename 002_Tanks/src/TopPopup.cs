/*
 * Shows a leaderboard popup with four tabs, for clans, arena players, tournament divisions and
 * death match, plus searches for a player by tag or a division by name. Show stores the four lists
 * and the current user's clan and arena entry, then Init runs SetData to open the requested page.
 * Each tab handler restyles the tabs, shows one container, empties all four tables and closes any
 * context menu before its Fill method builds rows from the stored lists. Clicking an arena row
 * opens a TopContextMenu at the hint spawn point, and dragging the player list closes it again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Tanks;
using UnityEngine;

public class TopPopup : UIMenu
{
    public GameObject divisionItemPrefab;
    public GameObject playerItemPrefab;
    public GameObject tournamentItemPrefab;
    public GameObject tripleDotsPrefab;
    public UIWidget clansContainer;
    public UIScrollView clansScrollView;
    public UITable clanTable;
    public UIWidget playersContainer;
    public UIScrollView playersScrollView;
    public UITable playersTable;
    public UIWidget tournamentContainer;
    public UIScrollView tournamentScrollView;
    public UITable tournamentTable;
    public UIWidget deathMatchContainer;
    public UIScrollView deathMatchScrollView;
    public UITable deathMatchTable;
    public UIButton tab1;
    public UILabel tab1Label;
    public UIButton tab2;
    public UILabel tab2Label;
    public UIButton tab3;
    public UILabel tab3Label;
    public UIButton tab4;
    public UILabel tab4Label;
    public GameObject hintSpawnPoint;
    /// <summary>
    /// Show sets these four lists once. A null list leaves its tab with no rows.
    /// </summary>
    private List<Clan> clanList;
    private List<UserBattle> playersList;
    private List<TournamentDivisionTop> tournamentDivisionList;
    private List<DeathMatchTop> deathMatchList;
    /// <summary>
    /// The current user's own clan and arena entry. They are used to highlight the user's row, or
    /// to append it below the list when the user ranks beyond it.
    /// </summary>
    private Clan currentClan;
    private UserBattle currentBattle;

    public void Awake()
    {
        // Dragging the player list closes any open context menu, so it doesn't stay behind while
        // its row scrolls away.
        this.playersScrollView.onDragStarted = TopContextMenu.CloseInstance;
    }

    public void OnDestroy()
    {
        // Removes the hook that Awake set, once the popup is destroyed.
        this.playersScrollView.onDragStarted = null;
    }

    public void OnBtnClickClose()
    {
        this.Close();
    }

    public void OnClanTabClick()
    {
        // The chosen tab gets the tab_01 sprite and a light label, and the other three get the
        // inactive sprite and a darker label.
        this.tab1.normalSprite = "tab_01";
        this.tab1Label.color = new Color32(0xdf, 0xe8, 0xbb, 0xff);
        this.tab2.normalSprite = "tab_inactive_01";
        this.tab2Label.color = new Color32(0x89, 0x8a, 0x47, 0xff);
        this.tab3.normalSprite = "tab_inactive_01";
        this.tab3Label.color = new Color32(0x89, 0x8a, 0x47, 0xff);
        this.tab4.normalSprite = "tab_inactive_01";
        this.tab4Label.color = new Color32(0x89, 0x8a, 0x47, 0xff);
        this.clansContainer.gameObject.SetActive(true);
        this.playersContainer.gameObject.SetActive(false);
        this.tournamentContainer.gameObject.SetActive(false);
        this.deathMatchContainer.gameObject.SetActive(false);
        // All four tables are emptied, not just this one. That way only the chosen tab holds rows,
        // and clicking the same tab again does not stack duplicate rows.
        UIUtility.ClearUIGridOrTable(this.playersTable.transform);
        UIUtility.ClearUIGridOrTable(this.clanTable.transform);
        UIUtility.ClearUIGridOrTable(this.tournamentTable.transform);
        UIUtility.ClearUIGridOrTable(this.deathMatchTable.transform);
        // Closes the menu because the row it was opened for has just been removed.
        TopContextMenu.CloseInstance();
        this.FillDivisionTopTab();
    }

    public void OnDeathMatchTabClick()
    {
        this.tab1.normalSprite = "tab_inactive_01";
        this.tab1Label.color = new Color32(0x89, 0x8a, 0x47, 0xff);
        this.tab2.normalSprite = "tab_inactive_01";
        this.tab2Label.color = new Color32(0x89, 0x8a, 0x47, 0xff);
        this.tab3.normalSprite = "tab_inactive_01";
        this.tab3Label.color = new Color32(0x89, 0x8a, 0x47, 0xff);
        this.tab4.normalSprite = "tab_01";
        this.tab4Label.color = new Color32(0xdf, 0xe8, 0xbb, 0xff);
        this.clansContainer.gameObject.SetActive(false);
        this.playersContainer.gameObject.SetActive(false);
        this.tournamentContainer.gameObject.SetActive(false);
        this.deathMatchContainer.gameObject.SetActive(true);
        UIUtility.ClearUIGridOrTable(this.playersTable.transform);
        UIUtility.ClearUIGridOrTable(this.clanTable.transform);
        UIUtility.ClearUIGridOrTable(this.tournamentTable.transform);
        UIUtility.ClearUIGridOrTable(this.deathMatchTable.transform);
        TopContextMenu.CloseInstance();
        this.FillDeathMatchTopTab();
    }

    private void FillArenaTopTab()
    {
        // A null list returns before any row is added or the table is repositioned.
        if (this.playersList == null)
        {
            return;
        }
        for (int i = 0; i < this.playersList.Count; i++)
        {
            GameObject go = NGUITools.AddChild(this.playersTable.gameObject, this.playerItemPrefab);
            // Rows are numbered by list order, so index 0 becomes place 1. Each row opens the
            // context menu through OnPlayerClick.
            go.GetComponent<TopPlayerRenderer>().SetData(i + 1, this.playersList[i], this.OnPlayerClick);
        }
        // Place 0 means the user has no arena ranking, so nothing is highlighted or appended.
        if ((this.currentBattle != null) && (this.currentBattle.place != 0))
        {
            if (this.currentBattle.place <= this.playersList.Count)
            {
                // Finds the row by place minus 1, which relies on the table's child order matching
                // the order the rows were added.
                this.playersTable.GetChildList()[this.currentBattle.place - 1].GetComponent<TopPlayerRenderer>().SetSelected(true);
            }
            else
            {
                // When the user ranks beyond the list, a dots row and then the user's own row are
                // appended. With 100 rows and place 250, the table shows 100 rows, dots, then
                // "250." highlighted. The own row gets no click callback, so it opens no menu.
                GameObject go = NGUITools.AddChild(this.playersTable.gameObject, this.tripleDotsPrefab);
                go = NGUITools.AddChild(this.playersTable.gameObject, this.playerItemPrefab);
                go.GetComponent<TopPlayerRenderer>().SetData(this.currentBattle.place, this.currentBattle, null);
                go.GetComponent<TopPlayerRenderer>().SetSelected(true);
            }
        }
        // Resets the scroll view once the table has laid out the new rows.
        this.playersTable.onReposition = this.playersScrollView.ResetPosition;
        this.playersTable.Reposition();
    }

    private void FillDeathMatchTopTab()
    {
        if (this.deathMatchList == null)
        {
            return;
        }
        for (int i = 0; i < this.deathMatchList.Count; i++)
        {
            GameObject go = NGUITools.AddChild(this.deathMatchTable.gameObject, this.playerItemPrefab);
            // Each entry carries its own place, and the row gets no click callback.
            go.GetComponent<TopPlayerRenderer>().SetData(this.deathMatchList[i], null);
            // Highlights every entry whose userId matches the current user. No extra row is
            // appended when the user is absent from the list.
            if (this.deathMatchList[i].userId == Query.instance.CurrentUser.id)
            {
                go.GetComponent<TopPlayerRenderer>().SetSelected(true);
            }
        }
        this.deathMatchTable.onReposition = this.deathMatchScrollView.ResetPosition;
        this.deathMatchTable.Reposition();
    }

    private void FillDivisionTopTab()
    {
        if (this.clanList == null)
        {
            return;
        }
        for (int i = 0; i < this.clanList.Count; i++)
        {
            GameObject go = NGUITools.AddChild(this.clanTable.gameObject, this.divisionItemPrefab);
            // Places are again index plus 1.
            go.GetComponent<TopClanRenderer>().SetData(i + 1, this.clanList[i]);
        }
        if ((this.currentClan != null) && (this.currentClan.place != 0))
        {
            if (this.currentClan.place <= this.clanList.Count)
            {
                this.clanTable.GetChildList()[this.currentClan.place - 1].GetComponent<TopClanRenderer>().SetSelected(true);
            }
            else
            {
                GameObject go = NGUITools.AddChild(this.clanTable.gameObject, this.tripleDotsPrefab);
                go = NGUITools.AddChild(this.clanTable.gameObject, this.divisionItemPrefab);
                TopClanRenderer topClan = go.GetComponent<TopClanRenderer>();
                // Unlike the arena branch, this one checks the renderer component for null before
                // using it.
                if (topClan != null)
                {
                    topClan.SetData(this.currentClan.place, this.currentClan);
                    topClan.SetSelected(true);
                }
            }
        }
        this.clanTable.onReposition = this.clansScrollView.ResetPosition;
        this.clanTable.Reposition();
    }

    private void FillTournamentTopTab()
    {
        if (this.tournamentDivisionList == null)
        {
            return;
        }
        for (int i = 0; i < this.tournamentDivisionList.Count; i++)
        {
            GameObject go = NGUITools.AddChild(this.tournamentTable.gameObject, this.tournamentItemPrefab);
            go.GetComponent<TopTournamentRenderer>().SetData(i + 1, this.tournamentDivisionList[i]);
        }
        // The tournament row to highlight is picked by the current clan's place, and only when
        // that place lies within the list. Otherwise nothing is highlighted and no row is
        // appended.
        if (((this.currentClan != null) && (this.currentClan.place != 0)) && (this.currentClan.place <= this.tournamentDivisionList.Count))
        {
            this.tournamentTable.GetChildList()[this.currentClan.place - 1].GetComponent<TopTournamentRenderer>().SetSelected(true);
        }
        this.tournamentTable.onReposition = this.tournamentScrollView.ResetPosition;
        this.tournamentTable.Reposition();
    }

    public static TopPopup Show(List<Clan> clanList, List<UserBattle> userBattles, List<TournamentDivisionTop> tournamentDivisionTops, List<DeathMatchTop> deathMatchList, Clan currentClan, UserBattle currentBattle, int page = 1)
    {
        // Creates the popup under the UIRoot from the prefab at this resource path.
        GameObject g = UIMenu.Create<UIRoot, TopPopup>("GUI/popups/top/TopPopup", Vector4.zero, true);
        TopPopup instance = g.GetComponent<TopPopup>();
        instance.clanList = clanList;
        instance.playersList = userBattles;
        instance.tournamentDivisionList = tournamentDivisionTops;
        instance.deathMatchList = deathMatchList;
        instance.currentClan = currentClan;
        instance.currentBattle = currentBattle;
        // The lambda captures page, so the tab opens only when Init invokes the callback.
        instance.Init(() => instance.SetData(page));
        return instance;
    }

    /// <summary>
    /// Page 1 opens clans, 2 arena, 3 tournament and 4 death match. Any other value opens no tab
    /// and fills no table.
    /// </summary>
    private void SetData(int page)
    {
        int curPage = page;
        if (curPage == 2)
        {
            this.OnPlayersTabClick();
        }
        else
        {
            if (curPage == 3)
            {
                this.OnTournamentTabClick();
                return;
            }
            if (curPage == 4)
            {
                this.OnDeathMatchTabClick();
                return;
            }
            if (curPage == 1)
            {
                this.OnClanTabClick();
            }
        }
    }

    public void OnTournamentTabClick()
    {
        this.tab1.normalSprite = "tab_inactive_01";
        this.tab1Label.color = new Color32(0x89, 0x8a, 0x47, 0xff);
        this.tab2.normalSprite = "tab_inactive_01";
        this.tab2Label.color = new Color32(0x89, 0x8a, 0x47, 0xff);
        this.tab3.normalSprite = "tab_01";
        this.tab3Label.color = new Color32(0xdf, 0xe8, 0xbb, 0xff);
        this.tab4.normalSprite = "tab_inactive_01";
        this.tab4Label.color = new Color32(0x89, 0x8a, 0x47, 0xff);
        this.clansContainer.gameObject.SetActive(false);
        this.playersContainer.gameObject.SetActive(false);
        this.tournamentContainer.gameObject.SetActive(true);
        this.deathMatchContainer.gameObject.SetActive(false);
        UIUtility.ClearUIGridOrTable(this.playersTable.transform);
        UIUtility.ClearUIGridOrTable(this.clanTable.transform);
        UIUtility.ClearUIGridOrTable(this.tournamentTable.transform);
        UIUtility.ClearUIGridOrTable(this.deathMatchTable.transform);
        TopContextMenu.CloseInstance();
        this.FillTournamentTopTab();
    }

    public void OnPlayersTabClick()
    {
        this.tab1.normalSprite = "tab_inactive_01";
        this.tab1Label.color = new Color32(0x89, 0x8a, 0x47, 0xff);
        this.tab2.normalSprite = "tab_01";
        this.tab2Label.color = new Color32(0xdf, 0xe8, 0xbb, 0xff);
        this.tab3.normalSprite = "tab_inactive_01";
        this.tab3Label.color = new Color32(0x89, 0x8a, 0x47, 0xff);
        this.tab4.normalSprite = "tab_inactive_01";
        this.tab4Label.color = new Color32(0x89, 0x8a, 0x47, 0xff);
        this.clansContainer.gameObject.SetActive(false);
        this.playersContainer.gameObject.SetActive(true);
        this.tournamentContainer.gameObject.SetActive(false);
        this.deathMatchContainer.gameObject.SetActive(false);
        UIUtility.ClearUIGridOrTable(this.playersTable.transform);
        UIUtility.ClearUIGridOrTable(this.clanTable.transform);
        UIUtility.ClearUIGridOrTable(this.tournamentTable.transform);
        UIUtility.ClearUIGridOrTable(this.deathMatchTable.transform);
        TopContextMenu.CloseInstance();
        this.FillArenaTopTab();
    }

    public void OnPlayerSearchClick()
    {
        TopSearchPopup.Show(this.OnPlayerSearch, false);
    }

    private void OnPlayerSearch(string battleTag)
    {
        if (string.IsNullOrEmpty(battleTag))
        {
            DialogScreen.ShowInfo(Localization.Get("ERRNOSUCHUSER"), null, null, null, null);
        }
        else
        {
            // Drops one leading '#', so a tag typed with or without it gives the same id.
            battleTag = !battleTag.StartsWith("#") ? battleTag : battleTag.Substring(1);
            // TriHex.GetNumber turns the tag into a numeric user id, the reverse of GetCode in
            // TopContextMenu.
            int id = TriHex.GetNumber(battleTag);
            // The wait screen stays up until either callback hides it.
            ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
            UserService.Instance.GetPlayerProfileById(id, null, delegate (UserProfile userProfile)
            {
                ActionScreen.Hide();
                RemoteUserProfileMenu.Show(userProfile);
            }, delegate (RequestResult error)
            {
                ActionScreen.Hide();
                DialogScreen.ShowInfo(Localization.Get(error.ErrorKey), null, null, null, null);
            }, null);
        }
    }

    public void OnDivisionSearchClick()
    {
        TopSearchPopup.Show(this.OnDivisionSearch, true);
    }

    private void OnDivisionSearch(string inputDivisionName)
    {
        if (string.IsNullOrEmpty(inputDivisionName))
        {
            // An empty name shows the no-such-clan message without sending a request.
            DialogScreen.ShowInfo(Localization.Get("ERRNOSUCHCLAN"), null, null, null, null);
        }
        else
        {
            ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
            // Looks up the clan by the typed name, then hides the wait screen and shows either the
            // clan's profile or the localized error.
            ClanService.Instance.GetClanByName(inputDivisionName, null, delegate (Clan clan)
            {
                ActionScreen.Hide();
                ClanRemoteProfileMenu.Show(clan, true, null);
            }, delegate (RequestResult error)
            {
                ActionScreen.Hide();
                DialogScreen.ShowInfo(Localization.Get(error.ErrorKey), null, null, null, null);
            }, null);
        }
    }

    private void OnPlayerClick(TopPlayerRenderer renderer)
    {
        // Moves the hint spawn point to the clicked row's world position, then pins its local x at
        // -345 while keeping the row's height. This places the menu in a fixed column beside the
        // row.
        this.hintSpawnPoint.transform.position = new Vector3(renderer.transform.position.x, renderer.transform.position.y, renderer.transform.position.z);
        this.hintSpawnPoint.transform.localPosition = new Vector3(-345f, this.hintSpawnPoint.transform.localPosition.y, this.hintSpawnPoint.transform.localPosition.z);
        // Parents the menu under the spawn point so it opens at that spot.
        TopContextMenu.Show(renderer.GetUserBattle(), this.hintSpawnPoint.gameObject);
    }
}
