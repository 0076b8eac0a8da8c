/*
 * Shows how many logs and stones a Build still needs. It polls the added counts every frame and
 * rewrites the text only when a count changes. Init must run first, because Update does nothing
 * until then.
 */
using TMPro;
using UnityEngine;

public class Sign : MonoBehaviour
{
    public TMP_Text Logs;
    public TMP_Text Stones;

    private Build build;
    private int lastLogs;
    private int lastStones;
    private bool inited;  

    public void Init(Build build) {
        this.build = build;
        lastLogs = build.logsAdded;
        lastStones = build.stonesAdded;
        // For example, logsNeed 4 and logsAdded 1 show 3.
        UpdateValue(ResType.Log, build.logsNeed - lastLogs);
        UpdateValue(ResType.Stone, build.stonesNeed - lastStones);
        inited = true;
    }

    private void Update() {
        if (inited) {
            if (build.logsAdded != lastLogs) {
                lastLogs = build.logsAdded;
                UpdateValue(ResType.Log, build.logsNeed - lastLogs);
            }
            if (build.stonesAdded != lastStones) {
                lastStones = build.stonesAdded;
                UpdateValue(ResType.Stone, build.stonesNeed - lastStones);
            }

        }
    }

    public void UpdateValue(ResType resType, int count) {
        // Resource types other than Log and Stone leave the text unchanged.
        switch (resType) {
            case ResType.Log:
                Logs.text = count.ToString();
                break;
            case ResType.Stone:
                Stones.text = count.ToString();
                break;
        }
    }
}
