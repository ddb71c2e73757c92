using System.Collections;
using System.Collections.Generic;
using Battleship.Data;
using MGS;
using MGS.Debugging;
using UnityEngine;

namespace Battleship.Audio
{
    /// <summary>
    /// Plays the scene's clips: music on one source, effects on another, as the user's settings
    /// allow. Music fades run as coroutines on this object.
    /// </summary>
    public class AudioSystem : Singleton<AudioSystem>
    {
        private const string TAG = "Audio.AudioSystem";

        [SerializeField]
        private List<SAudioFile> m_AudioFiles = new List<SAudioFile>();

        [SerializeField]
        private AudioSource m_MusicAudioSource;

        [SerializeField]
        private AudioSource m_SfxAudioSource;

        private Coroutine m_MusicFade;

        public AudioSource MusicAudioSource { get { return m_MusicAudioSource; } }

        private void Start()
        {
            AppController.Instance.User.OnSettingsChanged += _ApplySettings;
            _ApplySettings();

            m_MusicAudioSource.loop = true;
            m_MusicAudioSource.clip = GetAudioFile(EAudioFile.MusicMainMenu, false).Clip;
            m_MusicAudioSource.Play();
        }

        private void _ApplySettings()
        {
            Settings settings = AppController.Instance.User.gameSettings;
            M.LogF(TAG, "music: {0} sfx: {1}", settings.music, settings.sfx);
            m_MusicAudioSource.mute = !settings.music;
            m_SfxAudioSource.mute = !settings.sfx;
        }

        /// <summary>
        /// random picks among the id's variants; otherwise the first is used.
        /// </summary>
        public SAudioFile GetAudioFile(EAudioFile id, bool random)
        {
            List<SAudioFile> variants = m_AudioFiles.FindAll(f => f.id == id);
            return variants[random ? Random.Range(0, variants.Count) : 0];
        }

        public void PlayAudioFile(EAudioFile id, bool random = false)
        {
            PlayAudioFile(GetAudioFile(id, random));
        }

        /// <summary>
        /// Effects are skipped while sound effects are off.
        /// </summary>
        public void PlayAudioFile(SAudioFile file)
        {
            if(!m_SfxAudioSource.mute)
            {
                M.Log(TAG, "play " + file.Clip.name);
                m_SfxAudioSource.PlayOneShot(file.Clip, file.volume);
            }
        }

        public void FadeMusicToValue(float volume, float seconds)
        {
            _StartMusicFade(_FadeMusic(volume, seconds));
        }

        /// <summary>
        /// Fades the music out, switches to the clip, waits, then fades in to the volume.
        /// </summary>
        public void FadeToMusicClip(EAudioFile id, float fadeOutTime, float pauseTime, float fadeInTime, float volume)
        {
            _StartMusicFade(_FadeToClip(GetAudioFile(id, false), fadeOutTime, pauseTime, fadeInTime, volume));
        }

        /// <summary>
        /// A new fade replaces one still running.
        /// </summary>
        private void _StartMusicFade(IEnumerator fade)
        {
            if(m_MusicFade != null)
            {
                StopCoroutine(m_MusicFade);
            }
            m_MusicFade = StartCoroutine(fade);
        }

        private IEnumerator _FadeMusic(float volume, float seconds)
        {
            float startVolume = m_MusicAudioSource.volume;
            for(float t = 0f; t < seconds; t += Time.deltaTime)
            {
                m_MusicAudioSource.volume = Mathf.Lerp(startVolume, volume, t / seconds);
                yield return null;
            }
            m_MusicAudioSource.volume = volume;
        }

        private IEnumerator _FadeToClip(SAudioFile file, float fadeOutTime, float pauseTime, float fadeInTime, float volume)
        {
            yield return _FadeMusic(0f, fadeOutTime);

            m_MusicAudioSource.clip = file.Clip;
            m_MusicAudioSource.Play();
            yield return new WaitForSeconds(pauseTime);
            yield return _FadeMusic(volume, fadeInTime);
        }
    }
}
