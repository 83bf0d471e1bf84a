/*
 * Extracts the literal characters of a simple pattern by dropping bracketed character classes and
 * the quantifiers +, * and ?.
 */
namespace ELLEDEX.LatexAssociation
{
    public class AdjoinHelper
    {
        public static string PickupAssociateWord(string pattern)
        {
            bool isBracketOn = false;
            string regWord = null;

            if (string.IsNullOrEmpty(pattern))
            {
                return null;
            }
            else {
                for (int i = 0; i < pattern.Length; i++)
                {
                    char singleChar = pattern[i];
                    // For example, "sin[a-z]+x?" yields "sinx". Because regWord starts as null,
                    // the result is null for empty input or when no character survives.
                    if (singleChar == '[')
                    {
                        isBracketOn = true;
                    }
                    else if (singleChar == ']')
                    {
                        isBracketOn = false;
                    }
                    else if (!isBracketOn && singleChar != '+' && singleChar != '*' && singleChar != '?')
                    {
                        regWord += singleChar.ToString();
                    }
                }
            }
            return regWord;
        }
    }
}
