// Stand-in for the Unity engine: AudioClip and AudioSource (play state and time kept, every sound logged; nothing is heard).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float _length;

        private AudioClip()
        {
        }

        /// <summary>Seconds of sound.</summary>
        public float length => _length;

        /// <summary>A silent clip of lengthSamples / frequency seconds.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, _length = frequency > 0 ? (float)lengthSamples / frequency : 0.0f };
        }
    }

    /// <summary>One sound started: the clip, the object whose source played it, the volume, whether one-shot.</summary>
    public readonly record struct PlayedSound(string Clip, string Source, float Volume, bool OneShot);

    public sealed class AudioSource : Behaviour
    {
        private static readonly List<PlayedSound> _played = new List<PlayedSound>();

        [SerializeField]
        private AudioClip _clip;
        [SerializeField]
        private float _volume = 1.0f;
        public bool loop;

        private bool _playing;
        private float _startedAt;
        private float _startOffset;
        private float _seek;
        private float _oneShotsEndAt = float.NegativeInfinity;

        public AudioClip clip
        {
            get => _clip;
            set => _clip = value;
        }

        public float volume
        {
            get => _volume;
            set => _volume = Mathf.Clamp01(value);
        }

        /// <summary>True while the clip or a one-shot is sounding.</summary>
        public bool isPlaying
        {
            get
            {
                Advance();
                return _playing || Time.time < _oneShotsEndAt;
            }
        }

        /// <summary>Seconds into the clip: advances with Time.time while playing.</summary>
        public float time
        {
            get
            {
                Advance();
                return _playing ? Position() : _seek;
            }
            set
            {
                float position = Math.Max(0.0f, value);
                if (_playing)
                {
                    _startedAt = Time.time;
                    _startOffset = position;
                }
                else
                {
                    _seek = position;
                }
            }
        }

        /// <summary>For the host: the sounds started since the last call, oldest first.</summary>
        public static List<PlayedSound> TakePlayed()
        {
            var taken = new List<PlayedSound>(_played);
            _played.Clear();
            return taken;
        }

        /// <summary>Forgets the logged sounds (for EngineLoop.Reset).</summary>
        internal static void ResetState()
        {
            _played.Clear();
        }

        /// <summary>Plays the clip from the start, or from a time set while stopped.</summary>
        public void Play()
        {
            if (!CanPlay(_clip))
            {
                return;
            }
            _playing = true;
            _startedAt = Time.time;
            _startOffset = _seek;
            _seek = 0.0f;
            _played.Add(new PlayedSound(_clip.name, name, _volume, false));
        }

        public void Stop()
        {
            _playing = false;
            _seek = 0.0f;
            _oneShotsEndAt = float.NegativeInfinity;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1.0f);

        /// <summary>Plays a clip over whatever is playing, at volume times volumeScale.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (!CanPlay(clip))
            {
                return;
            }
            _oneShotsEndAt = Math.Max(_oneShotsEndAt, Time.time + clip.length);
            _played.Add(new PlayedSound(clip.name, name, _volume * volumeScale, true));
        }

        private bool CanPlay(AudioClip clip)
        {
            if (clip == null)
            {
                return false;
            }
            if (!enabled || !gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return false;
            }
            return true;
        }

        private float Position() => _startOffset + (Time.time - _startedAt);

        /// <summary>Ends the clip at its length, or wraps it when looping.</summary>
        private void Advance()
        {
            if (!_playing || _clip == null || _clip.length <= 0.0f || Position() < _clip.length)
            {
                return;
            }
            if (loop)
            {
                _startOffset = Position() % _clip.length;
                _startedAt = Time.time;
            }
            else
            {
                _playing = false;
                _seek = 0.0f;
            }
        }

        private void OnDisable()
        {
            Stop();
        }
    }
}
