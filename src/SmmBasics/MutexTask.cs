/*
 * Task that runs its chunks only while it holds a named, system-wide mutex, so tasks with the same
 * name part in any process take turns. While it waits, it broadcasts WaitingForMutex over IPC; a
 * finish message aborts it, and keep-alive messages restart its timeout clock. When the task
 * completes, it releases every lock it took, disposes the mutex and unsubscribes from IPC.
 */
using Ellemex.Framework.SmmContracts;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Ellemex.Framework.SmmBasics
{
  public abstract class MutexTask : Task
  {
    /// <summary>
    /// Each lock attempt blocks for at most 50 ms, so a chunk call returns quickly even while
    /// another holder keeps the mutex.
    /// </summary>
    private const int waitingChunkInMilliseconds = 50;
    private int waitCounter;
    private bool reactOnSelf;
    /// <summary>
    /// Counts successful WaitOne calls; the owning thread can take the mutex again, and every
    /// acquisition needs its own ReleaseMutex.
    /// </summary>
    private int numLocks;
    private string globalLockId;
    private Mutex globalMutex;
    private SimpleIpcMessage finishMessage;
    private SimpleIpcMessage keepAliveMessage;
    private TimeSpan timeout;
    private DateTime startTime;

    protected MutexTask(TaskPriority priority, ISimpleIpc ipc, SimpleIpcMessage finishMessage, SimpleIpcMessage keepAliveMessage, string mutexNamePart = "MutexTask", int timeoutInMilliseconds = 20000, bool reactOnSelf = false)
      : base(priority)
    {
      this.startTime = DateTime.MinValue;
      this.reactOnSelf = reactOnSelf;
      this.globalLockId = mutexNamePart + "-89843925-40E1-4659-96C0-D69BC";
      this.globalMutex = new Mutex(false, this.globalLockId);
      this.finishMessage = finishMessage;
      this.keepAliveMessage = keepAliveMessage;
      // With the default of 20000, the task gives up after 20 seconds without a keep-alive.
      this.timeout = new TimeSpan(0, 0, 0, 0, timeoutInMilliseconds);
      this.Ipc = ipc;
      this.Ipc.MessageReceived += new IpcMessageReceivedEventHandler(this.IpcMessageHandler);
      this.Completed += new EventHandler<TaskCompletedEventArgs>(this.SelfCompleted);
    }

    protected ISimpleIpc Ipc { get; set; }

    /// <summary>
    /// The clock starts on first read; with a 20 s timeout and 5 s elapsed, 15 s remain, and the
    /// value goes negative once the deadline has passed.
    /// </summary>
    public TimeSpan RestTime
    {
      get
      {
        if (this.startTime == DateTime.MinValue)
          this.startTime = DateTime.Now;
        return this.timeout - (DateTime.Now - this.startTime);
      }
    }

    internal override bool InternalProcessChunk()
    {
      // An aborted or timed-out task returns false, which ends processing without another lock
      // attempt.
      bool continueProcessing = !this.IsAborted && !this.IsTimeout;
      if (continueProcessing)
      {
        if (this.TryLock())
        {
          continueProcessing = this.ProcessChunk();
        }
        else
        {
          // The post-increment broadcasts on failed attempts 0, 20, 40 and so on, which is about
          // once per second when each wait uses its full 50 ms.
          if (this.waitCounter++ % 20 == 0)
            this.Ipc.Broadcast(SimpleIpcMessage.WaitingForMutex);
          continueProcessing = true;
        }
      }
      return continueProcessing;
    }

    private void SelfCompleted(object sender, TaskCompletedEventArgs eventArguments)
    {
      // Reacts only to its own completion, since the handler is attached to this task's event.
      if (sender != this)
        return;
      this.Unlock();
      this.globalMutex.Dispose();
      this.Ipc.MessageReceived -= new IpcMessageReceivedEventHandler(this.IpcMessageHandler);
    }

    private void IpcMessageHandler(object sender, ISimpleIpcEventArgs eventArguments)
    {
      if (eventArguments.Message == this.finishMessage)
      {
        this.Abort();
      }
      else
      {
        // Keep-alives from this task's own sender are ignored unless reactOnSelf is set; any other
        // keep-alive resets the start time and so grants a full new timeout.
        if (eventArguments.Message != this.keepAliveMessage || !this.reactOnSelf && eventArguments.SenderId == this.Ipc.SenderId)
          return;
        this.startTime = DateTime.Now;
      }
    }

    private bool IsTimeout
    {
      get
      {
        if (this.startTime == DateTime.MinValue)
          this.startTime = DateTime.Now;
        return this.RestTime < TimeSpan.Zero;
      }
    }

    internal bool TryLock()
    {
      bool locked = false;
      try
      {
        locked = this.globalMutex.WaitOne(waitingChunkInMilliseconds);
      }
      catch (AbandonedMutexException)
      {
        // A wait that throws AbandonedMutexException has still acquired the mutex, so it is
        // released before the handle is replaced and the wait is retried.
        this.globalMutex.ReleaseMutex();
        this.globalMutex.Dispose();
        this.globalMutex = new Mutex(false, this.globalLockId);
        locked = this.globalMutex.WaitOne(waitingChunkInMilliseconds);
      }
      if (locked)
        ++this.numLocks;
      return locked;
    }

    internal void Unlock()
    {
      while (this.numLocks > 0)
      {
        this.globalMutex.ReleaseMutex();
        --this.numLocks;
      }
    }
  }
}
