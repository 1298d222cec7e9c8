/*
 * Sets the texture and colour of the particle system on this object and plays it.
 */
using UnityEngine;

public class PieceParticlesFx : MonoBehaviour
{

    public void SetParticleTexture ( Texture2D pieceFragment )
    {
        // Writing to sharedMaterial changes the texture for every renderer that uses this
        // material, not only this one.
        GetComponent< ParticleSystemRenderer >().sharedMaterial.mainTexture = pieceFragment;
    }

    public void SetParticleColor( Color color )
    {
        GetComponent< ParticleSystem >().startColor = color;
    }

    public void PlayFx()
    {
        this.GetComponent< ParticleSystem >().Play();
    }
}
