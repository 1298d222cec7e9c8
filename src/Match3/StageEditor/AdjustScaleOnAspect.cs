using UnityEngine;

namespace Match3.StageEditor {
	/// <summary>
	/// Simple helper component used to perceptually balance the size of game objects
	/// with varying aspect ratios in 2D games. Simply place this component on any
	/// 2D object to ensure that it is scaled to optimize for screen real estate.
	/// </summary>
    [ExecuteInEditMode]
    public class AdjustScaleOnAspect : MonoBehaviour {
		public float factor = 0.1f;
		public float orig = 1.33f;

		/// <summary>
		/// Runs every frame, in edit mode too, so scale follows aspect changes.
		/// </summary>
		void Update() {
			FixScale(transform);
		}

		public void FixScale(Transform t) {
			float aspect = Camera.main.aspect;
			// Scale is 1 at aspect orig; aspect 1.78 gives (1.78-1.33)*0.1+1 = 1.045.
			t.localScale = new Vector3(((aspect - orig) * factor) + 1.0f, ((aspect - orig) * factor) + 1.0f, 1.0f);
		}
	}
}
