using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;

public class CageScript : MonoBehaviour
{
    /// <summary>
    /// Placing enemies breaks the cage only when currentCount goes above capacity, so an exactly
    /// full cage stays intact.
    /// </summary>
    [SerializeField] int capacity = 1;
    [SerializeField] int currentCount = 0;
    [SerializeField] Sprite normalSprite;
    [SerializeField] Sprite brokenSprite;
    
    [Header("Quick Time Event Settings")]
    [SerializeField] int qteButtonCount = 3;
    [SerializeField] float qteTimeLimit = 5f;
    [SerializeField] float qteCooldown = 10f;
    
    [Header("QTE Scoring")]
    [Tooltip("Maximum score multiplier for perfect timing")]
    [SerializeField] float maxScoreMultiplier = 5f;
    [Tooltip("Minimum score per enemy (always awarded)")]
    [SerializeField] int minScorePerEnemy = 1;
    
    [Header("UI")]
    [SerializeField] TMP_Text cageCountText;
    [SerializeField] GameObject dyingPeople;
    [SerializeField] AudioPlays audioPlay;
    
    Collider2D _collider;
    SpriteRenderer _spriteRenderer;
    bool cageBroken = false;
    
    
    // QTE related
    bool qteActive = false;
    bool qteOnCooldown = false;
    List<KeyCode> currentSequence = new List<KeyCode>();
    int currentSequenceIndex = 0;
    float qteTimer = 0f;
    /// <summary>
    /// Holds one entry per correct key: the per-key timer value at the moment it was pressed.
    /// </summary>
    List<float> timeRemainingPerInput = new List<float>(); // Track time for each correct input
    /// <summary>
    /// Sequences are drawn only from these keys; UnlockKey adds more without duplicates.
    /// </summary>
    List<KeyCode> availableKeys = new List<KeyCode> { KeyCode.Q, KeyCode.W, KeyCode.E };
    
    [SerializeField] QTEDisplay qteDisplay;
    
    /// <summary>
    /// The collider is forced to a trigger so enemies overlap the cage instead of bouncing off.
    /// Without a normalSprite, the current sprite is kept so RepairCage has one to restore.
    /// </summary>
    void Start()
    {
        _collider = GetComponent<Collider2D>();
        if (_collider != null)
        {
            _collider.isTrigger = true;
        }

        _spriteRenderer = GetComponent<SpriteRenderer>();
        if (_spriteRenderer != null && normalSprite == null)
        {
            normalSprite = _spriteRenderer.sprite;
        }

        UpdateCountText();
    }
    void Update()
    {
        HandleQTEInput();
    }

    void OnValidate()
    {
        // Keep trigger enforced in editor when values change
        Collider2D col = GetComponent<Collider2D>();
        if (col != null)
        {
            col.isTrigger = true;
        }

        UpdateCountText();
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (cageBroken)
        {
            return;
        }

        if (!other.CompareTag("Enemy"))
        {
            return;
        }

        TryPlaceEnemy(other);
    }

    /// <summary>
    /// Enter fires while the enemy is still dragged and TryPlaceEnemy skips it then, so Stay places
    /// it once it is released; the insideCage check stops repeated counting.
    /// </summary>
    void OnTriggerStay2D(Collider2D other)
    {
        if (cageBroken)
        {
            return;
        }

        if (!other.CompareTag("Enemy"))
        {
            return;
        }
        
        // Continue trying to place enemy while it's dragged into the cage
        TryPlaceEnemy(other);
    }
    
    void OnTriggerExit2D(Collider2D other)
    {
        if (cageBroken)
        {
            return;
        }

        if (!other.CompareTag("Enemy"))
        {
            return;
        }

        EnemyScript enemy = other.GetComponent<EnemyScript>();
        if (enemy == null)
        {
            return;
        }

        // Don't remove dead enemies - they should stay inside and be destroyed by QTE
        if (enemy.IsDead)
        {
            return;
        }

        // Only remove from cage if enemy is currently marked as inside
        if (enemy.insideCage)
        {
            int spaceToFree = enemy.SpaceRequired;
            enemy.insideCage = false;
            // Clamped so the count never goes negative.
            currentCount = Mathf.Max(0, currentCount - spaceToFree);
            Debug.Log($"Enemy ({enemy.Type}) exited cage. Space freed: {spaceToFree}, currentCount: {currentCount}");
            UpdateCountText();
        }
    }
    
