/*
 * A block that covers part of a menu while a request for its content runs. The clan donation
 * container passes one (or none) to its request error handlers; nothing else of it is used.
 */
using UnityEngine;

public class UILoadingBlock : MonoBehaviour
{
}
