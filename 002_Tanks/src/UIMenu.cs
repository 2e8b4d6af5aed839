/*
 * Base of the game's menus and popups. Create loads the menu's prefab from Resources by its path,
 * adds it under the scene's root of type TRoot and, given anchor offsets, stretches the menu's
 * widget over that root (left, bottom, right, top). A menu created as a popup is registered in
 * PopupManager under its type, so the screens can find it, close it or close all popups at once.
 * The caller then fills the menu through Init, which runs the given setup and then AfterCreate.
 * Close unregisters the popup, runs onClose and destroys the menu's object.
 */
using System;
using UnityEngine;
using Tanks;

public class UIMenu : MonoBehaviour
{
    private const float OpenDuration = 0.15f;
    private static readonly Vector3 OpenScale = new Vector3(0.9f, 0.9f, 0.9f);

    public Action onClose;

    private bool isClosed;

    public static GameObject Create<TRoot, TMenu>(string path, Vector4? anchors = null, bool isPopup = true)
        where TRoot : Component
        where TMenu : UIMenu
    {
        GameObject prefab = Resources.Load(path) as GameObject;
        TRoot root = FindObjectOfType<TRoot>();
        GameObject menuObject = root != null ? NGUITools.AddChild(root.gameObject, prefab) : (GameObject)Instantiate(prefab);

        TMenu menu = menuObject.GetComponent<TMenu>();
        if (menu == null)
        {
            menu = menuObject.AddComponent<TMenu>();
        }

        if (anchors.HasValue && root != null)
        {
            UIWidget widget = menuObject.GetComponent<UIWidget>();
            if (widget != null)
            {
                Vector4 offsets = anchors.Value;
                widget.SetAnchor(root.gameObject, (int)offsets.x, (int)offsets.y, (int)offsets.z, (int)offsets.w);
            }
        }

        if (isPopup)
        {
            // One popup per type: a newer one of the same type takes the place of the older one.
            PopupManager.RemovePopup(typeof(TMenu));
            PopupManager.AddPopup(menu);
        }
        return menuObject;
    }

    /// <summary>
    /// Runs the caller's setup of the menu's content, then AfterCreate.
    /// </summary>
    public void Init(Action onInit = null)
    {
        if (onInit != null)
        {
            onInit();
        }
        AfterCreate();
    }

    /// <summary>
    /// Opens the menu with a short scale-up from the centre of its root. Menus that stay in place
    /// (full-screen menus) override it.
    /// </summary>
    protected virtual void AfterCreate()
    {
        transform.localPosition = Vector3.zero;
        transform.localScale = OpenScale;
        TweenScale.Begin(gameObject, OpenDuration, Vector3.one);
    }

    /// <summary>
    /// Runs the action when there is one.
    /// </summary>
    protected void ProcessAction(Action action)
    {
        if (action != null)
        {
            action();
        }
    }

    protected void ProcessAction<T>(Action<T> action, T arg)
    {
        if (action != null)
        {
            action(arg);
        }
    }

    /// <summary>
    /// Closes the menu once: it leaves PopupManager (when registered as its type's popup), onClose runs
    /// and its object is destroyed.
    /// </summary>
    public virtual void Close()
    {
        if (isClosed)
        {
            return;
        }
        isClosed = true;

        UIMenu registered;
        if (PopupManager.HasPopup(GetType(), out registered) && registered == this)
        {
            PopupManager.RemovePopup(GetType());
        }

        if (onClose != null)
        {
            onClose();
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Closing from PopupManager.CloseAll, which clears its list itself afterwards.
    /// </summary>
    public void ClosePopup()
    {
        Close();
    }
}
