/*
 * Destroys this effect's object once every child particle controller has reported that it
 * finished. Each finish event lowers a counter set to the number of particles found on Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

using FendaDex;

using Valroren.ScreenFlow;

public class MapTransitionEffect : MonoBehaviour
{
    private List<CustomParticleFxController> _particles = new List<CustomParticleFxController>();

    private int _remainingParticles = 0;

	private void CheckIfFinishedAnimation()
	{
		_remainingParticles --;
		if (_remainingParticles <= 0)
		{
			TPApp.InstanceManager.Destroy(gameObject);
		}
	}

    private void OnDisable()
    {
        // The same handler that Awake subscribed is removed, so disabled effects no longer receive
        // finish callbacks.
        int particleCount = _particles.Count;
        for (int i = 0; i < particleCount; i++)
        {
            _particles[i].OnParticleFinished -= CheckIfFinishedAnimation;
        }
    }

    void Awake()
    {
        GetAllParticlesAndPlay();
    }

	public void GetAllParticlesAndPlay()
	{
		// The list is filled with the controllers found in children, and the countdown starts from
		// that number.
		GetComponentsInChildren<CustomParticleFxController>(_particles);

		_remainingParticles = _particles.Count;
		for (int i = 0; i < _remainingParticles; i++)
		{
			_particles[i].OnParticleFinished += CheckIfFinishedAnimation;
		}
	}
}
