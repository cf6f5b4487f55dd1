/*
 * Runs a caller's action directly through Invoke, or on a background thread through InvokeAsync.
 * InvokeAsync routes the action through the overridable Begin and reports any exception Begin
 * threw to the completion handler, together with this instance.
 */
using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using EVDEVAN.Core.Log4Net;

namespace EVDEVAN.Core
{
	public abstract class AsyncInvokableBase
		: LTUniqueId
		, IAsyncInvokable
	{
		protected static EvdevanLogger LogTrace = LoggerManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		protected delegate void BeginDelegate(Action<IAsyncInvokable> asyncMethod);

		protected AsyncInvokableBase()
		{ }

		/// <summary>
		/// The default passes null, not this instance, as the action's argument; derived classes
		/// override this to change what the asynchronous path runs.
		/// </summary>
		protected virtual void Begin(Action<IAsyncInvokable> asyncMethod)
		{
			asyncMethod(null);
		}

		/// <summary>
		/// Perform the method synchronously
		/// </summary>
		/// <param name="method">The method to perform</param>
		public virtual void Invoke(Action<IAsyncInvokable> method)
		{
			method(null);
		}

		/// <param name="asyncMethod">The method to perform on the client.</param>
		/// <param name="completionHandler">Handler for the completion of the method.</param>
		public virtual void InvokeAsync(Action<IAsyncInvokable> asyncMethod, Action<IAsyncInvokable, Exception> completionHandler)
		{
			AsyncInvokableBase.BeginDelegate begin_method;
			// Runs once Begin finishes: EndInvoke rethrows anything Begin threw so it can be
			// captured, and an exception from the handler itself is logged as a warning rather
			// than propagated.
			AsyncCallback end_method = new AsyncCallback((result) =>
			{
				AsyncResult arresult = (AsyncResult)result;
				Exception async_method_exception = null;
				try
				{
					((AsyncInvokableBase.BeginDelegate)arresult.AsyncDelegate).EndInvoke(result);
				}
				catch (Exception ex)
				{
					async_method_exception = ex;
				}

				try
				{
					if (completionHandler != null)
					{
					 	
						completionHandler.Invoke(this, async_method_exception);
	 
					}
				}
				catch (Exception ex)
				{
					LogTrace.Warn(this, "Exception in asynchronous completion handler " + completionHandler.ToString(), ex);
				}
			});
			begin_method = new BeginDelegate(Begin);
			begin_method.BeginInvoke(asyncMethod, end_method, this);
		}
	}
}
