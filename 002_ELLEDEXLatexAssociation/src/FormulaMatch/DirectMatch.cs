/*
 * Finds library phrases that end at the end of the typed text and turns each one into an Associate
 * suggestion. Build calls GetValue to test every suffix of the text against AssociateLibrary's
 * direct-match items, then GetDistinctLatex to keep one match per formula. It then creates
 * AssociateEx entries, removes matching older entries from the caller's list, and attaches movefor
 * hints through SetupMoveFor. It returns the list ordered by
 * AssociateEx.DirectMatchOrderByDescending. The constructor loads the movefor list once, and every
 * Build call on the instance uses it.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.LatexAssociation.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.LatexAssociation.FormulaMatch;

namespace ELLEDEX.LatexAssociation.FormulaMatch
{
	class DirectMatch
	{
		public DirectMatch()
		{          
			if(moveforHelper == null){
				moveforHelper = new MoveforInfoPlistHelper();
			}
			moveforItems = moveforHelper.GetMoveforItems ();
		}
		public List<Associate> Build(string orignalText, List<Associate> associates)
		{
			List<KeywordLatex> keywordLatexs = GetValue(orignalText);
			List<Associate> rtnList = new List<Associate>();
			List<KeywordLatex> distinctLatexs = GetDistinctLatex(keywordLatexs, null);

			if (distinctLatexs.Count > 0)
			{
				foreach (var item in distinctLatexs)
				{
					string tempLatex = item.Latex;
					// Formulas with empty groups get a placeholder in each group: replaceChar for
					// "{ }" and "[ ]", and replaceChar1 for "{  }". These entries are added as
					// they are, without removing older matches.
					if (tempLatex.Contains("{ }") || tempLatex.Contains("[ ]") || tempLatex.Contains("{  }"))
					{
						string newRG = "{" + replaceChar + "}";
						string newSG = "[" + replaceChar + "]";
						string newXG = "{" + replaceChar1 + "}";

						tempLatex = tempLatex.Replace("{ }", newRG).Replace("[ ]", newSG).Replace("{  }", newXG);

						Associate associateItem = new AssociateEx(item, associates.Count + 1, tempLatex);
						rtnList.Add(associateItem);
						continue;
					}

					List<Associate> foundItems = new List<Associate>();
					// Older associates with the same range and the same formula are removed from
					// the caller's list, so the new entry replaces them. The index passed on is
					// counted after that removal.
					if (associates.Count != 0)
					{
						associates.ForEach(m =>
						{
							if (Range.GetRangeRelation(m.TextRange, item.KeyWordRange) == RangeRelation.EqualWith && m.latex == item.Latex)
							{
								foundItems.Add(m);
							}
						});
					}
					if (foundItems.Count != 0)
					{
						associates.RemoveAll(m => foundItems.Contains(m));
					}

					Associate associate = null;
					if (tempLatex.Contains("\\") || tempLatex.Contains("{"))
					{
						associate = new AssociateEx(item, associates.Count + 1, tempLatex);
					}
					else
					{
                        // A formula with neither a backslash nor a brace also carries the latex as
                        // textData.
                        associate = new AssociateEx(item, associates.Count + 1, tempLatex);
                        associate.textData = tempLatex;
					}
					rtnList.Add(associate);
				}
			}

			if (rtnList.Any ()) {
				foreach (var item in rtnList) {
					SetupMoveFor (item);
				}
			}

			rtnList = AssociateEx.DirectMatchOrderByDescending(rtnList);
			return rtnList;
		}

		public void SetupMoveFor(Associate associate)
		{
			// Turns replaceChar back into a space so the key matches keywords written with empty
			// groups; replaceChar1 is not mapped back. The first keyword equal to the key supplies
			// movefor.
			string key = associate.latex.Replace (DirectMatch.replaceChar.ToString (), " ");
			if (moveforItems != null && moveforItems.Any ()) {
				foreach (var moveforInfo in moveforItems) {
					if (moveforInfo.keyword.Equals (key)) {
						associate.movefor = moveforInfo.movefor;
						break;
					}
				}
			}
		}
			
		protected List<KeywordLatex> GetValue(string value)
		{
			var directMatchsItems = AssociateLibrary.ShareInstance().DirectMatchItems;
			List<KeywordLatex> rtnList = new List<KeywordLatex>();
			// Runs from the last character back to the start, so every suffix is tried, shortest
			// first. For "ab" that is "b" at Range(1,1), then "ab" at Range(0,2).
			for (int i = value.Length - 1; i >= 0; i--)
			{
				string itemValue = value.Substring(i, value.Length - i);
				int valueIndex = -1;

				foreach (var directMatchsItem in directMatchsItems)
				{
					// Contains returns an index into Values, or -1 for no match. The weight is 20
					// times the length of that value, e.g. 60 for a value of length 3.
					valueIndex = directMatchsItem.Contains(itemValue);
					if (valueIndex > -1)
					{
						int itemValueTotalLength = 20 * directMatchsItem.Values[valueIndex].Length;

						rtnList.Add(new KeywordLatex(directMatchsItem, itemValue, new Range(i, value.Length - i),itemValueTotalLength));
					}
				}
			}
			return rtnList;
		}
		protected List<KeywordLatex> GetDistinctLatex(List<KeywordLatex> latexs, List<KeywordLatex> distinctLatexs)
		{
			KeywordLatex[] sources = latexs.ToArray();

			if (distinctLatexs == null)
			{
				distinctLatexs = new List<KeywordLatex>();
			}
			foreach (var newItem in sources)
			{
				var currItem = distinctLatexs.Find(existItem => existItem.Latex == newItem.Latex);
				if (currItem == null)
				{
					distinctLatexs.Add(newItem);
				}
				else
				{
					// When a formula is already kept, the new match replaces it only if its range
					// relation to the kept one is Contain. The scan then restarts over the whole
					// input with the updated list and returns.
					if (Range.GetRangeRelation(newItem.KeyWordRange, currItem.KeyWordRange) == RangeRelation.Contain)
					{
						distinctLatexs.Remove(currItem);
						distinctLatexs.Add(newItem);
						GetDistinctLatex(latexs, distinctLatexs);
						return distinctLatexs;
					}
				}
			}
			return distinctLatexs;
		}

		/// <summary>
		/// Placeholder characters written into empty groups; SetupMoveFor maps replaceChar back to
		/// a space.
		/// </summary>
		protected static int replaceInt = 0x2B1A;
		protected static char replaceChar = (char)replaceInt;
		static int replaceInt1 = 0x25FD;
		static char replaceChar1 = (char)replaceInt1;

		private MoveforInfoPlistHelper moveforHelper;

		private List<MoveforItem> moveforItems;
	}
}
