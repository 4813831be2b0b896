/*
 * Fires registered callbacks when target enters or leaves a sphere of radius range around this
 * object, once per crossing.
 */
using System.Collections.Generic;
using UnityEngine;

public class RangeDetector : MonoBehaviour {

    public float range = 10.0f;
    public Transform target;
    /// <summary>
    /// Starts false, so a target that is already inside fires the enter callbacks on the first
    /// Update.
    /// </summary>
    private bool inRange;

    public delegate void RangeEvent();
    private List<RangeEvent> onEnterRanges = new List<RangeEvent>();
    private List<RangeEvent> onLeaveRanges = new List<RangeEvent>();

    /// <summary>
    /// There is no removal; registering the same callback twice calls it twice, in registration
    /// order.
    /// </summary>
    public void RegisterOnEnterRange(RangeEvent rangeEvent) {
        onEnterRanges.Add(rangeEvent);
    }

    public void RegisterOnLeaveRange(RangeEvent rangeEvent) {
        onLeaveRanges.Add(rangeEvent);
    }

    private void Update() {
        if (inRange) {
            if (Vector3.Distance(transform.position, target.position) > range) {
                inRange = false;
                foreach (RangeEvent rangeEvent in onLeaveRanges) {
                    rangeEvent();
                }
            }
        }
        else {
            // Both comparisons are strict, so a distance exactly equal to range changes nothing.
            if (Vector3.Distance(transform.position, target.position) < range) {
                inRange = true;
                foreach (RangeEvent rangeEvent in onEnterRanges) {
                    rangeEvent();
                }
            }
        }
    }

    private void OnDrawGizmosSelected() {
        Gizmos.DrawWireSphere(transform.position, range);
    }
}
