/*
 * Routes named events from senders to listeners through one lazily created manager that maps each
 * event name to a multicast EventHandler. Senders call the TriggerEvent extensions on any object,
 * which pass that object as sender to the shared Instance. Listeners register per name with
 * AddListener, which skips a handler that is already present. Raising a name nobody registered
 * does nothing, and Clear drops every name at once.
 */
using System;
using System.Collections.Generic;

namespace Evvalix
{
    /// <summary>
    /// 提供一些常用扩展
    /// </summary>
    public static class EventTriggerExt
    {
        /// <summary>
        /// 触发事件
        /// </summary>
        public static void TriggerEvent(this object sender, string eventName)
        {
            // This overload passes EventArgs.Empty, so its listeners receive no payload.
            EvvalixEventManager.Instance.TriggerEvent(eventName, sender);
        }

        /// <summary>
        /// 触发事件
        /// </summary>
        public static void TriggerEvent(this object sender, string eventName, EventArgs args)
        {
            EvvalixEventManager.Instance.TriggerEvent(eventName, sender, args);
        }
    }

    public class EvvalixEventManager
    {
        public static EvvalixEventManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EvvalixEventManager();
                }

                return _instance;
            }
        }

        public void AddListener(string eventName, EventHandler handler)
        {
            if (m_Events.ContainsKey(eventName))
            {
                // A handler equal to one already in the chain is skipped, so adding the same
                // method twice still invokes it once per trigger.
                if (IsEventHandlerRegistered(m_Events[eventName], handler))
                {
                    return;
                }

                m_Events[eventName] += handler;
            }
            else
            {
                m_Events.Add(eventName, handler);
            }
        }

        public void RemoveListener(string eventName, EventHandler handler)
        {
            if (m_Events.ContainsKey(eventName))
            {
                // Removing the last handler leaves the key mapped to null rather than deleting it,
                // which is why both triggers below use ?. before invoking.
                m_Events[eventName] -= handler;
            }
        }

        public void TriggerEvent(string eventName, object sender)
        {
            if (m_Events.ContainsKey(eventName))
            {
                m_Events[eventName]?.Invoke(sender, EventArgs.Empty);
            }
        }

        public void TriggerEvent(string eventName, object sender, EventArgs args)
        {
            if (m_Events.ContainsKey(eventName))
            {
                m_Events[eventName]?.Invoke(sender, args);
            }
        }

        public void Clear()
        {
            m_Events.Clear();
        }

        private bool IsEventHandlerRegistered(EventHandler existingHandler, EventHandler newHandler)
        {
            if (existingHandler == null)
            {
                return false;
            }

            // Delegate equality compares both target and method, so the same method bound to a
            // different object counts as a new handler.
            var lists = existingHandler.GetInvocationList();
            foreach (var delegateItem in lists)
            {
                if (delegateItem.Equals(newHandler))
                {
                    return true;
                }
            }

            return false;
        }

        private Dictionary<string, EventHandler> m_Events = new Dictionary<string, EventHandler>();

        private static EvvalixEventManager _instance;
    }
}
