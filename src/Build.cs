/*
 * Tracks logs and stones delivered to a ruined building and swaps the destroyed model for the
 * repaired one once both counts reach their targets. The counts are SyncVars, so values set on the
 * server are copied to clients. When the server completes the building, it repairs locally and
 * then sends a ClientRpc so each client runs the same swap and removes the sign. Sign is handed
 * this component in Start.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Build : NetworkBehaviour
{
    public GameObject DestroyedBuilding;
    public GameObject RepairedBuilding;

    public Sign Sign;
    [SyncVar] public int logsNeed = 2;
    [SyncVar] public int logsAdded;
    [SyncVar] public int stonesNeed;
    [SyncVar] public int stonesAdded;

    private void Start() {
        Sign.Init(this);
    }

    /// <summary>
    /// True only while that type's count is below its target; with stonesNeed left at 0, stones are
    /// never needed, and any other type gives false.
    /// </summary>
    public bool NeedRes(ResType resType) {
        switch (resType) {
            case ResType.Log: return logsAdded < logsNeed;
            case ResType.Stone: return stonesAdded < stonesNeed;
        }

        return false;
    }

    public void AddResource(ResType resType) {
        switch (resType) {
            case ResType.Log:
                logsAdded = logsAdded + 1;
                break;
            case ResType.Stone:
                stonesAdded = stonesAdded + 1;
                break;
        }

        // Equality means repair fires on the add that makes both counts match exactly; e.g.
        // logsNeed 2, stonesNeed 0: the second log gives 2==2 and 0==0.
        if (IsBuildingDone()) {
            RepairBuilding();
            RpcRepairBuilding(playerControllerId);
        } 
    }

    public void RepairBuilding() {
        DestroyedBuilding.SetActive(false);
        RepairedBuilding.SetActive(true);
        
        // Unity's null check skips the sign once it has already been destroyed.
        if(Sign) Destroy(Sign.gameObject);
        
    } 
    
    /// <summary>
    /// Called on the server, runs on clients to mirror the swap the server just made.
    /// </summary>
    [ClientRpc]
    private void RpcRepairBuilding(short senderId) {
        RepairBuilding();
    }
    
    private bool IsBuildingDone() {
        return logsAdded == logsNeed && stonesAdded == stonesNeed;
    }
}
