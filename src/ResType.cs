/*
 * Two resource kinds, where Log takes default value 0 and Stone takes 1.
 */
using UnityEngine;

public enum ResType {
    Log,
    Stone
}
