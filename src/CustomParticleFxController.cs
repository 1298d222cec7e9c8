/*
 * Plays the attached particle system each time the object is enabled. Once a non-looping system
 * has fully died out, it either calls OnParticleFinished or destroys the object.
 */
using System;
using FendaDex;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class CustomParticleFxController : MonoBehaviour
{
    public Action OnParticleFinished;

    private ParticleSystem _customParticle;

    private void Awake()
    {
        _customParticle = GetComponent<ParticleSystem>();
    }

    private void OnEnable()
    {
        _customParticle.Play();
    }

    void Update()
    {
        // IsAlive(true) also counts child systems, so the hand-off waits for every child to
        // finish; a looping system never reaches this branch.
        if (!_customParticle.loop && !_customParticle.IsAlive(true))
        {
            if (OnParticleFinished != null)
            {
                OnParticleFinished();
            }
            else
            {
                // With no callback assigned, the effect cleans itself up; when a callback is set,
                // removing the object is left to that callback.
                TPApp.InstanceManager.Destroy(gameObject);
            }

            _customParticle.Stop(true);
        }
    }
}
