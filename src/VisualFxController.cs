using UnityEngine;
using FendaDex;
using static FendaDex.TPApp;
using Match3;

/// <summary>
/// Wraps the PieceParticlesFx found on this object or its children so callers can set texture and
/// colour and play it, and lets the effect destroy itself through the instance manager.
/// </summary>
public class VisualFxController : MonoBehaviour
{
    private PieceParticlesFx _particleFx;

    private void Awake()
    {
        // Only the first PieceParticlesFx found is used; if none exists, every forwarding call
        // below throws.
        _particleFx = GetComponentInChildren<PieceParticlesFx>();
    }

    public void SetParticleTexture(Texture2D particleTexture)
    {
        _particleFx.SetParticleTexture(particleTexture);
    }

    public void SetParticleColor(Color color)
    {
        _particleFx.SetParticleColor(color);
    }

    public void PlayParticle()
    {
        _particleFx.PlayFx();
    }

    public void OnFinishFx()
    {
        InstanceManager.Destroy(gameObject);
    }
}
