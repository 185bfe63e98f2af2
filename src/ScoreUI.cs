/*
 * Fills a fixed pool of score rows with either the locally saved high scores or one page of a
 * global leaderboard fetched by coroutines, and switches the loading spinner, failure message and
 * scroll buttons around those fetches. The rows are built once on first use and then reused.
 * ClearScores blanks them before each global fetch, and SetHighScores fills them in. While
 * _coroutine is set, FillScoresGlobal only shows the spinner and starts nothing new. Scores or a
 * failure handed over by SetInitialScores or SetInitialFailure are kept and used once, on the next
 * global fill.
 */
using System;
using UnityEngine;
using TMPro;

// MARK: ScoreUI
// The ScoreUI class that controls the UI for displaying high scores.
public class ScoreUI : MonoBehaviour
{

// MARK: Inspector
// ---------
// Inspector
// ---------
// Editable properties within the Inspector.
    [Header("Scroll")]
    public GameObject[] scrollFrame;
    /// <summary>
    /// Every up and down button is disabled while a page loads, and SetHighScores turns them back
    /// on for global results.
    /// </summary>
    public ButtonUI[] scrollUp;
    public ButtonUI[] scrollDown;
    [Header("Rows")]
    public GameObject loadingSpinner;
    public GameObject loadingFailed;
    public GameObject rowPrefab;
    public Transform rowRoot;
    public TextMeshProUGUI rowTitle;
    /// <summary>
    /// SetHighScores reaches rows by score index, so no scores array may be longer than this.
    /// </summary>
    public int rowCount;
    public float rowHeight;
    [Header("Colors")]
    public Color rowOdd;
    public Color rowEven;
    public Color rowCurrent;
    public Color scoreTop;
    public Color scoreCurrent;
    public Color scoreNormal;
    public Color scoreEmpty;

// MARK: Members
// -------
// Members
// -------
// Internal class members.
    private ScoreRowUI[] _scoreRows; // Display rows for scores
    private Settings _settings; // Global settings
    /// <summary>
    /// Non-null means a request is still running, whether it was started here or handed in through
    /// PostScore; global fills then wait on the spinner.
    /// </summary>
    private Coroutine _coroutine; // Background coroutine for web requests
    /// <summary>
    /// Zero-based page index; the first page is 0.
    /// </summary>
    private int _globalPage; // Page of global scores

    // Fill cache
    private HighScore[] _initialScores;
    /// <summary>
    /// Set to -1 once a fetch starts, so the cached page is shown at most once.
    /// </summary>
    private int _initialPage;
    private bool _initialFailure;

    // Font settings
    private FontStyles _normalStyle;
    private FontStyles _boldStyle;

