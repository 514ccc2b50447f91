using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public static SoundManager inst;

    public AudioClip ToolSound;
    public AudioClip OpenContext;
    public AudioClip CloseContext;
    public AudioClip[] ScissorSounds;

    AudioSource audioSource;

    void Awake()
    {
        inst = this;
        audioSource = gameObject.AddComponent<AudioSource>();
    }

    /// <summary>
    /// Plays the clip, or one at random when several are given.
    /// </summary>
    public void PlaySound(params AudioClip[] clips)
    {
        if (clips == null || clips.Length == 0) return;
        audioSource.PlayOneShot(clips[Random.Range(0, clips.Length)]);
    }
}
