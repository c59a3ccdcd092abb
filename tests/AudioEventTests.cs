using System.Linq;
using UnityEngine;
using Xunit;

public class AudioEventTests
{
    static SimpleAudioEvent Simple(params string[] clipNames)
    {
        var e = ScriptableObject.CreateInstance<SimpleAudioEvent>();
        e.clips = clipNames.Select(n => new AudioClip { name = n }).ToArray();
        e.volume = new RangedFloat { minValue = 0.5f, maxValue = 0.8f };
        e.pitch = new RangedFloat { minValue = 1f, maxValue = 1.2f };
        return e;
    }

    [Fact]
    public void SimpleEventPlaysOneOfItsClipsWithinItsRanges()
    {
        Engine.Reset();
        var source = new GameObject("source").AddComponent<AudioSource>();
        Simple("a", "b").Play(source);

        Assert.Contains(source.clip.name, new[] { "a", "b" });
        Assert.InRange(source.volume, 0.5f, 0.8f);
        Assert.InRange(source.pitch, 1f, 1.2f);
        Assert.True(source.isPlaying);
    }

    [Fact]
    public void CompositeEventPicksEntriesByWeight()
    {
        Engine.Reset();
        Random.InitState(7);
        var source = new GameObject("source").AddComponent<AudioSource>();
        var composite = ScriptableObject.CreateInstance<CompositeAudioEvent>();
        composite.Entries = new[]
        {
            new CompositeAudioEvent.CompositeEntry { Event = Simple("light"), Weight = 1 },
            new CompositeAudioEvent.CompositeEntry { Event = Simple("heavy"), Weight = 3 },
        };

        int heavy = 0;
        for (int i = 0; i < 400; i++)
        {
            composite.Play(source);
            if (source.clip.name == "heavy") heavy++;
        }

        // Weights 1 and 3 give heavy a share of 3 in 4, about 300 of 400 plays; the range allows
        // 30 either way.
        Assert.InRange(heavy, 270, 330);
    }
}
