using System;
using System.Collections.Generic;

namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// Delivers a broadcast message at once to every <see cref="SimpleIpc"/> open on the same channel in this process.
    /// </summary>
    public class SimpleIpc : ISimpleIpc
    {
        /// <summary>
        /// The channel on which shared data store objects announce their changes.
        /// </summary>
        public static readonly Guid SharedDataStoreChannelId = new Guid("8D0C5B1E-7A2F-4E63-B9D4-6F1A3C2E5B70");

        private static readonly Dictionary<Guid, List<SimpleIpc>> channels = new Dictionary<Guid, List<SimpleIpc>>();

        private readonly Guid channelId;

        public SimpleIpc(Guid channelId, int cookie)
        {
            this.channelId = channelId;
            this.SenderId = Guid.NewGuid();
            lock (channels)
            {
                List<SimpleIpc> members;
                if (!channels.TryGetValue(channelId, out members))
                {
                    members = new List<SimpleIpc>();
                    channels.Add(channelId, members);
                }
                members.Add(this);
            }
        }

        public event IpcMessageReceivedEventHandler MessageReceived;

        public Guid SenderId { get; private set; }

        public void Broadcast(SimpleIpcMessage message)
        {
            SimpleIpc[] receivers;
            lock (channels)
            {
                List<SimpleIpc> members;
                if (!channels.TryGetValue(this.channelId, out members))
                    return;
                receivers = members.ToArray();
            }

            var eventArguments = new SimpleIpcEventArgs(message, this.SenderId);
            foreach (var receiver in receivers)
            {
                var handler = receiver.MessageReceived;
                if (handler != null)
                    handler(receiver, eventArguments);
            }
        }

        public void Dispose()
        {
            lock (channels)
            {
                List<SimpleIpc> members;
                if (channels.TryGetValue(this.channelId, out members))
                    members.Remove(this);
            }
        }

        private class SimpleIpcEventArgs : EventArgs, ISimpleIpcEventArgs
        {
            public SimpleIpcEventArgs(SimpleIpcMessage message, Guid senderId)
            {
                this.Message = message;
                this.SenderId = senderId;
            }

            public SimpleIpcMessage Message { get; private set; }

            public Guid SenderId { get; private set; }
        }
    }
}
