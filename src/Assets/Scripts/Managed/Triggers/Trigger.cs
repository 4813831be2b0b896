/*
 * Base class for volumes the player activates. Each subclass implements OnTrigger and returns
 * whether the activation counted.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(Rigidbody))]
[ExecuteInEditMode]
public abstract class Trigger : MonoBehaviour
{
    public bool isRetriggerable;
    private bool triggered;
    private BoxCollider boxCollider;
    public abstract bool OnTrigger();
    protected void Awake()
    {
        boxCollider = GetComponent<BoxCollider>();
    }
    private void OnTriggerEnter(Collider other)
    {
        // Only objects tagged Player reach OnTrigger. A one-shot trigger is spent only when
        // OnTrigger returns true; a retriggerable one never sets triggered.
        if ((!triggered || isRetriggerable) && other.CompareTag("Player") && OnTrigger() && !isRetriggerable)
        {
            triggered = true;
        }
    }
    protected void OnDrawGizmos()
    {
        Gizmos.color = new Color(0.5f, 1f, 0f, 0.5f);
        Gizmos.matrix = base.transform.localToWorldMatrix;
        Gizmos.DrawCube(boxCollider.center, boxCollider.size);
    }
}
