/*
 * Duel selection context that keeps every SelectionContext default.
 */
using UnityEngine;

public class DuelContext : SelectionContext
{
	public DuelContext()
	{
	}
}
