/*
 * Base for ScriptableObject assets that each own a lazily built IContext. The first read of
 * Context creates a builder, lets the subclass register its types through Initialize, builds the
 * context and calls OnContextBuilt. A non-global context takes as its parent either the referenced
 * base context or the global one, so parents are built first on demand. OnDestroy disposes the
 * context through Reset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Sellerix.IOC.Injector
{
    public abstract class ScriptedContext : ScriptableObject
    {
        [Tooltip("Ignored for Global Context")]
        [SerializeField] ScriptedContextReference _baseContextReference;
        IContext _context;

        private static readonly List<ScriptedContext> s_activeContextsList = new List<ScriptedContext>();

        protected abstract void Initialize(ContextBuilder contextBuilder);


        public IContext Context => _context ?? (_context = CreateContext());

        private IContext CreateContext()
        {
            var builder = CreateContextBuilder();

            Initialize(builder);

            var context = builder.Build();

            OnContextBuilt(context);

            return context;
        }

        protected virtual ContextBuilder CreateContextBuilder()
        {
            // The global context gets no parent; otherwise it would ask for
            // GlobalContext.Instance.Context, which is itself, and recurse.
            if (GlobalContext.Instance == this)
                 return new ContextBuilder();
            
            var parentContext = _baseContextReference?.ScriptedContext;
            return new ContextBuilder()
                .UseParent(parentContext != null ? parentContext.Context : GlobalContext.Instance.Context);
        }

        protected virtual void OnContextBuilt(IContext context) { }
        protected virtual void BeforeContextDispose(IContext context) { }

        void Awake()
        {
            s_activeContextsList.Add(this);
        }
        void OnDestroy()
        {
            // Context is built lazily, so an asset whose Context was never read has nothing to
            // dispose and skips the hook.
            if (_context != null)
            {
                BeforeContextDispose(_context);
                Reset();
            }

            s_activeContextsList.Remove(this);
        }

        protected void Reset()
        {
            _context?.Dispose();
            _context = null;
        }
    }
}
