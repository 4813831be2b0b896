using UnityEngine;

// The camera's loophole effect, switched on with enabled
public class LoopholeVFX : MonoBehaviour
{
    [Range(0, 1)]
    public float intensity;
}
