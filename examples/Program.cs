using System;
using ELLEDEX.Business.Model.Basic;

namespace ELLEDEX.Example
{
    /// <summary>
    /// Runs each job of the parts on input it makes and prints what it returns.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            int failed = 0;
            failed += Step("J4 model rules", () =>
            {
                var a = new Range(2, 5);
                var b = new Range(5, 5);
                return $"{a} vs {b}: {a.rangeRelation(b)}, intersection {a.IntersectRangeWithRange(b)}";
            });
            Console.WriteLine(failed == 0 ? "all jobs ran" : failed + " job(s) failed");
            return failed;
        }

        private static int Step(string name, Func<string> job)
        {
            Console.WriteLine("== " + name);
            try
            {
                Console.WriteLine(job());
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("FAILED: " + ex);
                return 1;
            }
        }
    }
}
