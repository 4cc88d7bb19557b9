/*
 * An empty scene behaviour that adds nothing to Cyvavio.BaseBehaviour.
 */
using UnityEngine;

public class PlayModeBehaviour : Cyvavio.BaseBehaviour {
}
