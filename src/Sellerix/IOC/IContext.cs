using System;

namespace Sellerix.IOC
{
    public interface IContext : IDisposable
    {
        /// <summary>
        /// Asks the parent when this context holds nothing under the type; throws
        /// InvalidOperationException when no context in the chain does.
        /// </summary>
        object Resolve(Type type);
    }
}
