// Stand-in for RSG's C# promises (namespace RSG): IPromise / Promise without a value and
// IPromise<T> / Promise<T> with one. Callbacks run synchronously when the promise settles, or at
// once when it has already settled. A rejection that reaches Done with nothing to handle it, and an
// exception thrown by a Done callback, go to the static Promise.UnhandledException event (or to
// standard error when nobody listens).
using System;
using System.Collections.Generic;

namespace RSG
{
	public enum PromiseState
	{
		Pending,
		Rejected,
		Resolved
	}

	public class ExceptionEventArgs : EventArgs
	{
		public ExceptionEventArgs(Exception exception)
		{
			Exception = exception;
		}

		public Exception Exception { get; private set; }
	}

	public interface IPromise
	{
		/// <summary>Handles a rejection; the returned promise resolves once the handler has run
		/// (or is rejected with what the handler throws), and follows a resolution as is.</summary>
		IPromise Catch(Action<Exception> onRejected);

		IPromise Then(Action onResolved);

		IPromise Then(Action onResolved, Action<Exception> onRejected);

		IPromise Then(Func<IPromise> onResolved);

		IPromise<TOut> Then<TOut>(Func<IPromise<TOut>> onResolved);

		void Done();

		void Done(Action onResolved);

		void Done(Action onResolved, Action<Exception> onRejected);
	}

	public interface IPromise<T>
	{
		/// <summary>Handles a rejection. The returned promise resolves with the value when this one
		/// resolves; after a handled rejection it has no value to go on with and stays pending, so
		/// neither a following Done nor Then runs (a handler that throws rejects it instead).</summary>
		IPromise<T> Catch(Action<Exception> onRejected);

		IPromise Then(Action<T> onResolved);

		IPromise Then(Action<T> onResolved, Action<Exception> onRejected);

		IPromise Then(Func<T, IPromise> onResolved);

		IPromise<TOut> Then<TOut>(Func<T, IPromise<TOut>> onResolved);

		IPromise<TOut> Transform<TOut>(Func<T, TOut> transform);

		void Done();

		void Done(Action<T> onResolved);

		void Done(Action<T> onResolved, Action<Exception> onRejected);
	}

	public class Promise : IPromise
	{
		/// <summary>Raised for rejections and Done-callback exceptions that nothing handles.</summary>
		public static event EventHandler<ExceptionEventArgs> UnhandledException;

		private readonly object _sync = new object();
		private List<Action> _resolveHandlers = new List<Action>();
		private List<Action<Exception>> _rejectHandlers = new List<Action<Exception>>();
		private Exception _rejection;

		public Promise()
		{
			CurState = PromiseState.Pending;
		}

		/// <summary>Runs resolver at once with this promise's Resolve and Reject; an exception it
		/// throws rejects the promise.</summary>
		public Promise(Action<Action, Action<Exception>> resolver) : this()
		{
			try
			{
				resolver(Resolve, Reject);
			}
			catch (Exception e)
			{
				if (CurState == PromiseState.Pending)
				{
					Reject(e);
				}
			}
		}

		public PromiseState CurState { get; private set; }

		public static IPromise Resolved()
		{
			Promise promise = new Promise();
			promise.Resolve();
			return promise;
		}

		public static IPromise Rejected(Exception exception)
		{
			Promise promise = new Promise();
			promise.Reject(exception);
			return promise;
		}

		internal static void PropagateUnhandledException(object sender, Exception exception)
		{
			EventHandler<ExceptionEventArgs> handler = UnhandledException;
			if (handler != null)
			{
				handler(sender, new ExceptionEventArgs(exception));
			}
			else
			{
				Console.Error.WriteLine("Unhandled promise exception: " + exception);
			}
		}

