using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Controls;
using LorvoTia.Core.Helpers;
using LorvoTia.Core.Interfaces;
using static LorvoTia.Core.Interfaces.ISmartCheck;

namespace SmartCheck
{
    /// <summary>
    /// The state flow of a check that finds issues and fixes them. StartAction runs the check
    /// (Checking, then Checked with Bad when it found something, else Good) or, after a check
    /// that found something, the fix (Solving, then Solved with Good), off the UI thread.
    /// </summary>
    public abstract class IssueCheckBase : ISmartCheck
    {
        private readonly object stateLock = new object();

        /// <summary>
        /// What the last check found, one line each; null before the first check.
        /// </summary>
        private List<string> Found;

        protected IssueCheckBase(string name, string displayName, string description)
        {
            Name = name;
            DisplayName = displayName;
            Description = description;
        }

        public string Id => GetType().Name;

        public string Name { get; }

        public string DisplayName { get; }

        public string Description { get; }

        public string IconResourcePath => "";

        public string BtnCaption => FixIsNext ? Properties.Resources.BtnFix : Properties.Resources.BtnCheck;

        public string Result { get; private set; } = "";

        public eResultState ResultState { get; private set; }

        public eSmartCheckState State { get; private set; }

        public bool DetailsAvailable => Found != null;

        /// <summary>
        /// Lists what the last check found; created anew on the UI thread each time it is asked for.
        /// </summary>
        public Control DetailCtrl => new ListBox() { ItemsSource = Found };

        public bool ReCheckIsPossible => true;

        public bool ActionAvailable => !IsBusy;

        public event SmartCheckStateChangeEventHandler StateChange;

        public event SmartCheckProgressChangeEventHandler ProgressChange;

        private bool IsBusy => State == eSmartCheckState.Checking || State == eSmartCheckState.Solving;

        private bool FixIsNext => State == eSmartCheckState.Checked && ResultState == eResultState.Bad;

        /// <summary>
        /// False while a check or fix runs.
        /// </summary>
        public bool StartAction()
        {
            bool fix;
            lock (stateLock)
            {
                if (IsBusy)
                    return false;
                fix = FixIsNext;
                SetState(fix ? eSmartCheckState.Solving : eSmartCheckState.Checking);
            }
            Task.Run(() => Run(fix));
            return true;
        }

        /// <summary>
        /// Reports progress 0, runs the check or the fix, and reports progress 1 once the result and
        /// the final state are set, whatever happened; a failure gives Error with its message as
        /// Result. The state comes first, so the combined ring has its final state after the check
        /// all button is enabled again.
        /// </summary>
        private void Run(bool fix)
        {
            ReportProgress(0);
            eSmartCheckState newState;
            try
            {
                if (fix)
                {
                    Result = string.Format(Properties.Resources.ResultFixed, Fix(Found));
                    ResultState = eResultState.Good;
                    newState = eSmartCheckState.Solved;
                }
                else
                {
                    Found = Find();
                    Result = Found.Count > 0 ? string.Format(Properties.Resources.ResultFound, Found.Count) : Properties.Resources.ResultNothingFound;
                    ResultState = Found.Count > 0 ? eResultState.Bad : eResultState.Good;
                    newState = eSmartCheckState.Checked;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Exception(e, "SmartCheck " + Name);
                Result = e.Message;
                ResultState = eResultState.Unkown;
                newState = eSmartCheckState.Error;
            }
            lock (stateLock)
            {
                SetState(newState);
            }
            ReportProgress(1);
        }

        private void SetState(eSmartCheckState state)
        {
            var oldState = State;
            State = state;
            StateChange?.Invoke(this, new SmartCheckStateChangeEventArgs() { OldState = oldState, State = state, ResultState = ResultState });
        }

        private void ReportProgress(double progress)
        {
            ProgressChange?.Invoke(this, new SmartCheckProgressChangeEventArgs() { Progress = progress, CurrentState = State });
        }

        /// <summary>
        /// What the check finds, one line each.
        /// </summary>
        protected abstract List<string> Find();

        /// <summary>
        /// Fixes what Find found and returns how many it fixed.
        /// </summary>
        protected abstract int Fix(List<string> found);

        /// <summary>
        /// True when the command line starts with a full program path that no longer exists. A
        /// quoted path ends at its closing quote, an unquoted one after ".exe"; a bare program name
        /// is left alone.
        /// </summary>
        protected static bool ProgramIsMissing(string commandline)
        {
            if (string.IsNullOrWhiteSpace(commandline))
                return false;
            string path = Environment.ExpandEnvironmentVariables(commandline.Trim());
            if (path.StartsWith("\""))
            {
                int end = path.IndexOf('"', 1);
                path = end > 0 ? path.Substring(1, end - 1) : path.Trim('"');
            }
            else
            {
                int exe = path.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                if (exe > 0)
                    path = path.Substring(0, exe + 4);
            }
            return Path.IsPathRooted(path) && !File.Exists(path);
        }
    }
}
