/*
 * Registers the uninstall tool with the host. It sets its identity, puts the last-constructed
 * instance in Instance, and shows the registry product count as its state text.
 */
using System.Windows.Controls;
using LorvoTia.Core.Interfaces;

namespace UninstallWizard
{
    public class UninstallWizardBase : SmartToolBase
    {
        public static UninstallWizardBase Instance = null;

        public UninstallWizardBase() : base()
        {

            this.Id = "UninstallWizardBase";
            this.Name = Properties.Resources.SmartToolName;
            this.Description = Properties.Resources.SmartToolDescription;
            this.IsPro = true;
            Instance = this;
        }

        public void Refresh()
        {
            // Rescans the registry on each call, which also registers every counted entry again.
            this.StateText = this.Check();
        }

        protected override string Check()
        {
            return string.Format(Properties.Resources.CheckResult, UninstallProduct.CountOfProducts());
        }

        protected override Control CreateNewCtrl()
        {
            // A new loader control is returned on each call.
            return new Controls.UninstallLoaderCtrl();
        }
    }
}
