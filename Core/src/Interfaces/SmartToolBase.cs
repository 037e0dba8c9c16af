using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using LorvoTia.Core.Helpers;

namespace LorvoTia.Core.Interfaces
{
    /// <summary>
    /// A tool of the main menu: the derived class sets Id, Name, Description and IsPro, and
    /// supplies its check and its control.
    /// </summary>
    public abstract class SmartToolBase : ISmartTool
    {
        public string Id { get; protected set; }

        public string Name { get; protected set; }

        public string Description { get; protected set; }

        public bool IsPro { get; protected set; }

        private string _stateText = "";

        /// <summary>
        /// Setting it raises StateChange with the new text.
        /// </summary>
        public string StateText
        {
            get { return _stateText; }
            protected set
            {
                _stateText = value;
                StateChange?.Invoke(this, new ISmartTool.SmartToolStateChangeEventArgs() { StateText = value });
            }
        }

        public bool CtrlAvailable => true;

        private Control _ctrl;

        /// <summary>
        /// Created once, on first use.
        /// </summary>
        public Control Ctrl => _ctrl ??= CreateNewCtrl();

        public event ISmartTool.SmartToolStateChangeEventHandler StateChange;

        /// <summary>
        /// Runs Check off the UI thread and puts its result into StateText; an exception is
        /// logged, not thrown.
        /// </summary>
        public Task StartCheck()
        {
            return Task.Run(() =>
            {
                try
                {
                    StateText = Check();
                }
                catch (Exception e)
                {
                    Logger.Instance.Exception(e, "Check of " + Id);
                }
            });
        }

        protected abstract string Check();

        protected abstract Control CreateNewCtrl();
    }
}
