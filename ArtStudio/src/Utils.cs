/*
 * Static helpers for a full garbage collection, a test of whether a circle and a segment meet, and
 * copying native strings into managed ones.
 */
using System;

namespace ArtStudio
{
    class Utils
    {
        public static void FullCollect()
        {
            // The second collection reclaims objects whose finalizers ran during the wait.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Checks whether a + b t + c t² &lt; 0 for some t in [0,1], along p1 to p2. If the vertex
        /// lies before t=0, it tests p1; if it lies past t=1, it tests p2; otherwise it tests the
        /// discriminant. Example: center at the origin, r=1, from (-2,0) to (2,0) gives c=16,
        /// b=-16, a=3, and 192-256&lt;0, so the result is true. A segment that only touches the
        /// circle gives false.
        /// </summary>
        unsafe public static bool IntersectCircleLine(Vec2* center, float radius, Vec2* p1, Vec2* p2)
        {
            float fromX = p1->x - center->x;
            float fromY = p1->y - center->y;
            double alongX = p2->x - center->x - fromX;
            float alongY = p2->y - center->y - fromY;

            float c = (float)(alongX * alongX + alongY * alongY);
            float b = (float)(2.0*((double)alongY * fromY + alongX * fromX));
            float a = (float)((double)fromY * fromY + (double)fromX * fromX - (double)radius * radius);
            float s = -b;
            if (s < 0.0) return a < 0.0;
            if (s < 2.0 * c)
                return (4.0 * c * a - (double) b * b) < 0.0;
            return (b + (double) c + a) < 0.0;
        }

        unsafe public static string StdToStr(StdNative.WString* stdstr)
        {
            return new String(NativeStrings.char_buffer(stdstr));
        }

        unsafe public static string StdToStrA(StdNative.AString* stdstr)
        {
            return new String((sbyte*)NativeStrings.char_bufferA(stdstr));
        }
    }
}
