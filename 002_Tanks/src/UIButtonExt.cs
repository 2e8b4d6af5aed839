/*
 * UIButton with an optional highlight widget that SetHighlight shows or hides.
 */
using UnityEngine;

public class UIButtonExt : UIButton
{
    public UIWidget highlight;

    public void SetHighlight(bool value)
    {
        if (highlight != null)
        {
            highlight.gameObject.SetActive(value);
        }
    }
}
