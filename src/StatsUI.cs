using System;
using TMPro;
using UnityEngine;

// MARK: StatsUI
// The StatsUI class that controls the UI for displaying global game stats.
public class StatsUI : MonoBehaviour
{

// MARK: Inspector
// ---------
// Inspector
// ---------
// Editable properties within the Inspector.
    [Header("Components")]
    public RectTransform statsLeft;
    public RectTransform statsRight;
    public TextMeshProUGUI[] statsText;
    [Header("Sizes")]
    public Vector2[] leftPositions;
    public Vector2[] rightPositions;

// MARK: Members
// -------
// Members
// -------
// Internal class members.
    private Settings _settings;

// MARK: Interface
// ---------
// Interface
// ---------
// API methods that can be called on the class.
    // Update orientation
    public void UpdateOrientation(bool vertical)
    {
        // The position arrays use index 0 for landscape and index 1 for portrait.
        statsLeft.anchoredPosition = leftPositions[vertical ? 1 : 0]; 
        statsRight.anchoredPosition = rightPositions[vertical ? 1 : 0];
    }

    // Fill all stats
    public void FillStats()
    {
        var stats = _settings.Stats;
        // The longest game is in whole seconds. For example, 754 seconds gives 12 minutes and 34
        // seconds, shown as "12:34".
        int longMinutes = (int)(stats.longest / 60.0);
        int longSeconds = stats.longest - 60 * longMinutes;
        // This needs two text fields: the first holds the game count and the longest game, the
        // second holds nuts, hits and bounces. N0 adds group separators.
        statsText[0].text = String.Format("{0}\n{1}", stats.games.ToString("N0"), String.Format("{0:D2}:{1:D2}", longMinutes, longSeconds));
        statsText[1].text = String.Format("{0}\n{1}\n{2}", stats.nuts.ToString("N0"), stats.hits.ToString("N0"), stats.bounces.ToString("N0"));
    }

// MARK: Implementation
// --------------
// Implementation
// --------------
// Internal class implementation.
    // Awake method
    void Awake()
    {
        _settings = Settings.Instance;
    }
}
