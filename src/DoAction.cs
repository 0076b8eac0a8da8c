/*
 * Lets a player pick up or drop an object with one action. If something is held, it is dropped a
 * set distance along the given direction; otherwise the first collider within actionRadius that
 * carries an InteractHolder supplies the object to pick up. The server calls the Interactable
 * directly, while a client sends a Command with the object's network id, which the server resolves
 * back to the Interactable. heldObj changes at once on the calling side, before any Command
 * reaches the server.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DoAction : NetworkBehaviour
{
    /// <summary>
    /// Held object as this instance sees it; set or cleared immediately, even when the real pick-up
    /// or drop goes through a Command.
    /// </summary>
    private Interactable heldObj;

    [SerializeField] public float actionRadius = 3f;
    [SerializeField] public float dropDistance = 2f;
    public Transform itemContainer;
    
    private void Start() {
        
    }
    private void Update() {
       
    }
    
    public void Action(Vector2 direction) {
        if (heldObj) {

            // Direction is not normalized, so its length scales the offset; e.g. position (1,1),
            // direction (1,0), dropDistance 2 gives (3,1).
            var dropPos = (Vector2)transform.position + direction * dropDistance;
            if (isServer) {
                heldObj.Drop(dropPos);    
            } else {
                CmdDrop(heldObj.netId, dropPos, playerControllerId);
            }
            heldObj = null;
            return;
        }
        // Takes the first array entry with an InteractHolder and stops; colliders without one are
        // skipped.
        var contacts = Physics2D.OverlapCircleAll(transform.position, actionRadius);
        foreach (var contact in contacts) {
            if (contact.TryGetComponent(out InteractHolder interactHolder)) {
                Debug.Log("====== Action Picking up ======");
                heldObj = interactHolder.interactable;
                if (isServer) {
                    heldObj.PickUp(this);    
                } else {
                    CmdPickUp(heldObj.netId, playerControllerId);
                }
                break;
            }
        }
        
    }

    [Command]
    private void CmdPickUp(NetworkInstanceId netid, short senderId) {
        // Runs on the server, which finds the object among its own spawned objects by network id.
        var interactable = NetworkServer.FindLocalObject(netid).GetComponent<Interactable>();
        interactable.PickUp(this);
    }
    
    [Command]
    private void CmdDrop(NetworkInstanceId netid, Vector2 dropPos, short senderId) {
        var interactable = NetworkServer.FindLocalObject(netid).GetComponent<Interactable>();
        interactable.Drop(dropPos);
    }

    /// <summary>
    /// Only forwards when something is held.
    /// </summary>
    public void SwitchSide(Direction direction) {
        if (heldObj) {
            heldObj.SwitchSide(direction);
        }
    }
}
