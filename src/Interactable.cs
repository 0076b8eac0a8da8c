/*
 * Lets a resource item be picked up into a holder's container and dropped, mirroring each change
 * on every peer. The acting side applies the change at once. A server then broadcasts it with a
 * ClientRpc, while a client sends a Command that the server applies and rebroadcasts. Dropping
 * near a Build that still needs this resource type hands the item over and destroys it instead.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Interactable : NetworkBehaviour {
    public ResType ResType;
    public GameObject objHorizontal;
    public GameObject objVertical;

    public float dropRadius;

    public void Drop(Vector2 dropPos) {
        // The overlap is centred on the item's current position, not on dropPos.
        var contacts = Physics2D.OverlapCircleAll(transform.position, dropRadius);
        foreach (var contact in contacts) {
            if (contact.TryGetComponent(out Build build) && build.NeedRes(ResType)) {
                build.AddResource(ResType);
                // Returning here means only the first Build that accepts the resource receives it.
                NetworkServer.Destroy(gameObject);
                return;
            }
        }
        
        SetDrop(dropPos);
        if (isServer) {
            RpcDrop(dropPos, playerControllerId);
        } else {
            CmdDrop(dropPos, playerControllerId);
        }
    }

    public void PickUp(DoAction doAction) {
        SetPickUp(doAction.itemContainer);
        if(isServer) {
            RpcPickUp(doAction.netId, playerControllerId);
        } else {
            CmdPickUp(doAction.netId, playerControllerId);
        }
        
    }

    public void SetPickUp(Transform itemContainer) {
        Debug.Log("SetPickUp");
        // Both colliders stay off while the item is carried and are restored in SetDrop.
        objHorizontal.GetComponent<Collider2D>().enabled = false;
        objVertical.GetComponent<Collider2D>().enabled = false;
        transform.SetParent(itemContainer);
        transform.position = itemContainer.position;

    }

    public void SetDrop(Vector2 dropPos) {
        transform.SetParent(null);
        transform.position = dropPos;
        objHorizontal.GetComponent<Collider2D>().enabled = true;
        objVertical.GetComponent<Collider2D>().enabled = true;
    }
    
    [Command]
    private void CmdPickUp(NetworkInstanceId netid, short senderId) {
        Debug.Log("CmdPickUp");
        // netid names the picking-up object; the server resolves it through NetworkServer, while
        // clients use ClientScene in RpcPickUp.
        var doAction = NetworkServer.FindLocalObject(netid).GetComponent<DoAction>();
        SetPickUp(doAction.itemContainer);
        RpcPickUp(netid, senderId);
    }
    
    [ClientRpc]
    private void RpcPickUp(NetworkInstanceId netid, short senderId) {
        Debug.Log("RpcPickUp");

        var doAction = ClientScene.FindLocalObject(netid).GetComponent<DoAction>();
        SetPickUp(doAction.itemContainer);
    }
    
    [Command]
    private void CmdDrop(Vector2 dropPos, short senderId) {
        SetDrop(dropPos);
        RpcDrop(dropPos, senderId);
    }
    
    [ClientRpc]
    private void RpcDrop(Vector2 dropPos, short senderId) {
        SetDrop(dropPos); 
    }

    public void SwitchSide(Direction dir) {
        // Left and Right show objHorizontal; every other direction shows objVertical.
        if (dir == Direction.Right || dir == Direction.Left) {
            objHorizontal.SetActive(true);
            objVertical.SetActive(false);
        } else {
            objHorizontal.SetActive(false);
            objVertical.SetActive(true);
        }
    }
}
