/*
 * Turns a done/total ratio into a whole percentage, and gives 0 when total is zero.
 */
using System;

namespace PtxUtils
{
    public static class MathUtils
    {
        public static int CalcPercent(float done, float total)
        {
            if (total != 0)
                return RoundToWholePercentage(done / total);
            return 0;
        }

        public static int RoundToWholePercentage(float percentage)
        {
            // Below half rounds up and from half truncates, so 0.001 gives 1 and 0.999 gives 99.
            if (percentage < 0.5)
                return (int)Math.Ceiling(percentage * 100);
            else
                return (int)(percentage * 100);
        }
    }
}
