using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using LorvoTia.Core.Interfaces;
using static LorvoTia.Core.Interfaces.ISmartMode;

namespace SmartCheck
{
    /// <summary>
    /// A mode that is On while its power scheme is the active one. Switching on activates the
    /// scheme, switching off activates Balanced; Unknown when powercfg cannot be run. The modes
    /// share the active scheme, so after any switch every mode takes its state from it again.
    /// </summary>
    public abstract class PowerModeBase : ISmartMode
    {
        private readonly string Scheme;

        protected PowerModeBase(string name, string displayName, string description, string scheme)
        {
            Name = name;
            DisplayName = displayName;
            Description = description;
            Scheme = scheme;
            State = StateOf(PowerScheme.GetActive());
            SchemeSet += SchemeSet_Refresh;
        }

        public string Id => GetType().Name;

        public string Name { get; }

        public string DisplayName { get; }

        public string Description { get; }

        public eSmartModeState State { get; private set; }

        public bool CtrlAvailable => false;

        public Control ConfigCtrl => null;

        public event SmartModeStateChangeEventHandler StateChange;

        /// <summary>
        /// Raised off the UI thread with the active scheme after a mode has set it.
        /// </summary>
        private static event Action<string> SchemeSet;

        /// <summary>
        /// Goes Changing, sets the scheme off the UI thread and then reads the state again; false
        /// while a switch runs.
        /// </summary>
        public bool StartSwitch()
        {
            if (State == eSmartModeState.Changing)
                return false;
            string scheme = State == eSmartModeState.On ? PowerScheme.Balanced : Scheme;
            SetState(eSmartModeState.Changing);
            Task.Run(() =>
            {
                PowerScheme.SetActive(scheme);
                string active = PowerScheme.GetActive();
                SetState(StateOf(active));
                SchemeSet?.Invoke(active);
            });
            return true;
        }

        private eSmartModeState StateOf(string active)
        {
            if (active == null)
                return eSmartModeState.Unknown;
            return active == Scheme ? eSmartModeState.On : eSmartModeState.Off;
        }

        /// <summary>
        /// Raises StateChange when the active scheme changed this mode's state; a mode whose own
        /// switch still runs stays Changing.
        /// </summary>
        private void SchemeSet_Refresh(string active)
        {
            var state = StateOf(active);
            if (State != eSmartModeState.Changing && state != State)
                SetState(state);
        }

        private void SetState(eSmartModeState state)
        {
            var oldState = State;
            State = state;
            StateChange?.Invoke(this, new SmartModeStateChangeEventArgs() { OldState = oldState, State = state });
        }
    }
}
