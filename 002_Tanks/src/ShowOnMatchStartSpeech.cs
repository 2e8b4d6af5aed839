/*
 * Behavior Designer action that pauses the match and types out a localized greeting for the
 * current map in the tutorial screen. OnStart queues a key built from the scene's MapConfig plus
 * ".greetings", ShowNextMessage pops keys and hands them to Show, and OnUpdate reveals the text
 * over time and then waits for a tap. Once the queue is empty the box is hidden, the time scale is
 * restored and the task reports Success.
 */
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class ShowOnMatchStartSpeech : BehaviorDesigner.Runtime.Tasks.Action
{
    private const double SymbolsPerSecond = 50.0;
    private const double TimeBetweenMessages = 2.0;
    private MessageState state = MessageState.None;
    private String messageToShow;
    private double timeStart;
    private double timeEnd;
    private double timeToShowNext;
    private bool waitForTap;
    private List<string> messagesToShow = new List<string>();
    private TutorScreen ts;
    private GameObject messageBox;
    private UILabel message;
    private GameObject textWindow;
    private bool completed;

    private DateTime t1970 = new DateTime(1970, 1, 1, 0, 0, 0);

    /// <summary>
    /// Wall-clock seconds are used because Time.timeScale is 0 while a message shows, which would
    /// freeze scaled game time and stall the typing.
    /// </summary>
    private double getTime()
    {
        DateTime nowTime = DateTime.UtcNow;
        TimeSpan span = nowTime - t1970;
        return span.TotalSeconds;
    }

    public override void OnStart()
    {
        // FindObjectsOfTypeAll also returns inactive objects, so the hidden tutorial screen is
        // found, and the first one returned is used.
        messageBox = Resources.FindObjectsOfTypeAll<TutorScreen>()[0].gameObject;
        ts = messageBox.GetComponent<TutorScreen>();
        message = ts.message;
        textWindow = ts.textWindow;
        // waitForTap is never cleared in this class, so in Waiting only a tap advances and the
        // TimeBetweenMessages timer never fires.
        waitForTap = true;
        messagesToShow.Add(ScenesLoader.instance.GetCurrentScene().MapConfig + ".greetings");
        ShowNextMessage();
    }

    public void TextClicked()
    {
        if (state == MessageState.Printing)
        {
            timeEnd = getTime();
        }
        else
        {
            ShowNextMessage();
        }
    }

    private void Show(String messageOut)
    {
        if (messageOut == null)
        {
            return;
        }
        
        Time.timeScale = 0.0f;
        
        messageBox.SetActive(true);
        textWindow.SetActive(true);
        
        messageBox.GetComponent<TutorScreen>().avatar.collider.enabled = true;
        
        timeStart = getTime();
        // Typing time is the key's length at 50 characters per second, so a 25-character key takes
        // 0.5 s.
        timeEnd = timeStart + (messageOut.Length / SymbolsPerSecond);
        
        messageToShow = Localization.Get(messageOut);
        
        ts.reanchorText(messageToShow, string.Empty);
        state = MessageState.Printing;
    }

    private void ShowNextMessage()
    {
        ts.textClicked = false;
        if (messagesToShow == null || messagesToShow.Count < 1)
        {
            state = MessageState.None;
            messageBox.SetActive(false);
            Time.timeScale = 1.0f;
            completed = true;
        }
        else
        {
            string message = messagesToShow[0];
            messagesToShow.RemoveAt(0);
            // Keys missing from Localization are logged and skipped by recursing to the next one.
            if (Localization.Exists(message))
            {
                Show(message);
            }
            else
            {
                Debug.LogWarning(String.Format("Key:{0} not found for OnMatchStartSpeech", message));
                ShowNextMessage();
            }
        }
    }

    private enum MessageState
    {
        None,
        Printing,
        Waiting
    }

    public override TaskStatus OnUpdate()
    {
        if (state == MessageState.Printing)
        {
            if (ts.textClicked)
            {
                timeEnd = getTime();
            }
            if (string.IsNullOrEmpty(messageToShow))
            {
                ShowNextMessage();
            }
            double timeCurrent = getTime();
            double timeTotal = timeEnd-timeStart;
            // Fraction of the typing time elapsed, with a zero span treated as 1 s. At 0.5 a
            // 40-character text shows its first 20 characters, and the clamp keeps at least one
            // visible.
            double timePercent = (timeCurrent - timeStart) / ((timeTotal > 0) ? timeTotal : 1.0d);
            if (messageToShow.Length > 0)
            {
                int substringLength = Mathf.Clamp((int) (messageToShow.Length*timePercent), 1, messageToShow.Length);
                message.text = messageToShow.Substring(0, substringLength);
            }
            else
            {
                Debug.Log("Trouble with text");
            }
            
            if (timePercent >= 1.0d)
            {
                state = MessageState.Waiting;
                timeToShowNext = timeCurrent + TimeBetweenMessages;
            }
        }
        else if (state == MessageState.Waiting)
        {
           if ((getTime() >= timeToShowNext) && !waitForTap)
            {
                ShowNextMessage();
            }
        }
        // A tap during Printing first shortens timeEnd above and then advances here in the same
        // frame, so it skips to the next message.
        if (ts.textClicked)
        {
            ShowNextMessage();
        }
        if (completed)
        {
            return TaskStatus.Success;
        }
        return TaskStatus.Running;
    }
}
