/*
 * Hands out increasing integer IDs from one static counter.
 */
namespace ELLEDEX.Business.Model.Line
{
    class FlowChartLineID
    {
        private static int LineIDNow = 1;
        public static int uniqueID()
        {
            // Increments before returning, so the first call yields 2.
            LineIDNow = LineIDNow + 1;
            return LineIDNow;
        }
    }
}
