/*
 * Routes Escape key presses, polled by TPAppHost each frame, to a stack of registered actions.
 * When the stack is empty, it falls back to a default action. Each press pops and runs only the
 * newest action, so a registered action fires at most once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FendaDex
{
    public static class TPBackKeyManager
    {
        private static readonly Stack<Action> backKeyEvents = new Stack<Action>();
        private static Action defaultAction;
        private static bool handleBackKey = true;
        private static bool defaultActionEnabled = true;

        public static void RegisterBackKeyEvent(Action action)
        {
            backKeyEvents.Push(action);
        }

        /// <summary>
        /// Removes the newest entry whatever it is, so deregistration has to happen in reverse
        /// order of registration. An empty stack is left as it is.
        /// </summary>
        public static void DeRegisterBackKeyEvent()
        {
            if (backKeyEvents.Count > 0)
            {
                backKeyEvents.Pop();
            }
        }

        public static void EnableHandleBackKey(bool enable = true)
        {
            handleBackKey = enable;
        }

        public static void SetDefaultAction(Action action, bool enable = true)
        {
            defaultAction = action;
            defaultActionEnabled = enable;
        }

        public static void EnableDefaultAction(bool enable)
        {
            defaultActionEnabled = enable;
        }

        internal static void Reset()
        {
            backKeyEvents.Clear();
            defaultAction = null;
            handleBackKey = true;
            defaultActionEnabled = true;
        }

        internal static void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OnBackKey();
            }
        }

        private static void OnBackKey()
        {
            // With handling off, the press is ignored entirely and the stack is left untouched.
            if (!handleBackKey)
            {
                return;
            }
            if (backKeyEvents.Count > 0)
            {
                // The action is popped before it runs, so it can register a new action without
                // that new action being removed.
                backKeyEvents.Pop()();
            }
            else if (defaultActionEnabled && defaultAction != null)
            {
                defaultAction();
            }
        }
    }
}
