/*
 * Drives one enemy in a 2D scene: it walks in from the right or from below toward the camera's
 * centre line, then alternates between idle pauses and short random walks, can be dragged with the
 * left mouse button, and is nudged apart from other enemies it bumps into. When a dynamic
 * Rigidbody2D is present, movement goes through its velocity and animation is updated in
 * FixedUpdate from that velocity; otherwise the transform is set directly and Update animates from
 * the change in position. Old enemies count down a lifespan and then die, which freezes them and
 * turns them black. An enemy destroyed without dying reports its space back to GameManager.
 */
using UnityEngine;

public class EnemyScript : MonoBehaviour
{
    public enum EnemyType { Normal, Fast, Fat, Old }

    [SerializeField] private AudioPlays audioPlay;

    [Header("Enemy Type")]
    [SerializeField] private EnemyType enemyType = EnemyType.Normal;

    [Header("Roaming Settings")]
    [SerializeField] private float roamRadius = 3f;
    [SerializeField] private float moveSpeed = 2f;
    [SerializeField] private float minStopTime = 1f;
    [SerializeField] private float maxStopTime = 3f;
    [SerializeField] private float minMoveTime = 0.5f;
    [SerializeField] private float maxMoveTime = 5f;
    [SerializeField] private float enterTolerance = 0.05f;

    [Header("Old Enemy Settings")]
    [SerializeField] private float oldEnemyLifespan = 30f;

    private Vector3 offset;
    [HideInInspector] public bool dragging = false;
    private Camera cam;
    private float objectScreenZ;
    private float oldEnemyTimer;
    private bool isDead = false;

    private enum RoamState { Entering, Idle, Moving }
    private RoamState roamState = RoamState.Idle;
    private Vector2 roamTarget;
    private Vector2 enterTarget;
    private float stateTimer;
    [HideInInspector] public bool insideCage = false;

    [Header("Animation")]
    private Animator animator;
    [SerializeField] private float velocityThreshold = 0.05f;
    private Rigidbody2D rb;
    private Vector3 lastPosition;
    private bool useRbMovement = false;
    private float baseScaleX;

    [Header("Collision")]
    [SerializeField] private float collisionPushDistance = 0.1f;

    public EnemyType Type => enemyType;

    /// <summary>
    /// Fat enemies take two slots and all others one; the same number is passed to
    /// GameManager.UnregisterEnemy when the enemy is destroyed.
    /// </summary>
    public int SpaceRequired => enemyType == EnemyType.Fat ? 2 : 1;
    public bool IsDead => isDead;

    void Start()
    {
        // Runs first so every later read of speed, radius and stop times sees the adjusted values;
        // it multiplies the serialized fields in place, so a second call would compound them.
        ApplyEnemyTypeModifiers();
        audioPlay = FindFirstObjectByType<AudioPlays>();

        if (enemyType == EnemyType.Old)
        {
            oldEnemyTimer = oldEnemyLifespan;
        }

        cam = Camera.main;

        if (cam != null)
        {
            float centerX = cam.transform.position.x;
            float centerY = cam.transform.position.y;

            // The 0.001 margin lets an enemy placed exactly on the centre line count as already
            // inside. Right takes priority: with the camera at (0,0), a spawn at (8,-2) gets
            // enterTarget (0,-2) and only walks left, staying below centre.
            bool spawnedRight = transform.position.x > centerX + 0.001f;
            bool spawnedBelow = transform.position.y < centerY - 0.001f;

            if (spawnedRight)
            {
                enterTarget = new Vector2(centerX, transform.position.y);
                roamState = RoamState.Entering;
            }
            else if (spawnedBelow)
            {
                enterTarget = new Vector2(transform.position.x, centerY);
                roamState = RoamState.Entering;
            }
            else
            {
                roamState = RoamState.Idle;
                stateTimer = Random.Range(minStopTime, maxStopTime);
            }
        }
        else
        {
            roamState = RoamState.Idle;
            stateTimer = Random.Range(minStopTime, maxStopTime);
        }

        animator = GetComponent<Animator>() ?? GetComponentInChildren<Animator>();
        if (animator == null)
            Debug.LogWarning($"Animator fehlt auf {gameObject.name}.");

        rb = GetComponent<Rigidbody2D>();
        // Nur dynamic-RBs bewegen
        useRbMovement = (rb != null && rb.bodyType == RigidbodyType2D.Dynamic);
        if (useRbMovement)
            rb.gravityScale = 0f;

        // Taken after the Fat scale-up; the facing code rebuilds scale.x from this magnitude, so
        // the sign of scale.x carries facing alone.
        baseScaleX = Mathf.Abs(transform.localScale.x);
        lastPosition = transform.position;
    }

