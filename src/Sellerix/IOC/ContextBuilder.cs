/*
 * Collects instance registrations and turns them into a context that maps each registered type to
 * its instance, asking a parent context for any type it lacks. Callers register through
 * RegisterInstance, optionally widen a registration to its interfaces with AsInterfacesAndSelf,
 * and then call Build. Build creates the Context first and only then runs each registration's
 * OnActivated handlers, in registration order, with the finished context. Dispose empties the
 * context, and every later Resolve throws ObjectDisposedException.
 */
using System;
using System.Collections.Generic;

namespace Sellerix.IOC
{
    public class ContextBuilder
    {
        /// <summary>
        /// Build reuses this list, so calling Build twice runs every OnActivated handler again.
        /// </summary>
        private readonly List<TypeRegistrationBuilder> _registrations = new List<TypeRegistrationBuilder>();
        private IContext _parent;

        /// <summary>
        /// A null parent makes Resolve throw InvalidOperationException for any unregistered type;
        /// calling this again replaces the earlier parent.
        /// </summary>
        public ContextBuilder UseParent(IContext parent)
        {
            _parent = parent;
            return this;
        }

        /// <summary>
        /// Registers an existing object under its own type.
        /// </summary>
        public TypeRegistrationBuilder RegisterInstance(object instance)
        {
            // A null instance fails at instance.GetType() in the registration's constructor.
            var registration = new TypeRegistrationBuilder(instance);
            _registrations.Add(registration);
            return registration;
        }

        /// <summary>
        /// OnActivated handlers run once all registrations are in the new context.
        /// </summary>
        public IContext Build()
        {
            // The context exists before any handler runs, so a handler can resolve every
            // registration, including those added after its own.
            var context = new Context(_parent, _registrations);

            foreach (var registration in _registrations)
            {
                registration.Activate(context);
            }

            return context;
        }

        private class Context : IContext
        {
            private readonly IContext _parent;
            private Dictionary<Type, object> _instances = new Dictionary<Type, object>();

            public Context(IContext parent, List<TypeRegistrationBuilder> registrations)
            {
                _parent = parent;

                foreach (var registration in registrations)
                {
                    foreach (var type in registration.Types)
                    {
                        // The indexer assignment lets a later registration of the same type
                        // replace an earlier one instead of throwing; with two Score
                        // registrations, the second wins.
                        _instances[type] = registration.Instance;
                    }
                }
            }

            public object Resolve(Type type)
            {
                // Disposal is marked by a null map.
                if (_instances == null)
                    throw new ObjectDisposedException(nameof(IContext));

                if (_instances.TryGetValue(type, out var instance))
                    return instance;

                if (_parent == null)
                    throw new InvalidOperationException($"{type} is not registered in the context or its parents");

                // The parent may itself throw ObjectDisposedException or
                // InvalidOperationException.
                return _parent.Resolve(type);
            }

            public void Dispose()
            {
                _instances = null;
            }
        }
    }

    public class TypeRegistrationBuilder
    {
        private Action<IContext, object> _onActivated;

        internal TypeRegistrationBuilder(object instance)
        {
            Instance = instance;
            Types = new List<Type> { instance.GetType() };
        }

        internal object Instance { get; }
        internal List<Type> Types { get; }

        /// <summary>
        /// Also registers the instance under every interface that it implements.
        /// </summary>
        public TypeRegistrationBuilder AsInterfacesAndSelf()
        {
            Types.AddRange(Instance.GetType().GetInterfaces());
            return this;
        }

        public TypeRegistrationBuilder OnActivated(Action<IContext, object> handler)
        {
            // Handlers are chained; Activate invokes all of them in the order they were added.
            _onActivated += handler;
            return this;
        }

        internal void Activate(IContext context)
        {
            _onActivated?.Invoke(context, Instance);
        }
    }
}
