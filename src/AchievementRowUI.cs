/*
 * Fills one achievement row. ConfigureRow sets the title, description and icon once, then
 * UpdateRow refreshes the icon, progress bar and unlock date whenever the achievement changes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AchievementRowUI : MonoBehaviour
{
    public Image background;
    public Image icon;
    public TextMeshProUGUI title;
    public TextMeshProUGUI description;
    public TextMeshProUGUI date;
    public Image progressFill;
    public Image progressFrame;
    public TextMeshProUGUI progressText;

    public bool hasImage;

    public void ConfigureRow(Achievement achievement)
    {
        title.text = achievement.Title;
        description.text = achievement.Description;
        icon.sprite = achievement.Image;

        UpdateRow(achievement);
    }

    public void UpdateRow(Achievement achievement)
    {
        float percentage = (float)achievement.PercentCompleted;

        icon.sprite = achievement.Image;
        // The bar is shown only for partial progress, so 0% and 100% both hide it. For 37.6, the
        // fill is 0.376 and the text is "37%", because the int cast truncates.
        if (achievement.IsCompleted || percentage >= 100.0f || percentage <= 0.0f) {
            progressFrame.gameObject.SetActive(false);
        } else {
            progressFrame.gameObject.SetActive(true);
            progressFill.fillAmount = percentage / 100.0f;
            progressText.text = $"{(int)percentage}%";
        }

        if (achievement.IsCompleted) {
            // The date line appears only for completed achievements, formatted as abbreviated
            // month, day and four-digit year.
            var time = Platform.ConvertTimestamp(achievement.Time);
            date.gameObject.SetActive(true);
            date.text = $"Unlocked: {time:MMM d, yyyy}";
        } else {
            date.gameObject.SetActive(false);
        }
    }
}
