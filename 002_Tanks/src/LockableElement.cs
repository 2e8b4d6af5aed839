/*
 * Base for UI elements that can be locked, unlocked and identified by an id.
 */
using UnityEngine;

public abstract class LockableElement : MonoBehaviour
{
	public abstract void Lock();
	
	public abstract void Unlock();
	
	public abstract int GetId();
}
