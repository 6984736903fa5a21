/*
 * Polls the ready drives every three seconds from a timer in one shared instance. The constructor
 * takes the first snapshot. Whenever the joined names differ from the last snapshot, it raises
 * DriveDeviceChangedEvent on the timer thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Ellemex.Framework.SmmContracts.MediaLibrary
{
    /// <summary>
    /// Tells when the set of ready drives changes.
    /// </summary>
    public class DriveDeviceMonitor
    {
        private const int CheckInterval = 3000;
        private static readonly DriveDeviceMonitor instance = new DriveDeviceMonitor();
        private readonly Timer timer;
        private readonly object updateLock = new object();
        /// <summary>
        /// Ready drive names joined by '|', such as C:\|D:\ on Windows; a plain string compare
        /// detects any change.
        /// </summary>
        private string readyDrives;

        private DriveDeviceMonitor()
        {
            this.readyDrives = ReadyDrives();
            this.timer = new Timer(state => this.Update(ReadyDrives()), null, CheckInterval, CheckInterval);
        }

        public static DriveDeviceMonitor Instance
        {
            get { return instance; }
        }

        public event EventHandler<DriveDeviceEventArgs> DriveDeviceChangedEvent;

        /// <summary>
        /// Remembers the ready drives and raises <see cref="DriveDeviceChangedEvent"/> if they differ from the last ones.
        /// </summary>
        internal void Update(string drives)
        {
            // Compare and replace under one lock so overlapping timer callbacks raise at most once
            // for the same change.
            lock (this.updateLock)
            {
                if (drives == this.readyDrives)
                    return;
                this.readyDrives = drives;
            }
            // Raised outside the lock, so a slow handler doesn't hold up later checks.
            var handler = this.DriveDeviceChangedEvent;
            if (handler != null)
                handler(this, new DriveDeviceEventArgs());
        }

        private static string ReadyDrives()
        {
            return string.Join("|", DriveInfo.GetDrives().Where(d => d.IsReady).Select(d => d.Name));
        }
    }

    /// <summary>
    /// Arguments of <see cref="DriveDeviceMonitor.DriveDeviceChangedEvent"/>.
    /// </summary>
    public class DriveDeviceEventArgs : EventArgs
    {
    }
}
