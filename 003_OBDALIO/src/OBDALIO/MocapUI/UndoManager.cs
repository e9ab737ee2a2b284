/*
 * Keeps one static undo/redo history, shared by every caller, as two stacks of named do/undo
 * delegate pairs. Execute runs an action and records it; Undo and Redo move the newest entry
 * between the two stacks and run the matching delegate. Nothing here synchronizes access.
 */
using System;
using System.Collections.Generic;
using OBDALIO.Unity.SDK;

namespace OBDALIO.MocapUI
{
    /// <summary>
    /// Provide support for undo loops
    /// </summary>
    public static class UndoManager
    {
        readonly struct UndoAction
        {
            public readonly string Name;
            public readonly Action Do;
            public readonly Action Undo;

            public UndoAction(string name, Action doAction, Action undoAction)
            {
                Name = name;
                Do = doAction;
                Undo = undoAction;
            }
        }

        private static readonly Stack<UndoAction> _undoStack = new Stack<UndoAction>();
        private static readonly Stack<UndoAction> _redoStack = new Stack<UndoAction>();

        /// <summary>
        /// Returns false with a default entry on an empty stack, which makes Undo and Redo do
        /// nothing in that case.
        /// </summary>
        private static bool TryPop(this Stack<UndoAction> stack, out UndoAction action)
        {
            var didPop = stack.Count > 0;
            action = didPop ? stack.Pop() : default(UndoAction);
            return didPop;
        }

        private static bool TryPeek(this Stack<UndoAction> stack, out UndoAction action)
        {
            action = stack.Count > 0 ? stack.Peek() : default(UndoAction);
            return stack.Count > 0;
        }

        #region Interface

        public static void Execute(string name, Action doAction, Action undoAction)
        {
            var action = new UndoAction(name, doAction, undoAction);
            action.Log($"Push: {action.Name}");
            // A null delegate is skipped, but the entry is still recorded.
            doAction?.Invoke();
            _undoStack.Push(action);
            // Any new action drops the redo history, so Redo can only replay the steps that were
            // just undone.
            _redoStack.Clear();
        }

        public static void Undo()
        {
            if (TryPop(_undoStack, out var action))
            {
                action.Log($"Undo: {action.Name}");
                action.Undo?.Invoke();
                _redoStack.Push(action);
            }
        }

        public static void Redo()
        {
            if (TryPop(_redoStack, out var action))
            {
                action.Log($"Redo: {action.Name}");
                action.Do?.Invoke();
                _undoStack.Push(action);
            }
        }

        /// <summary>
        /// Null when the matching stack is empty.
        /// </summary>
        public static string LastUndoName => TryPeek(_undoStack, out UndoAction action) ? action.Name : null;
        public static string LastRedoName => TryPeek(_redoStack, out UndoAction action) ? action.Name : null;

        public static bool IsUndoEmpty => _undoStack.Count == 0;
        public static bool IsRedoEmpty => _redoStack.Count == 0;

        public static void Clear()
        {
            _undoStack.Clear();
            _redoStack.Clear();
        }

        #endregion Interface
    }
}
