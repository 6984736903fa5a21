/*
 * Checks SimpleIpc broadcasting: a message reaches another endpoint on the same channel Guid with
 * the sender's SenderId, and an endpoint on a different channel hears nothing.
 */
using System;
using System.Threading;
using Ellemex.Framework.SmmContracts;
using Xunit;

namespace Ellemex.Framework.SmmBasics.Tests
{
    public class SimpleIpcTests
    {
        [Fact]
        public void BroadcastReachesTheSameChannelOnlyWithTheSendersId()
        {
            // A fresh Guid per run keeps other tests and processes off this channel.
            var channel = Guid.NewGuid();
            using (var sender = new SimpleIpc(channel, 0))
            using (var receiver = new SimpleIpc(channel, 0))
            using (var stranger = new SimpleIpc(Guid.NewGuid(), 0))
            {
                var received = new ManualResetEventSlim();
                ISimpleIpcEventArgs arguments = null;
                bool strangerReceived = false;
                receiver.MessageReceived += (s, e) => { arguments = e; received.Set(); };
                stranger.MessageReceived += (s, e) => strangerReceived = true;

                sender.Broadcast(SimpleIpcMessage.WaitingForMutex);

                // Delivery is asynchronous, so the fact waits up to 10 seconds.
                Assert.True(received.Wait(10000));
                Assert.Equal(SimpleIpcMessage.WaitingForMutex, arguments.Message);
                Assert.Equal(sender.SenderId, arguments.SenderId);
                // The short pause lets a wrongly routed message arrive before asserting that none
                // did.
                Thread.Sleep(200);
                Assert.False(strangerReceived);
            }
        }
    }
}
