/*
 * Scene behaviour with no members of its own, relying entirely on BaseBehaviour.
 */
using UnityEngine;
using Cyvavio;

public class TipsBehaviour : BaseBehaviour
{
}
