/*
 * Runs the round: Update adds unscaled time and, once spawnCooldown has passed, SpawnEnemy picks a
 * weighted enemy prefab, places it just past the right or bottom camera edge, and counts it
 * through RegisterSpawn. Other code lowers the shared enemy count with UnregisterEnemy, and going
 * strictly above maxAllowedEnemies ends the round by showing the lose screen and setting
 * Time.timeScale to 0. AddScore drives all score-based behaviour: it saves a new high score to
 * PlayerPrefs, unlocks extra keys on every CageScript, and raises difficulty in fixed score steps.
 * Once gameOver is set, spawning, counting and scoring do nothing until ResetGameManager clears
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class GameManager : MonoBehaviour
{
    [Header("Spawn Settings")]
    [SerializeField]
    float spawnCooldown = 2f;
    [SerializeField]
    GameObject normalEnemyPrefab;
    [SerializeField]
    GameObject fastEnemyPrefab;
    [SerializeField]
    GameObject fatEnemyPrefab;
    [SerializeField]
    GameObject oldEnemyPrefab;

    [Header("Spawn Weights")]
    [Tooltip("Chance to spawn normal enemy (0-100)")]
    [SerializeField]
    [Range(0f, 100f)]
    float normalSpawnChance = 70f;

    [Header("Right Edge Spawn")]
    [SerializeField]
    bool spawnFromRight = true;
    [SerializeField]
    float spawnOffsetFromRightEdge = 0.5f;
    [SerializeField]
    float spawnShiftLeft = 0.5f;
    [SerializeField]
    float minSpawnY = -3f;
    [SerializeField]
    float maxSpawnY = 3f;

    [Header("Bottom Edge Spawn")]
    [SerializeField]
    bool spawnFromBottom = false;
    [SerializeField]
    float spawnOffsetFromBottomEdge = 0.5f;
    [SerializeField]
    float minSpawnX = -5f;
    [SerializeField]
    float maxSpawnX = 5f;

    [Header("Key Unlocks")]
    [Tooltip("Score required to unlock R key")]
    [SerializeField]
    private int rKeyUnlockScore = 500;
    [Tooltip("Score required to unlock 1 key")]
    [SerializeField]
    private int key1UnlockScore = 2000;
    [Tooltip("Score required to unlock 2 key")]
    [SerializeField]
    private int key2UnlockScore = 2500;
    [Tooltip("Score required to unlock D key")]
    [SerializeField]
    private int dKeyUnlockScore = 1000;
    [Tooltip("Score required to unlock F key")]
    [SerializeField]
    private int fKeyUnlockScore = 1500;
    private bool dKeyUnlocked = false;
    private bool fKeyUnlocked = false;
    private bool rKeyUnlocked = false;
    private bool key1Unlocked = false;
    private bool key2Unlocked = false;
    [Header("Limits")]
    [SerializeField]
    private int maxAllowedEnemies = 20;

    [Header("UI")]
    [SerializeField]
    TMP_Text enemiesOnScreenText;
    [SerializeField]
    GameObject loseScreen;

    [Header("Difficulty (score dependent)")]
    [Tooltip("Zielwert, dem sich der SpawnCooldown annähert")]
    [SerializeField]
    float spawnCooldownTarget = 0.5f;
    [Tooltip("Prozentualer Anteil (z.B. 0.15 = 15%) der Differenz, der bei jeder Anwendung abgezogen wird")]
    [SerializeField]
    [Range(0f, 1f)]
    float cooldownApproachPercent = 0.15f;
    [Tooltip("SpawnCooldown wird alle X Punkte reduziert")]
    [SerializeField]
    int cooldownDecreaseEvery = 5;
    [Tooltip("Zielwert, dem sich der QTE-Cooldown annähert (wird zusammen mit spawnCooldown angepasst)")]
    [SerializeField]
    float qteCooldownTarget = 5f;

    [Tooltip("Capacity erhöht sich alle X Punkte")]
    [SerializeField]
    int capacityIncreaseEvery = 10;
    [Tooltip("Maximale Capacity, die erreicht werden kann")]
    [SerializeField]
    int maxCapacity = 10;
    [Tooltip("QTE Inputcount erhöht sich alle X Punkte")]
    [SerializeField]
    int inputIncreaseEvery = 15;
    [Tooltip("Maximaler Inputcount, der erreicht werden kann")]
    [SerializeField]
    int maxInputCount = 8;

    private Camera mainCamera;
    /// <summary>
    /// Measured with unscaled delta time, so spawn pacing ignores Time.timeScale; it stops
    /// advancing only because Update returns once gameOver is set.
    /// </summary>
    private float spawnTimer;
    private int currentEnemies;
    private bool gameOver;
    private int currentScore;
    private int highScore;
    private const string HighScoreKey = "HighScore";
    private int previousCapacitySteps;
    private int previousInputSteps;
    private int previousCooldownSteps;

    [SerializeField]
    TMP_Text ScoreTxt;
    [SerializeField]
    TMP_Text HighScoreTxt;
    [SerializeField]
    TMP_Text FinalScoreTxt;
    [SerializeField]
    TMP_Text FinalHighScoreTxt;
    [SerializeField]
    AudioPlays audioPlay;

    void Awake()
    {
        // load persisted high score
        highScore = PlayerPrefs.GetInt(HighScoreKey, 0);
    }

    void Start()
    {
        mainCamera = Camera.main;
        // With the default cooldown of 2, the first Update sees 2 plus the frame delta, which is
        // at least 2, so the first enemy spawns on the very first frame.
        spawnTimer = spawnCooldown; // ready to spawn quickly at start
        // ensure lose screen hidden at start
        if (loseScreen != null) loseScreen.SetActive(false);
        // Time.timeScale is global and survives scene loads, so a loss in the previous round would
        // otherwise leave the new round paused at 0.
        Time.timeScale = 1f;
        UpdateEnemiesUI();
        UpdateScoreUI();
    }

    void Update()
    {
        if (gameOver) return;

        spawnTimer += Time.unscaledDeltaTime;
        if (spawnTimer >= spawnCooldown)
        {
            SpawnEnemy();
            // Resetting to zero drops any overshoot, so the real gap between spawns is
            // spawnCooldown plus up to one frame.
            spawnTimer = 0f;
        }
    }

    void SpawnEnemy()
    {
        if (mainCamera == null) return;
        if (gameOver) return;
        // With both edge flags off there is no spawn position, so nothing spawns and the enemy
        // count stays the same.
        if (!spawnFromRight && !spawnFromBottom) return;

        GameObject prefabToSpawn = ChooseEnemyPrefab();
        if (prefabToSpawn == null)
        {
            Debug.LogWarning("No enemy prefab selected to spawn");
            return;
        }

        // orthographicSize is half the visible height, so this expects an orthographic camera; for
        // example, size 5 at aspect 16/9 gives a height of 10 and a width of about 17.8.
        float camHeight = mainCamera.orthographicSize * 2f;
        float camWidth = camHeight * mainCamera.aspect;

        // Wähle Edge: entweder zufällig oder respektiert Flags
        bool spawnFromRightEdge = spawnFromRight;
        if (spawnFromRight && spawnFromBottom)
        {
            // Random.value lies in [0,1], so each spawn picks the right or bottom edge with about
            // equal odds when both are enabled.
            spawnFromRightEdge = Random.value > 0.5f; // 50% chance pro Spawn
        }
        else if (spawnFromBottom)
        {
            spawnFromRightEdge = false;
        }

        Vector3 spawnPos;
        if (spawnFromRightEdge)
        {
            // Puts the enemy offset minus shift units past the visible right edge; with the
            // defaults 0.5 and 0.5 it appears exactly on the edge. The Y range is in absolute
            // world units and does not follow the camera.
            float rightEdgeX = mainCamera.transform.position.x + camWidth / 2f + spawnOffsetFromRightEdge - spawnShiftLeft;
            float y = Random.Range(minSpawnY, maxSpawnY);
            spawnPos = new Vector3(rightEdgeX, y, 0f);
        }
        else
        {
            float bottomEdgeY = mainCamera.transform.position.y - camHeight / 2f;
            float x = Random.Range(minSpawnX, maxSpawnX);
            // Below the bottom edge by the offset, so a positive offset starts the enemy
            // off-screen; the X range is in world units and does not follow the camera.
            float y = bottomEdgeY - spawnOffsetFromBottomEdge;
            spawnPos = new Vector3(x, y, 0f);
        }

        GameObject spawned = Instantiate(prefabToSpawn, spawnPos, Quaternion.identity);

        // register spawn with space required by this enemy
        EnemyScript enemyScript = spawned.GetComponent<EnemyScript>();
        if (enemyScript != null)
        {
            // The count rises by the enemy's SpaceRequired, or by 1 when the prefab has no
            // EnemyScript, and this call alone can end the round.
            RegisterSpawn(enemyScript.SpaceRequired);
        }
        else
        {
            RegisterSpawn(1);
        }
    }

    /// <summary>
    /// Normal gets normalSpawnChance and each other type gets a third of the rest; weights are
    /// summed from the list, so they need not add up to 100. For example, with 70 and fat excluded
    /// the weights are 70, 10 and 10 out of 90, and a roll of 75 falls in the fast range (70 to
    /// 80). Fat is offered only if the count has room for 2 more and some cage reports capacity of
    /// at least 2. Returns null when no prefab is assigned.
    /// </summary>
    GameObject ChooseEnemyPrefab()
    {
        // Check if any cage has capacity for fat enemies (2 people)
        bool fatAllowed = (currentEnemies + 2 <= maxAllowedEnemies) && AnyCageHasCapacityForFat();

        // Build list of available prefabs with their probabilities
        List<GameObject> availablePrefabs = new List<GameObject>();
        List<float> probabilities = new List<float>();

        // Add normal prefab if available
        if (normalEnemyPrefab != null)
        {
            availablePrefabs.Add(normalEnemyPrefab);
            probabilities.Add(normalSpawnChance);
        }

        // Calculate other probabilities
        float otherChance = (100f - normalSpawnChance) / 3f;

        // Add fast prefab if available
        if (fastEnemyPrefab != null)
        {
            availablePrefabs.Add(fastEnemyPrefab);
            probabilities.Add(otherChance);
        }
        
        // Add fat prefab if available AND space is available
        if (fatEnemyPrefab != null && fatAllowed)
        {
            availablePrefabs.Add(fatEnemyPrefab);
            probabilities.Add(otherChance);
        }
        
        // Add old prefab if available
        if (oldEnemyPrefab != null)
        {
            availablePrefabs.Add(oldEnemyPrefab);
            probabilities.Add(otherChance);
        }

        // if nothing available, return null
        if (availablePrefabs.Count == 0) return null;

        // Weighted random selection
        float total = 0f;
        foreach (float p in probabilities) total += p;
        // Random.Range with floats includes both ends, so random can equal total, and the <= test
        // below still matches the last entry.
        float random = Random.Range(0f, total);
        float cumulative = 0f;

        for (int i = 0; i < availablePrefabs.Count; i++)
        {
            cumulative += probabilities[i];
            if (random <= cumulative)
            {
                return availablePrefabs[i];
            }
        }

        // fallback
        return availablePrefabs[availablePrefabs.Count - 1];
    }

    // Called by spawner when an enemy is instantiated
    public void RegisterSpawn(int amount = 1)
    {
        if (gameOver) return;
        // The clamp at zero keeps a negative amount from pushing the count below zero.
        currentEnemies = Mathf.Max(0, currentEnemies + amount);
        // play counter-up sound when an enemy spawns
        audioPlay.PlayCounterUp();
        UpdateEnemiesUI();

        // Check lose condition: instantiated enemies exceed allowed
        if (currentEnemies > maxAllowedEnemies)
        {
            // The test is strictly greater, so reaching exactly the maximum is allowed; with a
            // maximum of 20, a fat enemy added at 19 gives 21 and ends the round.
            TriggerLose();
        }
    }

    // Unregister when an enemy is destroyed or otherwise removed
    public void UnregisterEnemy(int amount = 1)
    {
        if (gameOver) return;
        // There is no lose check here because removing enemies can only lower the count.
        currentEnemies = Mathf.Max(0, currentEnemies - amount);
        UpdateEnemiesUI();
    }

    // Called when the player successfully handles an enemy — increase/decrease score
    public void AddScore(int amount = 1)
    {
        if (gameOver) return;
        // The score floors at zero, so 3 plus -5 gives 0; a higher score is saved to PlayerPrefs
        // right away rather than at game over.
        currentScore = Mathf.Max(0, currentScore + amount);
        // update and persist high score if current score exceeds it
        if (currentScore > highScore)
        {
            highScore = currentScore;
            PlayerPrefs.SetInt(HighScoreKey, highScore);
            PlayerPrefs.Save();
        }
        UpdateScoreUI();
        CheckKeyUnlocks();
        AdjustDifficultyOnScore();
    }

    /// <summary>
    /// Step counts come from integer division and are compared with the steps already applied, so a
    /// jump over several thresholds applies each step in turn. A drop gives a negative difference
    /// and changes nothing, and because the stored counts update only when a step is applied, lost
    /// steps are not applied again until the score passes them once more.
    /// </summary>
    private void AdjustDifficultyOnScore()
    {
        // Cooldown decrease: lower the spawn cooldown & qte cooldown every N score steps
        if (cooldownDecreaseEvery > 0)
        {
            // With an interval of 5, a jump from score 3 to 12 gives 2 steps against 0 already
            // applied, so the loop below runs twice.
            int cooldownSteps = currentScore / cooldownDecreaseEvery;
            int cooldownIncreases = cooldownSteps - previousCooldownSteps;
            if (cooldownIncreases > 0)
            {
                // Get all cages in scene
                CageScript[] cages = FindObjectsOfType<CageScript>();
                
                for (int i = 0; i < cooldownIncreases; i++)
                {
                    // spawn cooldown: move a percentage of the current difference towards target
                    float spawnReduce = (spawnCooldown - spawnCooldownTarget) * cooldownApproachPercent;
                    spawnCooldown -= spawnReduce;
                    // The 0.01 floor only matters when the target is set at or below that value.
                    if (spawnCooldown < 0.01f) spawnCooldown = 0.01f;
                    
                    // qte cooldown: move proportionally to the same percentage towards target
                    foreach (CageScript cage in cages)
                    {
                        // Only cages returned by FindObjectsOfType in this call are adjusted; they
                        // get the same approach percent once per step.
                        cage.AdjustQTECooldownTowards(qteCooldownTarget, cooldownApproachPercent);
                    }
                }
                previousCooldownSteps = cooldownSteps;
            }
        }

        // Calculate how many steps the score has reached independently
        int capacitySteps = capacityIncreaseEvery > 0 ? (currentScore / capacityIncreaseEvery) : 0;
        int inputSteps = inputIncreaseEvery > 0 ? (currentScore / inputIncreaseEvery) : 0;
        
        // Calculate how many new increases happened since last check
        int capacityIncreases = capacitySteps - previousCapacitySteps;
        int inputIncreases = inputSteps - previousInputSteps;
        
        // Apply increases independently
        if (capacityIncreases > 0 || inputIncreases > 0)
        {
            CageScript[] cages = FindObjectsOfType<CageScript>();
            foreach (CageScript cage in cages)
            {
                int capToAdd = capacityIncreases > 0 ? capacityIncreases : 0;
                int inputToAdd = inputIncreases > 0 ? inputIncreases : 0;
                // Each cage gets the number of new steps, with 0 for a progression that did not
                // advance, and the configured maximum for each.
                cage.ApplyDifficultyIncrease(capToAdd, inputToAdd, maxCapacity, maxInputCount);
            }
            
            // Update counters
            previousCapacitySteps = capacitySteps;
            previousInputSteps = inputSteps;
        }
    }

    /// <summary>
    /// Each key unlocks once per round, guarded by its flag, and a score jump past several
    /// thresholds unlocks all of them in one call. Only cages that exist at that moment receive the
    /// unlock.
    /// </summary>
    private void CheckKeyUnlocks()
    {
        // find all cages and unlock keys based on thresholds
        CageScript[] cages = FindObjectsOfType<CageScript>();
        
        if (!rKeyUnlocked && currentScore >= rKeyUnlockScore)
        {
            rKeyUnlocked = true;
            foreach (CageScript cage in cages)
            {
                cage.UnlockKey(KeyCode.R);
            }
            Debug.Log($"R key unlocked at score {currentScore}!");
        }
        
        if (!key1Unlocked && currentScore >= key1UnlockScore)
        {
            key1Unlocked = true;
            foreach (CageScript cage in cages)
            {
                cage.UnlockKey(KeyCode.Alpha1);
            }
            Debug.Log($"1 key unlocked at score {currentScore}!");
        }
        
        if (!key2Unlocked && currentScore >= key2UnlockScore)
        {
            key2Unlocked = true;
            foreach (CageScript cage in cages)
            {
                cage.UnlockKey(KeyCode.Alpha2);
            }
            Debug.Log($"2 key unlocked at score {currentScore}!");
        }

        if (!dKeyUnlocked && currentScore >= dKeyUnlockScore)
        {
            dKeyUnlocked = true;
            foreach (CageScript cage in cages)
            {
                cage.UnlockKey(KeyCode.D);
            }
            Debug.Log($"D key unlocked at score {currentScore}!");
        }

        if (!fKeyUnlocked && currentScore >= fKeyUnlockScore)
        {
            fKeyUnlocked = true;
            foreach (CageScript cage in cages)
            {
                cage.UnlockKey(KeyCode.F);
            }
            Debug.Log($"F key unlocked at score {currentScore}!");
        }
    }

    private void UpdateEnemiesUI()
    {
        if (enemiesOnScreenText != null)
        {
            enemiesOnScreenText.text = $"{currentEnemies} / {maxAllowedEnemies} People";
        }
    }

    private void UpdateScoreUI()
    {
        if (ScoreTxt != null)
        {
            ScoreTxt.text = $"Score: {currentScore}";
        }

        if (HighScoreTxt != null)
        {
            HighScoreTxt.text = $"Highest Score: {highScore}";
        }
    }

    private void TriggerLose()
    {
        // Setting the flag first makes every later spawn, count and score call return at once.
        gameOver = true;
        // update final score texts
        if (FinalScoreTxt != null)
        {
            FinalScoreTxt.text = $"Score: {currentScore}";
        }
        if (FinalHighScoreTxt != null)
        {
            FinalHighScoreTxt.text = $"Highest Score: {highScore}";
        }
        // show lose screen object if assigned
        if (loseScreen != null) loseScreen.SetActive(true);
        // pause the game
        Time.timeScale = 0f;
        Debug.Log("Game over: zu viele Enemies wurden instanziiert/auf der Straße.");
    }

    /// <summary>
    /// spawnCooldown, spawnTimer and the saved high score are left as they are, so a spawn rate
    /// already shortened by AdjustDifficultyOnScore carries over.
    /// </summary>
    public void ResetGameManager()
    {
        // Called when the game scene reloads; reset game over flag and counters
        gameOver = false;
        currentEnemies = 0;
        currentScore = 0;
        previousCapacitySteps = 0;
        previousInputSteps = 0;
        previousCooldownSteps = 0;
        rKeyUnlocked = false;
        key1Unlocked = false;
        key2Unlocked = false;
        dKeyUnlocked = false;
        fKeyUnlocked = false;
        if (loseScreen != null) loseScreen.SetActive(false);
        Time.timeScale = 1f;
        UpdateEnemiesUI();
        UpdateScoreUI();
    }

    // Helper to check if any cage can accept a fat enemy (2 people)
    private bool AnyCageHasCapacityForFat()
    {
        // Returns true as soon as one cage reports capacity of at least 2, and false when no cage
        // exists.
        CageScript[] cages = FindObjectsOfType<CageScript>();
        foreach (CageScript cage in cages)
        {
            // Fat enemy takes 2 capacity
            if (cage.GetCurrentCapacity() >= 2) return true;
        }
        return false;
    }

    IEnumerator Delay(float delay, System.Action then)
    {
        // Real-time waiting keeps this delay running while Time.timeScale is 0 after a loss.
        yield return new WaitForSecondsRealtime(delay);
        then();
    }
   
    public void RetryButton()
    {
        audioPlay.PlayButtonClick();
        // Loads build index 1 after half a real second; MainMenuButton does the same with index 0.
        StartCoroutine(Delay(0.5f, () => SceneManager.LoadScene(1)));
    }

    public void MainMenuButton()
    {
        audioPlay.PlayButtonClick();
        StartCoroutine(Delay(0.5f, () => SceneManager.LoadScene(0)));
    }
}
