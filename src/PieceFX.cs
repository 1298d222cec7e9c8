/*
 * Stores a piece's visual settings: sprites, colours, fragment texture, destroy effect and sound
 * keys. It also wraps the piece's Animator with null-safe calls to its "active" bool and its
 * triggers.
 */
using UnityEngine;

public class PieceFX : MonoBehaviour
{
	private const string RESET_TRIGGER = "reset";
	
	public Texture2D pieceFragmentTexture;
	public Sprite pieceSprite;
	public Color pieceMainColor;
	public Sprite onDestroySprite;
	public bool punchDestroy;

	public bool animateOnCreate = true;

	public bool animateOnDestroy = true;

	public bool shouldScale;

	public bool collectable = true;

	public VisualFxController fxOnDestroy;

	public Animator pieceAnimationController;

	public string collectSFXTrigger = "sfx_ingame_objective_piece_collect";
	public string destroySFXTrigger;

	public bool ignoreInstantiateFX;

	public void ActivatePiece()
	{
		// Pieces without an animator are allowed; every call becomes a no-op.
		if (pieceAnimationController != null)
		{
			pieceAnimationController.SetBool("active", true);
		}
	}
	
	public void DeactivatePiece()
	{
		if (pieceAnimationController != null)
		{
			pieceAnimationController.SetBool("active", false);
		}
	}

	public void SetAnimationTrigger(string trigger)
	{
		if (pieceAnimationController != null)
		{
			pieceAnimationController.SetTrigger(trigger);
		}
	}

	public void ResetAnimator()
	{
		// Fires the "reset" trigger, which the piece's animator is expected to use to go back to
		// its initial state.
		SetAnimationTrigger(RESET_TRIGGER);
	}
}
