/*
 * Loops one clip without a gap by alternating two AudioSources. When the current source reaches
 * blend seconds before the clip's end, the other starts from the beginning and overlaps it.
 * Configure either stops both and saves the playback time or restarts from that time with a
 * fade-in.
 */
using UnityEngine;

public class Music : MonoBehaviour {
    public AudioSource[] sources;
    public AudioClip clip;

    public float blend;
    public float volume;
    public float fade;

    private Settings _settings;

    private float _fade;
    private int _previous;
    private int _current;
    private bool _active;
    /// <summary>
    /// The field is static, so a saved position carries across instances and scene loads.
    /// </summary>
    private static float _start;

    public void Configure(bool stop) {
        if(stop || (_settings.SoundMusic == false)) {
            _start = sources[_current].time;
            _active = false;
            sources[_current].Stop();
            sources[_previous].Stop();
        } else {
            _active = true;
            _fade = 0;
            // Restarting fades in from silence over fade seconds; with no fade time it starts at
            // full volume, since Update's fade-in never runs.
            SetVolumeScale(fade > 0 ? 0 : 1);
            sources[_current].time = _start;
            sources[_current].Play();
        }
    }

    public void SetVolumeScale(float scale) {
        float scaled_volume = Mathf.Clamp(scale * volume, 0, volume);

        for(int i = 0; i < sources.Length; ++i) {
            sources[i].volume = scaled_volume;
        }
    }

    private void Update() {
        if(!_active) {
            return;
        }

        if(_fade < fade) {
            _fade += Time.deltaTime;
            if(_fade > fade) {
                _fade = fade;
            }
            SetVolumeScale(_fade / fade);
        }

        // With a 60 s clip and blend 2, the handover begins at 58 s.
        if(sources[_current].time >= (clip.length - blend)) {
            _previous = _current;
            // Only sources 0 and 1 take part, so at least two sources must be assigned.
            _current = (_current + 1) % 2;
            sources[_current].time = 0;
            sources[_current].Play();
        }
    }

    private void Start() {
        for(int i = 0; i < sources.Length; ++i) {
            sources[i].clip = clip;
            sources[i].volume = volume;
        }
        _fade = 0;
        _current = _previous = 0;

        Configure(false);
    }

    private void Awake() {
        _settings = Settings.Instance;
    }
}