    /// <summary>
    /// Space starts a sequence only when none is running and no cooldown is active. The cooldown
    /// only follows a failure, so a completed sequence can be started again at once.
    /// </summary>
    void HandleQTEInput()
    {
        // Check for QTE key press
        if (!qteActive && !qteOnCooldown && Input.GetKeyDown(KeyCode.Space))
        {
            // Only allow QTE if cage is broken OR has enemies inside
            if (!cageBroken && currentCount == 0)
            {
                Debug.Log("Cannot start QTE: Cage is not broken and no enemies inside");
                return;
            }
            
            // Check if any enemy is being dragged
            if (!IsPlayerDragging())
            {
                StartQTE();
            }
        }
        
        // Handle QTE sequence
        if (qteActive)
        {
            // The limit applies to each key, not the whole sequence, because the timer is reset
            // after every correct press.
            qteTimer -= Time.deltaTime;
            
            // Update timer display
            if (qteDisplay != null)
            {
                qteDisplay.SetTimerProgress(qteTimer, qteTimeLimit);
            }
            
            if (qteTimer <= 0f)
            {
                FailQTE();
                return;
            }
            
            // Check if correct key is pressed
            foreach (KeyCode key in availableKeys)
            {
                if (Input.GetKeyDown(key))
                {
                    CheckQTEInput(key);
                    break;
                }
            }
        }
    }

    // Tightens or relaxes the cage breaking timer towards a target.
    // percent: 0-1 where 1 = jump to target, 0 = no change
    public void AdjustQTECooldownTowards(float target, float percent)
    {
        float diff = qteCooldown - target;
        float change = diff * percent;
        qteCooldown -= change;
        
        // Ensure cooldown doesn't go below minimum (0.1 seconds)
        if (qteCooldown < 0.1f)
        {
            qteCooldown = 0.1f;
        }
        
        Debug.Log($"Cage qteCooldown adjusted: new qteCooldown={qteCooldown:F2} (target={target}, percent={percent})");
    }
    
    bool IsPlayerDragging()
    {
        // Check if any enemy-like object has the dragging flag set
        EnemyScript[] enemies = FindObjectsOfType<EnemyScript>();
        foreach (EnemyScript enemy in enemies)
        {
            if (enemy.dragging)
            {
                return true;
            }
        }
        return false;
    }
    
    void StartQTE()
    {
        qteActive = true;
        currentSequenceIndex = 0;
        qteTimer = qteTimeLimit;
        timeRemainingPerInput.Clear(); // Reset timing tracking
        
        // Increase button count when cage is broken (e.g., 3 -> 4)
        int buttonCountToUse = cageBroken ? (int)(qteButtonCount * 1.5f) : qteButtonCount;
        
        // Generate random sequence from available keys
        currentSequence.Clear();
        for (int i = 0; i < buttonCountToUse; i++)
        {
            currentSequence.Add(availableKeys[Random.Range(0, availableKeys.Count)]);
        }
        
        string keyList = string.Join(" -> ", currentSequence);
        Debug.Log($"=== QTE STARTED ===");
        Debug.Log($"Available keys: {string.Join(", ", availableKeys)}");
        Debug.Log($"Sequence Length: {currentSequence.Count}");
        Debug.Log($"Press these keys: {keyList}");
        Debug.Log($"Time Limit: {qteTimeLimit} seconds per input");
        Debug.Log($"==================");
        
        // Update QTE display
        UpdateQTEDisplay();
        
        // Initialize timer display
        if (qteDisplay != null)
        {
            qteDisplay.SetTimerProgress(qteTimer, qteTimeLimit);
        }
        
    }
    
