using System.Collections.Generic;
using UnityEngine;

public class AudioManager : Singleton<AudioManager>
{
    readonly List<AudioSource> sources = new List<AudioSource>();

    /// <summary>
    /// Plays the clip on an AudioSource of parent's GameObject; stopOthers stops what it played before.
    /// </summary>
    public AudioSource Play(AudioClip clip, Transform parent, bool stopOthers)
    {
        sources.RemoveAll(s => s == null);
        if (stopOthers)
        {
            sources.ForEach(s => s.Stop());
        }
        AudioSource source = parent.GetComponent<AudioSource>();
        if (source == null)
        {
            source = parent.gameObject.AddComponent<AudioSource>();
            sources.Add(source);
        }
        source.clip = clip;
        source.Play();
        return source;
    }
}

/// <summary>
/// Voice records are 16-bit little-endian mono PCM at Frequency.
/// </summary>
public class MicroPhoneRecordManager : Singleton<MicroPhoneRecordManager>
{
    public const int Frequency = 8000;

    public AudioClip GetRecordClip(byte[] bytes)
    {
        float[] samples = new float[bytes.Length / 2];
        for (int i = 0; i < samples.Length; i++)
        {
            samples[i] = (short)(bytes[2 * i] | bytes[2 * i + 1] << 8) / 32768f;
        }
        AudioClip clip = AudioClip.Create("record", samples.Length, 1, Frequency, false);
        clip.SetData(samples, 0);
        return clip;
    }
}