    void Update()
    {
        // With no main camera the whole update returns early, which also pauses the Old lifespan
        // countdown and the collider toggle below.
        cam = Camera.main;
        if (cam == null)
            return;

        if (enemyType == EnemyType.Old && !isDead)
        {
            oldEnemyTimer -= Time.deltaTime;
            if (oldEnemyTimer <= 0f)
            {
                Die();
                return;
            }
        }

        if (!isDead)
        {
            HandleInputDrag();

            if (!dragging)
                UpdateRoaming(Time.deltaTime);
        }

        // Rigidbody-driven enemies are animated in FixedUpdate instead, from velocity rather than
        // from position change.
        if (!useRbMovement)
            UpdateAnimationByMovement();

        // The collider is a trigger only while dragged, so a dragged enemy passes through others
        // instead of colliding with them.
        var col = GetComponent<Collider2D>();
        if (col != null)
            col.isTrigger = dragging;
    }

    private void ApplyEnemyTypeModifiers()
    {
        switch (enemyType)
        {
            case EnemyType.Fast:
                moveSpeed *= 2f;
                roamRadius *= 1.5f;
                minStopTime *= 0.5f;
                maxStopTime *= 0.5f;
                break;
            case EnemyType.Fat:
                moveSpeed *= 0.75f;
                roamRadius *= 0.5f;
                minStopTime *= 2f;
                maxStopTime *= 2f;
                transform.localScale *= 1.3f;
                break;
        }
    }

    private void Die()
    {
        // Setting isDead stops input, roaming and pushes, and also makes OnDestroy skip
        // unregistering this enemy.
        isDead = true;
        dragging = false;

        var col = GetComponent<Collider2D>();
        if (col != null) col.enabled = false;

        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            rb.bodyType = RigidbodyType2D.Static;
        }

        var sprite = GetComponent<SpriteRenderer>();
        if (sprite != null)
            sprite.color = new Color(0f, 0f, 0f, 1f);

