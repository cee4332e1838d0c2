// The start: plays the engine's part as Unity would (places the assets in Resources, fills the
// serialized fields and sends the Awake, Start and OnDestroy messages) for a small game of its own.
using System;
using System.Collections.Generic;
using System.Reflection;
using Sellerix.IOC;
using Sellerix.IOC.Injector;
using UnityEngine;

// Clears the cached project context; the tests expect a project placed after a reset to be loaded,
// while without a reset the first one found stays in use.
GlobalContext.ResetInstance();
var project = new ProjectContext();
// The tests expect InvalidOperationException when no asset, or more than one, sits under this
// path.
Resources.Assets[GlobalContext.AssetName] = new List<UnityEngine.Object> { project };

var level = new LevelContext();
var levelReference = new ScriptedContextReference();
// GetField with NonPublic only finds private fields on the type it is asked about, so each call
// names the type that declares the field.
Set(typeof(ScriptedContextReference), levelReference, "_scriptedContext", level);

var player = new Player();
var scene = new SceneContext();
Set(typeof(SceneContext), scene, "_scriptedContextReference", levelReference);
// The player is injected and registered in the scene context, so the IPlayer resolve below returns
// it.
Set(typeof(SceneContext), scene, "_sceneBindings", new List<Component> { player });

Send(typeof(ScriptedContext), project, "Awake");
Send(typeof(ScriptedContext), level, "Awake");
Send(typeof(SceneContext), scene, "Awake");
// The tests expect scene bindings to be injected on Start, which is why the score is read only
// afterwards.
Send(typeof(SceneContext), scene, "Start");

// Points prints 10 because Player.Construct adds 10 to the project's Score instance, which starts
// at 0.
Console.WriteLine($"Player received score {player.Score.Points} from the project context and level '{player.Level.Name}' from the level context");
var resolved = (IPlayer)scene.Context.Resolve(typeof(IPlayer));
Console.WriteLine($"The scene context resolves IPlayer to the scene's player: {resolved == player}, its score: {resolved.Score.Points}");

// After OnDestroy the catch below expects Resolve to throw ObjectDisposedException.
Send(typeof(SceneContext), scene, "OnDestroy");
try
{
    scene.Context.Resolve(typeof(IPlayer));
}
catch (ObjectDisposedException)
{
    Console.WriteLine("After OnDestroy the scene context no longer resolves");
}
Send(typeof(ScriptedContext), level, "OnDestroy");
Send(typeof(ScriptedContext), project, "OnDestroy");

static void Set(Type type, object target, string field, object value)
{
    type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
}

// Without BindingFlags.DoNotWrapExceptions, an exception thrown by the message arrives wrapped in
// TargetInvocationException.
static void Send(Type type, object target, string message)
{
    type.GetMethod(message, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, null);
}

class Score
{
    public int Points;
}

class Level
{
    public string Name = "Forest";
}

interface IPlayer
{
    Score Score { get; }
}

class Player : MonoBehaviour, IPlayer
{
    public Score Score { get; private set; }
    public Level Level { get; private set; }

    [Inject]
    public void Construct(Score score, Level level)
    {
        Score = score;
        Level = level;
        // Each injection adds 10 to the one shared Score, so a second call to Construct would
        // print 20.
        score.Points += 10;
    }
}

class ProjectContext : GlobalContext
{
    protected override void Initialize(ContextBuilder contextBuilder)
    {
        // Registered under Score only, because AsInterfacesAndSelf is not called.
        contextBuilder.RegisterInstance(new Score());
    }
}

class LevelContext : ScriptedContext
{
    protected override void Initialize(ContextBuilder contextBuilder)
    {
        contextBuilder.RegisterInstance(new Level());
    }
}
