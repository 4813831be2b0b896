/*
 * Destroy returns an enumerator, so implementers can destroy over several steps.
 */
using System.Collections;

public interface IDestructable
{
    IEnumerator Destroy();
}
