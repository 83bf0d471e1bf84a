/*
 * Collects formula strings in one shared instance, created on first use, and joins them with
 * newlines in the public formulaStr field.
 */
using System;

namespace ELLEDEX.Business.Model.Formula
{
    public class FormulaExtractor
    {
        private static FormulaExtractor instance;

        public string formulaStr; 

        private FormulaExtractor()
        {
            formulaStr = "";
        }

        /// <summary>
        /// Returns the shared FormulaExtractor instance, creating it on first use.
        /// </summary>
        /// <returns>FormulaExtractor instance</returns>
        public static FormulaExtractor GetInstance()
        {
            if (instance == null)
            {
                instance = new FormulaExtractor();
            }
            return instance;
        }

        /// <summary>
        /// Null or empty input is ignored. A newline goes only between formulas, so adding "a" and
        /// then "b" gives "a\nb", with no leading or trailing break.
        /// </summary>
        public void AddFormula(string formula)
        {
            if (String.IsNullOrEmpty(formula))
            {
                return;
            }
            if (!String.IsNullOrEmpty(formulaStr))
            {
                formulaStr += "\n";
            }
            
            formulaStr += formula;
        }
    }
}
