/*
 * Behavior Designer action that pauses the game and types a configured list of localized messages
 * into the tutorial screen one by one. It can also point a UI arrow at a tutorial element and
 * limit the click area to another element. OnStart resolves the screen and arrow target,
 * ShowNextMessage pops the next key and hands it to Show, and OnUpdate reveals text over
 * wall-clock time, advancing on a tap or after a fixed wait. Once the list is empty the box and
 * arrow are hidden, the time scale is restored and the task reports Success.
 */
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class ShowText : BehaviorDesigner.Runtime.Tasks.Action
{
    private const double SymbolsPerSecond = 50.0;
    private const double TimeBetweenMessages = 20.0;
    private MessageState state = MessageState.None;
    private String messageToShow;
    private double timeStart;
    private double timeEnd;
    private double timeToShowNext = 60.0;
    private bool waitForTap;
    private int callbackExt;
    private TutorScreen ts;
    private GameObject messageBox;
    private UILabel message;
    private UIWidget imageParent;
    private UISprite imageRegion;
    private UISprite arrowImage;
    private GameObject textWindow;
    public string tutorialElementId;
    private bool completed;

    private DateTime t1970 = new DateTime(1970, 1, 1, 0, 0, 0);

    /// <summary>
    /// Keys are consumed from the front, so the list is empty once the task completes.
    /// </summary>
    public List<string> messagesToShow = new List<string>();
    public ArrowPointer2 arrowPointer;
    
    private float dir = 0.5f;
    private float dirSpeed = 6;
    private float dirFloat = 20;
    
    /// <summary>
    /// Wall-clock time keeps the typing and wait timers running while Time.timeScale is 0.
    /// </summary>
    private double getTime()
    {
        DateTime nowTime = DateTime.UtcNow;
        TimeSpan span = nowTime - t1970;
        return span.TotalSeconds;
    }

    public override void OnStart()
    {
        messageBox = Resources.FindObjectsOfTypeAll<TutorScreen>()[0].gameObject;
        ts = messageBox.GetComponent<TutorScreen>();
        message = ts.message;
        imageParent = ts.imageParent;
        imageRegion = ts.imageRegion;
        arrowImage = ts.image;
        textWindow = ts.textWindow;
        waitForTap = true;
        
        if (arrowPointer != null)
        {
            // The arrow target is resolved once here by TutorialElement id, and a missing id or
            // element leaves it null.
            arrowPointer.arrowPointer = getTargetForUIArrow();
        }
        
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
        TryChangeClickArea();
        messageBox.GetComponent<TutorScreen>().avatar.collider.enabled = true;
        
        timeStart = getTime();
        
        messageToShow = Localization.Get(messageOut);
        // Duration uses the localized text length at 50 characters per second, so 100 characters
        // take 2 s.
        timeEnd = timeStart + (messageToShow.Length / SymbolsPerSecond);
        
        ts.reanchorText(messageToShow, string.Empty);
        state = MessageState.Printing;
    }

    /// <summary>
    /// With an id, the TutorScreen's targetArea becomes that element's BoxCollider, and if no
    /// element is found the previous targetArea is kept. Without an id, targetArea is cleared.
    /// </summary>
    private void TryChangeClickArea()
    {
        if (!String.IsNullOrEmpty(tutorialElementId))
        {
            GameObject element = TutorialUtils.getTutorialElementById(tutorialElementId);
            if (element != null)
            {
                BoxCollider collider = element.GetComponent<BoxCollider>();
                messageBox.GetComponent<TutorScreen>().targetArea = collider;
            }
        }
        else
        {
            messageBox.GetComponent<TutorScreen>().targetArea = null;
        }
    }

    private void ShowNextMessage()
    {
        if (arrowPointer != null)
        {
            // The arrow is shown on every advance, including the final one, and OnUpdate hides it
            // on completion.
            ts.ShowUIArrow(arrowPointer);
        }
        
        ts.textClicked = false;
        if (messagesToShow == null || messagesToShow.Count < 1)
        {
            state = MessageState.None;
            messageBox.SetActive(false);
            if (arrowImage != null)
            {
                arrowImage.gameObject.SetActive(false);
            }
            Time.timeScale = 1.0f;
            completed = true;
        }
        else
        {
            string message = messagesToShow[0];
            messagesToShow.RemoveAt(0);
            Show(message);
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
            // Elapsed fraction of the typing time, with a zero span treated as 1 s. At 0.25 a
            // 40-character text shows 10 characters, and never fewer than one.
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
           // Without a tap, the next message appears 20 s after typing finishes.
           if ((getTime() >= timeToShowNext))
            {
                ShowNextMessage();
            }
        }
        // A tap advances at once, which also skips the rest of a message still being typed.
        if (ts.textClicked)
        {
            ShowNextMessage();
        }
        if (completed)
        {
            ts.HideUIArrow();
            return TaskStatus.Success;
        }
        return TaskStatus.Running;
    }

    /// <summary>
    /// Linear scan of the active TutorialElements, where the first with an equal id wins.
    /// </summary>
    private GameObject getTargetForUIArrow()
    {
        if (arrowPointer == null || String.IsNullOrEmpty(arrowPointer.id))
        {
            return null;
        }
        
        TutorialElement[] tutorialElements = UnityEngine.Object.FindObjectsOfType<TutorialElement>();
        foreach (TutorialElement element in tutorialElements)
        {
            if (element.id.Equals(arrowPointer.id))
            {
                return element.gameObject;
            }
        }
        return null;
    }
}
