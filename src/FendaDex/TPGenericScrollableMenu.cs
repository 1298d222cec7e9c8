/*
 * Sets this RectTransform's height to the child count times the grid cell height, with width delta
 * 0; for example, 5 children of 40-unit cells give 200. Update redoes this only when the child
 * count changes, in edit mode too.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FendaDex
{
	[ExecuteInEditMode]
	public class TPGenericScrollableMenu:MonoBehaviour
	{
		GridLayoutGroup layoutElement;
		RectTransform rectTransform;

		int children;

		void Start()
		{
			layoutElement = GetComponent<GridLayoutGroup>();
			rectTransform = GetComponent<RectTransform>();
			children = layoutElement.transform.childCount;

			rectTransform.sizeDelta = Vector2.up * children * layoutElement.cellSize.y;
		}

		void Update()
		{
			if(children != layoutElement.transform.childCount)
			{
				children = layoutElement.transform.childCount;
				rectTransform.sizeDelta = Vector2.up * children * layoutElement.cellSize.y;
			}
		}
	}
}