    // Orientation state
    private bool _vertical;

// MARK: Interface
// ---------
// Interface
// ---------
// API methods that can be called on the class.
    // Update orientation
    public void UpdateOrientation(bool vertical)
    {
        _vertical = vertical;
        // With fewer than two frames there is nothing to swap, so only the flag is stored and
        // later fills use frame 0.
        if (scrollFrame.Length < 2)
            return;
        if (vertical)
        {
            // Visibility moves to the other frame only if the current one was showing, so a hidden
            // scroll frame stays hidden after a rotation.
            if (scrollFrame[0].activeSelf)
                scrollFrame[1].SetActive(true);
            scrollFrame[0].SetActive(false);
        }
        else
        {
            if (scrollFrame[1].activeSelf)
                scrollFrame[0].SetActive(true);
            scrollFrame[1].SetActive(false);
        }
    }
    // Set the current coroutine for posting scores
    public void PostScore(Coroutine coroutine)
    {
        // Stops the earlier coroutine before replacing it, so at most one request is tracked.
        if (_coroutine != null)
            StopCoroutine(_coroutine);
        _coroutine = coroutine;
    }
    // Scroll the global scores up
    public void ScrollGlobalUp()
    {
        // Already on the first page, so the buttons stay as they are and nothing is fetched.
        if (_globalPage == 0)
            return;
        for (var i = 0; i < scrollUp.Length; i++)
            scrollUp[i].SetDisabled(true);
        for (var i = 0; i < scrollDown.Length; i++)
            scrollDown[i].SetDisabled(true);
        // The pre-decrement stores the new page before it is fetched; from page 3 this requests
        // page 2.
        FillScoresGlobal(GlobalScorePosition.Current, --_globalPage);
    }
    // Scroll the global scores down
    public void ScrollGlobalDown()
    {
        for (var i = 0; i < scrollUp.Length; i++)
            scrollUp[i].SetDisabled(true);
        for (var i = 0; i < scrollDown.Length; i++)
            scrollDown[i].SetDisabled(true);
        FillScoresGlobal(GlobalScorePosition.Current, ++_globalPage);
    }
    // Scroll the global scores to first page
    public void ScrollHome()
    {
        for (var i = 0; i < scrollUp.Length; i++)
            scrollUp[i].SetDisabled(true);
        for (var i = 0; i < scrollDown.Length; i++)
            scrollDown[i].SetDisabled(true);
        FillScoresGlobal(GlobalScorePosition.Home, 0);
    }
    // Set the initial scores to display on open
    public void SetInitialScores(HighScore[] scores, int page)
    {
        _initialScores = scores;
        _initialPage = page;
        // Clearing the request marker lets FillScoresGlobal get past its spinner check.
        _coroutine = null;
        // An active spinner means the panel is open and waiting, so the cached page is shown at
        // once; otherwise it waits for the next open.
        if (loadingSpinner.activeInHierarchy)
            FillScoresGlobal(GlobalScorePosition.Initial, 0);
    }
    // Set the initial failed state for display on open
    public void SetInitialFailure()
    {
        _initialFailure = true;
        _coroutine = null;
        if (loadingSpinner.activeInHierarchy)
            FailedScoresGlobal();
    }
    // Show the failed state message
    public void FailedScoresGlobal()
    {
        ClearScores();
        if (scrollFrame.Length == 1)
            scrollFrame[0].SetActive(true);
        else if (scrollFrame.Length > 1)
            scrollFrame[_vertical ? 1 : 0].SetActive(true);
        for (var i = 0; i < scrollUp.Length; i++)
            scrollUp[i].SetDisabled(true);
        for (var i = 0; i < scrollDown.Length; i++)
            scrollDown[i].SetDisabled(true);
        loadingSpinner.SetActive(false);
        loadingFailed.SetActive(true);
        _coroutine = null;
    }
    // Fill local score list
    public void FillScoresLocal(int highlight = -1)
    {
        for (var i = 0; i < scrollFrame.Length; i++)
            scrollFrame[i].SetActive(false);
        // Local scores are always page 0 and show dates in the heading column, and all scroll
        // frames stay hidden.
        SetHighScores(_settings.HighScores, highlight, 0, true);
    }
    // Fill global leaderboard
    public void FillScoresGlobal(GlobalScorePosition position, int page)
    {
        ClearScores();
        if (scrollFrame.Length == 1)
            scrollFrame[0].SetActive(true);
        else if (scrollFrame.Length > 1)
            scrollFrame[_vertical ? 1 : 0].SetActive(true);
        for (var i = 0; i < scrollUp.Length; i++)
            scrollUp[i].SetDisabled(true);
        for (var i = 0; i < scrollDown.Length; i++)
            scrollDown[i].SetDisabled(true);
        // A request is still running, so the blank rows stay behind the spinner until it finishes.
        if (_coroutine != null)
        {
            loadingSpinner.SetActive(true);
            return;
        }
        // The stored failure is shown once and then cleared, so the next fill tries a real fetch.
        if (_initialFailure)
        {
            loadingFailed.SetActive(true);
            _initialFailure = false;
            return;
        }
        if (position == GlobalScorePosition.Initial)
        {
            // A cached page of 0 or more with scores present is shown with no network call; a page
            // of -1 falls through to a fresh Home fetch.
            if (_initialPage >= 0 && _initialScores != null)
            {
                _globalPage = _initialPage;
                SetHighScores(_initialScores, -1, _initialPage, false);
                return;
            }
            position = GlobalScorePosition.Home;
            _globalPage = 0;
        }
        else _globalPage = page;
        // The cache is dropped here so a later Initial fill fetches again.
        _initialPage = -1;
        _initialScores = null;
        var account = Platform.CurrentAccount();
        loadingSpinner.SetActive(true);
        loadingFailed.SetActive(false);
        // Current, or any position for a signed-out player, loads the listing at _globalPage; Home
        // for a signed-in player loads the player's own scores. Initial has been turned into Home
        // above, so it always reaches one of these.
        if (position == GlobalScorePosition.Current || !account.Authenticated)
            _coroutine = StartCoroutine(Scoreboard.GetScores(this, _globalPage, account.ID));
        else if (position == GlobalScorePosition.Home)
            _coroutine = StartCoroutine(Scoreboard.GetPlayerScores(this, account.ID));
    }
    // Set high scores
    public void SetHighScores(HighScore[] scores, int highlight, int page, bool local)
    {
        ConstructRows();
        loadingSpinner.SetActive(false);
        loadingFailed.SetActive(false);
        if (rowTitle != null)
        {
            if (local) rowTitle.text = "Date";
            else rowTitle.text = "Display Name";
        }
        // A global result ends the running request, so later fills are no longer blocked behind
        // the spinner.
        if (!local)
            _coroutine = null;
        if (!local)
        {
            _globalPage = page;
            if (scrollFrame.Length == 1)
                scrollFrame[0].SetActive(true);
            else if (scrollFrame.Length > 1)
                scrollFrame[_vertical ? 1 : 0].SetActive(true);
            for (var i = 0; i < scrollUp.Length; i++)
                scrollUp[i].SetDisabled(_globalPage == 0);
            for (var i = 0; i < scrollDown.Length; i++)
                scrollDown[i].SetDisabled(scores.Length < Scoreboard.PageSize);
        }
        for (var i = 0; i < scores.Length; i++)
        {
            var score = scores[i];
            // Rows alternate stripes, with the first row (index 0) using rowEven.
            if (i % 2 == 0)
                _scoreRows[i].background.color = rowEven;
            else
                _scoreRows[i].background.color = rowOdd;
            // A time of 0 marks an empty slot, which is drawn with dashes in the empty color.
            if (score.time == 0)
            {
                _scoreRows[i].rank.text = "--";
                _scoreRows[i].rank.color = scoreEmpty;
                _scoreRows[i].rank.fontStyle = _normalStyle;
                _scoreRows[i].heading.text = "--";
                _scoreRows[i].heading.color = scoreEmpty;
                _scoreRows[i].heading.fontStyle = _normalStyle;
                _scoreRows[i].score.text = "--";
                _scoreRows[i].score.color = scoreEmpty;
                _scoreRows[i].score.fontStyle = _normalStyle;
            }
            else
            {
                // Rank counts across pages; with a page size of 10, index 3 on page 2 shows rank
                // 24.
                _scoreRows[i].rank.text = String.Format("{0}", i+(page*Scoreboard.PageSize)+1);
                _scoreRows[i].score.text = String.Format("{0}", score.score);
                if (local)
                {
                    DateTime time = Platform.ConvertTimestamp(score.time);
                    _scoreRows[i].heading.text = String.Format("{0:MMM d, yyyy}", time);
                }
                else
                {
                    _scoreRows[i].heading.text = score.name;
                }
                // A highlighted row, or the player's own global entry, takes the current-row
                // colors ahead of the top-three styling.
                if (i == highlight || (!local && score.self))
                {
                    _scoreRows[i].background.color = rowCurrent;
                    _scoreRows[i].rank.fontStyle = _boldStyle;
                    _scoreRows[i].heading.fontStyle = _boldStyle;
                    _scoreRows[i].score.fontStyle = _boldStyle;
                    _scoreRows[i].rank.color = scoreCurrent;
                    _scoreRows[i].heading.color = scoreCurrent;
                    _scoreRows[i].score.color = scoreCurrent;
                }
                else if (highlight == -1 && i < 3 && local)
                {
                    // The top three local scores are emphasised only when no row is highlighted.
                    _scoreRows[i].rank.fontStyle = _boldStyle;
                    _scoreRows[i].heading.fontStyle = _boldStyle;
                    _scoreRows[i].score.fontStyle = _boldStyle;
                    _scoreRows[i].rank.color = scoreTop;
                    _scoreRows[i].heading.color = scoreTop;
                    _scoreRows[i].score.color = scoreTop;
                }
                else
                {
                    _scoreRows[i].rank.fontStyle = _normalStyle;
                    _scoreRows[i].rank.color = scoreNormal;
                    _scoreRows[i].heading.fontStyle = _normalStyle;
                    _scoreRows[i].heading.color = scoreNormal;
                    _scoreRows[i].score.fontStyle = _normalStyle;
                    _scoreRows[i].score.color = scoreNormal;
                }
            }
        }
    }

// MARK: Implementation
// --------------
// Implementation
// --------------
// Internal class implementation.
    // Clear all scores
    private void ClearScores()
    {
        // Rows may not exist yet if no scores have been shown since Awake.
        ConstructRows();
        for (var i = 0; i < _scoreRows.Length; i++)
        {
            if (i % 2 == 0)
                _scoreRows[i].background.color = rowEven;
            else
                _scoreRows[i].background.color = rowOdd;
            _scoreRows[i].rank.text = "--";
            _scoreRows[i].rank.color = scoreEmpty;
            _scoreRows[i].rank.fontStyle = _normalStyle;
            _scoreRows[i].heading.text = "--";
            _scoreRows[i].heading.color = scoreEmpty;
            _scoreRows[i].heading.fontStyle = _normalStyle;
            _scoreRows[i].score.text = "--";
            _scoreRows[i].score.color = scoreEmpty;
            _scoreRows[i].score.fontStyle = _normalStyle;
        }
    }

