/*
 * Lets code outside Revit's API context run actions inside it. Raise queues an action and signals
 * one shared external event; when Revit calls the handler, it runs the queued actions in the order
 * they were added.
 */
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;

namespace Solveria.Common
{
    /// <summary>
    /// Runs actions in Revit's API context, through one external event
    /// </summary>
    public static class RevitEvent
    {
        static readonly Queue<Action<UIApplication>> actions = new Queue<Action<UIApplication>>();
        static ExternalEvent externalEvent;

        /// <summary>
        /// Queues the action; Revit runs it once the current event has returned
        /// </summary>
        public static void Raise(Action<UIApplication> action)
        {
            lock (actions)
            {
                actions.Enqueue(action);
                // The event and its handler are created once, on the first Raise, while the lock
                // is held.
                if (externalEvent == null)
                {
                    externalEvent = ExternalEvent.Create(new Handler());
                }
            }
            externalEvent.Raise();
        }

        class Handler : IExternalEventHandler
        {
            public void Execute(UIApplication app)
            {
                // One Execute runs every action queued so far, so several Raise calls before Revit
                // reaches the handler are all served by it; a later Execute that finds the queue
                // empty returns at once.
                while (true)
                {
                    Action<UIApplication> action;
                    lock (actions)
                    {
                        if (actions.Count == 0)
                        {
                            return;
                        }
                        action = actions.Dequeue();
                    }
                    // The action runs outside the lock, so it can call Raise itself; what it
                    // queues is run later in this same loop.
                    action(app);
                }
            }

            public string GetName()
            {
                return "Solveria event";
            }
        }
    }
}
