using System;
using UnityEngine;

/// <summary>
/// A name entry: Setup shows the current name, and submitting closes the module and raises
/// OnNameChanged with the text entered.
/// </summary>
public class EditNameModule : MonoBehaviour
{
  public static event Action<string> OnNameChanged;

  public UIInput NameInput;

  void Awake()
  {
    NameInput.onSubmit.Add(new EventDelegate(this, "Submit"));
  }

  public void Setup(string currentName, string placeholder)
  {
    NameInput.defaultText = placeholder;
    NameInput.value = currentName;
  }

  private void Submit()
  {
    gameObject.SetActive(false);
    if (OnNameChanged != null)
    {
      OnNameChanged(NameInput.value);
    }
  }
}
