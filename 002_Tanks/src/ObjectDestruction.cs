/*
 * Removes a map object after DestroyDelay seconds, unless isDestroy is false. A falling object
 * instead disables its collider, deletes its shadow child and turns toward rot every frame. When
 * the delay ends, only this component is removed, and the object stays tilted in the scene.
 */
using UnityEngine;
using System.Collections;

public class ObjectDestruction : MonoBehaviour
{
    public float DestroyDelay = 1f;
    public bool isDestroy = true;
    public Quaternion rot;
    public bool fall;
    private Transform thisT;
    private bool treeWithShadow;
    private bool otherGO;

	private void Awake ()
	{
        thisT = transform;
	}

    private void Start()
    {
        if (fall)
        {
            thisT.collider.enabled = false;
            Transform shadow = thisT.FindChild("shadow");
            if(shadow != null)
            {
                treeWithShadow = true;
                Destroy(shadow.gameObject);
                // A tree that had a shadow gets 10 seconds to topple, and any other falling object
                // gets 5.
                DestroyDelay = 10;
            }
            else
            {
                otherGO = true;
                DestroyDelay = 5;
            }
        }
        if(isDestroy)
            StartCoroutine(waitOnDestroy());
    }

    public IEnumerator waitOnDestroy()
    {
        yield return new WaitForSeconds(DestroyDelay);

        if (fall)
        {
            if (treeWithShadow || otherGO)
            {
                // In the fall case, one of these two flags is always set, so a fallen object is
                // never destroyed. Removing the component also stops the rotation in Update.
                Destroy(this);
                yield break;
            }
        }

        Destroy(thisT.gameObject);
    }

    private void Update()
    {
        if(fall)
            if (treeWithShadow || otherGO)
                thisT.rotation = Quaternion.Slerp(thisT.rotation, rot, Time.deltaTime);
    }
}
