using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ellemex.Framework.SmmBasics;

namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// Delivers a broadcast message to every <see cref="SimpleIpc"/> open on the same channel on this machine, in any process.
    /// Each instance receives datagrams on a loopback port that it registers in a file named by its <see cref="SenderId"/>,
    /// in a folder per channel under <see cref="DefaultSettings.BaseDirectoryForSharedData"/>.
    /// </summary>
    public class SimpleIpc : ISimpleIpc
    {
        /// <summary>
        /// The channel on which shared data store objects announce their changes.
        /// </summary>
        public static readonly Guid SharedDataStoreChannelId = new Guid("8D0C5B1E-7A2F-4E63-B9D4-6F1A3C2E5B70");

        private readonly Guid channelId;
        private readonly string channelDirectory;
        private readonly string registrationFile;
        private readonly UdpClient receiver;
        private volatile bool disposed;

        /// <summary>
        /// The socket is bound before the port is registered, so any sender that reads the
        /// registration finds a bound socket. If registration fails, Dispose closes the socket,
        /// which ends the receive thread.
        /// </summary>
        public SimpleIpc(Guid channelId, int cookie)
        {
            this.channelId = channelId;
            this.SenderId = Guid.NewGuid();
            // "N" gives 32 hex digits without dashes, e.g.
            // SimpleIpc\8d0c5b1e7a2f4e63b9d46f1a3c2e5b70 for the shared data store channel.
            this.channelDirectory = Path.Combine(DefaultSettings.BaseDirectoryForSharedData, "SimpleIpc", channelId.ToString("N"));
            this.registrationFile = Path.Combine(this.channelDirectory, this.SenderId.ToString("N"));
            // Port 0 lets the system pick a free port; bound to loopback, it is reachable only
            // from this machine.
            this.receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            new Thread(this.Receive) { IsBackground = true, Name = "SimpleIpc" }.Start();
            try
            {
                Directory.CreateDirectory(this.channelDirectory);
                // The file holds the port as decimal text, e.g. "52013".
                File.WriteAllText(this.registrationFile, ((IPEndPoint)this.receiver.Client.LocalEndPoint).Port.ToString());
            }
            catch
            {
                this.Dispose();
                throw;
            }
        }

        public event IpcMessageReceivedEventHandler MessageReceived;

        public Guid SenderId { get; private set; }

        /// <summary>
        /// Sends the message with the channel and sender ids to every port registered for the channel.
        /// </summary>
        public void Broadcast(SimpleIpcMessage message)
        {
            // Layout: bytes 0-15 channel id, 16-31 sender id, 32-35 the message as an int in
            // machine byte order; Receive drops any datagram that is not 36 bytes long.
            byte[] datagram = new byte[36];
            this.channelId.ToByteArray().CopyTo(datagram, 0);
            this.SenderId.ToByteArray().CopyTo(datagram, 16);
            BitConverter.GetBytes((int)message).CopyTo(datagram, 32);

            using (var sender = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // This includes the sender's own registration, so the sender receives its own
                // message too; a file that does not parse as a port is skipped.
                foreach (string file in Directory.GetFiles(this.channelDirectory))
                {
                    try
                    {
                        int port;
                        if (int.TryParse(File.ReadAllText(file), out port))
                            sender.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, port));
                    }
                    catch (IOException)
                    {
                        // The registration went away while it was read.
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // On Windows, the registration is being deleted.
                    }
                    catch (SocketException)
                    {
                        // A registration left behind by an ended process.
                    }
                }
            }
        }

        public void Dispose()
        {
            if (this.disposed)
                return;
            // Set before the socket is closed, so the SocketException this may raise in Receive
            // ends the loop instead of retrying.
            this.disposed = true;
            this.receiver.Close();
            try
            {
                File.Delete(this.registrationFile);
            }
            catch (IOException)
            {
                // Another process reads it at this moment; a registration left behind is skipped by Broadcast.
            }
        }

        private void Receive()
        {
            var remote = new IPEndPoint(IPAddress.Loopback, 0);
            while (!this.disposed)
            {
                byte[] datagram;
                try
                {
                    datagram = this.receiver.Receive(ref remote);
                }
                catch (SocketException)
                {
                    // Retries; the loop condition stops it once Dispose has run.
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                var handler = this.MessageReceived;
                // Drops datagrams of another length or channel, and every datagram while no
                // handler is subscribed or after disposal; the sender's own messages are not
                // filtered out.
                if (datagram.Length != 36 || new Guid(datagram.Take(16).ToArray()) != this.channelId || handler == null || this.disposed)
                    continue;
                // Runs on the receive thread; an exception thrown by a handler is not caught here.
                handler(this, new SimpleIpcEventArgs((SimpleIpcMessage)BitConverter.ToInt32(datagram, 32), new Guid(datagram.Skip(16).Take(16).ToArray())));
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
