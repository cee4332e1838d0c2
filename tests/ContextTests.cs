/*
 * Drives the context classes the way the engine would: each test places assets in Resources, sets
 * private serialized fields by reflection, sends Awake, Start, Reset and OnDestroy, and checks
 * what the resulting contexts resolve. Project, Asset and Scene each register one instance, and
 * Asset and Scene also record which of their hooks ran. Helper and Consumer capture what their
 * [Inject] methods receive. Parallel runs are turned off because every test shares the static
 * Resources.Assets, Application.isPlaying and the project-context cache.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Sellerix.IOC;
using Sellerix.IOC.Injector;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sellerix.IOC.Tests
{
    public class Shared { }
    public class Installed { }
    public class Own { }
    public class Inherited { }
    public interface IHelper { }

    public class Project : GlobalContext
    {
        public readonly Shared Shared = new Shared();

        protected override void Initialize(ContextBuilder contextBuilder)
        {
            // Tests compare this instance by reference to tell which project was loaded.
            contextBuilder.RegisterInstance(Shared);
        }
    }

    public class Asset : ScriptedContext
    {
        public readonly List<string> Calls = new List<string>();
        public readonly object Service;

        public Asset(object service = null)
        {
            // Passing an Inherited instance lets a test tell which asset's registration answered a
            // Resolve.
            Service = service ?? new Own();
        }

        protected override void Initialize(ContextBuilder contextBuilder)
        {
            // Calls records the order of the hooks that ran, and the tests assert that order.
            Calls.Add("Initialize");
            contextBuilder.RegisterInstance(Service);
        }

        protected override void OnContextBuilt(IContext context)
        {
            Calls.Add("Built");
        }

        protected override void BeforeContextDispose(IContext context)
        {
            // If the hook were handed an already disposed context, this Resolve would throw before
            // "Dispose" is logged.
            context.Resolve(Service.GetType());
            Calls.Add("Dispose");
        }
    }

    public class Scene : SceneContext
    {
        public readonly Installed Installed = new Installed();
        public bool Installs;
        public bool Disposes;

        protected override void Install(ContextBuilder contextBuilder)
        {
            // The tests check this flag to see whether Install ran, which they expect only in play
            // mode.
            Installs = true;
            contextBuilder.RegisterInstance(Installed);
        }

        protected override void BeforeContextDispose(IContext context)
        {
            // This is true only when the hook still sees the installed instance in a live context.
            Disposes = context.Resolve(typeof(Installed)) == Installed;
        }
    }

    public class Helper : MonoBehaviour, IHelper
    {
        public Shared Shared;

        [Inject]
        public void Construct(Shared shared)
        {
            Shared = shared;
        }
    }

    public class Consumer : MonoBehaviour
    {
        public object[] Received;

        [Inject]
        public void Construct(Installed installed, IHelper helper, Shared shared)
        {
            Received = new object[] { installed, helper, shared };
        }
    }

    public class ContextTests
    {
        /// <summary>
        /// xUnit creates a fresh instance for every test, so this clears the shared static state
        /// before each one.
        /// </summary>
        public ContextTests()
        {
            GlobalContext.ResetInstance();
            Resources.Assets.Clear();
            Application.isPlaying = true;
        }

        static Project PlaceProject()
        {
            var project = new Project();
            // Replaces any list already placed under the path.
            Resources.Assets[GlobalContext.AssetName] = new List<UnityEngine.Object> { project };
            return project;
        }

        static void Set(Type type, object target, string field, object value)
        {
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        static void Send(Type type, object target, string message)
        {
            // DoNotWrapExceptions lets an exception thrown by the message keep its own type, so
            // Assert.Throws can match it.
            type.GetMethod(message, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        static Asset AssetWithReference(ScriptedContext direct, string resourcePath)
        {
            var reference = new ScriptedContextReference();
            var referenceType = typeof(ScriptedContextReference).GetNestedType("ReferenceType", BindingFlags.NonPublic);
            // Sets the enum's underlying value to 0 when no path is given and to 1 otherwise; the
            // tests use these as the direct and the resource reference.
            Set(typeof(ScriptedContextReference), reference, "_referenceType", Enum.ToObject(referenceType, resourcePath == null ? 0 : 1));
            Set(typeof(ScriptedContextReference), reference, "_scriptedContext", direct);
            Set(typeof(ScriptedContextReference), reference, "_resourcePath", resourcePath);
            var asset = new Asset();
            // The base reference field is declared on ScriptedContext, not on Asset.
            Set(typeof(ScriptedContext), asset, "_baseContextReference", reference);
            return asset;
        }

        static Scene AwakeScene(params Component[] sceneBindings)
        {
            var scene = new Scene();
            Set(typeof(SceneContext), scene, "_sceneBindings", new List<Component>(sceneBindings));
            // Only Awake is sent, so callers choose when Start builds the context.
            Send(typeof(SceneContext), scene, "Awake");
            return scene;
        }

        [Fact]
        public void ProjectContextIsTheParentOfAnAssetWithNoReference()
        {
            var project = PlaceProject();

            // An asset with no base reference falls back to the project context, which holds
            // Shared.
            Assert.Same(project.Shared, new Asset().Context.Resolve(typeof(Shared)));
        }

        [Fact]
        public void AssetResolvesThroughItsDirectOrResourceReference()
        {
            PlaceProject();
            var level = new Asset(new Inherited());
            Resources.Assets["Levels/Forest"] = new List<UnityEngine.Object> { level };

            var direct = AssetWithReference(level, null);
            Assert.Same(direct.Service, direct.Context.Resolve(typeof(Own)));
            // Own comes from the asset itself; Inherited comes from the level, through the direct
            // reference and then through the resource path.
            Assert.Same(level.Service, direct.Context.Resolve(typeof(Inherited)));
            Assert.Same(level.Service, AssetWithReference(null, "Levels/Forest").Context.Resolve(typeof(Inherited)));
        }

        [Fact]
        public void SceneBindingsAreInjectedWhenStartBuildsTheContext()
        {
            var project = PlaceProject();
            var consumer = new Consumer();
            var helper = new Helper();

            var scene = AwakeScene(consumer, helper);
            Send(typeof(SceneContext), scene, "Start");

            // Assert.Equal compares the arrays element by element; these classes keep reference
            // equality, so this checks the exact instances.
            Assert.Equal(new object[] { scene.Installed, helper, project.Shared }, consumer.Received);
            Assert.Same(consumer, scene.Context.Resolve(typeof(Consumer)));
        }

        [Fact]
        public void RegisterObjectsInjectsFromTheSameBuilderAndTheParent()
        {
            var shared = new Shared();
            var parent = new ContextBuilder();
            parent.RegisterInstance(shared);
            var builder = new ContextBuilder().UseParent(parent.Build());
            var consumer = new Consumer();
            var installed = new Installed();
            var helper = new Helper();

            // RegisterObjects comes before the registrations that Consumer needs, so injection
            // must wait until Build.
            builder.RegisterObjects(consumer);
            builder.RegisterInstance(installed);
            builder.RegisterComponent(helper);
            var context = builder.Build();

            Assert.Equal(new object[] { installed, helper, shared }, consumer.Received);
            // Own is registered nowhere in the chain, so the root context throws.
            Assert.Throws<InvalidOperationException>(() => context.Resolve(typeof(Own)));
            context.Dispose();
            Assert.Throws<ObjectDisposedException>(() => context.Resolve(typeof(Installed)));
        }

        [Fact]
        public void ProjectContextMustBeOneAssetAndIsReloadedAfterResetInstance()
        {
            Assert.Throws<InvalidOperationException>(() => new Asset().Context);
            Resources.Assets[GlobalContext.AssetName] = new List<UnityEngine.Object> { new Project(), new Project() };
            // Two assets under the path throw just as none does.
            Assert.Throws<InvalidOperationException>(() => new Asset().Context);

            var first = PlaceProject();
            Assert.Same(first.Shared, new Asset().Context.Resolve(typeof(Shared)));
            var second = PlaceProject();
            // The second project is ignored until ResetInstance clears the cached first one.
            Assert.Same(first.Shared, new Asset().Context.Resolve(typeof(Shared)));
            GlobalContext.ResetInstance();
            Assert.Same(second.Shared, new Asset().Context.Resolve(typeof(Shared)));
        }

        [Fact]
        public void AssetContextIsRebuiltAfterResetAndDisposedOnDestroy()
        {
            var project = PlaceProject();
            var asset = new Asset();
            var first = asset.Context;

            // Reset disposes the current context, and the next Context read builds a new one.
            Send(typeof(ScriptedContext), asset, "Reset");
            Assert.Throws<ObjectDisposedException>(() => first.Resolve(typeof(Own)));
            var second = asset.Context;
            Send(typeof(ScriptedContext), asset, "OnDestroy");

            // Only OnDestroy runs the dispose hook; the disposal by Reset logs no "Dispose".
            Assert.Equal(new[] { "Initialize", "Built", "Initialize", "Built", "Dispose" }, asset.Calls);
            Assert.Throws<ObjectDisposedException>(() => second.Resolve(typeof(Own)));
            // A resource path with no asset behind it falls back to the project context instead of
            // throwing.
            Assert.Same(project.Shared, AssetWithReference(null, "Levels/Missing").Context.Resolve(typeof(Shared)));
        }

        [Fact]
        public void SceneContextRunsInstallOnlyInPlayModeAndDisposesOnDestroy()
        {
            var project = PlaceProject();
            // Outside play mode Install is skipped, but bindings are still injected from the
            // project.
            Application.isPlaying = false;
            var helper = new Helper();
            var editing = AwakeScene(helper);
            Send(typeof(SceneContext), editing, "Start");
            Assert.False(editing.Installs);
            Assert.Same(project.Shared, helper.Shared);

            // Start without Awake is expected to throw exactly System.Exception, because
            // Assert.Throws matches the exact type.
            Assert.Throws<Exception>(() => Send(typeof(SceneContext), new Scene(), "Start"));

            Application.isPlaying = true;
            var playing = AwakeScene();
            Send(typeof(SceneContext), playing, "Start");
            Send(typeof(SceneContext), playing, "OnDestroy");
            // The dispose hook ran while the context could still resolve Installed.
            Assert.True(playing.Disposes);
            Assert.Throws<ObjectDisposedException>(() => playing.Context.Resolve(typeof(Installed)));
        }
    }
}
