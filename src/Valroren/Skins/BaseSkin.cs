/*
 * Defines serializable skin entries that share a skinnable id and a priority, plus a
 * ScriptableObject asset that groups lists of them by kind. InitPriorities copies the asset's
 * priority into every entry whose own priority is zero or below. Validate checks only the image
 * and text lists and stops at the first failing entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Valroren.Skins {
	[System.Serializable]
	public class ImageSkin : BaseSkin {
		public Color color;
		public Sprite sprite;

		public ImageSkin () {
		}

		/// <summary>
		/// Returns whether a sprite is set; the out value is the field either way.
		/// </summary>
		public bool GetSprite (out Sprite spriteOutput) {
			spriteOutput = sprite;
			return (sprite != null);
		}

		/// <summary>
		/// Always reports true, because a Color field always holds a value.
		/// </summary>
		public bool GetColor (out Color colorOutput) {
			colorOutput = color;
			return true;
		}
				
		public bool Validate (out string errorMessage) {
			// Only the id is checked, so a skin with no sprite still passes.
			if (string.IsNullOrEmpty (skinnableId)) {
				errorMessage = string.Format ("missing skinnableId");
				return false;
			}

			errorMessage = null;

			return true;
		}
	}

	[System.Serializable]
	public class LayoutSkin : BaseSkin {
		public float x;
		public float y;
		public float width;
		public float height;

		public LayoutSkin () {
		}
	}

	[System.Serializable]
	public class PrefabSkin : BaseSkin {
		public GameObject prefab;

		public PrefabSkin () {
			
		}			
	}

	[System.Serializable]
	public class RawImageSkin : BaseSkin {
		public Color color;
		public Texture texture;

		public RawImageSkin () {
		}

		public bool GetRawImage (out Texture rawImageOutput) {
			rawImageOutput = texture;
			return (texture != null);
		}

		public bool GetColor (out Color colorOutput) {
			colorOutput = color;
			return true;
		}

		public bool Validate (out string errorMessage) {

			if (string.IsNullOrEmpty (skinnableId)) {
				errorMessage = string.Format ("missing skinnableId");
				return false;
			}

			errorMessage = null;

			return true;
		}						
	}

	[System.Serializable]
	public class AudioSkin : BaseSkin {
		public string AudioKey;

		public AudioSkin () {
		}

	}

	[CreateAssetMenu (menuName = "Skins/SkinConfig")]
	public class SkinConfig : ScriptableObject {
		public string skinGroup;
		public int priority;

		public List<ImageSkin> imageSkins;
		public List<TextSkin> textSkins;
		public List<PrefabSkin> prefabSkins;
		public List<LayoutSkin> layoutSkins;
		public List<RawImageSkin> rawImageSkins;
		public List<AudioSkin> AudioSkins;
		public List<TextEffectSkin> TextEffects;

		public SkinConfig () {
		}


		public void InitPriorities () {
			InitPriorities<ImageSkin> (ref imageSkins);
			InitPriorities<TextSkin> (ref textSkins);
			InitPriorities<PrefabSkin> (ref prefabSkins);
			InitPriorities<LayoutSkin> (ref layoutSkins);
			InitPriorities<RawImageSkin> (ref rawImageSkins);
			InitPriorities<AudioSkin> (ref AudioSkins);
			InitPriorities<TextEffectSkin> (ref TextEffects);

		}

		/// <summary>
		/// Example: with an asset priority of 5, an entry at 0 becomes 5, while an entry at 3 stays
		/// 3.
		/// </summary>
		void InitPriorities<T> (ref List<T> skinList)
		where T : BaseSkin {
			foreach (var s in skinList) {
				if (s.priority <= 0) {
					s.priority = priority;
				}
			}
		}

		/// <summary>
		/// Null lists are skipped, and the out message comes from the first entry that fails.
		/// </summary>
		public bool Validate (out string errorMessage) {
			if (imageSkins != null) {
				foreach (var ims in imageSkins) {
					if (!ims.Validate (out errorMessage))
						return false;
				}
			}

			if (textSkins != null) {
				foreach (var ts in textSkins) {
					if (!ts.Validate (out errorMessage))
						return false;
				}                
			}

			errorMessage = null;
			return true;
		}

	}

	public class BaseSkin {
		public string skinnableId;
		/// <summary>
		/// Starts at 1, so InitPriorities replaces only values that were set to zero or below.
		/// </summary>
		public int priority = 1;

		public BaseSkin () {
		}
	}
}
