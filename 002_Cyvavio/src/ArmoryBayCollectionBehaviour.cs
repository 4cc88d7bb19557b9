/*
 * Empty behaviour type that adds nothing to BaseBehaviour.
 */
using Cyvavio;

public class ArmoryBayCollectionBehaviour : BaseBehaviour {
}
