/*
 * Contract for a switchable mode with On, Off, Changing and Unknown states, an optional
 * configuration control, a StateChange event carrying the old and new state, and StartSwitch to
 * begin a change.
 */
using System.Windows.Controls;

namespace LorvoTia.Core.Interfaces
{
    public interface ISmartMode
    {
        public enum eSmartModeState
        {
            On,
            Off,

            Changing,

            Unknown
        }

        public delegate void SmartModeStateChangeEventHandler(object sender, SmartModeStateChangeEventArgs e);

        string Id
        {
            get;
        }

        string Name
        {
            get;
        }

        string DisplayName
        {
            get;
        }

        string Description
        {
            get;
        }

        eSmartModeState State
        {
            get;
        }

        bool CtrlAvailable
        {
            get;
        }

        Control ConfigCtrl
        {
            get;
        }


        event SmartModeStateChangeEventHandler StateChange;

        /// <summary>
        /// Gives both the old and the new state, so a listener can compare them, for instance to
        /// tell a move into Changing apart from a move out of it.
        /// </summary>
        public class SmartModeStateChangeEventArgs : System.EventArgs
        {
            public eSmartModeState OldState
            {
                get;
                set;
            }

            public eSmartModeState State
            {
                get;
                set;
            }
        }

        bool StartSwitch();
    }
}
