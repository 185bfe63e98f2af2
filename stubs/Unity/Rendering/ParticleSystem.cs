// Stand-in for the Unity engine: ParticleSystem (play state only; no particles are simulated).
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting,
    }

    public sealed class ParticleSystem : Component
    {
        /// <summary>Stand-in setting: seconds a one-shot system plays; 0 plays until stopped.</summary>
        public float duration;

        private bool _playing;
        private bool _paused;
        private float _startedAt;
        private float _pausedElapsed;

        public bool isPlaying
        {
            get
            {
                Expire();
                return _playing;
            }
        }

        public bool isPaused => _paused;

        /// <summary>Starts, or resumes when paused, this system and those below it.</summary>
        public void Play(bool withChildren = true)
        {
            ForEach(withChildren, system => system.PlaySelf());
        }

        public void Pause(bool withChildren = true)
        {
            ForEach(withChildren, system => system.PauseSelf());
        }

        /// <summary>
        /// stopBehavior is ignored: both values end playing at once, while in Unity StopEmitting
        /// lets particles already emitted live out their lifetimes.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            ForEach(withChildren, system =>
            {
                system._playing = false;
                system._paused = false;
            });
        }

        private void PlaySelf()
        {
            Expire();
            if (_paused)
            {
                _startedAt = Time.time - _pausedElapsed;
            }
            else if (!_playing)
            {
                _startedAt = Time.time;
            }
            _playing = true;
            _paused = false;
        }

        private void PauseSelf()
        {
            Expire();
            if (_playing)
            {
                _pausedElapsed = Time.time - _startedAt;
                _playing = false;
                _paused = true;
            }
        }

        /// <summary>A one-shot system stops by itself once its duration has passed.</summary>
        private void Expire()
        {
            if (_playing && duration > 0.0f && Time.time - _startedAt >= duration)
            {
                _playing = false;
            }
        }

        private void ForEach(bool withChildren, Action<ParticleSystem> action)
        {
            action(this);
            if (!withChildren)
            {
                return;
            }
            foreach (ParticleSystem other in LiveComponents<ParticleSystem>())
            {
                if (other != this && IsBelow(other.transform, transform))
                {
                    action(other);
                }
            }
        }

        private static bool IsBelow(Transform child, Transform ancestor)
        {
            for (Transform t = child.parent; t != null; t = t.parent)
            {
                if (t == ancestor)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