    void CheckQTEInput(KeyCode pressedKey)
    {
        // While a sequence is active the index is always below its length, because reaching the
        // length ends it in CompleteQTE.
        if (pressedKey == currentSequence[currentSequenceIndex])
        {
            // Track the time remaining when this input was pressed
            timeRemainingPerInput.Add(qteTimer);
            
            currentSequenceIndex++;
            Debug.Log($"Correct! Progress: {currentSequenceIndex}/{currentSequence.Count}, Time remaining: {qteTimer:F2}s");
            
            // Check if entire sequence is complete
            if (currentSequenceIndex >= currentSequence.Count)
            {
                CompleteQTE();
            }
            else
            {
                // Continue with next input - reset timer for next key
                qteTimer = qteTimeLimit;
                
                // Reset timer display for next input
                if (qteDisplay != null)
                {
                    qteDisplay.SetTimerProgress(qteTimer, qteTimeLimit);
                }
                
                // Update display for next input
                UpdateQTEDisplay();
            }
        }
        else
        {
            // Wrong key - fail the QTE
            Debug.Log($"Wrong key! Expected: {currentSequence[currentSequenceIndex]}, Got: {pressedKey}");
            FailQTE();
        }
    }
    
    /// <summary>
    /// A completed sequence on a broken cage only repairs it and awards nothing. BreakCage has
    /// already released every enemy and zeroed the count.
    /// </summary>
    void CompleteQTE()
    {
        // Hide QTE display
        if (qteDisplay != null)
        {
            qteDisplay.HideDisplay();
        }

        qteActive = false;
        Debug.Log("QTE Completed!");

        // If cage is broken, only repair it (don't destroy enemies)
        if (cageBroken)
        {
            RepairCage();
            return;
        }

        // Count enemies in cage before destroying them
        int enemyCount = CountEnemiesInCage();
        
        // Calculate and award score
        CalculateAndAwardScore(enemyCount);

        // Destroy enemies inside the cage
        DestroyEnemiesInCage();
    }

