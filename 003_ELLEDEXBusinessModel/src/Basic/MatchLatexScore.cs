/*
 * Records scores for matched LaTeX categories. MatchLatexScore pairs one MatchLatexType with an
 * integer score. MatchItemScore keeps these pairs in insertion order, sums them in GetScore, and
 * reports whether a type is present or is the only entry. Merging and copying go through Clone, so
 * two MatchItemScore objects never share entry objects. ToString and Dump print each entry using
 * the short labels from MatchLatexTypeToString.
 */
using System;
using System.Collections.Generic;

namespace ELLEDEX.Business.Model.Basic
{
    public class MatchLatexScore
    {
        public MatchLatexType LatexType;
        public int Score;

        /// <summary>
        /// Gives each type a short label for ToString, and any value without a case, including an
        /// unknown integer cast to the enum, gives "None". Labels are not always the enum names;
        /// for example, Permutation gives "Perm".
        /// </summary>
        public static string MatchLatexTypeToString(MatchLatexType latexType)
        {
            string strType = null;
            switch (latexType)
            {
                case MatchLatexType.Greek:
                    strType = "Greek";
                    break;
                case MatchLatexType.Trigon:
                    strType = "Trigon";
                    break;
                case MatchLatexType.SuperScript:
                    strType = "Supper";
                    break;
                case MatchLatexType.SubScript:
                    strType = "Sub";
                    break;
                case MatchLatexType.Permutation:
                    strType = "Perm";
                    break;
                case MatchLatexType.Degree:
                    strType = "Degree";
                    break;
                case MatchLatexType.Log:
                    strType = "Log";
                    break;
                case MatchLatexType.BoxType:
                    strType = "Box";   
                    break;
                case MatchLatexType.Limitation:
                    strType = "Lim";
                    break;
                case MatchLatexType.Vector:
                    strType = "Vector";
                    break;
                case MatchLatexType.NormalProcess:
                    strType = "Process";
                    break;
                case MatchLatexType.NormalLetters:
                    strType = "Letters";
                    break;
                default:
                    strType = "None";
                    break;
            }
            return strType;
        }

        public MatchLatexScore(MatchLatexType latexType, int score) 
        {
            this.LatexType = latexType;
            this.Score = score;
        }

        /// <summary>
        /// Returns a new entry with the same type and score. It is virtual, so
        /// AddMatchLatex(MatchItemScore) stores whatever an overriding subclass returns.
        /// </summary>
        public virtual MatchLatexScore Clone() 
        {
            return new MatchLatexScore(LatexType, Score);
        }

        public override string ToString()
        {
            return String.Format("[{0},{1}]", MatchLatexTypeToString(LatexType), Score);
        }
    }

    public class MatchItemScore
    {
        /// <summary>
        /// Entries are kept in insertion order. The same type may appear more than once, and each
        /// entry adds to the total.
        /// </summary>
        private List<MatchLatexScore> matchLatex = new List<MatchLatexScore>();

        private readonly string mStrIdentifier = System.Guid.NewGuid().ToString();

        public MatchItemScore()
        {
        }

        /// <summary>
        /// Always returns true, and appends the entry even when its type is already present.
        /// </summary>
        public bool AddMatchLatex(MatchLatexType latexType, int score)
        {
            MatchLatexScore item = new MatchLatexScore(latexType, score);
            matchLatex.Add(item);
            return true;
        }

        /// <summary>
        /// Appends a clone of every entry in otherScore, so later changes to those entries don't
        /// reach this list. A null otherScore throws when its list is read.
        /// </summary>
        public bool AddMatchLatex(MatchItemScore otherScore) {
            foreach (MatchLatexScore itemScore in otherScore.matchLatex) {
                MatchLatexScore newItem = itemScore.Clone();
                matchLatex.Add(newItem);
            }
            return true;
        }

        /// <summary>
        /// An empty list gives 0. For example, entries Greek 2 and Log 3 give 5.
        /// </summary>
        public int GetScore()
        {
            int totalScore = 0;
            foreach (MatchLatexScore itemScore in matchLatex)
            {
                totalScore += itemScore.Score;
            }
            return totalScore;
        }

        /// <summary>
        /// Rebuilds each entry through AddMatchLatex(type, score), which gives a new list of new
        /// entry objects.
        /// </summary>
        public virtual MatchItemScore Clone() 
        {
            MatchItemScore newScore = new MatchItemScore();
            foreach (MatchLatexScore itemScore in matchLatex)
            {
                newScore.AddMatchLatex(itemScore.LatexType, itemScore.Score);
            }
            return newScore;
        }

        public void Dump(string strTitle)
        {
            if (!String.IsNullOrEmpty(strTitle)) {
                Console.WriteLine(strTitle);
            }

            // Prints one tab-indented line per entry with its zero-based index, for example
            // "\t0-[Greek,2]".
            int nIndex = 0;
            foreach (MatchLatexScore itemScore in matchLatex)
            {
                Console.WriteLine(String.Format("\t{0}-{1}", nIndex, itemScore));
                nIndex++;
            }
        }

        /// <summary>
        /// Compares integer values, so callers pass (int)MatchLatexType. Returns true if any entry
        /// has that type.
        /// </summary>
        public bool HasMatchLatex(int nType)
        {
            foreach (MatchLatexScore itemScore in matchLatex)
            {
                if ((int)itemScore.LatexType == nType) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when exactly one entry exists and it has the given type. Two entries of the
        /// same type give false.
        /// </summary>
        public bool IsOnlyMatchLatex(int nType)
        {
            if (matchLatex.Count != 1) {
                return false;
            }

            if ((int)matchLatex[0].LatexType == nType) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// With Greek 2 and Log 3 this gives "[0-[Greek,2], 1-[Log,3],Score:5]". With no entries it
        /// gives "[-,Score:0]".
        /// </summary>
        public override string ToString()
        {
            string outputStr = "";
            int nIndex = 0;
            foreach (MatchLatexScore itemScore in matchLatex)
            {
                if (outputStr.Length > 0) { 
                    outputStr += ", ";
                }
                outputStr += String.Format("{0}-{1}", nIndex, itemScore);
                nIndex++;
            }

            if (outputStr.Length == 0) {
                outputStr = "-";
            }

            return String.Format("[{0},Score:{1}]", outputStr, GetScore());
        }
    }

}
