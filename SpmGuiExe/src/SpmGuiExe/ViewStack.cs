/*
 * Keeps a back/forward history of viewed database objects. Index points at the current entry, and
 * adding after moving back drops every entry ahead of it.
 */
using System;
using System.Collections;
using SpmEngine;

namespace SpmGuiExe
{
    internal class ViewStack
    {
        public ViewStack ()
        {
            Index = -1;
            stack = new ArrayList ();
        }
        
        /// <summary>
        /// Example: with A, B, C and Index 1 (B), Add(D) removes C and leaves A, B, D with Index 2.
        /// </summary>
        public void Add (TopDbObject obj)
        {
            // Remove later items
            for(int i = stack.Count - 1; i > Index; i--)
            {
                stack.RemoveAt (i);
            }

            stack.Add (obj);
            Index++;
            
        }
        
        /// <summary>
        /// Stops at the first entry and returns false, so Index never drops below 0 once something
        /// was added.
        /// </summary>
        public bool MoveBack ()
        {
            if (Index > 0)
            {
                Index--;
                return true;
            }
            else
                return false;
        }

        public bool MoveForward ()
        {
            if (Index < stack.Count - 1)
            {
                Index++;
                return true;
            }
            else
                return false;
        }

        public void Reset ()
        {
            stack.Clear ();
            Index = -1;
        }

        /// <summary>
        /// Null for an empty history; otherwise the entry at Index.
        /// </summary>
        public TopDbObject Current 
        { 
            get
            {
                if (stack.Count == 0)
                    return null;
                else
                    return (TopDbObject) stack[Index];
            }
        }

        private int Index;
        private readonly ArrayList stack;
    }
}
