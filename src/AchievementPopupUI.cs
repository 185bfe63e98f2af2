/*
 * Shows a popup when an achievement completes. AchievementCompleted sets the icon and title, plays
 * the AudioSource unless sound is None, and starts a coroutine. The coroutine slides the
 * RectTransform's y from verticalRange.x to verticalRange.y, holds it for timeMax seconds, then
 * slides it back. Awake caches the components and parks the popup at verticalRange.x. A new
 * completion stops any running animation and restarts from the hidden position, so only the latest
 * achievement is shown.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AchievementPopupUI : MonoBehaviour, IAchievementHandler
{
    public Image icon;
    public TextMeshProUGUI title;
    /// <summary>
    /// x is the hidden y position and y the shown one; timeVertical holds the slide-in (x) and
    /// slide-out (y) durations in seconds, and x of anchoredPosition always stays 0.
    /// </summary>
    public Vector2 verticalRange;
    public float timeMax;
    public Vector2 timeVertical;

    private AudioSource _source;
    private RectTransform _transform;
    private Settings _settings;
    private Coroutine _coroutine;

    public void AchievementCompleted(Achievement achievement)
    {
        if (_coroutine != null) {
            StopCoroutine(_coroutine);
        }
        _coroutine = StartCoroutine(PopupAnimation());
        
        icon.sprite = achievement.Image;
        title.text = achievement.Title;

        // Minimal still plays this sound; only None silences it.
        if (_settings.Sound != SoundLevel.None) {
            _source.Play();
        }
    }

    private IEnumerator PopupAnimation()
    {
        float t = 0.0f;
        Vector2 v = Vector2.zero;
        
        v.y = verticalRange.x;

        while (true) {
            t += Time.deltaTime;
            // Testing before the lerp keeps the fraction at or below 1, e.g. 0.3 s into a 0.5 s
            // slide gives 0.6; the overshooting frame exits and the snap below places the popup
            // exactly at the end.
            if (t > timeVertical.x) {
                break;
            }
            float a = t / timeVertical.x;
            v.y = Mathf.Lerp(verticalRange.x, verticalRange.y, a);
            _transform.anchoredPosition = v;
            yield return null;
        }

        v.y = verticalRange.y;
        _transform.anchoredPosition = v;

        t = 0.0f;
        while (t < timeMax) {
            t += Time.deltaTime;
            yield return null;
        }

        t = 0.0f;
        while (true) {
            t += Time.deltaTime;
            if (t > timeVertical.y) {
                break;
            }
            float a = t / timeVertical.y;
            v.y = Mathf.Lerp(verticalRange.y, verticalRange.x, a);
            _transform.anchoredPosition = v;
            yield return null;
        }

        v.y = verticalRange.x;
        _transform.anchoredPosition = v;

        // Marks that no animation is running, so the next completion has nothing to stop.
        _coroutine = null;
    }

    private void Awake()
    {
        _source = GetComponent<AudioSource>();
        _transform = GetComponent<RectTransform>();
        _settings = Settings.Instance;

        var v = Vector2.zero;

        v.y = verticalRange.x;
        _transform.anchoredPosition = v;

        _coroutine = null;
    }
}
