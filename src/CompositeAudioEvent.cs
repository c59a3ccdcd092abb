/*
 * Chooses one child audio event at random, with odds in proportion to its weight, and passes the
 * play call on to it. Each of the three overrides repeats the same selection. It sums the weights,
 * draws a value between zero and that sum, then walks the entries, taking away each weight until
 * the value fits within one entry.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Audio Events/Composite")]
public class CompositeAudioEvent : AudioEvent {

    [Serializable]
    public struct CompositeEntry
    {
        public AudioEvent Event;
        public float Weight;
    }

    public CompositeEntry[] Entries;

    public override void Play(AudioSource source)
    {
        float weightSum = 0f;
        for (int i = 0; i < Entries.Length; i++) weightSum += Entries[i].Weight;
        // For weights 1 and 3 the sum is 4. A draw of 2.5 is above 1, so it drops to 1.5, which
        // fits within 3, and the second entry plays.
        float randomWeightValue = UnityEngine.Random.Range(0f, weightSum);

        // With no entries the sum is 0 and this loop does not run, so nothing plays.
        for (int i = 0; i < Entries.Length; i++)
        {
            if (randomWeightValue > Entries[i].Weight) randomWeightValue -= Entries[i].Weight; else
            {
                Entries[i].Event.Play(source);
                break;
            }
        }
    }

    public override void PlaySingle(AudioSource source)
    {
        float weightSum = 0f;
        for (int i = 0; i < Entries.Length; i++) weightSum += Entries[i].Weight;
        float randomWeightValue = UnityEngine.Random.Range(0f, weightSum);

        for (int i = 0; i < Entries.Length; i++)
        {
            if (randomWeightValue > Entries[i].Weight) randomWeightValue -= Entries[i].Weight; else
            {
                Entries[i].Event.PlaySingle(source);
                break;
            }
        }
    }

    public override void PlaySingle(AudioSource source, float velocity)
    {
        float weightSum = 0f;
        for (int i = 0; i < Entries.Length; i++) weightSum += Entries[i].Weight;
        float randomWeightValue = UnityEngine.Random.Range(0f, weightSum);

        for (int i = 0; i < Entries.Length; i++)
        {
            if (randomWeightValue > Entries[i].Weight) randomWeightValue -= Entries[i].Weight; else
            {
                Entries[i].Event.PlaySingle(source, velocity);
                break;
            }
        }
    }

}
