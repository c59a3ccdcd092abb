using UnityEngine;

/// <summary>
/// Plays the table's sounds by name through the project's audio events, and the ball's rolling
/// sound, which starts and stops only when the ball's state changes.
/// </summary>
public class AudioManager : MonoBehaviour
{
    [System.Serializable]
    public struct Sound
    {
        public string name;
        public AudioEvent audioEvent;
    }

    public Sound[] sounds;
    public AudioSource effectsSource;
    public AudioEvent rollingEvent;
    public AudioSource rollingSource;

    private static AudioManager instance;
    private bool rolling;

    // Set in Awake, because the ball asks for it from its first Update.
    private void Awake()
    {
        instance = this;
    }

    public static AudioManager getInstance()
    {
        return instance;
    }

    public void Play(string name)
    {
        AudioEvent audioEvent = Find(name);
        if (audioEvent != null) audioEvent.PlaySingle(effectsSource);
    }

    public void Play(string name, float volume)
    {
        AudioEvent audioEvent = Find(name);
        if (audioEvent != null) audioEvent.PlaySingle(effectsSource, volume);
    }

    public void BallRolling()
    {
        if (rolling) return;
        rolling = true;
        rollingEvent.Play(rollingSource);
    }

    public void BallStopped()
    {
        if (!rolling) return;
        rolling = false;
        rollingSource.Stop();
    }

    private AudioEvent Find(string name)
    {
        for (int i = 0; i < sounds.Length; i++)
        {
            if (sounds[i].name == name) return sounds[i].audioEvent;
        }
        Debug.LogWarning("Sound " + name + " not found");
        return null;
    }
}
