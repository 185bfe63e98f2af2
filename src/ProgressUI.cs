/*
 * Switches between three progress tabs: 0 shows achievements, 1 local scores with stats, and 2
 * global scores. SetPage records the tab and UpdateOrientation records the orientation, and both
 * then call UpdateSizes. UpdateSizes picks the score frame offsets for that tab and orientation
 * and passes the orientation to the score and stats views. The achievements tab has no sized
 * frame, so UpdateSizes returns early for it.
 */
using UnityEngine;

/// <summary>
/// Progress UI.
///
/// Shows achievements and scores.
/// </summary>
public class ProgressUI : MonoBehaviour
{
    [Header("Components")]
    public ButtonUI[] tabs;
    public AchievementUI achievements;
    public ScoreUI scores;
    public StatsUI stats;

    [Header("Score Frame")]
    public RectTransform scoreFrame;
    /// <summary>
    /// Each array holds the landscape value at index 0 and the portrait value at index 1, for the
    /// local and global tabs respectively.
    /// </summary>
    public Vector2[] localSizeMin;
    public Vector2[] localSizeMax;
    public Vector2[] globalSizeMin;
    public Vector2[] globalSizeMax;

    /// <summary>
    /// Set screen orientation.
    /// </summary>
    /// <param name="vertical">Is it vertical?</param>
    public void UpdateOrientation(bool vertical)
    {
        _vertical = vertical;
        UpdateSizes();
    }

    /// <summary>
    /// Set the current page.
    /// </summary>
    /// <param name="page">The new page.</param>
    public void SetPage(int page)
    {
        if (_settings.Sound == SoundLevel.Full)
            _source.Play();

        for (int ii = 0; ii < tabs.Length; ii++)
            tabs[ii].SetToggled(ii == page);

        achievements.gameObject.SetActive(page == 0);
        // Both score tabs share one score list, and only the local tab adds stats.
        scores.gameObject.SetActive(page != 0);
        stats.gameObject.SetActive(page == 1);

        if (page == 0)
            achievements.UpdateAchievements();

        if (page == 1)
        {
            scores.FillScoresLocal(-1);
            stats.FillStats();
        }
        else if (page == 2)
            scores.FillScoresGlobal(GlobalScorePosition.Home, 0);

        _page = page;

        UpdateSizes();
    }

    // Internal.

    AudioSource _source;
    Settings _settings;

    int _page;
    bool _vertical;

    void UpdateSizes()
    {
        // Until a score tab is chosen, orientation changes are only stored, and they are applied
        // when SetPage later calls this.
        if (_page == 0)
            return;

        if (_page == 1)
        {
            scoreFrame.offsetMin = localSizeMin[_vertical ? 1 : 0];
            scoreFrame.offsetMax = localSizeMax[_vertical ? 1 : 0];
        }
        else if (_page == 2)
        {
            scoreFrame.offsetMin = globalSizeMin[_vertical ? 1 : 0];
            scoreFrame.offsetMax = globalSizeMax[_vertical ? 1 : 0];
        }

        scores.UpdateOrientation(_vertical);
        stats.UpdateOrientation(_vertical);
    }

    void Awake()
    {
        _source = GetComponent<AudioSource>();
        _settings = Settings.Instance;

        _vertical = false;
    }
}
