/*
 * Contract for a check item that a user interface can list, start and follow. It exposes identity
 * and display text, a current result and result state, a lifecycle state, an optional detail
 * control, and events for state and progress changes. The enums, delegates and event-argument
 * classes are nested inside the interface, so callers name them as ISmartCheck.eSmartCheckState,
 * ISmartCheck.SmartCheckStateChangeEventArgs and so on.
 */
using System.Windows.Controls;

namespace LorvoTia.Core.Interfaces
{
    public interface ISmartCheck
    {
        /// <summary>
        /// The blank lines group the states: not known yet, checking, the solving and cancelling
        /// work, the two cancelled outcomes, error, and the two completed outcomes.
        /// </summary>
        public enum eSmartCheckState
        {
            Unkown,

            Checking,

            Solving,
            Canceling,
            CheckCanceled,
            SolveCanceled,

            Error,

            Checked,
            Solved
        }

        public enum eResultState
        {
            Unkown,

            Good,

            Bad
        }


        public delegate void SmartCheckStateChangeEventHandler(object sender, SmartCheckStateChangeEventArgs e);

        public delegate void SmartCheckProgressChangeEventHandler(object sender, SmartCheckProgressChangeEventArgs e);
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

        string IconResourcePath
        {
            get;
        }

        string BtnCaption
        {
            get;
        }

        string Result
        {
            get;
        }

        eResultState ResultState
        {
            get;
        }

        eSmartCheckState State
        {
            get;
        }

        Control DetailCtrl
        {
            get;
        }

        bool DetailsAvailable
        {
            get;
        }

        bool ReCheckIsPossible
        {
            get;
        }

        bool ActionAvailable
        {
            get;
        }

        bool StartAction();

        event SmartCheckStateChangeEventHandler StateChange;

        event SmartCheckProgressChangeEventHandler ProgressChange;

        /// <summary>
        /// Carries both the previous and the new state plus the result state, so a handler can
        /// react to a transition without querying the sender.
        /// </summary>
        public class SmartCheckStateChangeEventArgs : System.EventArgs
        {
            public eSmartCheckState OldState
            {
                get;
                set;
            }

            public eSmartCheckState State
            {
                get;
                set;
            }

            public eResultState ResultState
            {
                get;
                set;
            }
        }

        /// <summary>
        /// CurrentState lets a progress report say which phase, such as Checking or Solving, the
        /// Progress and Text values belong to.
        /// </summary>
        public class SmartCheckProgressChangeEventArgs : System.EventArgs
        {
            public double Progress
            {
                get;
                set;
            }
            public string Text
            {
                get;
                set;
            }

            public eSmartCheckState CurrentState
            {
                get;
                set;
            }
        }
    }
}
