/*
 * Shows a Health's current value as a row of sprites, giving the first count sprites the OK
 * material and the rest the minus material. After Init, Update polls healthCurrent each frame and
 * redraws only when it changes.
 */
using UnityEngine;

public class HealthHolder : MonoBehaviour
{
    public SpriteRenderer[] sprites;
    public Material material_Ok;
    public Material material_Minus;

    private bool inited;
    private Health health;
    private int lastHealth;

    public void Init(Health health) {
        this.health = health;
        lastHealth = health.healthCurrent;
        SetCount(lastHealth);
        inited = true;
    }
    /// <summary>
    /// The inited guard keeps Update from reading health before Init sets it.
    /// </summary>
    private void Update() {
        if (inited && lastHealth != health.healthCurrent) {
            lastHealth = health.healthCurrent;
            SetCount(lastHealth);
        }
    }

    /// <summary>
    /// E.g. 5 sprites and count 3: indices 0–2 OK, 3–4 minus; zero or negative marks all minus.
    /// </summary>
    public void SetCount(int count) {
        
        for (int i = 0; i < sprites.Length; i++) {
            if(i >= count) {
                sprites[i].material = material_Minus;
            } else {
                sprites[i].material = material_Ok;
            }

        }
    }
}