		public void Resolve()
		{
			List<Action> handlers;
			lock (_sync)
			{
				if (CurState != PromiseState.Pending)
				{
					throw new InvalidOperationException("Resolve on a promise that is already " + CurState + ".");
				}
				CurState = PromiseState.Resolved;
				handlers = _resolveHandlers;
				_resolveHandlers = null;
				_rejectHandlers = null;
			}
			foreach (Action handler in handlers)
			{
				handler();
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
				if (CurState != PromiseState.Pending)
				{
					throw new InvalidOperationException("Reject on a promise that is already " + CurState + ".");
				}
				CurState = PromiseState.Rejected;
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
		private void Subscribe(Action onResolved, Action<Exception> onRejected)
		{
			PromiseState state;
			lock (_sync)
			{
				state = CurState;
				if (state == PromiseState.Pending)
				{
					_resolveHandlers.Add(onResolved);
					_rejectHandlers.Add(onRejected);
					return;
				}
			}
			if (state == PromiseState.Resolved)
			{
				onResolved();
			}
			else
			{
				onRejected(_rejection);
			}
		}

		public IPromise Catch(Action<Exception> onRejected)
		{
			Promise result = new Promise();
			Subscribe(result.Resolve, e =>
			{
				try
				{
					onRejected(e);
				}
				catch (Exception thrown)
				{
					result.Reject(thrown);
					return;
				}
				result.Resolve();
			});
			return result;
		}

		public IPromise Then(Action onResolved)
		{
			return Then(onResolved, null);
		}

		public IPromise Then(Action onResolved, Action<Exception> onRejected)
		{
			Promise result = new Promise();
			Subscribe(() =>
			{
				try
				{
					if (onResolved != null)
					{
						onResolved();
					}
				}
				catch (Exception thrown)
				{
					result.Reject(thrown);
					return;
				}
				result.Resolve();
			}, e =>
			{
				if (onRejected == null)
				{
					result.Reject(e);
					return;
				}
				try
				{
					onRejected(e);
				}
				catch (Exception thrown)
				{
					result.Reject(thrown);
					return;
				}
				result.Resolve();
			});
			return result;
		}

		public IPromise Then(Func<IPromise> onResolved)
		{
			Promise result = new Promise();
			Subscribe(() =>
			{
				IPromise next;
				try
				{
					next = onResolved();
				}
				catch (Exception thrown)
				{
					result.Reject(thrown);
					return;
				}
				next.Then(result.Resolve, result.Reject);
			}, result.Reject);
			return result;
		}

		public IPromise<TOut> Then<TOut>(Func<IPromise<TOut>> onResolved)
		{
			Promise<TOut> result = new Promise<TOut>();
			Subscribe(() =>
			{
				IPromise<TOut> next;
				try
				{
					next = onResolved();
				}
				catch (Exception thrown)
				{
					result.Reject(thrown);
					return;
				}
				next.Then(result.Resolve, result.Reject);
			}, result.Reject);
			return result;
		}

		public void Done()
		{
			Done(null, null);
		}

		public void Done(Action onResolved)
		{
			Done(onResolved, null);
		}

		public void Done(Action onResolved, Action<Exception> onRejected)
		{
			Subscribe(() =>
			{
				try
				{
					if (onResolved != null)
					{
						onResolved();
					}
				}
				catch (Exception thrown)
				{
					PropagateUnhandledException(this, thrown);
				}
			}, e =>
			{
				if (onRejected == null)
				{
					PropagateUnhandledException(this, e);
					return;
				}
				try
				{
					onRejected(e);
				}
				catch (Exception thrown)
				{
					PropagateUnhandledException(this, thrown);
				}
			});
		}
	}

	public class Promise<T> : IPromise<T>
	{
		private readonly object _sync = new object();
		private List<Action<T>> _resolveHandlers = new List<Action<T>>();
		private List<Action<Exception>> _rejectHandlers = new List<Action<Exception>>();
		private T _value;
		private Exception _rejection;

		public Promise()
		{
			CurState = PromiseState.Pending;
		}

		/// <summary>Runs resolver at once with this promise's Resolve and Reject; an exception it
		/// throws rejects the promise.</summary>
		public Promise(Action<Action<T>, Action<Exception>> resolver) : this()
		{
			try
			{
				resolver(Resolve, Reject);
			}
			catch (Exception e)
			{
				if (CurState == PromiseState.Pending)
				{
					Reject(e);
				}
			}
		}

		public PromiseState CurState { get; private set; }

		public static IPromise<T> Resolved(T value)
		{
			Promise<T> promise = new Promise<T>();
			promise.Resolve(value);
			return promise;
		}

		public static IPromise<T> Rejected(Exception exception)
		{
			Promise<T> promise = new Promise<T>();
			promise.Reject(exception);
			return promise;
		}

		public void Resolve(T value)
		{
			List<Action<T>> handlers;
			lock (_sync)
			{
				if (CurState != PromiseState.Pending)
				{
					throw new InvalidOperationException("Resolve on a promise that is already " + CurState + ".");
				}
				CurState = PromiseState.Resolved;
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
				if (CurState != PromiseState.Pending)
				{
					throw new InvalidOperationException("Reject on a promise that is already " + CurState + ".");
				}
				CurState = PromiseState.Rejected;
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
				state = CurState;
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

		public IPromise Then(Action<T> onResolved)
		{
			return Then(onResolved, null);
		}

		public IPromise Then(Action<T> onResolved, Action<Exception> onRejected)
		{
			Promise result = new Promise();
			Subscribe(value =>
			{
				try
				{
					if (onResolved != null)
					{
						onResolved(value);
					}
				}
				catch (Exception thrown)
				{
					result.Reject(thrown);
					return;
				}
				result.Resolve();
			}, e =>
			{
				if (onRejected == null)
				{
					result.Reject(e);
					return;
				}
				try
				{
					onRejected(e);
				}
				catch (Exception thrown)
				{
					result.Reject(thrown);
					return;
				}
				result.Resolve();
			});
			return result;
		}

		public IPromise Then(Func<T, IPromise> onResolved)
		{
			Promise result = new Promise();
			Subscribe(value =>
			{
				IPromise next;
				try
				{
					next = onResolved(value);
				}
				catch (Exception thrown)
				{
					result.Reject(thrown);
					return;
				}
				next.Then(result.Resolve, result.Reject);
			}, result.Reject);
			return result;
		}

		public IPromise<TOut> Then<TOut>(Func<T, IPromise<TOut>> onResolved)
		{
			Promise<TOut> result = new Promise<TOut>();
			Subscribe(value =>
			{
				IPromise<TOut> next;
				try
				{
					next = onResolved(value);
				}
				catch (Exception thrown)
				{
					result.Reject(thrown);
					return;
				}
				next.Then(result.Resolve, result.Reject);
			}, result.Reject);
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

		public void Done()
		{
			Done(null, null);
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
					if (onResolved != null)
					{
						onResolved(value);
					}
				}
				catch (Exception thrown)
				{
					Promise.PropagateUnhandledException(this, thrown);
				}
			}, e =>
			{
				if (onRejected == null)
				{
					Promise.PropagateUnhandledException(this, e);
					return;
				}
				try
				{
					onRejected(e);
				}
				catch (Exception thrown)
				{
					Promise.PropagateUnhandledException(this, thrown);
				}
			});
		}
	}
}
