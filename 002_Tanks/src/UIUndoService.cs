/*
 * Holds a global last-in, first-out stack of undo callbacks in static members. Register pushes a
 * callback, ExecuteAndUnregisterNextAction pops the newest and runs it, and UnregisterNextAction
 * discards it. Every change invokes onStackChange so that subscribers are notified. The stack is
 * created on the first registration, and until then every query treats it as empty.
 */
using System;
using System.Collections.Generic;

public class UIUndoService : AbstractService
{
	static UIUndoService instance = null;
	static UIUndoService Instance
	{
		get
		{
			return instance == null ? instance = new UIUndoService() : instance;
		}
	}
	
	protected UIUndoService() : base()
	{
		OnStackChange();
	}

	static Stack<Action> undoActions = null;
	static public Action onStackChange;


	public static bool RegisterUndoAction(Action action)
	{
		if (action == null)
		{
			return false;
		}
		
		if (undoActions == null)
		{
			undoActions = new Stack<Action>();
		}
		
		undoActions.Push(action);
		OnStackChange();
		
		return true;
	}
	
	public static bool ExecuteAndUnregisterNextAction()
	{
		if (undoActions == null || undoActions.Count == 0)
		{
			return false;
		}
		
		// The entry is popped before it runs, so an undo that registers another action pushes it
		// onto the remaining stack.
		Action action = undoActions.Pop();
		if (action != null)
		{
			action();
		}
		
		OnStackChange();
		return true;
	}
	
	public static bool UnregisterNextAction()
	{
		if (undoActions == null || undoActions.Count == 0)
		{
			return false;
		}
		
		undoActions.Pop();
		OnStackChange();
		
		return true;
	}
	
	public static void ClearUndoActions()
	{
		if (undoActions == null)
		{
			return;
		}
		
		undoActions.Clear();
		OnStackChange();
	}
	
	public static bool HasActions()
	{
		return undoActions != null && undoActions.Count > 0;
	}

	static void OnStackChange()
	{
		if(onStackChange != null)
			onStackChange ();
	}
}