    int CountEnemiesInCage()
    {
        EnemyScript[] allEnemies = FindObjectsOfType<EnemyScript>();
        int count = 0;
        foreach (EnemyScript enemy in allEnemies)
        {
            // Dead enemies are never marked insideCage by placement, so they are matched by
            // position instead.
            if (enemy.insideCage || (enemy.IsDead && IsEnemyInsideCageBounds(enemy)))
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Example: limit 5 and timer values 4, 3, 2 give an average of 3 and a ratio of 0.6. The
    /// multiplier is then Lerp(1, 5, 0.6) = 3.4, so two enemies score round(6.8) = 7. The floor is
    /// enemyCount * minScorePerEnemy.
    /// </summary>
    void CalculateAndAwardScore(int enemyCount)
    {
        if (enemyCount <= 0)
        {
            Debug.Log("No enemies to award score for");
            return;
        }

        // Calculate average time remaining across all inputs
        float totalTimeRemaining = 0f;
        foreach (float time in timeRemainingPerInput)
        {
            totalTimeRemaining += time;
        }
        // With no recorded inputs the average is 0, so each enemy earns minScorePerEnemy.
        float averageTimeRemaining = timeRemainingPerInput.Count > 0 ? totalTimeRemaining / timeRemainingPerInput.Count : 0f;

        // Calculate multiplier based on timing (minScorePerEnemy to maxScoreMultiplier)
        // Faster response = higher multiplier
        // Interpolate based on how much time was remaining relative to the limit
        float timingRatio = Mathf.Clamp01(averageTimeRemaining / qteTimeLimit);
        
        // Linear interpolation: minScorePerEnemy to maxScoreMultiplier
        float multiplier = Mathf.Lerp(minScorePerEnemy, maxScoreMultiplier, timingRatio);
        
        // Calculate final score: each enemy * multiplier, with all enemies = maxScore if perfect timing
        int finalScore = Mathf.Max(enemyCount * minScorePerEnemy, Mathf.RoundToInt(enemyCount * multiplier));
        
        Debug.Log($"=== QTE SCORE CALCULATION ===");
        Debug.Log($"Enemies destroyed: {enemyCount}");
        Debug.Log($"Average time remaining: {averageTimeRemaining:F2}s / {qteTimeLimit:F2}s");
        Debug.Log($"Timing ratio: {timingRatio:F2} ({timingRatio * 100:F0}%)");
        Debug.Log($"Score per enemy: {multiplier:F2}");
        Debug.Log($"Total score awarded: {finalScore}");
        Debug.Log($"============================");

        // Add score to GameManager
        GameManager gameManager = FindObjectOfType<GameManager>();
        if (gameManager != null)
        {
            gameManager.AddScore(finalScore);
        }
    }
    
    /// <summary>
    /// Reached on a wrong key or when the per-key timer runs out. It breaks the cage only if it is
    /// intact, but always starts the cooldown.
    /// </summary>
    void FailQTE()
    {
        // Hide QTE display
        if (qteDisplay != null)
        {
            qteDisplay.HideDisplay();
        }
        
        qteActive = false;
        timeRemainingPerInput.Clear(); // Reset timing tracking on failure
        Debug.Log("QTE Failed!");
        
        // Break the cage when QTE fails
        if (!cageBroken)
        {
            BreakCage();
        }
        
        // Start cooldown
        StartCoroutine(QTECooldownRoutine());
    }
    
    /// <summary>
    /// nextKey stays null on the last key of the sequence.
    /// </summary>
    void UpdateQTEDisplay()
    {
        if (qteDisplay == null)
        {
            return;
        }
        
        KeyCode currentKey = currentSequence[currentSequenceIndex];
        KeyCode? nextKey = null;
        
        // Show next key if there is one
        if (currentSequenceIndex + 1 < currentSequence.Count)
        {
            nextKey = currentSequence[currentSequenceIndex + 1];
        }
        
        qteDisplay.ShowInputs(currentKey, nextKey);
    }
    
    public void UnlockKey(KeyCode key)
    {
        if (!availableKeys.Contains(key))
        {
            availableKeys.Add(key);
            Debug.Log($"New QTE key unlocked: {key}");
        }
    }

    IEnumerator QTECooldownRoutine()
    {
        qteOnCooldown = true;
        Debug.Log($"QTE on cooldown for {qteCooldown} seconds");
        
        // Scaled time; qteCooldown is read once here, so later adjustments do not shorten a wait
        // already running.
        yield return new WaitForSeconds(qteCooldown);
        
        qteOnCooldown = false;
        Debug.Log("QTE cooldown finished");
    }

    /// <summary>
    /// currentCount is zeroed after the loop because every counted enemy has just been destroyed.
    /// </summary>
    void DestroyEnemiesInCage()
    {
        // Find all enemies that are inside this cage (either actively inside or dead inside)
        EnemyScript[] allEnemies = FindObjectsOfType<EnemyScript>();
        int destroyedCount = 0;

        foreach (EnemyScript enemy in allEnemies)
        {
            // Destroy if either marked as insideCage or is dead and within cage bounds
            if (enemy.insideCage || (enemy.IsDead && IsEnemyInsideCageBounds(enemy)))
            {
                destroyedCount++;
                Destroy(enemy.gameObject);
            }
        }

        // Reset cage count and update display
        currentCount = 0;
        UpdateCountText();

        Debug.Log($"{destroyedCount} enemies in cage destroyed (including dead ones)!");
        
        if (destroyedCount > 0)
        {
            StartCoroutine(ShowDyingPeople());
            if (audioPlay != null)
            {
                audioPlay.PlaySquash();
            }
        }
    }
    
    IEnumerator ShowDyingPeople()
    {
        if (dyingPeople != null)
        {
            dyingPeople.SetActive(true);
            yield return new WaitForSeconds(0.75f);
            dyingPeople.SetActive(false);
        }
    }
    
    /// <summary>
    /// Uses the collider's axis-aligned bounds when a collider exists; the 0.5 radius applies only
    /// without one.
    /// </summary>
    bool IsEnemyInsideCageBounds(EnemyScript enemy)
    {
        if (enemy == null)
        {
            return false;
        }

        // Check if enemy is within reasonable distance from cage center
        // Adjust radius as needed based on your cage and enemy sizes
        float distanceToCage = Vector2.Distance(transform.position, enemy.transform.position);
        Collider2D cageCollider = GetComponent<Collider2D>();
        
        if (cageCollider != null)
        {
            // Check if enemy position is roughly within cage bounds
            return cageCollider.bounds.Contains(enemy.transform.position);
        }
        
        // Fallback: use distance-based check
        return distanceToCage < 0.5f;
    }

    /// <summary>
    /// Reverses BreakCage: restores the sprite, children and collider, and starts from an empty
    /// count.
    /// </summary>
    void RepairCage()
    {
        cageBroken = false;
        Debug.Log("Cage repaired!");
        
        // Re-enable sprite
        if (_spriteRenderer != null && normalSprite != null)
        {
            _spriteRenderer.sprite = normalSprite;
        }

        // Re-enable all child objects
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(true);
        }

        // Re-enable collider
        if (_collider != null)
        {
            _collider.enabled = true;
        }

        // Reset count for fresh use
        currentCount = 0;
        UpdateCountText();
    }

    /// <summary>
    /// Free space left. Overfilling breaks the cage and resets the count, so this does not stay
    /// negative after a placement.
    /// </summary>
    public int GetCurrentCapacity()
    {
        return capacity - currentCount;
    }

    void TryPlaceEnemy(Collider2D other)
    {
        EnemyScript enemy = other.GetComponent<EnemyScript>();
        if (enemy == null)
        {
            return; // not an enemy-controlled object
        }

        // If enemy is still being dragged by the player, wait until it's released
        if (enemy.dragging)
        {
            return;
        }

        // If enemy is already marked as inside the cage, only count it once
        if (enemy.insideCage)
        {
            return;
        }

        // Don't allow dead enemies to enter the cage
        if (enemy.IsDead)
        {
            return;
        }

        int spaceToUse = enemy.SpaceRequired;

        // Snap enemy into the cage center but keep its original z so other
        // systems that invert layers (for rendering) continue to work.
        Vector3 target = new Vector3(transform.position.x, transform.position.y, other.transform.position.z);

        // Kill any past rigidbody momentum
        Rigidbody2D rb = other.GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            rb.angularVelocity = 0f;
            // Use Rigidbody2D.position to snap physics object as well
            rb.position = new Vector2(transform.position.x, transform.position.y);
            other.transform.position = target;
        }
        else
        {
            other.transform.position = target;
        }

        // Count this enemy as being inside the cage
        enemy.insideCage = true;
        // Space is added before the capacity check, so an enemy too big for the remaining room
        // breaks the cage. Example: capacity 3, count 2, size 2 gives 4, which is above 3. The
        // break sound then replaces the entry sound on the shared source.
        currentCount += spaceToUse;
        Debug.Log($"Enemy ({enemy.Type}) placed in cage. Space required: {spaceToUse}, currentCount: {currentCount}");
        if (audioPlay != null)
        {
            audioPlay.PlayCageInside();
        }
        
        if (currentCount > capacity)
        {
            BreakCage();
            return;
        }
        
        UpdateCountText();
    }

