/*
 * Base for non-player characters. It provides player-proximity events, NavMesh path following, a
 * sight check with a recognition delay, patrol point choice and interaction. CCStart caches the
 * player, registers the NPC in a static list and then calls NStart. CCUpdate first raises range
 * enter/exit events, then advances any tracked path, then runs NUpdate and decays the recognition
 * timer if NUpdate did not look. GoToLocation computes a path and switches to Tracking, and the
 * static list lets RecalculateAllNPCPaths redo this for every registered NPC.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;

public abstract class NPC : ControllableCharacter, IInteractable
{
    [Header("Properties")] 
    public string npcName;

    [Header("Interaction")] public bool canInteract = true;

    /// <summary>
    /// Smoothed steering velocity that the tracking step eases toward the desired direction.
    /// </summary>
    [Header("Movement")] protected Vector3 sMovementVector;
    private Vector3 currentDestination;

    [Header("Path Finding")] public float pathCornerSwitchDistance = 3f;
    public float stoppingDistance = 10f;

    private Vector3[] currentPath;
    /// <summary>
    /// Index in currentPath of the corner currently being steered toward.
    /// </summary>
    private int currentPositionPointer;

    private enum PathFindingStates
    {
        Idling,
        Tracking,
        SlowingDown
    }

    private PathFindingStates pathFindingState;

    public bool postProcessPath;

    [Header("Patrolling")] public Transform[] patrolPoints;
    public float patrolRadius = 60f;

    [Header("Vision")] public float fov = 60f;
    public float viewRange = 30f;
    public float recognitionDelay = 1f;
    private float recognitionTimer = 0f;
    /// <summary>
    /// Set by IsCharacterVisible and cleared before NUpdate, so CCUpdate knows whether the timer
    /// was already updated this frame.
    /// </summary>
    private bool characterVisibleWasCalled = false;
    public LayerMask viewMask;

    protected PlayerController player;
    protected bool playerInRange = false;

    [Header("Interaction")] public float interactionRange = 10f;

    public virtual string Prompt => "Talk";
    public virtual bool CanInteract => canInteract;

    protected bool IsTracking => pathFindingState == PathFindingStates.Tracking;

    protected virtual void NStart()
    {
    }

    protected override void CCStart()
    {
        // An empty array, not null, so later Length checks work before any path is computed.
        currentPath = Array.Empty<Vector3>();
        // The result may be null; CCUpdate guards with if (player), though other methods here use
        // player directly.
        player = FindObjectOfType<PlayerController>();
        activeNPCs.Add(this);
        NStart();
    }

    protected virtual void NUpdate()
    {
    }

    protected override void CCUpdate()
    {
        if (player)
        {
            // Enter uses strict < and exit uses strict >, so at exactly interactionRange nothing
            // changes; each event fires once per crossing.
            if (!playerInRange)
            {
                if (Vector3.Distance(transform.position, player.transform.position) < interactionRange)
                {
                    playerInRange = true;
                    OnPlayerEnterRange();
                }
            }
            else if (Vector3.Distance(transform.position, player.transform.position) > interactionRange)
            {
                playerInRange = false;
                OnPlayerExitRange();
            }
        }

        switch (pathFindingState)
        {
            case PathFindingStates.Idling:
                break;
            case PathFindingStates.Tracking:
                if (currentPath != null)
                {
                    // After the last corner the NPC goes idle. A path with only its start corner
                    // idles at once, because the pointer starts at 1.
                    if (currentPositionPointer >= currentPath.Length)
                    {
                        pathFindingState = PathFindingStates.Idling;
                        break;
                    }

                    // Desired velocity is movementSpeed × uniformSpeed along the direction to the
                    // corner; for example, 5 × 0.5 gives 2.5 units per second. Because the
                    // multiplier is applied here, Move is called with useUniformSpeed false.
                    Vector3 movementDirection =
                        (currentPath[currentPositionPointer] - transform.position).normalized * movementSpeed *
                        uniformSpeed;
                    // Eased at a rate of 5 per second, so turns at corners are rounded rather than
                    // sharp.
                    sMovementVector = Vector3.Lerp(sMovementVector, movementDirection, Time.deltaTime * 5f);
                    Move(sMovementVector, true, false);
                    float switchDistance = pathCornerSwitchDistance;
                    // The final corner uses stoppingDistance (default 10) instead of
                    // pathCornerSwitchDistance (default 3), so the NPC stops that far short of the
                    // destination; the distance is measured in 3D.
                    if (currentPositionPointer == currentPath.Length - 1) switchDistance = stoppingDistance;
                    if (Vector3.Distance(currentPath[currentPositionPointer], transform.position) <=
                        switchDistance)
                    {
                        currentPositionPointer++;
                    }
                }

                break;
        }

        // Reset before NUpdate; if the subclass never calls IsCharacterVisible, recognition drains
        // at one unit per second.
        characterVisibleWasCalled = false;
        NUpdate();
        if (!characterVisibleWasCalled)
        {
            recognitionTimer = Mathf.Max(0f, recognitionTimer - Time.deltaTime);
        }
    }

    protected bool IsCharacterInViewRange(Character character)
    {
        return Vector3.Distance(transform.position, character.transform.position) <= viewRange;
    }

    protected float GetDistanceToCharacter(Character character)
    {
        return Vector3.Distance(transform.position, character.transform.position);
    }

    protected bool IsPlayerReachable(Character character)
    {
        // Aims from the head at a point 1 unit above the character's position.
        Vector3 directionToPlayer = (character.transform.position + Vector3.up * 1f - head.position).normalized;
        // Returns true only when the first hit within viewRange on viewMask is the character's own
        // GameObject.
        if (Physics.Raycast(new Ray(head.position, directionToPlayer), out RaycastHit hit, viewRange, viewMask))
        {
            if (hit.transform.gameObject.Equals(character.gameObject))
                return true;
            return false;
        }

        return false;
    }

    protected bool IsCharacterVisible(Character character)
    {
        characterVisibleWasCalled = true;
        Vector3 directionToPlayer = (character.transform.position + Vector3.up * 1f - head.position).normalized;
        // The cone is half the field of view on each side; fov 60 accepts directions within 30° of
        // forward.
        if (Vector3.Angle(transform.forward, directionToPlayer) <= fov * .5f)
        {
            if (Physics.Raycast(new Ray(head.position, directionToPlayer), out RaycastHit hit, viewRange, viewMask))
            {
                if (hit.transform.gameObject.Equals(character.gameObject))
                {
                    // Sight time accumulates across frames, so with recognitionDelay 1 the target
                    // must be seen for about a second. The timer is then clamped at the delay so
                    // it drains from there once sight is lost.
                    recognitionTimer += Time.deltaTime;
                    if (recognitionTimer >= recognitionDelay)
                    {
                        recognitionTimer = recognitionDelay;
                        return true;
                    }

                    return false;
                }
                else
                {
                    // Every false path decays the timer here, and the flag set above keeps
                    // CCUpdate from decaying it a second time.
                    recognitionTimer = Mathf.Max(0f, recognitionTimer - Time.deltaTime);
                    return false;
                }
            }
            else
            {
                recognitionTimer = Mathf.Max(0f, recognitionTimer - Time.deltaTime);
                return false;
            }
        }
        else
        {
            recognitionTimer = Mathf.Max(0f, recognitionTimer - Time.deltaTime);
        }

        return false;
    }
    
    /// <summary>
    /// Picks a random patrol point within patrolRadius of the player, or any patrol point when none
    /// are that close.
    /// </summary>
    protected Transform GetPatrolPointInRange()
    {
        var scannedPoints = new System.Collections.Generic.List<Transform>();
        foreach (Transform p in patrolPoints)
        {
            if (Vector3.Distance(player.transform.position, p.position) <= patrolRadius)
                scannedPoints.Add(p);
        }

        if (scannedPoints.Count > 0)
            return scannedPoints[UnityEngine.Random.Range(0, scannedPoints.Count)];
        return patrolPoints[UnityEngine.Random.Range(0, patrolPoints.Length)];
    }

    void IInteractable.Interact()
    {
        NInteract();
    }

    protected virtual void NInteract()
    {
    }

    protected virtual void OnPlayerEnterRange()
    {
    }

    protected virtual void OnPlayerExitRange()
    {
    }

    public virtual void OnCancelDialoge()
    {
    }

    public virtual void Advance()
    {
    }

    public virtual void NextScene()
    {
    }

    protected void RotateTowardsPlayer(bool invert = false)
    {
        Rotate((player.transform.position-transform.position).normalized * (invert?-1:1));
    }

    public void GoToLocation(Vector3 destination)
    {
        currentDestination = destination;
        // Equivalent to !isOnLink || Idling. While on a link and still tracking, only the
        // destination is stored and the path is kept.
        if (!isOnLink || (isOnLink && pathFindingState == PathFindingStates.Idling))
        {
            NavMeshPath navMeshPath = new NavMeshPath();
            if (NavMesh.CalculatePath(transform.position, destination, NavMesh.AllAreas, navMeshPath))
            {
                // Starts at 1 because corner 0 of a NavMesh path is the start position. If
                // CalculatePath fails, the previous path and state are left as they were.
                currentPositionPointer = 1;
                pathFindingState = PathFindingStates.Tracking;
                currentPath = navMeshPath.corners;
            }

            if (postProcessPath)
            {
                if (currentPath.Length >= 3)
                {
                    // Reference direction is the first segment only; it is not updated inside the
                    // loop.
                    Vector3 compare = (currentPath[1] - currentPath[0]);
                    compare.Scale(new Vector3(1, 0, 1));
                    compare.Normalize();
                    for (int p = 1; p < currentPath.Length - 1; p++)
                    {
                        Vector3 next = currentPath[p + 1] - currentPath[p];
                        next.Scale(new Vector3(1, 0, 1));
                        next.Normalize();
                        // Offset scales with the horizontal angle between the first segment and
                        // the segment leaving corner p: 0° gives no shift, 45° gives half of
                        // ct.radius, and 90° or more gives the full radius.
                        float offset = Mathf.Lerp(0f, ct.radius, Mathf.Clamp01(Vector3.Angle(compare, next) / 90f));
                        // The midpoint of the vectors to the neighbouring corners points into the
                        // bend, and subtracting it pushes the corner outward. On a straight run
                        // the two vectors cancel, normalising gives zero, and the corner stays
                        // put.
                        Vector3 normal = Vector3.Lerp(currentPath[p - 1] - currentPath[p],
                            currentPath[p + 1] - currentPath[p], .5f);
                        normal.Scale(new Vector3(1, 0, 1));
                        normal.Normalize();
                        currentPath[p] -= normal * offset;
                    }
                }
            }
        }
    }

    public void GoToClosestLocation(Transform[] destinations)
    {
        // An empty array leaves the current path and state unchanged.
        if (destinations.Length == 0) return;
        Transform targetDestination = null;
        float closestDistanceValue = float.PositiveInfinity;
        foreach(Transform destination in destinations)
        {
            float currentDistance = Vector3.Distance(transform.position, destination.position);
            if (currentDistance < closestDistanceValue)
            {
                closestDistanceValue = currentDistance;
                targetDestination = destination;
            }
        }

        GoToLocation(targetDestination.position);
    }

    public void RecalculatePath()
    {
        // Re-runs GoToLocation on the stored destination only while a path is being tracked.
        if(IsTracking)
            GoToLocation(currentDestination);
    }

    public static void RecalculateAllNPCPaths()
    {
        // Reaches every NPC registered in CCStart and not yet removed in OnDestroy.
        foreach (var npc in activeNPCs)
        {
            npc.RecalculatePath();
        }
    }

    public void StopTracking()
    {
        pathFindingState = PathFindingStates.Idling;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        if (currentPath != null)
        {
            // Draws each path corner as a wire sphere in the editor.
            foreach (Vector3 v in currentPath)
            {
                Gizmos.DrawWireSphere(v, .5f);
            }
        }
    }

    /// <summary>
    /// Shared by all NPCs.
    /// </summary>
    private static System.Collections.Generic.List<NPC> activeNPCs = new System.Collections.Generic.List<NPC>();

    private void OnDestroy()
    {
        activeNPCs.Remove(this);
    }
}
