using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Score row UI.
///
/// One row in the score popups (up/down).
/// </summary>
public class ScoreRowUI : MonoBehaviour
{
    public TextMeshProUGUI rank;
    public TextMeshProUGUI heading;
    public TextMeshProUGUI score;
    public Image background;

    /// <summary>
    /// Set by hand rather than looked up, so it must point at this row's own RectTransform.
    /// </summary>
    public RectTransform rectTransform;
}
