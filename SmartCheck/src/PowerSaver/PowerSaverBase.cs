using SmartCheck;

namespace PowerSaver
{
    /// <summary>
    /// On while the Power saver scheme is active.
    /// </summary>
    public class PowerSaverBase : PowerModeBase
    {
        public PowerSaverBase()
            : base("PowerSaver", SmartCheck.Properties.Resources.PowerSaverDisplayName, SmartCheck.Properties.Resources.PowerSaverDescription, "a1841308-3541-4fab-bc81-f71556f20b4a")
        {
        }
    }
}
