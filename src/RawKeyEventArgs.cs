using System;
using System.Windows.Input;

namespace Fenbera.Applications.DrawAnywhere
{
    /// <summary>
    /// A key pressed or released anywhere on the desktop, as KeyboardListener reports it.
    /// </summary>
    public class RawKeyEventArgs : EventArgs
    {
        public RawKeyEventArgs(Key key, string character)
        {
            Key = key;
            Character = character;
        }

        public Key Key { get; private set; }

        /// <summary>
        /// The text the key types with the current keyboard state and layout; empty when it types
        /// none.
        /// </summary>
        public string Character { get; private set; }

        /// <summary>
        /// Set by a handler to keep the key from the other programs.
        /// </summary>
        public bool Handled { get; set; }
    }
}
