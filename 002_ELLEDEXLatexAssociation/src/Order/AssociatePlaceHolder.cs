/*
 * Holds a left string, a right string and a Range. ToString prints all three in one line.
 */
using ELLEDEX.Business.Model.Basic;
using System;

namespace ELLEDEX.LatexAssociation.Order
{
    class AssociatePlaceHolder
    {
        public string Left;
        public string Right;
        public Range HolderRange;
        public AssociatePlaceHolder(string left, string right, Range holderRange)
        {
            this.Left = left;
            this.Right = right;
            this.HolderRange = holderRange;
        }

        public override string ToString()
        {
            return string.Format("Left:{0},Right:{1},{2}", this.Left, this.Right, this.HolderRange);
        }
    }
}
