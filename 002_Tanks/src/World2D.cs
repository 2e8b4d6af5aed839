/*
 * Moves this object to the Default layer through NGUIToolsExt.SetLayer, passing the NGUI layer in
 * its list argument.
 */
using System.Collections.Generic;
using UnityEngine;

public class World2D : MonoBehaviour
{
    public UIWidget viewBounds;

    public void ResetLayer()
    {
        NGUIToolsExt.SetLayer(base.gameObject, LayerMask.NameToLayer("Default"), new List<int> { LayerMask.NameToLayer("NGUI") });
    }
}
