/*
 * Draws a yellow debug line between the world positions of two blocks, but only while vsdebug is
 * true.
 */
using UnityEngine;

namespace Timber_and_Stone
{
    static class VSDebug
    {
        public static bool vsdebug = false;

        public static void Line(Vector3i from, Vector3i to)
        {
            if (vsdebug)
                Debug.DrawLine(Coordinate.FromBlock(from).world, Coordinate.FromBlock(to).world, Color.yellow);
        }
    }
}