    /// <summary>
    /// Clearing insideCage lets later exits free no space. Disabling the collider stops all trigger
    /// callbacks until the cage is repaired.
    /// </summary>
    void BreakCage()
    {
        cageBroken = true;
        Debug.Log("Cage broken!");
        
        // Play cage break sound
        if (audioPlay != null)
        {
            audioPlay.PlayCageBreak();
        }
        
        // Change sprite to broken
        if (_spriteRenderer != null && brokenSprite != null)
        {
            _spriteRenderer.sprite = brokenSprite;
        }

        // Disable all child objects
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }

        // Release all enemies that were inside the cage when it broke
        EnemyScript[] allEnemies = FindObjectsOfType<EnemyScript>();
        foreach (EnemyScript enemy in allEnemies)
        {
            if (enemy.insideCage)
            {
                enemy.insideCage = false;
            }
        }

        // Reset count since cage is broken and all enemies are released
        currentCount = 0;
        UpdateCountText();

        // Disable collider
        if (_collider != null)
        {
            _collider.enabled = false;
        }
    }

    void UpdateCountText()
    {
        if (cageCountText == null)
        {
            return;
        }

        cageCountText.text = $"{currentCount} / {capacity}";
    }
    /// <summary>
    /// Only positive increases apply. Each value is capped at its maximum, e.g. capacity 5 + 2 with
    /// max 6 gives 6.
    /// </summary>
    public void ApplyDifficultyIncrease(int capacityIncrease, int inputIncrease, int maxCapacity, int maxInputCount)
    {
        if (capacityIncrease > 0)
        {
            capacity = Mathf.Min(capacity + capacityIncrease, maxCapacity);
            UpdateCountText();
        }
        if (inputIncrease > 0)
        {
            qteButtonCount = Mathf.Min(qteButtonCount + inputIncrease, maxInputCount);
        }
        
        Debug.Log($"Cage difficulty increased: capacity={capacity}/{maxCapacity}, qteButtonCount={qteButtonCount}/{maxInputCount}");
    }
}
