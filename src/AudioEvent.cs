/*
 * Abstract asset whose subclasses play sound through a given AudioSource, optionally with a
 * velocity.
 */
using UnityEngine;

public abstract class AudioEvent : ScriptableObject
{
    public abstract void Play(AudioSource source);
    public abstract void PlaySingle(AudioSource source);
    public abstract void PlaySingle(AudioSource source, float velocity);
}
