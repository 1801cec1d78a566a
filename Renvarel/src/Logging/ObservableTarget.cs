/*
 * An NLog target that passes each written LogEventInfo, with no layout applied, to every
 * subscribed callback in the order they subscribed.
 */
using System;
using System.Collections.Generic;
using NLog;
using NLog.Targets;

namespace Renvarel.Logging
{
    /// <summary>
    /// Custom target for logging that emits messages to subscribed callbacks
    /// </summary>
    internal sealed class ObservableTarget : TargetWithLayout
    {
        private readonly List<Action<LogEventInfo>> _subscribers = new List<Action<LogEventInfo>>();

        internal void Subscribe(Action<LogEventInfo> callback)
        {
            _subscribers.Add(callback);
        }

        protected override void Write(LogEventInfo logEvent)
        {
            foreach (var subscriber in _subscribers)
            {
                // A callback that throws stops the loop, so later callbacks miss that event.
                subscriber.Invoke(logEvent);
            }
        }
    }
}
