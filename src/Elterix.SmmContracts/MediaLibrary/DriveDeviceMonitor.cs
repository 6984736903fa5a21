using System;

namespace Ellemex.Framework.SmmContracts.MediaLibrary
{
    /// <summary>
    /// Tells when the set of ready drives changes.
    /// </summary>
    public class DriveDeviceMonitor
    {
        private static readonly DriveDeviceMonitor instance = new DriveDeviceMonitor();

        public static DriveDeviceMonitor Instance
        {
            get { return instance; }
        }

        public event EventHandler<DriveDeviceEventArgs> DriveDeviceChangedEvent;
    }

    /// <summary>
    /// Arguments of <see cref="DriveDeviceMonitor.DriveDeviceChangedEvent"/>.
    /// </summary>
    public class DriveDeviceEventArgs : EventArgs
    {
    }
}
