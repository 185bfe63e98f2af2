/*
 * Builds and refreshes a scrollable list of achievement rows. The first UpdateAchievements call
 * takes a copy of the achievements from Platform, sizes the scroll content, sorts the copy and
 * instantiates one row per entry. Later calls re-sort that same cached array and move the existing
 * rows instead of rebuilding them. Rows are stored by achievement Type rather than by position, so
 * each row follows its achievement when the order changes. Start picks scroll behaviour from the
 * platform.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AchievementUI : MonoBehaviour
{
    public ScrollRect scrollRect;
    public GameObject scrollContents;
    public GameObject rowPrefab;
    public float rowHeight;

    private AchievementRowUI[] _rows;
    private Achievement[] _achievements;

    public void UpdateAchievements()
    {
        // _rows stays null until the first call, since Awake clears it, so this branch decides
        // between building and refreshing.
        if (_rows == null) {
            ConfigureRows();
        } else {
            UpdateRows();
        }
    }

    private void ConfigureRows()
    {
        _achievements = Platform.AchievementsCopy();
        _rows = new AchievementRowUI[_achievements.Length];

        // Content height fits every row exactly, e.g. 12 achievements with rowHeight 80 give 960.
        var height_size = _achievements.Length * rowHeight;
        var rect = scrollContents.GetComponent<RectTransform>();
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height_size);

        // Sorting before instantiation makes the initial layout match the same order UpdateRows
        // later reproduces.
        Array.Sort(_achievements, Achievement.Compare);

        var position = Vector2.zero;

        for (int i = 0; i < _achievements.Length; i++)
        {
            var achievement = _achievements[i];
            var go = Instantiate(rowPrefab);
            go.transform.SetParent(scrollContents.transform);
            var row_transform = go.GetComponent<RectTransform>();
            row_transform.offsetMin = Vector2.zero;
            row_transform.offsetMax = new Vector2(0.0f, rowHeight);
            row_transform.anchoredPosition = position;
            // SetParent keeps world-space values by default, so scale is forced back to one after
            // parenting.
            row_transform.localScale = Vector3.one;
            var row = go.GetComponent<AchievementRowUI>();
            row.ConfigureRow(achievement);
            // The cast Type must be a distinct value in 0..Length-1, or this throws or overwrites
            // another row.
            _rows[(int)achievement.Type] = row;

            position.y -= rowHeight;
        }
    }

    private void UpdateRows()
    {
        // Sorts the array obtained during configuration; AchievementsCopy is not called again
        // here.
        Array.Sort(_achievements, Achievement.Compare);

        var position = Vector2.zero;

        for (int i = 0; i < _achievements.Length; i++)
        {
            var achievement = _achievements[i];
            var row = _rows[(int)achievement.Type];
            row.UpdateRow(achievement);
            var transform = row.GetComponent<RectTransform>();
            // Position comes from sort index: the entry at i = 2 sits at y = -2 * rowHeight.
            position.y = -rowHeight * i;
            transform.anchoredPosition = position;
        }
    }

    private void Start()
    {
        // Touch input gets elastic overscroll; other input is clamped at the edges.
        if (Platform.HasTouchInput) {
            scrollRect.movementType = ScrollRect.MovementType.Elastic;
        } else {
            scrollRect.movementType = ScrollRect.MovementType.Clamped;
        }

        if (Platform.IsWebPlatform()) {
            scrollRect.scrollSensitivity = 0.2f;
        }
    }

    private void Awake()
    {
        _rows = null;
        _achievements = null;
    }
}
