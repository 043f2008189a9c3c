// Stand-in for the Thinktecture adapter packages, which no registry here serves: the common part
// of every adapter. Written from the calls in src only.
using System;
using System.Net.Sockets;
using Thinktecture.Net.Sockets;
using Thinktecture.Net.Sockets.Adapters;

namespace Thinktecture
{
    /// <summary>
    /// An interface that wraps a .NET object of type <typeparamref name="T"/>.
    /// </summary>
    public interface IWrapper<T>
    {
        T Implementation { get; }
    }

    /// <summary>
    /// Hands every call on to the wrapped .NET object.
    /// </summary>
    public abstract class Adapter<T> : IWrapper<T>
        where T : class
    {
        protected Adapter(T implementation)
        {
            Implementation = implementation ?? throw new ArgumentNullException(nameof(implementation));
        }

        public T Implementation { get; }

        public override string ToString() => Implementation.ToString();
    }

    public abstract class DisposableAdapter<T> : Adapter<T>, IDisposable
        where T : class, IDisposable
    {
        protected DisposableAdapter(T implementation)
            : base(implementation)
        {
        }

        public void Dispose() => Implementation.Dispose();
    }

    public static class WrapperExtensions
    {
        /// <summary>
        /// Gives back the wrapped .NET object, or null for null.
        /// </summary>
        public static T ToImplementation<T>(this IWrapper<T> wrapper) => wrapper == null ? default(T) : wrapper.Implementation;

        public static ISocketAsyncEventArgs ToInterface(this SocketAsyncEventArgs args) => new SocketAsyncEventArgsAdapter(args);
    }
}
