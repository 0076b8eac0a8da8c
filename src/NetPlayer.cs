using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// NetworkBehaviour with empty lifecycle methods and no state.
/// </summary>
public class NetPlayer : NetworkBehaviour
{
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
