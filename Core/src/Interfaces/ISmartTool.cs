/*
 * Contract for a tool entry with identity and description, a free-text StateText, an optional
 * control and an IsPro flag. State changes are reported through StateChange with only the new
 * text.
 */
using System.Windows.Controls;

namespace LorvoTia.Core.Interfaces
{
    public interface ISmartTool
    {
        public delegate void SmartToolStateChangeEventHandler(object sender, SmartToolStateChangeEventArgs e);


        string Id
        {
            get;
        }

        string Name
        {
            get;
        }

        string Description
        {
            get;
        }

        string StateText
        {
            get;
        }

        bool CtrlAvailable
        {
            get;
        }

        Control Ctrl
        {
            get;
        }

        bool IsPro {
            get;
        }


        event SmartToolStateChangeEventHandler StateChange;

        /// <summary>
        /// Carries just the new StateText; unlike the check and mode event arguments, it has no
        /// previous value.
        /// </summary>
        public class SmartToolStateChangeEventArgs : System.EventArgs
        {

            public string StateText
            {
                get;
                set;
            }
        }

       
    }
}
