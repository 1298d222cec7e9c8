/*
 * Lets an effect object remove itself through the shared instance manager and play a sound by key.
 */
using UnityEngine;
using FendaDex;
using static FendaDex.TPApp;
using Match3;

public class CustomAnimationFxController : MonoBehaviour
{
    public void DestroyFx()
    {
        InstanceManager.Destroy(gameObject);
    }

    public void PlaySound(string soundKey)
    {
        Audio.PlaySound(soundKey);
    }
}
