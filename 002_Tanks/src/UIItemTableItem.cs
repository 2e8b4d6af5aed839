/*
 * An entry of an ItemTable. The entry at the table's current index is shown at full size, the other
 * entries at downScale (which the table sets when it collects its entries).
 */
using System;
using UnityEngine;

public class UIItemTableItem : MonoBehaviour
{
    public float downScale = 0.6f;

    private ItemTable table;

    private void Update()
    {
        if (table == null)
        {
            table = NGUITools.FindInParents<ItemTable>(gameObject);
            if (table == null)
            {
                return;
            }
        }
        if (table.items == null)
        {
            return;
        }
        bool isCurrent = Array.IndexOf(table.items, this) == table.currentIndex;
        float scale = isCurrent ? 1f : downScale;
        transform.localScale = new Vector3(scale, scale, scale);
    }
}
