/*
 * Shows the name of the board animator's current state on a Text component, updating five times a
 * second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Match3
{
    public class StateText : MonoBehaviour
    {
        private Animator _animator;

        private Text _text;

        void Start()
        {

            // Start needs BoardAnimationController.instance to already exist and to have an
            // Animator.
            _animator = BoardAnimationController.instance.gameObject.GetComponent<Animator>();
            _text = GetComponent<Text>();
            StartCoroutine(UpdateText());

        }

        IEnumerator UpdateText()
        {

            while (true)
            {
                yield return new WaitForSeconds(0.2f);

                // Each enum name is tested against layer 0's current state and the first match is
                // shown; if no name matches, the previous text stays.
                foreach (object type in System.Enum.GetValues(typeof(Match3AnimationState)))
                {

                    var currentState = (Match3AnimationState)type;
                    string currentStateName = currentState.ToString();

                    if (_animator.GetCurrentAnimatorStateInfo(0).IsName(currentStateName))
                    {
                        _text.text = currentStateName;
                        break;
                    }

                }
        }

        }

    }
}
