/*
 * Plays audio through one persistent GameObject carrying three AudioSources: looping background
 * music, UI clicks and effects. The same object also carries the AudioListener. Clips are loaded
 * by name from Sound/<name>.mp3 through ResLoader and played in its callback, so playback starts
 * only once loading finishes. Background music goes through PlayAudioClip, which avoids restarting
 * a clip that is already playing, while clicks and effects use one-shot playback.
 */
using UnityEngine;

public class SoundMgr
{
    private static SoundMgr instance;

    private GameObject gameObject;
    private AudioSource _bgmAudio;
    private AudioSource _uiAudio;
    private AudioSource _effAudio;


    public static SoundMgr Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go=new GameObject("SoundMgr");
                GameObject.DontDestroyOnLoad(go);
                instance = new SoundMgr(go);
            }
            return instance;
        }
    }

    public SoundMgr(GameObject gameObject)
    {
        this.gameObject = gameObject;
        // Only the background source loops; the UI and effect sources play each clip once.
        _bgmAudio = gameObject.AddComponent<AudioSource>();
        _bgmAudio.loop = true;
        _uiAudio = gameObject.AddComponent<AudioSource>();
        _effAudio = gameObject.AddComponent<AudioSource>();
        // The listener sits on this persistent object, so it follows the sound manager across
        // scene loads.
        gameObject.AddComponent<AudioListener>();

    }

    public void PlayBGM(AudioClip audioClip)  
    {
        PlayAudioClip(audioClip, _bgmAudio);
    }

    public void PlayBGM(string name)
    {
        // For example, PlayBGM("menu") loads Sound/menu.mp3 and hands it to the looping background
        // source.
        MonoSingleton<ResLoader>.Instance.Load("Sound/"+name+".mp3", (obj) =>
        {
            AudioClip audioClip = obj as AudioClip;
            PlayAudioClip(audioClip, _bgmAudio);
        });
    }

    public void StopBGM()
    {
        StopAudioClip(_bgmAudio);
    }

    public void PlayBtnClick()
    {
        MonoSingleton<ResLoader>.Instance.Load("Sound/btnclick.mp3", (obj) =>
        {
            AudioClip audioClip = obj as AudioClip;
            // PlayOneShot lets several clicks overlap on the same source without cutting each
            // other off.
            _uiAudio.PlayOneShot(audioClip);
        });
    }

    public void PlayEff(string name)
    {
        MonoSingleton<ResLoader>.Instance.Load("Sound/" + name+".mp3", (obj) =>
        {
            AudioClip audioClip = obj as AudioClip;
            _effAudio.PlayOneShot(audioClip);
        });
    }

    void PlayAudioClip(AudioClip audioClip, AudioSource audioSource)
    {
        // Restarts only when the clip changes or the source has stopped, so asking for the
        // background music already playing does not restart it from the beginning.
        if (audioSource != null
            && (audioSource.clip != audioClip
                || !audioSource.isPlaying))
        {
            audioSource.clip = audioClip;
            audioSource.Play();
        }
    }

    void StopAudioClip(AudioSource audioSource)
    {
        audioSource?.Stop();
    }
}
