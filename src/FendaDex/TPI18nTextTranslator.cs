/*
 * When enabled, treats the current text of a TextMesh (if textMesh is set) or of a UI Text as a
 * key. It replaces that text with TPI18n's translation. Any exception is logged, not rethrown.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FendaDex
{
	public class TPI18nTextTranslator : MonoBehaviour
	{
		public bool textMesh;

		void OnEnable()
		{
			if(textMesh)
			{
				TextMesh text = GetComponent<TextMesh>();
				if(text != null)
				{
					try
					{
						text.text = TPI18n.GetText(text.text);
					}
					catch(System.Exception e)
					{
						FenleLix.LogError("TPI18nTextTranslator. " + e);
					}
				}
			}
			else
			{
				Text text = GetComponent<Text>();
				if(text != null)
				{
					try
					{
						text.text = TPI18n.GetText(text.text);
					}
					catch(System.Exception e)
					{
						FenleLix.LogError("TPI18nTextTranslator. " + e);
					}
				}
			}
		}
	}
}
