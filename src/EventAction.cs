using System;
using System.Xml.Serialization;

namespace Dorvoza {
    /// <summary>
    /// インスタンス化されることのない、Command, Mail, Line で共通の Enum
    /// </summary>
    public class EventAction {
        /// <summary>
        /// The point in an event at which a mail, messaging or command action fires.
        /// </summary>
        public enum Timing {
            OnEventStart,
            OnAlarm,
            OnEventEnd,
            OnNoMotion
        };
    }
}
