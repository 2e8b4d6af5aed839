/*
 * Fills the attached UIPopupList with the language codes in supportedLanguages and selects the
 * current Localization.language. On each change it sets Localization.language to the chosen value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tanks
{
    [RequireComponent(typeof(UIPopupList))]
    public class SupportedLanguages : MonoBehaviour
    {
        public static List<string> supportedLanguages = new List<string>(new string[4]
        {
        "EN",
        "RU",
        "ES",
        "DE"
        });

        private UIPopupList mList;

        private void Start()
        {
            mList = GetComponent<UIPopupList>();
            // If the list is null, the popup keeps its existing items but still gets the change
            // handler.
            if (supportedLanguages != null)
            {
                mList.items.Clear();
                int i = 0;
                for (int count = supportedLanguages.Count; i < count; i++)
                {
                    mList.items.Add(supportedLanguages[i]);
                }
                mList.value = Localization.language;
            }
            EventDelegate.Add(mList.onChange, OnChange);
        }

        private void OnChange()
        {
            Localization.language = UIPopupList.current.value;
        }
    }
}
