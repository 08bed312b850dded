/*
 * Sibling objects under one parent act as an ordered chain of switches that a car must light up in
 * sequence while it is painting. Each node finds its neighbouring siblings in Start. A node is
 * claimed on trigger enter only if it is the first node or its predecessor is already claimed.
 * Leaving the claimed final node turns on the target animator's effect for a set time. Leaving a
 * claimed node whose successor is still unclaimed plays the failure clip and clears the chain
 * backwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TickUpSwitchTrigger : MonoBehaviour {
    public Animator targetAnimator;
    public float timeForEffectToBeActive;
    public float failureWipeSpeed;
    public AudioClip tickupSwitchIncrement;
    public AudioClip tickupSwitchSuccess;
    public AudioClip tickupSwitchFailure;

    public Transform controllingCar { get; private set; }
    public Color32 colour { get; private set; }

    private TickUpSwitchTrigger previousNode;
    private TickUpSwitchTrigger nextNode;

    void Reset() {
        timeForEffectToBeActive = 5f;
        failureWipeSpeed = 0.05f;
    }

    void Start() {
        // A node named "Cube" deactivates its own GameObject at startup.
        if (name.Equals("Cube")) {
            gameObject.SetActive(false);
        }
        if (!targetAnimator)
            Debug.LogError("targetAnimator not set on TickUpSwitch: " + name);
        // The first node has no previous node and the last has no next node, and those nulls mark
        // the chain's ends later.
        int myIndex = transform.GetSiblingIndex();
        if (myIndex > 0) {
            Transform node = transform.parent.GetChild(myIndex - 1);
            if (node) previousNode = node.GetComponent<TickUpSwitchTrigger>();
        }
        if (myIndex < transform.parent.childCount - 1) {
            Transform node = transform.parent.GetChild(myIndex + 1);
            if (node) nextNode = node.GetComponent<TickUpSwitchTrigger>();
        }
        // Every node starts unclaimed, which also applies its resting tint.
        setControllingCar(null);
    }

    void OnTriggerEnter(Collider other) {
        RaceCar car = other.GetComponentInParent<RaceCar>();
        if (!car) return;
        if (car.painting.isCurrentlyPainting) {
            // This check enforces the order: if a car skips a switch, no later node will accept
            // it.
            if (previousNode == null || previousNode.controllingCar != null) {
                colour = car.state.uiColour;
                setControllingCar(other.transform);
                AudioSource audioSource = GetComponent<AudioSource>();
                // Pitch rises along the chain: node 0 plays at 0.25 and node 4 plays at 0.25 + 0.1
                // = 0.35.
                audioSource.pitch = 0.25f + 0.025f * transform.GetSiblingIndex();
                audioSource.clip = tickupSwitchIncrement;
                audioSource.Play();
            }
        }
    }

    private void OnTriggerExit(Collider other) {

        // Exiting the claimed final node means the whole chain was completed.
        if (controllingCar != null && nextNode == null) {
            targetAnimator.SetBool("tickUpSwitchActive", true);
            StartCoroutine(setDelayBeforeDeactivation());

            AudioSource audioSource = GetComponent<AudioSource>();
            audioSource.clip = tickupSwitchSuccess;
            audioSource.Play();
        }
        else if (controllingCar != null && nextNode != null && nextNode.controllingCar == null) {
            StartCoroutine(wipeChainBackwards());

            AudioSource audioSource = GetComponent<AudioSource>();
            audioSource.clip = tickupSwitchFailure;
            audioSource.Play();
        }
    }

    private IEnumerator setDelayBeforeDeactivation() {

        // The effect stays on for timeForEffectToBeActive seconds, then the chain is cleared
        // starting from this final node.
        yield return new WaitForSeconds(timeForEffectToBeActive);
        targetAnimator.SetBool("tickUpSwitchActive", false);
        StartCoroutine(wipeChainBackwards());
    }

    /// <summary>
    /// colour must be set before a node is claimed, because the tint copies it with alpha 0.6. An
    /// unclaimed node is white at alpha 0.05, except sibling 0, which stays at 0.6 to show where
    /// the chain starts.
    /// </summary>
    public void setControllingCar(Transform newControllingCar) {
        controllingCar = newControllingCar;
        if (controllingCar != null) {
            Color temp = colour;
            temp.a = 0.6f;
            transform.GetComponent<MeshRenderer>().material.color = temp;
        }
        else {
            float alpha = 0.05f;
            if (transform.GetSiblingIndex() <= 0) {
                alpha = 0.6f;
            }
            Color temp = new Color(1f, 1f, 1f, alpha);
            transform.GetComponent<MeshRenderer>().material.color = temp;
        }
    }

    /// <summary>
    /// The wipe clears this node, waits failureWipeSpeed, then repeats on the previous node. With
    /// 0.05 and ten nodes, it reaches the first node in about half a second.
    /// </summary>
    public IEnumerator wipeChainBackwards() {
        setControllingCar(null);
        yield return new WaitForSeconds(failureWipeSpeed);
        if (previousNode)
            StartCoroutine(previousNode.wipeChainBackwards());
    }
}
