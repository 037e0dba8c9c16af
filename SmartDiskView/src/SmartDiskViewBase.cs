using System.Windows.Controls;
using LorvoTia.Core.Interfaces;

namespace SmartDiskView
{
    /// <summary>
    /// The disk usage tool: one button per fixed drive, a loaded drive shows its folders by size.
    /// </summary>
    public class SmartDiskViewBase : SmartToolBase
    {
        public SmartDiskViewBase()
        {
            Id = nameof(SmartDiskViewBase);
            Name = Properties.Resources.SmartToolName;
            Description = Properties.Resources.SmartToolDescription;
            IsPro = true;
        }

        protected override string Check()
        {
            return "";
        }

        protected override Control CreateNewCtrl()
        {
            return new Controls.SmartToolBasicInnerView();
        }
    }
}
