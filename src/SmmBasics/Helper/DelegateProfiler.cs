using System;
using System.Diagnostics;

namespace Ellemex.Framework.SmmBasics.Helper
{
	/// <summary>
	/// Arguments used to construct the <see cref="DelegateProfiler"/> objects.
	/// </summary>
	public class DelegateProfilerArguments
	{
		/// <summary>
		/// Gets or sets the time limit above which the assertion shall be shown.
		/// </summary>
		/// <value>Time in milliseconds</value>
		public int MaxTimeInMilliseconds { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether DelegateProfiler should show assertion. Default is False.
		/// </summary>
		/// <value><c>true</c> if assertion shall be shown; otherwise, <c>false</c>.</value>
		public bool ShallShowAssertion { get; set; }

		/// <summary>
		/// Gets or sets the message.
		/// </summary>
		/// <value>The message.</value>
		public string Message { get; set; }
	}

	/// <summary>
	/// Base class to profiling delegates.
	/// </summary>
	public class DelegateProfilerBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DelegateProfilerBase" /> class.
		/// </summary>
		/// <param name="action">The delegate to time.</param>
		/// <param name="arguments">The arguments.</param>
		/// <exception cref="System.ArgumentNullException">
		/// action
		/// or
		/// arguments
		/// </exception>
		internal DelegateProfilerBase(MulticastDelegate action, DelegateProfilerArguments arguments)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}

			if (arguments == null)
			{
				throw new ArgumentNullException("arguments");
			}

