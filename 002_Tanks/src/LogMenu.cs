/*
 * Battle log screen with one row per UserBattleLog in a scrollable grid; each row has an info
 * button that opens an opponent popup. At most one info popup is kept in logMenuInfoMenu. It is
 * closed when the list is rebuilt, when a new one opens, or when a drag starts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = System.Object;

public class LogMenu : UIMenu
{
    public GameObject stateRendererPrefab;

    public UIGrid gridLog;
    public UIScrollView logScrollView;

    public GameObject noRecordsContainer;
    public GameObject infoSpawnPoint;

    private UIMenu logMenuInfoMenu;

    private List<UserBattleLog> data;

    public static LogMenu Show(List<UserBattleLog> data)
    {
        GameObject activeScreen = UIMenu.Create<UIRoot, LogMenu>("GUI/popups/logs/LogMenu", Vector4.zero);
        LogMenu instance = activeScreen.GetComponent<LogMenu>();

        // A null list becomes empty, so SetData can always iterate.
        instance.data = data == null ? new List<UserBattleLog>() : data;
        instance.Init(delegate
        {
            instance.SetData(instance.data);
        });

        return instance;
    }

    private void SetData(List<UserBattleLog> logsData)
    {
        CloseInfoMenu();

        logScrollView.onDragStarted = CloseInfoMenu;

        UIUtility.ClearUIGridOrTable(gridLog.transform);
        foreach (var log in logsData)
        {
            GameObject goState = NGUITools.AddChild(gridLog.gameObject, stateRendererPrefab);
            LogMenuStateRenderer stateRenderer = goState.GetComponent<LogMenuStateRenderer>();
            // The lambda captures the loop's log, so each row's button opens info for its own
            // entry.
            stateRenderer.SetData(log, () => OnBtnClickInfo(infoSpawnPoint, log));
        }
        // Set before Reposition so the scroll view resets once the rows are laid out.
        gridLog.onReposition = logScrollView.ResetPosition;
        gridLog.Reposition();
    }

    //@Explanation - Привязка срабатывания анонимных событий из NGUI
    public void OnBtnClickClose()
    {
        Close();
    }

    private void OnBtnClickInfo(GameObject infoSpawnPoint, UserBattleLog battleLog)
    {
        if (logMenuInfoMenu != null)
        {
            logMenuInfoMenu.Close();
        }

        // The popup is parented to this menu and then moved to the spawn point's world position.
        logMenuInfoMenu = ArenaOpponentInfo.Show(gameObject, battleLog, null, 3f);
        logMenuInfoMenu.transform.position = infoSpawnPoint.transform.position;
    }

    private void CloseInfoMenu()
    {
        if (logMenuInfoMenu != null)
        {
            logMenuInfoMenu.Close();
            logMenuInfoMenu = null;
        }
    }
}
