/*
 * Reads the horizontal and vertical input axes each frame and returns early when both are near
 * zero; nothing else uses them.
 */
using UnityEngine;

public class Movement : MonoBehaviour
{
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update() {
        var horizontal = Input.GetAxis("Horizontal");
        var vertical = Input.GetAxis("Vertical");
        if (Mathf.Approximately(horizontal, 0f) && Mathf.Approximately(vertical, 0f)) {
            return;
        }
    }
}
