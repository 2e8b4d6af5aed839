/*
 * Holds optional callbacks for mission start, win, loss and game end. The properties only get and
 * set the backing delegates, which stay null until assigned.
 */
using System;

public class MissionActions
{
    private Action onStart;
    private Action onWin;
    private Action onLose;
    private Action onGameEnd;

    public Action OnStart
    {
        get { return onStart; }
        set { onStart = value; }
    }

    public Action OnWin
    {
        get { return onWin; }
        set { onWin = value; }
    }

    public Action OnLose
    {
        get { return onLose; }
        set { onLose = value; }
    }

    public Action OnGameEnd
    {
        get { return onGameEnd; }
        set { onGameEnd = value; }
    }
}
