// Stand-in for RSG's C# promises (namespace RSG): IPromise / Promise without a value and
// IPromise<T> / Promise<T> with one. Callbacks run synchronously when the promise settles, or at
// once when it has already settled. A rejection that reaches Done with nothing to handle it, and an
// exception thrown by a Done callback, go to standard error.
using System;
using System.Collections.Generic;

namespace RSG
{
	internal enum PromiseState
	{
		Pending,
		Rejected,
		Resolved
	}

	public interface IPromise
	{
		void Done(Action onResolved);
	}

	public interface IPromise<T>
	{
		/// <summary>Handles a rejection. The returned promise resolves with the value when this one
		/// resolves; after a handled rejection it has no value to go on with and stays pending, so
		/// a following Done does not run (a handler that throws rejects it instead).</summary>
		IPromise<T> Catch(Action<Exception> onRejected);

		IPromise<TOut> Transform<TOut>(Func<T, TOut> transform);

		void Done(Action<T> onResolved);

		void Done(Action<T> onResolved, Action<Exception> onRejected);
	}

	public class Promise : IPromise
	{
		private readonly object _sync = new object();
		private List<Action> _resolveHandlers = new List<Action>();
		private bool _resolved;

		internal static void PropagateUnhandledException(Exception exception)
		{
			Console.Error.WriteLine("Unhandled promise exception: " + exception);
		}

		public void Resolve()
		{
			List<Action> handlers;
			lock (_sync)
			{
				if (_resolved)
				{
					throw new InvalidOperationException("Resolve on a promise that is already Resolved.");
				}
				_resolved = true;
				handlers = _resolveHandlers;
				_resolveHandlers = null;
			}
			foreach (Action handler in handlers)
			{
				handler();
			}
		}

		public void Done(Action onResolved)
		{
			Action handler = () =>
			{
				try
				{
					onResolved();
				}
				catch (Exception thrown)
				{
					PropagateUnhandledException(thrown);
				}
			};
			lock (_sync)
			{
				if (!_resolved)
				{
					_resolveHandlers.Add(handler);
					return;
				}
			}
			handler();
		}
	}

	public class Promise<T> : IPromise<T>
	{
		private readonly object _sync = new object();
		private List<Action<T>> _resolveHandlers = new List<Action<T>>();
		private List<Action<Exception>> _rejectHandlers = new List<Action<Exception>>();
		private PromiseState _state = PromiseState.Pending;
		private T _value;
		private Exception _rejection;

		public Promise()
		{
		}

		/// <summary>Runs resolver at once with this promise's Resolve and Reject; an exception it
		/// throws rejects the promise.</summary>
		public Promise(Action<Action<T>, Action<Exception>> resolver)
		{
			try
			{
				resolver(Resolve, Reject);
			}
			catch (Exception e)
			{
				if (_state == PromiseState.Pending)
				{
					Reject(e);
				}
			}
		}

		public void Resolve(T value)
		{
			List<Action<T>> handlers;
			lock (_sync)
			{
				if (_state != PromiseState.Pending)
				{
					throw new InvalidOperationException("Resolve on a promise that is already " + _state + ".");
				}
				_state = PromiseState.Resolved;
				_value = value;
				handlers = _resolveHandlers;
				_resolveHandlers = null;
				_rejectHandlers = null;
			}
			foreach (Action<T> handler in handlers)
			{
				handler(value);
			}
		}

		public void Reject(Exception exception)
		{
			if (exception == null)
			{
				throw new ArgumentNullException("exception");
			}
			List<Action<Exception>> handlers;
			lock (_sync)
			{
				if (_state != PromiseState.Pending)
				{
					throw new InvalidOperationException("Reject on a promise that is already " + _state + ".");
				}
				_state = PromiseState.Rejected;
				_rejection = exception;
				handlers = _rejectHandlers;
				_resolveHandlers = null;
				_rejectHandlers = null;
			}
			foreach (Action<Exception> handler in handlers)
			{
				handler(exception);
			}
		}

		/// <summary>Calls one of the two when this promise settles, or at once if it has.</summary>
		private void Subscribe(Action<T> onResolved, Action<Exception> onRejected)
		{
			PromiseState state;
			lock (_sync)
			{
				state = _state;
				if (state == PromiseState.Pending)
				{
					_resolveHandlers.Add(onResolved);
					_rejectHandlers.Add(onRejected);
					return;
				}
			}
			if (state == PromiseState.Resolved)
			{
				onResolved(_value);
			}
			else
			{
				onRejected(_rejection);
			}
		}

		public IPromise<T> Catch(Action<Exception> onRejected)
		{
			Promise<T> result = new Promise<T>();
			Subscribe(result.Resolve, e =>
			{
				try
				{
					onRejected(e);
				}
				catch (Exception thrown)
				{
					result.Reject(thrown);
				}
			});
			return result;
		}

		/// <summary>A promise of transform(value); a rejection, or an exception from transform,
		/// rejects it.</summary>
		public IPromise<TOut> Transform<TOut>(Func<T, TOut> transform)
		{
			Promise<TOut> result = new Promise<TOut>();
			Subscribe(value =>
			{
				TOut converted;
				try
				{
					converted = transform(value);
				}
				catch (Exception thrown)
				{
					result.Reject(thrown);
					return;
				}
				result.Resolve(converted);
			}, result.Reject);
			return result;
		}

		public void Done(Action<T> onResolved)
		{
			Done(onResolved, null);
		}

		public void Done(Action<T> onResolved, Action<Exception> onRejected)
		{
			Subscribe(value =>
			{
				try
				{
					onResolved(value);
				}
				catch (Exception thrown)
				{
					Promise.PropagateUnhandledException(thrown);
				}
			}, e =>
			{
				if (onRejected == null)
				{
					Promise.PropagateUnhandledException(e);
					return;
				}
				try
				{
					onRejected(e);
				}
				catch (Exception thrown)
				{
					Promise.PropagateUnhandledException(thrown);
				}
			});
		}
	}
}
