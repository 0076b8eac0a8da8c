/*
 * Takes the Interactable from its parent at Start, so DoAction can reach it from this child's
 * collider.
 */
using UnityEngine;

public class InteractHolder : MonoBehaviour
{
    public Interactable interactable;

    private void Start() {
        interactable = transform.parent.GetComponent<Interactable>();
    }
}
