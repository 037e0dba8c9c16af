/*
 * Combines six checks and two modes into one tool and reports how many checks found problems.
 * CreateNewCtrl builds a SmartCtrl, adds every check and then every mode in list order, and
 * listens for state changes. Each time a check reaches Checked or Solved, the number of checks
 * whose ResultState is Bad becomes the tool's StateText. The tool's own Check does no work and
 * returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LorvoTia.Core.Helpers;
using LorvoTia.Core.Interfaces;
using BrowserCleaner;
using PowerSaver;
using PrivacyShield;
using PrivacyShield.Common;
using RegistryCleaner;
using SmartCleaner;
using SmartProtect;
using StartUpBooster;
using WindowsServicesOptimizer;
using InstantBoost;

namespace SmartCheck
{
    public class SmartCheckBase : SmartToolBase
    {
        /// <summary>
        /// The list is created once per instance, so every control built by CreateNewCtrl shares
        /// these same check objects and their results.
        /// </summary>
        private List<ISmartCheck> SmartChecks = new List<ISmartCheck>()
        {
            new SmartCleanerBase(),
            new StartUpBoosterBase(),
            new WindowsServicesOptimizerBase(),
            new RegistryCleanerBase(),
            new BrowserCleanerBase(),
            new PrivacyShieldBase()
        };

        /// <summary>
        /// Modes are added to the control but are never counted toward the warning total.
        /// </summary>
        private List<ISmartMode> SmartModes = new List<ISmartMode>()
        {
            new PowerSaverBase(),
            new InstantBoostBase()
        };

        public SmartCheckBase()
        {
            // nameof yields the literal "SmartCheckBase", so renaming the class also changes the
            // Id.
            Id = nameof(SmartCheckBase);
            Name = Properties.Resources.SmartToolName;
            Description = Properties.Resources.SmartToolDescription;
        }

        protected override string Check()
        {
            return "";
        }

        protected override Control CreateNewCtrl()
        {
            var ctrl = new Controls.SmartCtrl();
            foreach (var SmartCheck in SmartChecks)
            {
                ctrl.AddSmartCheck(SmartCheck);
            }
            foreach (var SmartMode in SmartModes)
            {
                ctrl.AddSmartMode(SmartMode);
            }
            ctrl.StateChange += SmartCtrl_StateChange;
            return ctrl;
        }

        private void SmartCtrl_StateChange(object sender, ISmartCheck.SmartCheckStateChangeEventArgs e)
        {
            // Counts only when a check settles in Checked or Solved, so intermediate states leave
            // the text as it was.
            if (e.State == ISmartCheck.eSmartCheckState.Checked || e.State == ISmartCheck.eSmartCheckState.Solved)
            {
                // Counts every check again each time instead of tracking deltas, so a check moving
                // from Bad back to Good lowers the total too.
                int AllWarnings = 0;
                foreach (var SmartCheck in SmartChecks)
                {
                    if (SmartCheck.ResultState == ISmartCheck.eResultState.Bad)
                    {
                        AllWarnings++;
                    }
                }
                if (AllWarnings > 0)
                {
                    // With two Bad checks, the SmartToolResult format is filled with 2; with none,
                    // StateText is cleared.
                    StateText = String.Format(Properties.Resources.SmartToolResult, AllWarnings);
                }
                else
                {
                    StateText = "";
                }
            }
        }
    }
}
