/*
 * Plays a randomly chosen clip, with volume and pitch drawn from the configured ranges. Play
 * replaces the source's clip. The PlaySingle variants use PlayOneShot so sounds can overlap, and
 * the velocity variant scales the volume.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Audio Events/Simple")]
public class SimpleAudioEvent : AudioEvent
{
    public AudioClip[] clips;
    public RangedFloat volume;
    [MinMaxRange(0, 2)]
    public RangedFloat pitch;

    public override void Play(AudioSource source)
    {
        // With no clips nothing plays and the source is left untouched.
        if (clips.Length == 0) return;
        // The int overload of Random.Range excludes its maximum, so the index stays within the
        // array.
        source.clip = clips[UnityEngine.Random.Range(0, clips.Length)];
        source.volume = UnityEngine.Random.Range(volume.minValue, volume.maxValue);
        source.pitch = UnityEngine.Random.Range(pitch.minValue, pitch.maxValue);
        source.Play();
    }

    public override void PlaySingle(AudioSource source)
    {
        if (clips.Length == 0) return;
        source.volume = UnityEngine.Random.Range(volume.minValue, volume.maxValue);
        source.pitch = UnityEngine.Random.Range(pitch.minValue, pitch.maxValue);
        source.PlayOneShot(clips[UnityEngine.Random.Range(0, clips.Length)]);
    }

    public override void PlaySingle(AudioSource source, float velocity)
    {
        if (clips.Length == 0) return;
        // A drawn volume of 0.8 with a velocity of 0.5 gives 0.4.
        source.volume = UnityEngine.Random.Range(volume.minValue, volume.maxValue) * velocity;
        source.pitch = UnityEngine.Random.Range(pitch.minValue, pitch.maxValue);
        source.PlayOneShot(clips[UnityEngine.Random.Range(0, clips.Length)]);
    }
}
