/*
 * Shows one of three catalogues (nuts, critters, powerups) as a row of preview thumbnails, with a
 * frame over the selected one and its name, description and image below. SetPage fills the shared
 * preview slots from the chosen catalogue, hides the unused slots and resets the selection to the
 * first entry. ButtonPrev and ButtonNext move the selection with wrap-around, and SetEntry redraws
 * the highlight, frame and text. _curPage, _curSelection and _curCount are the shared state, and
 * _curCount must be current before SetEntry runs because the frame position depends on it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Nutopedia UI.
///
/// Shows all nut, critter and powerup types.
/// </summary>
public class NutopediaUI : MonoBehaviour
{
    public ButtonUI[] tabs;
    public ButtonUI left;
    public ButtonUI right;

    public TextMeshProUGUI entryName;
    public TextMeshProUGUI entryDescription;
    public Image entryImage;

    [Header("Entries")]
    public NutopediaEntry[] nuts;
    public NutopediaEntry[] critters;
    public NutopediaEntry[] powerups;

    [Header("Previews")]
    public RectTransform previewFrame;
    /// <summary>
    /// SetPage writes one slot per catalogue entry, so no catalogue can be longer than this array
    /// or the parallel selections array.
    /// </summary>
    public Image[] previews;
    public Image[] selections;

    public Color unselected;
    public Color selected;
    /// <summary>
    /// x is the side of an unselected preview, z the side of the selected one, and y the horizontal
    /// spacing between preview centres.
    /// </summary>
    public Vector3 previewSize;

    /// <summary>
    /// The frame's position when the middle preview is selected; x is scaled by the selected
    /// entry's distance from the middle.
    /// </summary>
    public Vector2 previewOffset;
    public Color indicatorUnselected;
    public Color indicatorSelected;

    /// <summary>
    /// Set the current page.
    /// </summary>
    /// <param name="page">The new page.</param>
    public void SetPage(int page)
    {
        if (_settings.Sound == SoundLevel.Full)
            _source.Play();

        _curPage = page;
        _curSelection = 0;

        if (_curPage == 0)
        {
            for (int ii = 0; ii < nuts.Length; ii++)
                previews[ii].sprite = nuts[ii].preview;
            _curCount = nuts.Length;

            SetEntry(nuts[0], false);
        }
        else if (_curPage == 1)
        {
            for (int ii = 0; ii < critters.Length; ii++)
                previews[ii].sprite = critters[ii].preview;
            _curCount = critters.Length;

            SetEntry(critters[0], false);
        }
        else if (_curPage == 2)
        {
            for (int ii = 0; ii < powerups.Length; ii++)
                previews[ii].sprite = powerups[ii].preview;
            _curCount = powerups.Length;

            SetEntry(powerups[0], false);
        }

        if (_curCount > 0)
        {
            Vector2 previewPos = Vector2.zero;
            // Centres the row on zero: with 3 entries and spacing 100, the previews sit at -100, 0
            // and 100.
            previewPos.x = -(_curCount - 1f) * previewSize.y * 0.5f;
            previewPos.y = 0f;

            for (int ii = 0; ii < _curCount; ii++)
            {
                previews[ii].gameObject.SetActive(true);

                _previews[ii].anchoredPosition = previewPos;
                previewPos.x += previewSize.y;

                if (ii == _curSelection)
                    selections[ii].color = indicatorSelected;
                else
                    selections[ii].color = indicatorUnselected;
            }

            // Slots past the catalogue's length are hidden so that a shorter catalogue shows no
            // leftover previews.
            for (int ii = _curCount; ii < previews.Length; ii++)
                previews[ii].gameObject.SetActive(false);
        }

        for (int ii = 0; ii < tabs.Length; ii++)
            tabs[ii].SetToggled(ii == page);
    }

    /// <summary>
    /// Select the previous preview.
    /// </summary>
    public void ButtonPrev()
    {
        // Wraps from the first entry to the last; ButtonNext wraps the other way with a modulo.
        if (_curSelection == 0)
            _curSelection = _curCount - 1;
        else
            _curSelection--;

        if (_curPage == 0)
            SetEntry(nuts[_curSelection], true);
        else if (_curPage == 1)
            SetEntry(critters[_curSelection], true);
        else if (_curPage == 2)
            SetEntry(powerups[_curSelection], true);
    }

    /// <summary>
    /// Select the next preview.
    /// </summary>
    public void ButtonNext()
    {
        _curSelection = (_curSelection + 1) % _curCount;

        if (_curPage == 0)
            SetEntry(nuts[_curSelection], true);
        else if (_curPage == 1)
            SetEntry(critters[_curSelection], true);
        else if (_curPage == 2)
            SetEntry(powerups[_curSelection], true);
    }

    // Internal.

    AudioSource _source;
    Settings _settings;

    RectTransform[] _previews;

    int _curPage;
    int _curSelection;
    int _curCount;

    /// <summary>
    /// Highlights the slot at _curSelection by colour, size and indicator, moves the frame over it
    /// and shows the entry's text and image. The sound plays only when play_sound is set and sound
    /// is at full level, so it does not double the sound SetPage already plays.
    /// </summary>
    void SetEntry(NutopediaEntry entry, bool play_sound)
    {
        if (_settings.Sound == SoundLevel.Full & play_sound)
            _source.Play();

        for (int ii = 0; ii < previews.Length; ii++)
        {
            Vector2 size = Vector2.zero;
            if (ii == _curSelection)
            {
                previews[ii].color = selected;
                size.x = size.y = previewSize.z;

                selections[ii].color = indicatorSelected;
            }
            else
            {
                previews[ii].color = unselected;
                size.x = size.y = previewSize.x;

                selections[ii].color = indicatorUnselected;
            }

            _previews[ii].sizeDelta = size;
        }

        Vector2 pos = previewOffset;
        // The frame offset is zero on the middle preview and moves by previewOffset.x for each step
        // away from it.
        pos.x *= _curSelection - (_curCount - 1) * 0.5f;
        // Example: with 3 entries and selection 0, the factor is -1, so the frame sits at
        // -previewOffset.x.
        previewFrame.anchoredPosition = pos;

        entryName.text = entry.name;
        entryDescription.text = entry.description;
        entryImage.sprite = entry.image;
    }

    /// <summary>
    /// Starts on the nut catalogue with the first entry. _previews is built before SetEntry because
    /// SetEntry resizes those transforms. The preview sprites are filled later, by SetPage.
    /// </summary>
    void Awake()
    {
        _curPage = 0;
        _curCount = nuts.Length;
        _curSelection = 0;

        _source = GetComponent<AudioSource>();
        _settings = Settings.Instance;

        _previews = new RectTransform[previews.Length];
        for (int ii = 0; ii < _previews.Length; ii++)
            _previews[ii] = previews[ii].GetComponent<RectTransform>();

        SetEntry(nuts[0], false);
    }
}

/// <summary>
/// Inspector-edited data for one catalogue entry: preview is the thumbnail in the row and image is
/// the large picture.
/// </summary>
[System.Serializable]
public class NutopediaEntry
{
    public string name;
    public string description;
    public Sprite image;
    public Sprite preview;
}