			// Underlying keeps the delegate type the derived constructor accepted, and the derived
			// Call methods cast each entry back to that type.
			this.Underlying = action;
			// The arguments object is kept by reference and read on every use by the private
			// properties below, so later changes to it apply to this profiler.
			this.arguments = arguments;
		}

		/// <summary>
		/// Builds the timing message if run as DEBUG.
		/// </summary>
		/// <param name="stopwatch">The stopwatch to get the time from.</param>
		/// <param name="singleAction">The delegate, within the invocation list, that was called.</param>
		[Conditional("DEBUG")]
		protected void DebugOutput(Stopwatch stopwatch, Delegate singleAction)
		{
			// Because of the Conditional attribute, calls to this method and the evaluation of
			// their arguments are removed from non-DEBUG builds.
			if (stopwatch != null)
			{
				if (singleAction != null)
				{
					// The threshold is strict. With the default of zero, any delegate taking at
					// least one millisecond qualifies.
					if (stopwatch.ElapsedMilliseconds > this.MaxTimeInMilliseconds)
					{
						var methodName = singleAction.Method == null ? null : singleAction.Method.Name;

						var message = this.Message + " " + DebugHelper.DebugString(singleAction.Target) + "  "
							+ DebugHelper.DebugString(methodName) + " needed " + DebugHelper.DebugString(stopwatch.ElapsedMilliseconds) + " ms.";

						if (stopwatch.ElapsedMilliseconds > this.MaxTimeInMilliseconds)
						{
							if (this.ShallShowAssertion)
							{
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the underlying Multicast Delegate object.
		/// </summary>
		/// <value>The underlying Multicast Delegate.</value>
		protected MulticastDelegate Underlying { get; private set; }

		private DelegateProfilerArguments arguments;

		private int MaxTimeInMilliseconds
		{
			get { return arguments.MaxTimeInMilliseconds; }
		}

		private bool ShallShowAssertion
		{
			get { return arguments.ShallShowAssertion; }
		}

		private string Message
		{
			get { return arguments.Message ?? "DelegateProfiler:"; }
		}
	}

	/// <summary>
	/// Profiles the execution of a delegate of type Action[T].
	/// </summary>
	/// <typeparam name="T">The paramenter type to the delegate.</typeparam>
	public class DelegateProfiler<T> : DelegateProfilerBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DelegateProfiler" /> class.
		/// </summary>
		/// <param name="action">The delegate to time.</param>
		/// <param name="arguments">The arguments.</param>
		public DelegateProfiler(Action<T> action, DelegateProfilerArguments arguments)
			: base(action, arguments)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DelegateProfiler" /> class.
		/// The <paramref name="parameter" /> passed to the constructor will be provided
		/// when the <see cref="Action" /> accessor is called.
		/// </summary>
		/// <param name="action">The delegate to time.</param>
		/// <param name="parameter">The parameter to pass to the delegate when acccess via the Action exposed property.</param>
		/// <param name="arguments">The arguments.</param>
		public DelegateProfiler(Action<T> action, T parameter, DelegateProfilerArguments arguments)
			: base(action, arguments)
		{
			this.storedParameter = parameter;
		}

		/// <summary>
		/// Calls the underlying Delegate with a specified parameter.
		/// </summary>
		/// <param name="parameter">The parameter to pass onto the delegate.</param>
		public void Call(T parameter)
		{
			// Each invocation-list entry is called on its own so it can be timed separately. An
			// exception from one entry stops the remaining ones.
			Delegate[] invocationList = this.Underlying.GetInvocationList();

			Stopwatch stopwatch = new Stopwatch();

			foreach (Delegate singleAction in invocationList)
			{
				// Restart resets the elapsed time, so one stopwatch serves all entries.
				stopwatch.Restart();
				((Action<T>)singleAction).Invoke(parameter);
				stopwatch.Stop();

			}
		}

		/// <summary>
		/// Gets the action that can be passed to another procedure accepting an Action object.
		/// The action will call the <see cref="DelegateProfiler{T}" />'s Execute method
		/// with the parameter that was provided to the constructor.
		/// </summary>
		public Action Action
		{
			// This is the parameter given to the constructor. With the two-argument constructor it
			// is default(T).
			get { return () => this.Call(this.storedParameter); }
		}
		private T storedParameter;
	}

	/// <summary>
	/// Profiles the execution of a delegate of type Action[T1, T2].
	/// </summary>
	/// <typeparam name="T1"></typeparam>
	/// <typeparam name="T2"></typeparam>
	public class DelegateProfiler<T1, T2> : DelegateProfilerBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DelegateProfiler" /> class.
		/// </summary>
		/// <param name="action">The delegate to time.</param>
		/// <param name="arguments">The arguments.</param>
		public DelegateProfiler(Action<T1, T2> action, DelegateProfilerArguments arguments)
			: base(action, arguments)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DelegateProfiler" /> class.
		/// The passed parameters to the constructor will be provided
		/// when the <see cref="Action" /> accessor is called.
		/// </summary>
		/// <param name="action">The delegate to time.</param>
		/// <param name="parameter1">The parameter 1 to pass to the delegate when acccess via the Action exposed property.</param>
		/// <param name="parameter2">The parameter 2 to pass to the delegate when acccess via the Action exposed property.</param>
		/// <param name="arguments">The arguments.</param>
		public DelegateProfiler(Action<T1, T2> action, T1 parameter1, T2 parameter2, DelegateProfilerArguments arguments)
			: base(action, arguments)
		{
			this.storedParameter1 = parameter1;
			this.storedParameter2 = parameter2;
		}

		/// <summary>
		/// Calls the underlying Delegate with a specified parameter.
		/// </summary>
		/// <param name="parameter1">The parameter 1 to pass to the delegate.</param>
		/// <param name="parameter2">The parameter 2 to pass to the delegate.</param>
		public void Call(T1 parameter1, T2 parameter2)
		{
			// Same scheme as the single-parameter Call: every entry runs separately, and an
			// exception stops the rest.
			Delegate[] invocationList = this.Underlying.GetInvocationList();

			Stopwatch stopwatch = new Stopwatch();

			foreach (Delegate singleAction in invocationList)
			{
				stopwatch.Restart();
				((Action<T1, T2>)singleAction).Invoke(parameter1, parameter2);
				stopwatch.Stop();
			}
		}

		/// <summary>
		/// Gets the action that can be passed to another procedure accepting an Action object.
		/// The action will call the <see cref="DelegateProfiler{T1, T2}" />'s Execute method
		/// with the parameters that was provided to the constructor.
		/// </summary>
		public Action Action
		{
			// With the two-argument constructor, both stored parameters are their type defaults.
			get { return () => this.Call(this.storedParameter1, this.storedParameter2); }
		}

		private T1 storedParameter1;
		private T2 storedParameter2;
	}

	/// <summary>
	/// Profiles the execution of a delegate of type EventHandler[T]
	/// </summary>
	/// <typeparam name="T">The parameter type of the EventHandler</typeparam>
	public class EventProfiler<T> : DelegateProfilerBase where T : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DelegateProfiler" /> class.
		/// </summary>
		/// <param name="action">The delegate to time.</param>
		/// <param name="arguments">The arguments.</param>
		public EventProfiler(EventHandler<T> action, DelegateProfilerArguments arguments)
			: base(action, arguments)
		{
		}

		/// <summary>
		/// Calls the underlying <see cref="EventHandler" /> delegate with the specified sender and event arguments.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="eventArgs">The <see cref="EventArgs" /> instance containing the event data.</param>
		public void Call(object sender, T eventArgs)
		{
			// Same per-entry scheme. There is no stored-parameter form because sender and
			// arguments come from whoever raises the event.
			Delegate[] invocationList = this.Underlying.GetInvocationList();

			Stopwatch stopwatch = new Stopwatch();

			foreach (Delegate singleAction in invocationList)
			{
				stopwatch.Restart();
				((EventHandler<T>)singleAction).Invoke(sender, eventArgs);
				stopwatch.Stop();
			}
		}
	}
}
