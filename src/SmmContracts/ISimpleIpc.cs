using System;

namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// Called when a message arrives on an <see cref="ISimpleIpc"/> channel.
    /// </summary>
    public delegate void IpcMessageReceivedEventHandler(object sender, ISimpleIpcEventArgs eventArguments);

    /// <summary>
    /// Broadcasts short messages to every party that listens on the same channel.
    /// </summary>
    public interface ISimpleIpc : IDisposable
    {
        /// <summary>
        /// With SimpleIpc, this is raised on its background receive thread, not on the subscriber's
        /// thread.
        /// </summary>
        event IpcMessageReceivedEventHandler MessageReceived;
        /// <summary>
        /// Lets a receiver recognize its own broadcasts, which SimpleIpc also delivers back to the
        /// sender.
        /// </summary>
        Guid SenderId { get; }
        void Broadcast(SimpleIpcMessage message);
    }

    /// <summary>
    /// A message received through <see cref="ISimpleIpc"/> and who sent it.
    /// </summary>
    public interface ISimpleIpcEventArgs
    {
        SimpleIpcMessage Message { get; }
        Guid SenderId { get; }
    }
}
