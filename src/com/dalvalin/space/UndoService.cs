using System;
using System.Collections.Generic;

namespace com.dalvalin.space
{
	/// <summary>
	/// Keeps selection history as two stacks plus the current selection. Selections pass through
	/// currentSelection before reaching a stack; other events go straight onto the undo stack.
	/// </summary>
	public class UndoService
	{
		//Events
		public event Action<bool> UndoButtonEnabled;
		public event Action<bool> RedoButtonEnabled;
		/// <summary>
		/// Needs a subscriber before Undo or Redo runs, since it is invoked without a null check.
		/// </summary>
		public event Action<UndoEvent, bool> SelectItem;
		
		//Data containers
		private SelectionEvent currentSelection = null; //not in a stack, because there could be MANY redundant selections
		private readonly Stack<UndoEvent> undoStack = new Stack<UndoEvent>();
		private readonly Stack<UndoEvent> redoStack = new Stack<UndoEvent>();
		
		public int UndoStackSize { get { return undoStack.Count; } }
		public int RedoStackSize { get { return redoStack.Count; } }
		/// <summary>
		/// Counts only stacked events; currentSelection is not included.
		/// </summary>
		public int StoredActions { get { return undoStack.Count + redoStack.Count; } }
		
		//Event Raisers
		private void RaiseUndoButtonEnabled(bool value)
		{ if (UndoButtonEnabled != null) UndoButtonEnabled(value); }

		private void RaiseRedoButtonEnabled(bool value)
		{ if (RedoButtonEnabled != null) RedoButtonEnabled(value); }



		//Registers a new event
		public void RegisterEvent(UndoEvent undoEvent)
		{
			// A null event returns before ClearRedo, so the redo stack is kept.
			if (undoEvent == null) return;
			
			if (undoEvent is SelectionEvent)
			{
				//Skip a selection that repeats the current one
				if  (currentSelection != null && 
				     (undoEvent as SelectionEvent).Spawner == currentSelection.Spawner &&
				     (undoEvent as SelectionEvent).Item == currentSelection.Item)
					return;

				// The first selection has nothing to push. Selecting A then B leaves A on the undo
				// stack and B as current.
				if (currentSelection != null)
				{
					undoStack.Push(currentSelection);
					RaiseUndoButtonEnabled(true);
				}
				
				currentSelection = undoEvent as SelectionEvent;
			}
			else 
			{
				undoStack.Push(undoEvent);
				RaiseUndoButtonEnabled(true);
			}
			
			//Wipe out the redo stack
			ClearRedo();
		}
		
		//Undoes an even, pushing it onto the Redo stack, if successfully replayed
		public void Undo()
		{ Undo(false); }
		
		/// <summary>
		/// The flag stops an AutomaticAction from chaining more than one extra undo. Bridge events
		/// reset it so the chain can carry on past them.
		/// </summary>
		private void Undo(bool supressFurtherAutomatics)
		{
			if (undoStack.Count == 0)
			{
				RaiseUndoButtonEnabled(false);
				return;
			}
			
			UndoEvent eventToReplay = undoStack.Pop();
			
			if (undoStack.Count == 0)
				RaiseUndoButtonEnabled(false);
			
			// For a selection, the handling is read from currentSelection, the selection being
			// left, not from the one being restored.
			bool doAnotherUndo = false; 
			
			//Handle the safetyNet - note NOT from a selection
			//Only allow one "line" of safetyNet
			if ((eventToReplay is SelectionEvent ? 
				 currentSelection.SpecialHandling == Handling.AutomaticAction: 
				 eventToReplay.SpecialHandling == Handling.AutomaticAction) && !supressFurtherAutomatics)
			{
				// Popping an AutomaticAction pulls exactly one more undo. A second AutomaticAction
				// right after it ends the chain, because the flag is now set.
				doAnotherUndo = true;
				supressFurtherAutomatics = true;
			}
			//Handle a bridge
			else if (eventToReplay.SpecialHandling == Handling.RestorePreviewItem || 
			         eventToReplay.SpecialHandling == Handling.AutomaticBridgeAction)
			{
				doAnotherUndo = true;
				supressFurtherAutomatics = false;
			}
			
			//Ask inventory to rectify the event
			if (eventToReplay is SelectionEvent)
			{
				// For selections, the bool is true only on the last step of a chain.
				SelectItem((eventToReplay as SelectionEvent), !doAnotherUndo);
				if (currentSelection != null)
				{
					// The selection being left moves to redo and the popped one becomes current,
					// so undo swaps selections rather than dropping one.
					redoStack.Push(currentSelection);
					RaiseRedoButtonEnabled(true);
				}
				
				currentSelection = eventToReplay as SelectionEvent;
			}
			else 
			{
				// Non-selection events are replayed with false on undo and with true on redo.
				SelectItem(eventToReplay, false);
				redoStack.Push(eventToReplay);
				RaiseRedoButtonEnabled(true);
			}
			
			//Tail recurse if we needed to go again
			if (doAnotherUndo)
				Undo(supressFurtherAutomatics);
		}

