/*
 * Removes the bomb effect's object, or turns on its sparkles child and plays it through that
 * child's PieceParticlesFx component.
 */
using UnityEngine;
using Match3;

public class BombFxController : MonoBehaviour
{
	public GameObject sparkles;
	
	void DestroyInstance()
  {
  		Destroy(gameObject);
	}

	void PlaySparkles()
	{
		    sparkles.SetActive( true );
		    sparkles.GetComponent<PieceParticlesFx>().PlayFx();
	}
}
