/*
 * Static debug helper with a DrawCircle method taking position, radius, colour and duration.
 */
using UnityEngine;

public static class DebugUtils {

    public static void DrawCircle(Vector2 pos, float radius, Color color, float duration = 10){
    }
}