		//Redoes an action, pushing it back onto the undo stack, if successfully replayed
		public void Redo()
		{ Redo(false);}

		/// <summary>
		/// Unlike Undo, this reads the handling from the popped event itself, even for selections.
		/// </summary>
		private void Redo(bool supressFurtherAutomatics)
		{
			if (redoStack.Count == 0)
			{
				RaiseRedoButtonEnabled(false);
				return;
			}
			
			UndoEvent eventToReplay = redoStack.Pop();
			
			if (redoStack.Count == 0)
				RaiseRedoButtonEnabled(false);

			bool doAnotherRedo = false; 
		
			
			//Handle the safetyNet
			if (eventToReplay.SpecialHandling == Handling.AutomaticAction && !supressFurtherAutomatics)
			{
				doAnotherRedo = true;
				supressFurtherAutomatics = true;
			}
			//Handle a bridge
			else if (eventToReplay.SpecialHandling == Handling.RestorePreviewItem || 
			         eventToReplay.SpecialHandling == Handling.AutomaticBridgeAction)
			{
				doAnotherRedo = true;
				supressFurtherAutomatics = false;
			}
		
			//Ask inventory to rectify the event
			if (eventToReplay is SelectionEvent)
			{
				SelectItem((eventToReplay as SelectionEvent), !doAnotherRedo);
				if (currentSelection != null)
				{
					undoStack.Push(currentSelection);
					RaiseUndoButtonEnabled(true);
				}

				currentSelection = eventToReplay as SelectionEvent;
			}
			else 
			{
				SelectItem(eventToReplay, true);
				undoStack.Push(eventToReplay);
				RaiseUndoButtonEnabled(true);
			}
		
			//Tail recurse if we needed to go again
			if (doAnotherRedo)
				Redo(supressFurtherAutomatics);
		}
				
		//Clears this service's data
		public void Clear()
		{
			ClearUndo();
			ClearRedo();
		}

		//Clears this service's undo
		public void ClearUndo()
		{
			undoStack.Clear();
			RaiseUndoButtonEnabled(false);
		}

		//Clears this service's redo
		public void ClearRedo()
		{
			redoStack.Clear();
			RaiseRedoButtonEnabled(false);
		}
		
		//Is called when new buttons are created
		public void RefreshVisualState()
		{
			RaiseUndoButtonEnabled(undoStack.Count > 0);
			RaiseRedoButtonEnabled(redoStack.Count > 0);
		}
		
		/// <summary>
		/// None is the default. AutomaticAction triggers one further step, and the bridge kinds
		/// always trigger another.
		/// </summary>
		public enum Handling
		{
			None,
			AutomaticAction,
			AutomaticBridgeAction,
			RestorePreviewItem,
		}
		
		public class UndoEvent 
		{ 
			public Handling SpecialHandling = Handling.None; 
		}
		
		public class SelectionEvent : UndoEvent 
		{
			public ObjectSpawnerBehavior Spawner;
			public FurnitureData Item;
			public UserData BorrowedUser = null;
		}
		
		public class FilterEvent : UndoEvent
		{
			public List<SearchBar.FilterDataSeed> FiltersStart;
			public List<SearchBar.FilterDataSeed> FiltersEnd;
		}

	}

}
