/*
 * Overlay that Awake makes invisible and non-blocking. When Show is called, it stops the board
 * animator, turns off board touch input, reveals itself and plays the end-game sound.
 */
namespace Match3
{
    using UnityEngine;
    using FendaDex;

    public class GoalsCompleteUI : MonoBehaviour
    {
        private CanvasGroup _canvasGroup;

        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();

            // The overlay is hidden through the CanvasGroup rather than by deactivating the
            // object, so Show only needs to restore these three values.
            _canvasGroup.alpha = 0;
            _canvasGroup.interactable = false;
            _canvasGroup.blocksRaycasts = false;
        }

        public void Show()
        {
            BoardAnimationController.instance.GetComponent<Animator>().enabled = false;
            Match3Controller.instance.SetTouchInteraction(false);

            _canvasGroup.alpha = 1;
            _canvasGroup.interactable = true;
            _canvasGroup.blocksRaycasts = true;
            Match3ScreenFlowController.instance.PlayEndGameSFX();
        }
    }
}
