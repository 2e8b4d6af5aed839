/*
 * Empty component: it defines no fields or methods and adds no behaviour.
 */
using UnityEngine;

public class DepthSkipLayer : MonoBehaviour
{
}
