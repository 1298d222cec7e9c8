/*
 * A single option thumbnail. Its toggle shows the selection frame while on and raises OnClick only
 * when it turns on, so a deselection caused by the toggle group stays silent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Valroren.CityBuilding.ScreenFlow
{
    public class CustomizationThumbnail : MonoBehaviour
    {
        public Action OnClick;
        public GameObject ToggleSelected;
        public GameObject OptionImage;
        public Toggle Toggle;

        void Awake()
        {
            // The toggle is read from this object, replacing any value set in the inspector.
            Toggle = GetComponent<Toggle>();
            Toggle.onValueChanged.AddListener(SetToogleActive);
            Toggle.onValueChanged.AddListener(delegate (bool selected)
            {
                if (OnClick != null)
                {
                    if (selected)
                    {
                        OnClick();
                    }
                }
            });
        }

        private void SetToogleActive(bool value)
        {
            ToggleSelected.SetActive(value);
        }

        /// <summary>
        /// Putting all thumbnails in one group means turning one on turns the others off.
        /// </summary>
        public void InitToggleGroup(ToggleGroup toggleGroup)
        {
            Toggle.group = toggleGroup;
        }

        public void SetThumbnailSprite(Sprite thumbnailSprite)
        {
            Image optionImage = OptionImage.GetComponent<Image>();
            optionImage.sprite = thumbnailSprite;
        }
    }
}
