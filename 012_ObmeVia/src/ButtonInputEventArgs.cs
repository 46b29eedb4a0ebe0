 /*
  * Event data pairing a button identifier with an optional pressed value.
  */
 namespace ObmeVia {
    using System;

    public class ButtonInputEventArgs : EventArgs
    {
        public ButtonId Button { get; set; }
        public bool? Value { get; set; }
    }
 }
