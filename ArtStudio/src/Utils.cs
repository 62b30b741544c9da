using System;

namespace ArtStudio
{
    class Utils
    {
        /// <summary>
        /// The second collection reclaims objects whose finalizers ran during the wait.
        /// </summary>
        public static void FullCollect()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// True only when segment p1-p2 passes strictly inside the circle; a segment that only
        /// touches it counts as outside.
        /// </summary>
        unsafe public static bool IntersectCircleLine(Vec2* center, float radius, Vec2* p1, Vec2* p2)
        {
            float a, b, c, d, s, t;
            float e = p1->x - center->x;
            d = p1->y - center->y;
            double x = p2->x - center->x - e;
            t = p2->y - center->y - d;

            // Relative to center, squared distance minus radius squared along the segment is c*u*u
            // + b*u + a, with u from 0 at p1 to 1 at p2.
            c = (float)(x * x + t * t);
            b = (float)(2.0*((double)t * d + x * e));
            a = (float)((double)d * d + (double)e * e - (double)radius * radius);
            s = -b;
            // The minimum lies before p1 (test a), within the segment (discriminant 4ca - b*b), or
            // past p2 (test a + b + c).
            if (s < 0.0) return a < 0.0;
            if (s < 2.0 * c)
            {
                double y = b;
                return (4.0 * (double) c * (double) a - y * y) < 0.0;
            }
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
