/*
 * Each frame, keeps the camera centred on an assigned player transform in x and y, leaving the
 * camera's own depth unchanged.
 */
using UnityEngine;

public class CameraManager : MonoBehaviour
{

    public Transform player;

    void Start()
    {

    }

    void Update()
    {
        if (player)
        {
            this.transform.position = new Vector3(player.position.x, player.position.y, this.transform.position.z);
        }
    }



    public void Init(Transform player)
    {
        this.player = player;
    }
}
