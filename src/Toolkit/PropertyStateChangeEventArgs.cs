/*
 * Event data for a change of one named property from a previous value to a current one; any part
 * the chosen constructor does not set stays at default(T).
 */
using System;

namespace Toolkit {
    public class PropertyStateChangeEventArgs<T> : EventArgs {
        public T CurrentState { get; private set; }
        public T PreviousState { get; private set; }
        public string PropertyName { get; private set; }

        public PropertyStateChangeEventArgs(string propertyName) : this(propertyName, default(T), default(T)) { }

        public PropertyStateChangeEventArgs(T currentState) : this(string.Empty, currentState, default(T)) { }

        public PropertyStateChangeEventArgs(string propertyName, T currentState) : this(propertyName, currentState, default(T)) { }

        public PropertyStateChangeEventArgs(string propertyName, T currentState, T previousState) {
            this.PropertyName = propertyName;
            this.CurrentState = currentState;
            this.PreviousState = previousState;
        }   //  ctor

        /// <summary>
        /// Shows the current state before the previous one. For example, name "Count", current 5
        /// and previous 3 give Count: "5" =&gt; "3".
        /// </summary>
        public override string ToString() {
            return String.Format("{0}: \"{1}\" => \"{2}\"", PropertyName, CurrentState, PreviousState);
        }   //  func
    }   //  class
}
