using Ellemex.Framework.SmmBasics.Extensions;
using Ellemex.Framework.Toolkit.IO;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Ellemex.Framework.SmmBasics.Helper
{
	/// <summary>
	/// Class for concurrence. Thread, and Process safe.  Allows multiple readers, and a single writer.
	/// 
	/// If you run in 64 bits, the total number of readers is limited to 2,048, default is 100.  
	/// If you run in 32 bits, the total number of readers is limited to 256, default is 100.
	/// </summary>
	public class NamedMultiReaderSingleWriter : IDisposable
	{
		/// <summary>
		/// This is the initial and maximum count of the named semaphore. Opening an existing named
		/// semaphore ignores these counts, so every process sharing a name needs the same value.
		/// </summary>
		public const Int32 MaxNumberReaders = 100;

		/// <summary>
		/// Initializes a new instance of the <see cref="NamedMultiReaderSingleWriter" /> class.
		/// Allows multiple readers, and one writter. Readers are not required to work from the same executable, or thread.
		/// Not required to create it, is used implicitly if not created explicitly.
		/// </summary>
		/// <param name="name">The process wide name to identify the protected shared resource in your application.</param>
		/// <param name="shallIgnoreAbandonedMutexException">if set to <c>true</c> [shall ignore abandoned mutex exception].</param>
		public NamedMultiReaderSingleWriter(string name, Boolean shallIgnoreAbandonedMutexException)
		{
			if (String.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}

			this.name = FileHelper.NormalizePath(name);
			this.shallIgnoreAbandonedMutexException = shallIgnoreAbandonedMutexException;

			// Since a named semaphore or mutex might not be created by the same process, we cannot accept the full path name.
			// That would mean that we would have to figure out the length of the user name and so on.
			// Instead we replace path seperators with dashes (and probably also some other invalid characters).
			// We also make sure that the generated name is not longer than allowed (which might have been reduced by the prepended stuff).
			Int32 maximumMutexNameLength = 260;
			// With suffix lengths of 26 and 22 this is 27, so names longer than 233 characters
			// keep only their last 233.
			Int32 maxSurplusLength = Math.Max(readersKey.Length, writersKey.Length) + 1;

			if (this.name.Length > maximumMutexNameLength - maxSurplusLength)
			{
				this.name = this.name.Substring(this.name.Length - (maximumMutexNameLength - maxSurplusLength));
			}

			// Replacing after truncation keeps the length. A backslash in a kernel object name is
			// read as a namespace separator.
			this.name = this.name.Replace('\\', '-');

			readersCounter = new Semaphore(MaxNumberReaders, MaxNumberReaders, this.name + readersKey);
			this.writerLock = new Mutex(initiallyOwned: false, name: NamedMultiReaderSingleWriter.GetMutexName(this.name));
		}

		/// <summary>
		/// Disposes and releases all allocated resources. Implicit Disposable
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes and releases all allocated resources resources. Implicit Disposable
		/// </summary>
		/// <param name="isDisposing">Whether the call is from the Dispose function or the finalize function.</param>
		protected virtual void Dispose(bool isDisposing)
		{
			if (this.name == null)
			{
				return;
			}

			if (isDisposing)
			{
				this.name = null;
			}

			if (readersCounter != null)
			{
				this.readersCounter.Dispose();
				this.readersCounter = null;
			}

			if (this.writerLock != null)
			{
				this.writerLock.Dispose();
				this.writerLock = null;
			}
		}

		/// <summary>
		/// A single reader wants to get access to the protected resource.
		/// </summary>
		public void EnterReader()
		{
			// Readers pass through the writer mutex, so no new reader enters while a writer holds
			// it. After an abandoned-mutex exception the mutex is still owned, so the release
			// below stays valid.
			try
			{
				this.writerLock.WaitOne();
			}
			catch (AbandonedMutexException) // - when a thread exits without releasing the mutex.
			{
				if (this.shallIgnoreAbandonedMutexException == false)
				{
					throw;
				}
			}

			readersCounter.WaitOne();

			lock(readerThreadsLocker) 
			{
				// Only this process's readers are recorded here. Readers from other processes show
				// up only in the semaphore count.
				readerThreads.Add (Thread.CurrentThread);
			}

			this.writerLock.ReleaseMutex();
		}

		/// <summary>
		/// A single reader shows is done using the protected resource.
		/// </summary>
		/// <returns>The previous count of the semaphore.</returns>
		public Int32 LeaveReader()
		{
			lock(readerThreadsLocker) 
			{
				if (readerThreads.HowMany (Thread.CurrentThread) > 0)
				{
					readerThreads.Remove (Thread.CurrentThread);
				}
			}

			// Release throws if it would exceed MaxNumberReaders, so each call must pair with an
			// EnterReader.
			return readersCounter.Release();
		}


		/// <summary>
		/// Single writer wants to write to the protected resource.
		/// </summary>
		public void EnterWriter()
		{
			try
			{
				this.writerLock.WaitOne();
			}
			catch (AbandonedMutexException)
			{
				if (this.shallIgnoreAbandonedMutexException == false)
				{
					throw;
				}
			}

			while (true)
			{
				// Takes a slot and returns it to read the count. With no readers, the wait leaves
				// 99, Release returns 99, and 100 - 99 = 1: the probe itself.
				this.readersCounter.WaitOne();

				var numberCurrentlyOpen = MaxNumberReaders - this.readersCounter.Release();

				if (numberCurrentlyOpen == 1)
				{
					this.WritersCount += 1;

					if (this.writerThread != Thread.CurrentThread)
					{
						this.writerThread = Thread.CurrentThread;
					}
					break;
				}
				else
				{
					lock (readerThreadsLocker) 
					{
						// Otherwise the writer proceeds only when every open reader is this
						// thread, so a thread holding read access can also write.
						if (readerThreads.NumberOfDifferentEntries == 1 &&
						  readerThreads.HowMany (Thread.CurrentThread) == numberCurrentlyOpen - 1)
						{
							// We are the only thread with an open thread, even if there are reads for the same thread with multiplicity.
							this.WritersCount += 1;

							if (this.writerThread != Thread.CurrentThread)
							{
								this.writerThread = Thread.CurrentThread;
							}

							break;
						}
					}
				}
				// The mutex stays held while polling, so readers drain without new ones entering.
				// There is no timeout.
				Thread.Sleep(2);
			}
		}

		/// <summary>
		/// Called when a single writer finishes writing using the protected resource.
		/// </summary>
		public void LeaveWriter()
		{
			// The mutex belongs to the entering thread, so LeaveWriter must run on that thread.
			// WritersCount tracks nested EnterWriter calls.
			this.WritersCount -= 1;

			if (this.WritersCount == 0)
			{
				this.writerThread = null;
			}

			this.writerLock.ReleaseMutex();
		}

		/// <summary>
		/// Gets a value indicating whether this thread is a writer. Will be <c>true</c> if this thread is a writter, otherwise <c>false</c>.
		/// </summary>
		/// <value>
		///   <c>true</c> if the current thread is a writer; otherwise, <c>false</c>.
		/// </value>
		public Boolean IsCurrentThreadWriter
		{
			get
			{
				bool isCurrentThreadWriter;

				try
				{
					// A zero timeout succeeds if this thread owns the mutex or if it is free. A
					// null writerThread marks the free case, and the probe acquisition is released
					// again.
					isCurrentThreadWriter = this.writerLock.WaitOne(0);
				}
				catch (AbandonedMutexException)
				{
					if (this.shallIgnoreAbandonedMutexException == false)
					{
						throw;
					}

					isCurrentThreadWriter = true;
				}

				if (isCurrentThreadWriter)
				{
					if (this.writerThread == null)
					{
						isCurrentThreadWriter = false;
					}

					this.writerLock.ReleaseMutex();
				}

				return isCurrentThreadWriter;
			}
		}


		/// <summary>
		/// Gets a value indicating whether this thread is a reader. Will be <c>true</c> if this thread is a reader, otherwise <c>false</c>.
		/// </summary>
		/// <value>
		///   <c>true</c> if this thread is a reader; otherwise, <c>false</c>.
		/// </value>
		public Boolean IsCurrentThreadReader
		{
			get
			{
				lock (readerThreadsLocker)
				{
					return readerThreads.HowMany(Thread.CurrentThread) > 0;
				}
			}
		}

		internal Int32 ReadersCount
		{
			get
			{
				lock (readerThreadsLocker)
				{
					return readerThreads.Count;
				}
			}
		}

		internal Int32 WritersCount { get; private set;}

		internal Int32 DifferentReadersCount
		{
			get
			{
				lock (readerThreadsLocker)
				{
					return this.readerThreads.NumberOfDifferentEntries;
				}
			}
		}

		const String readersKey = "readersCounter-nmlksdoiujt";
		const String writersKey = "writerLock-nmlksdoiujt";

		String name;

		private object readerThreadsLocker = new object();
		private Bag<Thread> readerThreads = new Bag<Thread>();
		Semaphore readersCounter;
		Mutex writerLock;
		Thread writerThread = null;
		Boolean shallIgnoreAbandonedMutexException;

		internal static String GetMutexName(string name)
		{
			return name + writersKey;
		}
	}
}
