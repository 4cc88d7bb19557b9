/*
 * Keeps a shared history of scene names, starting with the scene that is loaded when the class is
 * first used. Push appends a scene and loads it, while the pop methods cut the list back to a
 * target and load that scene.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Cyvavio.UI
{
  public class NavigationStack
  {
    private static NavigationStack _SharedInstance = new NavigationStack();

    public static NavigationStack SharedInstance
    {
      get { return _SharedInstance; }
    }

    private List<string> _List = new List<string>();
    
    // Ctor
    private NavigationStack()
    {
      _List.Add(Application.loadedLevelName);
    }
    
    // Operations

    // Relative

    public string Pop()
    {
      // Needs at least two entries, since it targets the second-to-last one.
      return PopTo(_List[_List.Count - 2]);
    }

    public string PopToRoot()
    {
      return PopTo(_List.First());
    }
    
    // Absolute

    public string PopTo(string targetScene)
    {
      // what was our last page?
      int index = _List.IndexOf(targetScene);
      
      // states
      // - something bad has happened, kick to home
      if (index == -1)
      {
        // An unknown target resets the history to HomeScene alone and loads it.
        DAS.Event("NavigationStack", string.Format("POP FAILED: {0} => {1}, DEFAULTING TO HOMESCENE", _List.Last(), targetScene));
        _List.Clear();
        _List.Add("HomeScene");
        Application.LoadLevel(_List.Last());
        return _List.Last();
      }
      // - normal pop operation
      else
      {
        var currentScene = _List.Last();
        DAS.Event("NavigationStack", string.Format("POP: {0} => {1}", currentScene, targetScene));
        // Keeps the entries up to the first match. With [Home, A, B, C], PopTo("A") removes 2
        // entries from index 2, loads A and returns C.
        _List.RemoveRange(index+1, _List.Count -1  -index);
        Application.LoadLevel(_List.Last());
        return currentScene;
      }
    }
    
    public void Push(string targetScene)
    {
      DAS.Event("NavigationStack", string.Format("PUSH: {0} => {1}", _List.Last(), targetScene));
      // Duplicates are not checked, so a later PopTo of that name stops at its earliest entry.
      _List.Add(targetScene);
      Application.LoadLevel(targetScene);
    }
    
    // Accessor
    public string this[int i]
    {
      get { return _List[i]; }
      // Renames an entry without loading any scene.
      set { _List[i] = value; }
    }
    
    public string Top
    {
      get { return _List.Last(); }
    }
    
    public int Count
    {
      get { return _List.Count; }
    }
    
    public int IndexOf(string targetScene)
    {
      return _List.IndexOf(targetScene);
    }
    
    public bool Contains(string targetScene)
    {
      return _List.Contains(targetScene);
    }
  }
}
