/*
 * Declares a completion callback delegate taking a sender and an exception, and an interface
 * accepting an action to invoke, either directly or asynchronously with a completion handler.
 */
using System;

//Interface for Async Invokable delegate stuff

namespace EVDEVAN.Core
{
    internal delegate void AsyncCompletionHandler(object sender, Exception ex);
    
    public interface IAsyncInvokable
    {
        void Invoke(Action<IAsyncInvokable> method);
        void InvokeAsync(Action<IAsyncInvokable> asyncMethod, Action<IAsyncInvokable, Exception> completionHandler);
    }
}
