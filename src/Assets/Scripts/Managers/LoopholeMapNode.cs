/*
 * One selectable area on the loophole map, with up to four diagonal links to other nodes. In
 * Start, a locked node switches itself off, which makes its neighbours' TryGet calls refuse it.
 * The unexplored-area effect is removed when the game mode is above 0 or the area is complete.
 * Gizmos show each link as a green line.
 */
using UnityEngine;

public class LoopholeMapNode : MonoBehaviour
{
    [ScenePicker(false)]
    public string targetMap;
    public bool mustBeUnlocked = true;
    public ParticleSystem missingExplorationVFX;
    [Header("Connections")]
    public LoopholeMapNode topRight;
    public LoopholeMapNode bottomRight;
    public LoopholeMapNode bottomLeft;
    public LoopholeMapNode topLeft;
    public bool TryGetTopRight(out LoopholeMapNode node)
    {
        // The out value is the linked node even when false is returned.
        node = topRight;
        // Unity's object test treats an unassigned or destroyed node as false.
        if (!topRight)
        {
            return false;
        }
        // Checks activeSelf, the node's own flag, so nodes switched off in Start cannot be
        // reached.
        return topRight.gameObject.activeSelf;
    }
    public bool TryGetBottomRight(out LoopholeMapNode node)
    {
        node = bottomRight;
        if (!bottomRight)
        {
            return false;
        }
        return bottomRight.gameObject.activeSelf;
    }
    public bool TryGetBottomLeft(out LoopholeMapNode node)
    {
        node = bottomLeft;
        if (!bottomLeft)
        {
            return false;
        }
        return bottomLeft.gameObject.activeSelf;
    }
    public bool TryGetTopLeft(out LoopholeMapNode node)
    {
        node = topLeft;
        if (!topLeft)
        {
            return false;
        }
        return topLeft.gameObject.activeSelf;
    }
    private void Start()
    {
        // Unlock state is read only once, in Start.
        if (mustBeUnlocked && !ProgressionManager.unlockedAreas.Contains(targetMap))
        {
            base.gameObject.SetActive(value: false);
        }
        // Any game mode above 0 hides the effect regardless of completion.
        if (ProgressionManager.gameMode > 0 || ProgressionManager.IsAreaComplete(targetMap))
        {
            missingExplorationVFX.Stop();
            missingExplorationVFX.gameObject.SetActive(value: false);
        }
    }
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        // Only assigned links are drawn.
        if (topRight)
        {
            Gizmos.DrawLine(base.transform.position, topRight.transform.position);
        }
        if (bottomRight)
        {
            Gizmos.DrawLine(base.transform.position, bottomRight.transform.position);
        }
        if (bottomLeft)
        {
            Gizmos.DrawLine(base.transform.position, bottomLeft.transform.position);
        }
        if (topLeft)
        {
            Gizmos.DrawLine(base.transform.position, topLeft.transform.position);
        }
    }
}
