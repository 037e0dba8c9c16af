using System.Threading.Tasks;
using System.Windows.Controls;
using LorvoTia.Core.Interfaces;
using static LorvoTia.Core.Interfaces.ISmartMode;

namespace SmartCheck
{
    /// <summary>
    /// A mode that is On while its power scheme is the active one. Switching on activates the
    /// scheme, switching off activates Balanced; Unknown when powercfg cannot be run.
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
            State = ReadState();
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
                SetState(ReadState());
            });
            return true;
        }

        private eSmartModeState ReadState()
        {
            string active = PowerScheme.GetActive();
            if (active == null)
                return eSmartModeState.Unknown;
            return active == Scheme ? eSmartModeState.On : eSmartModeState.Off;
        }

        private void SetState(eSmartModeState state)
        {
            var oldState = State;
            State = state;
            StateChange?.Invoke(this, new SmartModeStateChangeEventArgs() { OldState = oldState, State = state });
        }
    }
}
