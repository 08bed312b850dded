/*
 * Forwards trigger enter and stay contacts to its owning PaintGate, which sets parentPaintGate on
 * creation, and exposes the collider, beam and animator the gate drives.
 */
using UnityEngine;

public class PaintGateTrigger : BaseQualitySelector
{
    public Animator animator;
    public Collider triggerCollider;
    public MeshRenderer beam;
    [System.NonSerialized] public PaintGate parentPaintGate;

    void Awake()
    {
    }

    public override void Start()
    {
        base.Start();
    }

    private void OnTriggerEnter(Collider other) {
        parentPaintGate.handleCollision(other);
    }

    private void OnTriggerStay(Collider other) {
        parentPaintGate.handleCollision(other);
    }

}