        Debug.Log($"Old enemy died at position {transform.position}");
    }

    void HandleInputDrag()
    {
        // Every enemy runs this on each click; only the enemy under the cursor screams.
        // audioPlay is assigned in Start and must be found in the scene, or a hit throws.
        if (Input.GetMouseButtonDown(0))
        {
            // The depth is stored on press and reused while dragging, so the cursor is always
            // projected at the enemy's own screen depth.
            objectScreenZ = cam.WorldToScreenPoint(transform.position).z;
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = objectScreenZ;
            Vector3 worldPos = cam.ScreenToWorldPoint(mousePos);

            Collider2D hit = Physics2D.OverlapPoint(new Vector2(worldPos.x, worldPos.y));
            // IsChildOf is also true for the transform itself, so a hit on the enemy's own
            // collider or on a child collider both count.
            if (hit != null && hit.transform.IsChildOf(transform))
            {
                audioPlay.PlayPeopleScream();
                dragging = true;
                // Keeps the grab point instead of snapping the centre to the cursor. Example:
                // enemy at (2,1), click at (2.5,1.2) gives offset (-0.5,-0.2).
                offset = transform.position - new Vector3(worldPos.x, worldPos.y, transform.position.z);

                if (useRbMovement && rb != null)
                {
                    rb.linearVelocity = Vector2.zero;
                }
            }
        }

        if (dragging && Input.GetMouseButton(0))
        {
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = objectScreenZ;
            Vector3 worldPos = cam.ScreenToWorldPoint(mousePos);
            Vector3 targetPos = new Vector3(worldPos.x, worldPos.y, transform.position.z) + offset;

            if (useRbMovement && rb != null)
            {
                // dynamischen Körper per Geschwindigkeit bewegen
                Vector2 delta = (Vector2)targetPos - rb.position;
                // Dividing by the fixed timestep asks the body to close the gap in one physics
                // step. Example: a 0.1 gap with a 0.02 step gives a velocity of 5.
                rb.linearVelocity = delta / Time.fixedDeltaTime;
            }
            else
            {
                transform.position = targetPos;
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            if (dragging)
            {
                // dynamischen Körper nach Drag anhalten
                if (useRbMovement && rb != null)
                {
                    rb.linearVelocity = Vector2.zero;
                }

                // After a drop the enemy pauses for a fresh stop time instead of resuming its
                // earlier target.
                roamState = RoamState.Idle;
                stateTimer = Random.Range(minStopTime, maxStopTime);
            }

            // Cleared on any release, even for enemies that were not being dragged.
            dragging = false;
        }
    }

    void UpdateRoaming(float dt)
    {
        // Reads the body's position for dynamic bodies so roaming decisions use the physics
        // position rather than the transform.
        Vector2 current = useRbMovement && rb != null
            ? rb.position
            : (Vector2)transform.position;

        switch (roamState)
        {
            case RoamState.Entering:
                MoveTowards(current, enterTarget, dt);
                // The distance check uses the position from before this frame's step. Entering has
                // no timer, so it lasts until the enemy is within enterTolerance.
                if (Vector2.Distance(current, enterTarget) <= enterTolerance)
                {
                    roamState = RoamState.Idle;
                    stateTimer = Random.Range(minStopTime, maxStopTime);
                }
                break;

            case RoamState.Idle:
                if (useRbMovement && rb != null)
                {
                    rb.linearVelocity = Vector2.zero;
                }

                stateTimer -= dt;
                if (stateTimer <= 0f)
                {
                    // The target is within roamRadius of the current position, not of the spawn
                    // point, so enemies can drift over time.
                    Vector2 randomOffset = Random.insideUnitCircle * roamRadius;
                    roamTarget = current + randomOffset;

                    // The walk time is the straight-line travel time, clamped to [minMoveTime,
                    // maxMoveTime]; Mathf.Max avoids dividing by zero when moveSpeed is 0.
                    // Example: a target 3 units away at speed 2 gives 1.5 s.
                    float distMoveTime = Vector2.Distance(current, roamTarget) / Mathf.Max(0.0001f, moveSpeed);
                    stateTimer = Mathf.Clamp(distMoveTime, minMoveTime, maxMoveTime);

                    roamState = RoamState.Moving;
                }
                break;

            case RoamState.Moving:
                // A walk ends either when its time runs out or when the enemy gets within 0.01 of
                // the target, whichever comes first.
                if (stateTimer <= 0f)
                {
                    if (useRbMovement && rb != null)
                    {
                        rb.linearVelocity = Vector2.zero;
                    }

                    roamState = RoamState.Idle;
                    stateTimer = Random.Range(minStopTime, maxStopTime);
                }
                else
                {
                    MoveTowards(current, roamTarget, dt);
                    if (Vector2.Distance(current, roamTarget) <= 0.01f)
                    {
                        if (useRbMovement && rb != null)
                        {
                            rb.linearVelocity = Vector2.zero;
                        }

                        roamState = RoamState.Idle;
                        stateTimer = Random.Range(minStopTime, maxStopTime);
                    }
                    else
                    {
                        stateTimer -= dt;
                    }
                }
                break;
        }
    }

    void MoveTowards(Vector2 current, Vector2 target, float dt)
    {
        // Normalizing a zero vector yields zero, so an enemy already at its target gets no
        // velocity.
        Vector2 dir = (target - current).normalized;

        if (useRbMovement && rb != null)
        {
            // geschwindigkeitsbasierte Bewegung für dynamischen Body
            rb.linearVelocity = dir * moveSpeed;
        }
        else
        {
            // Vector2.MoveTowards never passes the target, so the transform path cannot overshoot.
            float step = moveSpeed * dt;
            Vector2 newPos = Vector2.MoveTowards(current, target, step);
            transform.position = new Vector3(newPos.x, newPos.y, transform.position.z);
        }
    }

    void FixedUpdate()
    {
        if (useRbMovement && rb != null)
        {
            UpdateAnimationByMovementForRb();
        }
    }

    void UpdateAnimationByMovement()
    {
        if (animator == null)
        {
            lastPosition = transform.position;
            return;
        }

        Vector3 currentPos = transform.position;
        float deltaX = currentPos.x - lastPosition.x;
        bool isMoving = Mathf.Abs(deltaX) > 0.001f;
        animator.SetBool("isWalking", isMoving);

        // Facing changes only while moving, so an idle enemy keeps its last direction; facing
        // right makes scale.x negative.
        if (Mathf.Abs(deltaX) > 0.001f)
        {
            bool faceRight = deltaX > 0f;
            animator.SetBool("faceRight", faceRight);

            Vector3 s = transform.localScale;
            s.x = baseScaleX * (faceRight ? -1f : 1f);
            transform.localScale = s;
        }

        lastPosition = currentPos;
    }

    void UpdateAnimationByMovementForRb()
    {
        if (animator == null || rb == null)
        {
            if (rb != null)
                lastPosition = rb.position;
            return;
        }

        Vector2 v = rb.linearVelocity;
        // Walking uses velocityThreshold, but the facing check below uses the smaller fixed 0.001,
        // so slow drift can turn the enemy without starting the walk animation.
        bool isMoving = v.magnitude > velocityThreshold;
        animator.SetBool("isWalking", isMoving);

        if (Mathf.Abs(v.x) > 0.001f)
        {
            bool faceRight = v.x > 0f;
            animator.SetBool("faceRight", faceRight);

            Vector3 s = transform.localScale;
            s.x = baseScaleX * (faceRight ? -1f : 1f);
            transform.localScale = s;
        }

        lastPosition = rb.position;
    }

    void OnDisable()
    {
        dragging = false;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        // In play mode this draws the radius after the type modifiers; in the editor it shows the
        // serialized value.
        Gizmos.DrawWireSphere(transform.position, roamRadius);
    }

    void OnDestroy()
    {
        // Dead enemies return early and do not unregister their space.
        if (isDead)
            return;

        GameManager gameManager = FindObjectOfType<GameManager>();
        if (gameManager != null)
        {
            gameManager.UnregisterEnemy(SpaceRequired);
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (isDead || dragging)
            return;

        EnemyScript other = collision.collider.GetComponent<EnemyScript>();
        if (other == null)
            return;

        if (other.isDead || other.dragging)
            return;

        // Both enemies in a pair receive this callback; only the one with the lower instance ID
        // acts, so each pair is pushed once, in opposite directions.
        if (GetInstanceID() >= other.GetInstanceID())
            return;

        Vector2 normal = (Vector2)transform.position - (Vector2)other.transform.position;
        // When the two centres coincide there is no separating direction, so a random unit
        // direction is used instead.
        if (normal.sqrMagnitude < 0.0001f)
        {
            normal = Random.insideUnitCircle.normalized;
        }
        else
        {
            normal.Normalize();
        }

        ApplyPush(normal, collisionPushDistance);
        other.ApplyPush(-normal, collisionPushDistance);
    }

    private void ApplyPush(Vector2 direction, float distance)
    {
        // Does nothing if this enemy is dead or being dragged, even when the other enemy of the
        // pair was pushed.
        if (isDead || dragging)
            return;

        if (useRbMovement && rb != null)
        {
            // The position is shifted directly rather than through velocity, so the push happens
            // instantly.
            rb.position += direction * distance;
        }
        else
        {
            transform.position += (Vector3)(direction * distance);
        }

        // A push drops any current walk target and starts a fresh idle pause.
        roamState = RoamState.Idle;
        stateTimer = Random.Range(minStopTime, maxStopTime);
    }
}
