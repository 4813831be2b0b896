/*
 * Lets any object be destroyed once its own destruction coroutine finishes. Both steps run on the
 * single manager instance cached in MAwake.
 */
using System.Collections;
using UnityEngine;
public class DestructionManager : Manager
{
    private static DestructionManager instance;
    protected override void MAwake()
    {
        instance = Manager.GetInstance<DestructionManager>();
    }
    public static void Destroy(IDestructable destructable, GameObject target)
    {
        instance.StartCoroutine(InternalDestroy(destructable, target));
    }
    private static IEnumerator InternalDestroy(IDestructable destructable, GameObject target)
    {
        // Waits for the destructable's coroutine to complete before removing the GameObject.
        yield return instance.StartCoroutine(destructable.Destroy());
        Object.Destroy(target);
    }
}
