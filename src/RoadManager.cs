/*
 * Counts enemies on the road through AddToRoad and RemoveFromRoad, keeps the count at zero or
 * above, and shows it as count / maximum. When the count goes strictly above maxAllowedOnRoad, the
 * round ends: the lose screen is shown and Time.timeScale is set to 0. After that both counting
 * methods ignore calls until ResetRoadState clears the flag, zeroes the count and restores normal
 * time.
 */
using TMPro;
using UnityEngine;

public class RoadManager : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField]
    private int maxAllowedOnRoad = 5;

    [Header("UI")]
    [SerializeField]
    TMP_Text enemiesOnRoadText;
    [SerializeField]
    GameObject loseScreen;

    private int enemiesOnRoad;
    private bool gameOver;

    void Start()
    {
        if (loseScreen != null) loseScreen.SetActive(false);
        Time.timeScale = 1f;
        UpdateText();
    }

    public void AddToRoad(int amount = 1)
    {
        if (gameOver) return;
        enemiesOnRoad = Mathf.Max(0, enemiesOnRoad + amount);
        UpdateText();
        
        // Check if limit exceeded
        if (enemiesOnRoad > maxAllowedOnRoad)
        {
            // With the default maximum of 5, the sixth enemy on the road ends the round; five are
            // still allowed.
            TriggerLose();
        }
    }
    public void RemoveFromRoad(int amount = 1)
    {
        if (gameOver) return;
        enemiesOnRoad = Mathf.Max(0, enemiesOnRoad - amount);
        UpdateText();
    }

    private void UpdateText()
    {
        if (enemiesOnRoadText != null)
        {
            enemiesOnRoadText.text = $"{enemiesOnRoad} / {maxAllowedOnRoad}";
        }
    }

    private void TriggerLose()
    {
        gameOver = true;
        if (loseScreen != null) loseScreen.SetActive(true);
        Time.timeScale = 0f;
        Debug.Log("Game over: too many enemies on the road.");
    }

    public void ResetRoadState()
    {
        gameOver = false;
        enemiesOnRoad = 0;
        if (loseScreen != null) loseScreen.SetActive(false);
        Time.timeScale = 1f;
        UpdateText();
    }
}