    // Construct score rows lazily
    private void ConstructRows()
    {
        // Rows are built once and reused by every later fill.
        if (_scoreRows != null)
            return;
        var position = Vector2.zero;
        _scoreRows = new ScoreRowUI[rowCount];
        for (var i = 0; i < rowCount; i++)
        {
            var obj = Instantiate(rowPrefab);
            obj.transform.SetParent(rowRoot);
            _scoreRows[i] = obj.GetComponent<ScoreRowUI>();
            if (i % 2 == 0)
                _scoreRows[i].background.color = rowEven;
            else
                _scoreRows[i].background.color = rowOdd;
            // Each row sits one rowHeight below the one before it; with rowHeight 40, row 2 is at
            // y = -80.
            position.y = -(rowHeight * i);
            _scoreRows[i].rectTransform.offsetMin = Vector2.zero; // Left/Bottom
            _scoreRows[i].rectTransform.offsetMax = new Vector2(0.0f, rowHeight); // Right/Top
            _scoreRows[i].rectTransform.anchoredPosition = position; // Top/Left origin
            // Resets the scale that reparenting may have changed, so rows keep their prefab size.
            _scoreRows[i].rectTransform.localScale = Vector3.one;
        }
    }

    // Awake method
    void Awake()
    {
        _coroutine = null;
        _settings = Settings.Instance;
        // Both styles use small caps, so switching to bold does not change the letter case.
        _normalStyle = FontStyles.SmallCaps;
        _boldStyle = FontStyles.Bold | FontStyles.SmallCaps;
        _vertical = false;
    }
}

/// <summary>
/// Initial shows a cached page if there is one and otherwise acts as Home; Home loads the player's
/// own scores when signed in; Current loads the page given.
/// </summary>
public enum GlobalScorePosition
{
    Initial,
    Home,
    Current
}
