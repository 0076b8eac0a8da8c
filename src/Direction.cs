/*
 * Four directions in clockwise order, with default values Up 0 through Left 3.
 */
using UnityEngine;

public enum Direction {
    Up,
    Right,
    Down,
    Left
}
