// Stand-in for UnityEngine.UI.Button (headless: holds state and raises onClick when pressed).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        /// <summary>
        /// Unity's Button has no Press; clicks reach it through OnPointerClick and OnSubmit.
        /// </summary>
        public void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            try
            {
                m_OnClick.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
