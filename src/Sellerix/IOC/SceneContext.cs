/*
 * Scene component that builds a scene-level context whose parent is a referenced ScriptedContext
 * or the global one. Awake creates the builder, runs Install during play and registers each listed
 * scene component with its inject hook. Start builds the context and calls OnContextBuilt, and
 * OnDestroy calls BeforeContextDispose and then disposes it.
 */
using System.Collections.Generic;
using Sellerix.IOC.Injector;
using UnityEngine;

namespace Sellerix.IOC
{
    /// <summary>
    /// A negative execution order makes this component's Awake and Start run before those of
    /// scripts with the default order.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public class SceneContext : MonoBehaviour
    {
        [SerializeField] protected ScriptedContextReference _scriptedContextReference;
        [SerializeField] protected List<Component> _sceneBindings;
        private ContextBuilder _contextBuilder;
        public IContext Context { get; private set; }

        protected virtual ContextBuilder CreateContextBuilder()
        {
            var parentContext = _scriptedContextReference?.ScriptedContext;
            return new ContextBuilder()
                .UseParent(parentContext != null ? parentContext.Context : GlobalContext.Instance.Context);
        }

        void Awake()
        {
            _contextBuilder = CreateContextBuilder();

            if (Application.isPlaying)
            {
                Install(_contextBuilder);
            }

            InjectMonobehaviour(_contextBuilder);
        }

        /// <summary>
        /// Context stays null until this method runs, so code that reads it earlier sees null.
        /// </summary>
        void Start()
        {
            if (_contextBuilder == null)
            {
                throw new System.Exception("Something goes very wrong! SceneContext context builder was not created!");
            }
            //context can be built once and used until OnDestroy
            Context = _contextBuilder.Build();

            OnContextBuilt(Context);
        }

        void InjectMonobehaviour(ContextBuilder contextBuilder)
        {
            foreach (var sceneBinding in _sceneBindings)
            {
                contextBuilder.RegisterComponent(sceneBinding);
            }

        }

        void OnDestroy()
        {
            // If Start never ran, no context was built and there is nothing to dispose.
            if (Context == null)
                return;

            BeforeContextDispose(Context);

            Context.Dispose();
        }

        protected virtual void Install(ContextBuilder contextBuilder)
        {
        }

        protected virtual void OnContextBuilt(IContext context) { }
        protected virtual void BeforeContextDispose(IContext context) { }
    }
}
