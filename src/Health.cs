/*
 * Keeps a networked hit-point count that only the server changes. Clients forward damage through a
 * command, the clamped value reaches everyone through the SyncVar, and reaching zero broadcasts a
 * death call that only the owning client acts on.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Health : NetworkBehaviour
{
    [SerializeField] public HealthHolder healthHolder;
    public int healthMax = 5;
    
    [SyncVar]
    public int healthCurrent = 5;

    private void Start() {
        healthHolder.Init(this);
    }

    public void DealDamage(int damage) {
        Debug.Log("DealDamage");
        
        if (isServer) {
            ChangeHealth(damage);    
        } else {
            CmdChangeHealth(damage);
        }
    }
    private void ChangeHealth(int damage) {
        // With healthMax 5 and healthCurrent 2, damage 3 gives 0 and triggers death, while
        // negative damage heals but caps at healthMax.
        healthCurrent = Mathf.Clamp(healthCurrent - damage, 0, healthMax);
        if (healthCurrent == 0) {
            Debug.Log("Hp ZERO");
            RpcDeath();
        }
    }

    [Command]
    private void CmdChangeHealth(int damage) {
        ChangeHealth(damage);
    }
    
    [ClientRpc]
    private void RpcDeath() {
        Debug.Log($"RpcDeath hasAuth {hasAuthority}");
        if (hasAuthority) {
            GetComponent<SimpleCharacterController>().SetDeath();
        }
    }
}
