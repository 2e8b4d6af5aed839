/*
 * Builds the About popup from a prefab and fills the version and update-date labels. It resets the
 * text scroll view one frame later, and Escape closes the popup.
 */
using UnityEngine;
using System.Collections;
using Tanks;

public class AboutMenu : UIMenu {
	public UIScrollView scrollText;
	public UILabel versionLabel;
	public UILabel updateDateLabel;
	
	public static void Show() {
		GameObject menuObject = UIMenu.Create<UIRoot, AboutMenu>("GUI/popups/About", Vector4.zero);
		AboutMenu instance = menuObject.GetComponent<AboutMenu>();
		instance.Init(instance.SetData);
	}

    void SetData() 
	{
        versionLabel.text = Localization.Get("ABOUT_GAME_VERSION") +  Heap.version;
        updateDateLabel.text = Localization.Get("ABOUT_UPDATED") + " " + Heap.newsDate;

        StartCoroutine(resetPos());
	}

    IEnumerator resetPos()
    {
        // Waits one frame so that the reset runs after the label changes made in SetData.
        yield return null;
        scrollText.ResetPosition();
    }

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
            Close();
    }


}
