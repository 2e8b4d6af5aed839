/*
 * Keeps the label on the same object in the current language under a key that the code can change
 * at run time (SetKey). The text is read again whenever the language changes.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class UILocalizeExt : MonoBehaviour
{
    public string key;

    private UILabel label;

    public void SetKey(string newKey)
    {
        key = newKey;
        OnLocalize();
    }

    private void OnEnable()
    {
        Localization.onLocalize += OnLocalize;
        OnLocalize();
    }

    private void OnDisable()
    {
        Localization.onLocalize -= OnLocalize;
    }

    private void OnLocalize()
    {
        if (string.IsNullOrEmpty(key))
        {
            return;
        }
        if (label == null)
        {
            label = GetComponent<UILabel>();
        }
        label.text = Localization.Get(key);
    }
}
