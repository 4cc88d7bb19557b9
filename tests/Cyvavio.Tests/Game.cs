// Test helper: runs the game as the player does, each time in a fresh load of the game's assemblies (so that the
// game's statics start clean) over a reset native core stand-in. Commands are the player's (README.md).
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

public sealed class Game {
  private sealed class GameContext : AssemblyLoadContext {
    protected override Assembly Load (AssemblyName name) {
      string path = Path.Combine (AppContext.BaseDirectory, name.Name + ".dll");
      return name.Name == "UnityEngine" || name.Name == "Cyvavio" || name.Name == "player" ? LoadFromAssemblyPath (path) : null;
    }
  }

  [DllImport ("rushhour")]
  private static extern void RushhourStubReset ();

  private readonly Assembly _Game;
  private readonly Assembly _Engine;
  private readonly object _Player;
  private readonly StringWriter _Output = new StringWriter ();

  public Game () {
    RushhourStubReset ();
    Console.SetOut (_Output);
    GameContext context = new GameContext ();
    Assembly player = context.LoadFromAssemblyPath (Path.Combine (AppContext.BaseDirectory, "player.dll"));
    _Game = context.LoadFromAssemblyPath (Path.Combine (AppContext.BaseDirectory, "Cyvavio.dll"));
    _Engine = context.LoadFromAssemblyPath (Path.Combine (AppContext.BaseDirectory, "UnityEngine.dll"));
    _Player = Activator.CreateInstance (player.GetType ("GamePlayer"), (TextWriter)_Output);
  }

  /// The output so far: scene loads, DAS lines, what `show` printed.
  public string Output { get { return _Output.ToString (); } }

  /// Calls a static method of the game's code or of the engine (e.g. "UnityEngine.PlayerPrefs"), as a test's own
  /// setup or check.
  /// A type of the game's code or of the engine, by its full name.
  public Type TypeOf (string typeName) {
    return _Game.GetType (typeName) ?? _Engine.GetType (typeName, true);
  }

  public object Call (string typeName, string method, params object[] args) {
    Type type = TypeOf (typeName);
    foreach (MethodInfo info in type.GetMethods (BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)) {
      if (info.Name == method && info.GetParameters ().Length == args.Length) {
        return info.Invoke (null, args);
      }
    }
    throw new MissingMethodException (typeName, method);
  }

  /// Boots a profile named NAME that has done the tutorial: the game starts at home.
  public Game AtHome (string name) {
    Call ("ProfileServiceDataSender", "SetName", name);
    Call ("UnityEngine.PlayerPrefs", "SetInt", "TutorialCompleted", 1);
    return Start ();
  }

  [DllImport ("libc")]
  private static extern int setenv (string name, string value, int overwrite);
  [DllImport ("libc")]
  private static extern int unsetenv (string name);

  /// Sets (or with null, unsets) a variable of the process environment that the native core stand-in reads:
  /// Environment.SetEnvironmentVariable does not change what native code sees.
  public static void SetNativeEnvironment (string name, string value) {
    if (value == null) {
      unsetenv (name);
    } else {
      setenv (name, value, 1);
    }
  }

  public Game Start (string scene = "LoadingScene") {
    _Player.GetType ().GetMethod ("Start").Invoke (_Player, new object[] { scene });
    return this;
  }

  public Game Run (params string[] commands) {
    foreach (string command in commands) {
      _Player.GetType ().GetMethod ("Run").Invoke (_Player, new object[] { command });
    }
    return this;
  }

  /// A new object of a game or engine type (e.g. "UnityEngine.Color"), for arguments the game's code takes.
  public dynamic New (string typeName, params object[] args) {
    return Activator.CreateInstance (TypeOf (typeName), args);
  }

  /// The component `typeName` placed as a prefab holds it: on a new object of the engine stand-in's placeholders
  /// (the fields the prefab would wire get blank parts; missing sibling components are added on GetComponent),
  /// woken and enabled now; its Start runs with the next frame.
  public dynamic Place (string typeName) {
    object gameObject = New ("UnityEngine.GameObject", typeName);
    gameObject.GetType ().GetField ("_Placeholder", BindingFlags.Instance | BindingFlags.NonPublic).SetValue (gameObject, true);
    Type type = TypeOf (typeName);
    return gameObject.GetType ().GetMethod ("GetComponent", new[] { typeof (Type) }).Invoke (gameObject, new object[] { type });
  }

  /// The live component of a game type in the scene (the engine's FindObjectOfType), or null.
  public dynamic Find (string typeName) {
    return Call ("UnityEngine.Object", "FindObjectOfType", _Game.GetType (typeName, true));
  }

  /// What `show` prints now.
  public string Screen () {
    int start = _Output.GetStringBuilder ().Length;
    Run ("show");
    return _Output.ToString ().Substring (start);
  }
}
