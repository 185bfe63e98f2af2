/*
 * Shows one credits page at a time. SetPage plays a click at the Full sound level, activates only
 * the page whose index matches, and toggles the matching tab so it looks pressed while the others
 * return to normal.
 */
using UnityEngine;

public class CreditsUI : MonoBehaviour
{
    public GameObject[] pages;
    public ButtonUI[] tabs;

    private AudioSource _source;
    private Settings _settings;

    public void SetPage(int page)
    {
        if (_settings.Sound == SoundLevel.Full) {
            _source.Play();
        }

        // tabs must have at least as many entries as pages; an out-of-range page hides every page
        // and untoggles every tab.
        for (int i = 0; i < pages.Length; i++) {
            pages[i].SetActive(i == page);
            tabs[i].SetToggled(i == page);
        }
    }

    private void Awake()
    {
        _source = GetComponent<AudioSource>();
        _settings = Settings.Instance;
    }
}
