/*
 * A shell in flight, taken from the object pool: Shoot sends it from where it stands to a point;
 * on arrival the shooting unit works out the hit (on the owner's copy only) and the shell goes
 * back to the pool. DisableObj stops it at once.
 */
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public class ShootObject : MonoBehaviour
{
    public float speed = 40f;

    private UnitTower src;
    private UnitTower target;
    private Vector3 startPoint;
    private Vector3 endPoint;
    private Dictionary<Skills.ParamType, double> shellParams;
    private bool flying;

    public void Shoot(UnitTower shooter, UnitTower shotTarget, Vector3 point, Dictionary<Skills.ParamType, double> param)
    {
        src = shooter;
        target = shotTarget;
        startPoint = transform.position;
        endPoint = point;
        shellParams = param;
        flying = true;
        gameObject.SetActive(true);
    }

    void Update()
    {
        if (!flying)
        {
            return;
        }
        Vector3 rest = endPoint - transform.position;
        float step = speed * Time.deltaTime;
        if (rest.magnitude > step)
        {
            transform.position += rest.normalized * step;
            return;
        }
        transform.position = endPoint;
        flying = false;
        if (src != null && target != null)
        {
            src.HitTarget(endPoint, target, startPoint, null, shellParams);
        }
        DisableObj();
        ObjectPoolManager.Unspawn(transform);
    }

    public void DisableObj()
    {
        flying = false;
        src = null;
        target = null;
        shellParams = null;
    }
}
