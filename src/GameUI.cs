/*
 * Runs the in-game HUD of a landscape Unity game: it slides HUD panels in and out and shows the
 * score, lives, a queue of upcoming nuts and a countdown clock, along with the pause and game-over
 * screens. Unity calls Awake first, which caches RectTransforms, starting panel heights and the
 * shared Settings; Start relies on those cached settings to set the sound icons. Configure must
 * supply the World before any button handler runs, because each handler forwards to it. Animations
 * run as coroutines; the life, nut and whole-HUD slide handles are stored so that a new update can
 * stop the old one first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using TMPro;

public class GameUI : MonoBehaviour
{
  [Header("Components")]
  public AchievementPopupUI achievementPopup;
  /// <summary>
  /// Indexed by the GameUIComponent value (Scoreboard 0, Lives 1, Nuts 2) when a single component
  /// slides; All moves every entry.
  /// </summary>
  public RectTransform[] components;
  /// <summary>
  /// Anchored y limits: showing subtracts until a panel reaches y, and hiding adds until it reaches
  /// x.
  /// </summary>
  public Vector2 componentRange;
  /// <summary>
  /// Per-component slide speed in units per second, multiplied by the speed argument of each slide.
  /// </summary>
  public float[] componentSpeed;

  [Header("Pause")]
  public GameObject pauseUI;

  [Header("Game Over")]
  public GameObject overUI;
  public ScoreUI overScoreUI;
  public TextMeshProUGUI overScoreText;
  public TextMeshProUGUI overNutText;
  public TextMeshProUGUI overTimeText;
  public GameObject overStats;

  [Header("Nuts")]
  public Image[] nutImages;
  public Sprite[] nutSprites;
  /// <summary>
  /// x is the normal nut size and also the spacing step; y is the enlarged size of slot 1, which
  /// shows the current nut.
  /// </summary>
  public Vector2 nutSizes;
  /// <summary>
  /// Slot 0 uses colour 0, slot 1 uses colour 1, and every later slot uses colour 2.
  /// </summary>
  public Color[] nutColors;
  public Vector2 nutOffset;
  public float nutPadding;
  public float nutAnimationSpeed;

  [Header("Score")]
  public TextMeshProUGUI scoreText;
  public PulseFrame[] scoreTextPulse;

  [Header("Clock")]
  public GameObject clock;
  public Image clockFill;
  public AudioSource clockAudio;

  [Header("Lives")]
  public Image[] lifeFill;
  public Image[] lifeOutline;
  public GameObject lifeOverflow;
  public RectTransform lifeTransform;
  public RectTransform lifeOverflowTransform;
  public PulseFrame[] lifePulse;
  /// <summary>
  /// Each frame's scale field is read as a z rotation in degrees by TwitchElement.
  /// </summary>
  public PulseFrame[] lifeTwitch;
  public TextMeshProUGUI lifeCount;
  public Color lifeOutlineFilled;
  public Color lifeOutlineEmpty;
  /// <summary>
  /// Fill per second; a rate of 4 fills or empties a life icon in about 0.25 s.
  /// </summary>
  public float lifeFillRate;

  [Header("Sound")]
  public Image soundImage;
  public Sprite[] soundImages;
  public Image musicImage;
  public Sprite[] musicImages;

  [Header("Pages")]
  public string[] pageTitles;
  public TextMeshProUGUI pageTitle;

  [Header("Fading")]
  public Image fadeImage;

  private Settings _settings;
  private AudioSource _source;
  private World _world;
  /// <summary>
  /// Panel heights are tracked here rather than read back, so an interrupted slide resumes from
  /// where the panel stopped.
  /// </summary>
  private float[] _componentPositions;
  private RectTransform[] _nutTransforms;
  private RectTransform[] _lifeTransforms;
  private RectTransform _scoreTransform;
  private Coroutine _componentCoroutine;
  private Coroutine _lifeCoroutine;
  private Coroutine _nutCoroutine;
  private int _nutIndex;
  /// <summary>
  /// Stays -1 until SetGameStats supplies the rank that the local score page should highlight.
  /// </summary>
  private int _scoreIndex;
  private int _page;
  /// <summary>
  /// Clock visibility from the previous UpdateClock call; the tick sound reacts only to changes in
  /// it.
  /// </summary>
  private bool _clock;

  public void Configure(World world)
  {
    _world = world;
  }

  public void ButtonResume()
  {
    _world.Resume();
  }

  public void ButtonRestart()
  {
    _world.Restart();
  }

  public void ButtonPause()
  {
    _world.Pause();
  }

  public void ButtonSound()
  {
    // Cycles None → Minimal → Full → None; the sprite index is the enum's integer value, so
    // soundImages must follow SoundLevel order.
    if (_settings.Sound == SoundLevel.None) {
      _settings.Sound = SoundLevel.Minimal;
    } else if (_settings.Sound == SoundLevel.Minimal) {
      _settings.Sound = SoundLevel.Full;
    } else if (_settings.Sound == SoundLevel.Full) {
      _settings.Sound = SoundLevel.None;
    }
    _settings.Save();
    soundImage.sprite = soundImages[(int)_settings.Sound];
  }

  public void ButtonMusic()
  {
    _settings.SoundMusic = !_settings.SoundMusic;
    musicImage.sprite = musicImages[_settings.SoundMusic ? 1 : 0];
    _settings.Save();
    _world.music.Configure(false);
  }

  public void ButtonPrev()
  {
    // Pages wrap around, so Prev on page 0 goes to page 2 and Next on page 2 goes back to page 0.
    if (_page == 0) {
      SetPage(2);
    } else {
      SetPage(_page - 1);
    }
  }

  public void ButtonNext()
  {
    if (_page == 2) {
      SetPage(0);
    } else {
      SetPage(_page + 1);
    }
  }

  public void ButtonQuit()
  {
    StartCoroutine(_world.ChangeScene("Menu", fadeImage));
  }

  public void ToggleGameUI(bool show)
  {
    // Stopping the running slide keeps a show and a hide from moving the same positions in
    // opposite directions at once.
    if (_componentCoroutine != null) {
      StopCoroutine(_componentCoroutine);
    }
    if (show) {
      _componentCoroutine = StartCoroutine(ShowComponentDisplay(GameUIComponent.All, 1.0f));
    } else {
      _componentCoroutine = StartCoroutine(HideComponentDisplay(GameUIComponent.All, 1.0f));
    }
  }

  public void ToggleGameUIComponent(bool show, GameUIComponent component, float speed)
  {
    // Unlike ToggleGameUI, this does not stop an earlier slide; it keeps only the newest handle,
    // and the earlier coroutine runs on.
    if (show) {
      _componentCoroutine = StartCoroutine(ShowComponentDisplay(component, speed));
    } else {
      _componentCoroutine = StartCoroutine(HideComponentDisplay(component, speed));
    }
  }

  public void TogglePauseUI(bool show)
  {
    // The click plays only at Full sound; the music is lowered to 35% volume while paused and
    // restored on resume.
    if (show && _settings.Sound == SoundLevel.Full) {
      _source.Play();
    }
    if (show) {
      _world.music.SetVolumeScale(0.35f);
    } else {
      _world.music.SetVolumeScale(1.0f);
    }
    pauseUI.SetActive(show);
  }

  public void ToggleOverUI(bool show)
  {
    overUI.SetActive(show);
    // Opening the game-over screen always starts on the stats page.
    if (show) {
      SetPage(0);
    }
  }

  public void SetGameStats(int score, int nuts, float time, int score_index)
  {
    // The time is split into whole minutes and seconds; for example, 125.7 gives 2 and 5, shown as
    // "02:05".
    int minutes = (int)(time / 60.0);
    int seconds = (int)(time - (60 * minutes));
    overScoreText.text = string.Format("{0}", score);
    overNutText.text = string.Format("{0}", nuts);
    overTimeText.text = string.Format("{0:D2}:{1:D2}", minutes, seconds);
    _scoreIndex = score_index;
  }

  private void SetPage(int page)
  {
    // Page 0 shows the stats, page 1 the local scores with this run's rank highlighted, and page 2
    // the global scores from their initial position.
    if (page == 0) {
      overStats.SetActive(true);
      overScoreUI.gameObject.SetActive(false);
    } else if (page == 1) {
      overStats.SetActive(false);
      overScoreUI.gameObject.SetActive(true);
      overScoreUI.FillScoresLocal(_scoreIndex);
    } else if (page == 2) {
      overStats.SetActive(false);
      overScoreUI.gameObject.SetActive(true);
      overScoreUI.FillScoresGlobal(GlobalScorePosition.Initial, 0);
    }
    if (_settings.Sound == SoundLevel.Full) {
      _source.Play();
    }
    pageTitle.text = pageTitles[page];
    _page = page;
  }

  public void UpdateClock(bool visible, float progress)
  {
    clock.SetActive(visible);
    // The tick sound starts and stops only when the clock's visibility changes, and it stops even
    // when sound was turned off meanwhile. _clock is still tracked when sound is off, so turning
    // sound on later does not start a tick for a clock that is already showing.
    if (_settings.Sound != SoundLevel.None) {
      if (!_clock && visible) {
        clockAudio.Play();
      }
    }
    if (_clock && !visible) {
      clockAudio.Stop();
    }
    _clock = visible;
    // The fill updates only while the clock is visible, so a hidden clock keeps its last value.
    if (visible) {
      clockFill.fillAmount = progress;
    }
  }

  public void UpdateScore(int score, bool pulse)
  {
    scoreText.text = string.Format("{0}", score);
    if (pulse) {
      StartCoroutine(PulseElement(_scoreTransform, scoreTextPulse));
    }
  }

  public void PulseLife(int index)
  {
    StartCoroutine(PulseElement(_lifeTransforms[index], lifePulse));
  }

  /// <summary>
  /// Up to lifeFill.Length lives are drawn as icons; above that, the outlines are hidden and an
  /// overflow counter "xN" is shown. With 3 icons, going from 3 to 4 lives hides the icons and
  /// shows "x4", and going from 4 to 3 restores three full icons and twitches the group.
  /// </summary>
  public void UpdateLives(int old_count, int new_count, bool animate, bool pulse)
  {
    if (_lifeCoroutine != null) {
      StopCoroutine(_lifeCoroutine);
    }
    if (new_count > old_count) {
      if (new_count > lifeFill.Length) {
        // The switch to overflow happens only when the count crosses the icon limit; while already
        // in overflow, only the counter text changes.
        if (old_count <= lifeFill.Length) {
          for (int ii = 0; ii < lifeFill.Length; ii++) {
            lifeOutline[ii].gameObject.SetActive(false);
          }
          lifeOverflow.SetActive(true);
        }
        lifeCount.text = string.Format("x{0}", new_count);
      } else {
        // Lives that were already held are repainted full, which completes any fill that a stopped
        // animation left partial.
        for (int ii = 0; ii < old_count; ii++) {
          lifeFill[ii].fillAmount = 1.0f;
          lifeOutline[ii].color = lifeOutlineFilled;
        }
        for (int ii = old_count; ii < new_count; ii++) {
          lifeOutline[ii].color = lifeOutlineFilled;
          // When animating, the new icons keep their current fill, and UpdateLifeDisplay raises
          // them to full below.
          if (!animate) {
            lifeFill[ii].fillAmount = 1.0f;
          }
        }
      }
    } else if (new_count < old_count) {
      if (old_count > lifeFill.Length) {
        if (new_count <= lifeFill.Length) {
          for (int ii = 0; ii < lifeFill.Length; ii++) {
            lifeFill[ii].fillAmount = 1.0f;
            lifeOutline[ii].color = lifeOutlineFilled;
            lifeOutline[ii].gameObject.SetActive(true);
          }
          lifeOverflow.SetActive(false);
          if (pulse) {
            StartCoroutine(TwitchElement(lifeTransform, lifeTwitch));
          }
        } else {
          lifeCount.text = string.Format("x{0}", new_count);
          if (pulse) {
            StartCoroutine(PulseElement(lifeOverflowTransform, lifePulse));
          }
        }
      } else {
        // Icons above the old count are cleared first, which resets any left partly filled by an
        // interrupted animation.
        for (int ii = old_count; ii < lifeFill.Length; ii++) {
          lifeFill[ii].fillAmount = 0.0f;
          lifeOutline[ii].color = lifeOutlineEmpty;
        }
        for (int ii = new_count; ii < old_count; ii++) {
          lifeOutline[ii].color = lifeOutlineEmpty;
          if (!animate) {
            lifeFill[ii].fillAmount = 0.0f;
          }
        }
        if (pulse) {
          // Pulses the icon of the life just lost; new_count is its index because lives fill from
          // index 0.
          StartCoroutine(PulseElement(_lifeTransforms[new_count], lifePulse));
        }
      }
    }
    // The fill animation runs only when both counts fit within the icons, since overflow changes
    // are shown at once.
    if (animate && new_count <= lifeFill.Length && old_count <= lifeFill.Length) {
      _lifeCoroutine = StartCoroutine(UpdateLifeDisplay(old_count, new_count));
    }
  }

  /// <summary>
  /// The image after _nutIndex gets the current nut and the one after that the next nut. With 4
  /// images and _nutIndex 0, images 1 and 2 are set, and _nutIndex ends at 1.
  /// </summary>
  public void UpdateNuts(int current, int next, bool animate)
  {
    if (_nutCoroutine != null) {
      StopCoroutine(_nutCoroutine);
    }
    nutImages[(_nutIndex + 1) % _nutTransforms.Length].sprite = nutSprites[current];
    nutImages[(_nutIndex + 2) % _nutTransforms.Length].sprite = nutSprites[next];
    if (animate) {
      _nutCoroutine = StartCoroutine(UpdateNutDisplay(_nutIndex));
    } else {
      int index = _nutIndex;
      // Static layout: ring position ii is placed at (ii-1) steps of size plus padding from
      // nutOffset, so position 1 sits at the offset, enlarged, and position 0 sits one step to its
      // left.
      for (int ii = 0; ii < _nutTransforms.Length; ii++) {
        float size = nutSizes.x;
        Vector2 pos = Vector2.zero;
        Color color = Color.white;
        if (ii == 0) {
          size = nutSizes.x;
          color = nutColors[0];
        } else if (ii == 1) {
          size = nutSizes.y;
          color = nutColors[1];
        } else {
          color = nutColors[2];
        }
        pos.x = (ii - 1) * nutSizes.x + nutOffset.x + (nutPadding * (ii - 1));
        pos.y = nutOffset.y;
        _nutTransforms[index].anchoredPosition = pos;
        pos.x = pos.y = size;
        _nutTransforms[index].sizeDelta = pos;
        _nutTransforms[index].gameObject.SetActive(true);
        nutImages[index].color = color;
        index = (index + 1) % _nutTransforms.Length;
      }
    }
    // Advancing after the animation starts means the animation works from the old leftmost index,
    // the image that is leaving.
    _nutIndex = (_nutIndex + 1) % _nutTransforms.Length;
  }

  private IEnumerator ShowComponentDisplay(GameUIComponent component, float speed)
  {
    Vector2 position = Vector2.zero;
    while (true) {
      bool remain = false;
      if (component == GameUIComponent.All) {
        for (int ii = 0; ii < components.Length; ii++) {
          // The slide is frame-rate independent; each component clamps to its limit, and the loop
          // ends once none is still moving.
          _componentPositions[ii] -= Time.deltaTime * componentSpeed[ii] * speed;
          if (_componentPositions[ii] > componentRange.y) {
            remain = true;
          } else {
            _componentPositions[ii] = componentRange.y;
          }
          position.x = components[ii].anchoredPosition.x;
          position.y = _componentPositions[ii];
          components[ii].anchoredPosition = position;
        }
      } else {
        int ii = (int)component;
        _componentPositions[ii] -= Time.deltaTime * componentSpeed[ii] * speed;
        if (_componentPositions[ii] > componentRange.y) {
          remain = true;
        } else {
          _componentPositions[ii] = componentRange.y;
        }
        position.x = components[ii].anchoredPosition.x;
        position.y = _componentPositions[ii];
        components[ii].anchoredPosition = position;
      }

      if (!remain) {
        break;
      }
      yield return null;
    }
    _componentCoroutine = null;
  }

  private IEnumerator HideComponentDisplay(GameUIComponent component, float speed)
  {
    Vector2 position = Vector2.zero;
    while (true) {
      bool remain = false;
      if (component == GameUIComponent.All) {
        for (int ii = 0; ii < components.Length; ii++) {
          _componentPositions[ii] += Time.deltaTime * componentSpeed[ii] * speed;
          if (_componentPositions[ii] < componentRange.x) {
            remain = true;
          } else {
            _componentPositions[ii] = componentRange.x;
          }
          position.x = components[ii].anchoredPosition.x;
          position.y = _componentPositions[ii];
          components[ii].anchoredPosition = position;
        }
      } else {
        int ii = (int)component;
        _componentPositions[ii] += Time.deltaTime * componentSpeed[ii] * speed;
        if (_componentPositions[ii] < componentRange.x) {
          remain = true;
        } else {
          _componentPositions[ii] = componentRange.x;
        }
        position.x = components[ii].anchoredPosition.x;
        position.y = _componentPositions[ii];
        components[ii].anchoredPosition = position;
      }

      if (!remain) {
        break;
      }
      yield return null;
    }
    _componentCoroutine = null;
  }

  private IEnumerator UpdateNutDisplay(int start_index)
  {
    // offset grows from 0 to one nut width, so the whole row moves left one slot; at 64 units and
    // a speed of 256, that takes 0.25 s.
    float offset = 0.0f;
    Vector2 anchor = Vector2.zero;

    while (offset < nutSizes.x) {
      offset += Time.deltaTime * nutAnimationSpeed;
      float position = offset / nutSizes.x;
      int index = start_index;
      for (int ii = 0; ii < _nutTransforms.Length; ii++) {
        float size = nutSizes.x;
        Color color = Color.white;
        if (ii == 0) {
          // The image leaving the centre shrinks to normal size as the next image grows into the
          // centre; Mathf.Lerp clamps the ratio when the last frame overshoots.
          size = Mathf.Lerp(nutSizes.y, nutSizes.x, position);
          color = Color.Lerp(nutColors[1], nutColors[0], position);
        } else if (ii == 1) {
          size = Mathf.Lerp(nutSizes.x, nutSizes.y, position);
          color = Color.Lerp(nutColors[2], nutColors[1], position);
        } else {
          color = Color.Lerp(nutColors[0], nutColors[2], position);
        }
        // When offset equals nutSizes.x, this matches the static layout in UpdateNuts, so the
        // animated and instant paths end at the same places.
        anchor.x = (ii) * nutSizes.x - offset + nutOffset.x + (nutPadding * (ii - 1));
        anchor.y = nutOffset.y;
        _nutTransforms[index].anchoredPosition = anchor;
        anchor.x = anchor.y = size;
        _nutTransforms[index].sizeDelta = anchor;
        _nutTransforms[index].gameObject.SetActive(true);
        nutImages[index].color = color;
        index = (index + 1) % _nutTransforms.Length;
      }
      yield return null;
    }

    // The image that slid out is parked at the right end and hidden; the next layout pass
    // activates it again as the ring wraps.
    anchor.x = nutOffset.x + nutSizes.x * (_nutTransforms.Length - 1);
    anchor.y = nutOffset.y;
    _nutTransforms[start_index].anchoredPosition = anchor;
    _nutTransforms[start_index].gameObject.SetActive(false);
  }

  private IEnumerator UpdateLifeDisplay(int old_count, int new_count)
  {
    float fill;
    if (old_count < new_count) {
      fill = 0.0f;
      while (fill < 1.0f) {
        // The loop may overshoot on its last frame, so the exact end value is set after it.
        fill += lifeFillRate * Time.deltaTime;
        for (int ii = old_count; ii < new_count; ii++) {
          lifeFill[ii].fillAmount = fill;
        }
        yield return null;
      }
      for (int ii = old_count; ii < new_count; ii++) {
        lifeFill[ii].fillAmount = 1.0f;
      }
    } else {
      fill = 1.0f;
      while (fill > 0.0f) {
        fill -= lifeFillRate * Time.deltaTime;
        for (int ii = new_count; ii < old_count; ii++) {
          lifeFill[ii].fillAmount = fill;
        }
        yield return null;
      }
      for (int ii = new_count; ii < old_count; ii++) {
        lifeFill[ii].fillAmount = 0.0f;
      }
    }
  }

  private IEnumerator PulseElement(RectTransform transform, PulseFrame[] frames)
  {
    float last_scale = 1.0f;
    for (int ii = 0; ii < frames.Length; ii++) {
      float scale = frames[ii].scale;
      float time = 0.0f;
      while (time < frames[ii].time) {
        transform.localScale = Vector3.one * Mathf.Lerp(last_scale, scale, time / frames[ii].time);
        time += Time.deltaTime;
        yield return null;
      }
      last_scale = scale;
    }
    transform.localScale = Vector3.one;
  }

  private IEnumerator TwitchElement(RectTransform transform, PulseFrame[] frames)
  {
    Vector3 euler = Vector3.zero;
    float last_angle = 0.0f;
    for (int ii = 0; ii < frames.Length; ii++) {
      float angle = frames[ii].scale;
      float time = 0.0f;
      while (time < frames[ii].time) {
        euler.z = Mathf.Lerp(last_angle, angle, time / frames[ii].time);
        transform.localEulerAngles = euler;
        time += Time.deltaTime;
        yield return null;
      }
      last_angle = angle;
    }
    transform.localEulerAngles = Vector3.zero;
  }

  private IEnumerator ResetAutorate()
  {
    // Waits until the screen is wider than it is tall before allowing rotation, and then permits
    // only the two landscape orientations.
    while (Screen.width < Screen.height) {
      yield return null;
    }
    Screen.orientation = ScreenOrientation.AutoRotation;
    Screen.autorotateToPortrait = false;
    Screen.autorotateToPortraitUpsideDown = false;
    Screen.autorotateToLandscapeLeft = true;
    Screen.autorotateToLandscapeRight = true;
  }

  private void Start()
  {
    // Forcing LandscapeLeft first makes the game start in landscape; ResetAutorate then re-enables
    // rotation between landscape sides.
    Screen.orientation = ScreenOrientation.LandscapeLeft;
    Screen.autorotateToPortrait = false;
    Screen.autorotateToPortraitUpsideDown = false;
    Screen.autorotateToLandscapeLeft = true;
    Screen.autorotateToLandscapeRight = true;
    StartCoroutine(ResetAutorate());
    soundImage.sprite = soundImages[(int)_settings.Sound];
    musicImage.sprite = musicImages[_settings.SoundMusic ? 1 : 0];
    Platform.SetAchievementHandler(achievementPopup);
  }

  private void Awake()
  {
    // This AudioSource on the same GameObject plays the click sound for the pause and page
    // changes.
    _source = GetComponent<AudioSource>();
    _settings = Settings.Instance;
    _nutIndex = 0;
    // The ring length equals nutImages.Length, and every modulo in the nut code uses it.
    _nutTransforms = new RectTransform[nutImages.Length];
    for (int ii = 0; ii < _nutTransforms.Length; ii++) {
      _nutTransforms[ii] = nutImages[ii].GetComponent<RectTransform>();
    }
    _componentPositions = new float[components.Length];
    for (int ii = 0; ii < components.Length; ii++) {
      // The starting heights come from the scene layout, so the first slide moves from where each
      // panel was placed.
      _componentPositions[ii] = components[ii].anchoredPosition.y;
    }
    _lifeTransforms = new RectTransform[lifeOutline.Length];
    for (int ii = 0; ii < lifeOutline.Length; ii++) {
      _lifeTransforms[ii] = lifeOutline[ii].GetComponent<RectTransform>();
    }
    _scoreTransform = scoreText.GetComponent<RectTransform>();
    _scoreIndex = -1;
    _clock = false;
  }
}

/// <summary>
/// The first three values double as indices into components and componentSpeed, so their order must
/// match those arrays, and All must stay outside that range.
/// </summary>
public enum GameUIComponent
{
  Scoreboard,
  Lives,
  Nuts,
  All
}

/// <summary>
/// Serializable so that frame arrays can be edited in the Inspector; TwitchElement reads scale as
/// an angle in degrees.
/// </summary>
[System.Serializable]
public struct PulseFrame
{
  public float scale;
  public float time;
}
