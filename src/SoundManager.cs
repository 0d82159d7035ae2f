/*
 * Plays one looping clip per challenge and fades it in and out from Update. The static SoundStart
 * and SoundStop only set the clip, the volume and the fade state on the single Instance. The
 * per-frame fade then moves the volume and stops the source once it reaches zero. Everything is a
 * no-op while mEnableAudio is false.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public enum FadeState { None, Out, In }
    
    private AudioSource audioSource;
    private FadeState fadeState = FadeState.None;
    public float fadeInTime = 1.0f;
    public float fadeOutTime = 0.5f;
    public AudioClip[] roomAudioClips;

    public static bool mEnableAudio = false;

    public static SoundManager Instance = null;

    void Awake ()
    {
        if (Instance != null)
        {
            Debug.LogError("DUPLICATE MANAGER ERROR " + this);
            return;
        }
        Instance = this;

        // With audio disabled no AudioSource is added, so audioSource stays null and both Update
        // and IsPlaying skip it.
        if ( !mEnableAudio )
            return;

        audioSource = gameObject.AddComponent<AudioSource>();
        // One slot per challenge, indexed by the challenge ID passed to SoundStart.
        roomAudioClips = new AudioClip[ChallengeManager.Instance.challengeList.Count];
    }

    void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    public static void SoundStart(int challengeID)
    {
        if (Instance == null)
            return;

        if (!mEnableAudio)
            return;

        Instance.audioSource.clip = Instance.roomAudioClips[challengeID];

        AudioSource source = Instance.audioSource;
        // Every call restarts from silence, even if a clip was already playing, and leaves Update
        // to fade it in.
        source.volume = 0.0f;
        source.loop = true;
        source.Play();

        Instance.fadeState = FadeState.In;
    }

    public static void SoundStop()
    {
        if ((Instance == null) || !mEnableAudio)
            return;

        Instance.fadeState = FadeState.Out;
    }

    public static bool IsPlaying()
    {
        return mEnableAudio && Instance != null && Instance.audioSource && Instance.audioSource.isPlaying;
    }

    void Update()
    {
        if (mEnableAudio && audioSource && audioSource.isPlaying)
        {
            if (fadeState == FadeState.In)
            {
                if (audioSource.volume < 1.0f)
                {
                    // Volume rises by deltaTime / fadeInTime per frame: with fadeInTime 1.0 at 60
                    // frames a second each step adds about 0.0167, reaching full volume in about
                    // one second; the fade-out at 0.5 falls twice as fast.
                    audioSource.volume += Time.deltaTime * (1.0f / fadeInTime);

                    if (audioSource.volume >= 1.0f)
                    {
                        audioSource.volume = 1.0f;
                        fadeState = FadeState.None;
                    }
                }
            }
            else if (fadeState == FadeState.Out)
            {
                if (audioSource.volume > 0.0f)
                {
                    audioSource.volume -= Time.deltaTime * (1.0f / fadeOutTime);

                    if (audioSource.volume <= 0.0f)
                    {
                        audioSource.volume = 0.0f;
                        audioSource.Stop();
                        fadeState = FadeState.None;
                    }
                }
            }
        }
    }
}
