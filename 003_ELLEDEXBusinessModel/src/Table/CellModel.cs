/*
 * Holds table cell data in three shapes: CellModel for a cell being edited, with width and height
 * packed into one Size pair; MMCellExportModel as a flat record placed by table id and index; and
 * TableInfo with CellInfo as a compact table description. TableInfo compares itself with another
 * table field by field and cell by cell through CellInfo.IsEqualWith. It can also search its
 * cells' text for a keyword.
 */
using ELLEDEX.Business.Model.Formula;
using ELLEDEX.Business.Model.Link;
using ELLEDEX.Business.Model.Node;
using MM.Constant.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using ELLEDEX.Business.Model.Map;
using Newtonsoft.Json;

namespace ELLEDEX.Business.Model.Table
{
	public class CellModel
	{
		public string RowId { get; set; }

		public string ColumnId { get; set; }

		public string TextString { get; set; }

		public string FontName { get; set; }

		public int FontSize { get; set; }

		public string TextColor { get; set; }

		public string ContentColor { get; set; }

		public string BorderColor { get; set; }

		public int FontStyle { get; set; }

		public MMTextAlignment Alignment;

		/// <summary>
		/// Packs the cell size as Key = width and Value = height. Width and Height read this pair
		/// and rebuild it, because a KeyValuePair cannot be changed in place.
		/// </summary>
		public KeyValuePair<int, int> Size { get; set; }
		public int Width
        {
            get
            {
				return Size.Key;
            }
            // A positive width keeps the current height, so Size (100, 40) with Width = 120 gives
            // (120, 40). Zero or a negative width resets the whole pair to (0, 0), so the height
            // is lost as well.
            set
            {
				if(value > 0)
                {
					Size = new KeyValuePair<int, int>(value, Height);
				}
				else
                {
					Size = new KeyValuePair<int, int>(0, 0);
                }
				
            }
        }
		public int Height
        {
			get
            {
				return Size.Value;
            }
			// Mirrors Width: Height = 50 on (100, 40) gives (100, 50), while Height = 0 clears
			// both values to (0, 0).
			set
            {
				if (value > 0)
				{
					Size = new KeyValuePair<int, int>(Width, value);
				}
				else
				{
					Size = new KeyValuePair<int, int>(0, 0);
				}
				
			}

        }
		public ObservableCollection<FormulaModel> FormulaModels { get; set; }

		public ObservableCollection<LinkModel> LinkModels { get; set; }
	}
	/// <summary>
	/// A flat per-cell record placed by tableId and index. Alignment is an int rather than
	/// MMTextAlignment, and formulas and links are plain lists rather than observable collections.
	/// </summary>
	public class MMCellExportModel
    {
		public string tableId { get; set; }
		public int index { get; set; }
		public string cellString { get; set; }

		public string fontName { get; set; }

		public string fontColor { get; set; }

		public int fontSize { get; set; }

		public string contentColor { get; set; }

		public string borderColor { get; set; }

		public int fontStyle { get; set; }

		public int alignment { get; set; }

		public int width { get; set; }

		public int height { get; set; }

		public List<FormulaModel> formulaModels { get; set; }

		public List<LinkModel> linkModels { get; set; }
    }

	public class TableInfo
    {
		public int col { get; set; }
		public int row { get; set; }
		/// <summary>
		/// Row heights and column widths are each held as one string, and IsEqual compares them as
		/// whole strings.
		/// </summary>
		public string rowH { get; set; }
		public string colW { get; set; }
		public int loc { get; set; }

		public List<CellInfo> cells { get; set; }
		/// <summary>
		/// Returns false at the first difference in column count, row count, rowH or colW. It then
		/// walks this table's cells in order and asks each one to match the cell at the same index
		/// in tableInfo, which must hold as many cells; loc is not compared. If this side has no
		/// cells, the tables are equal once those four fields agree.
		/// </summary>
		public bool IsEqual(TableInfo tableInfo)
        {
			if(col != tableInfo.col)
            {
				return false;
            }
			if (row != tableInfo.row)
			{
				return false;
			}
			if(rowH != tableInfo.rowH)
            {
				return false;
            }
			if (colW != tableInfo.colW)
			{
				return false;
			}
			if(cells != null && cells.Any())
            {
				int cellCount = cells.Count;
				if (tableInfo.cells == null || tableInfo.cells.Count != cellCount)
				{
					return false;
				}
				for (int i = 0; i < cellCount; i++)
				{
					if (!cells[i].IsEqualWith(tableInfo.cells[i]))
					{
						return false;
					}
				}
            }
			return true;
        }
		/// <summary>
		/// Starts with an empty cell list, so cells is not null on a default-constructed table.
		/// </summary>
		public TableInfo() {
			cells = new List<CellInfo>();
		}

		/// <summary>
		/// A new table starts as 3 columns by 2 rows at loc 0, with no cell entries.
		/// </summary>
		public static TableInfo DefaultTableInfo() {
			return new TableInfo() {  loc = 0,col = 3, row = 2, cells = new List<CellInfo>() };
		}

		/// <summary>
		/// MemberwiseClone is shallow. The copy shares the same cells list and CellInfo objects, so
		/// editing a cell through one table shows in the other.
		/// </summary>
		public TableInfo Clone()
        {
			return MemberwiseClone() as TableInfo;
        }

		/// <summary>
		/// Returns the full text of the first cell whose txt contains keyword as an ordinal,
		/// case-sensitive substring. For example, keyword "sum" over cells "Total" and "checksum"
		/// gives "checksum". Returns null for an empty keyword, an empty cell list or no match.
		/// </summary>
		public string ContainKeyword(string keyword)
		{
			if(string.IsNullOrEmpty(keyword))
            {
				return null;
            }
			if(cells == null ||cells.Count == 0)
            {
				return null;
            }

			foreach (var cell in cells)
            {
				if (string.IsNullOrEmpty(cell.txt))
				{
					continue;
				}
				if (cell.txt.Contains(keyword))
				{
					return cell.txt;
				}
			}
			return null;
		}
	}

	public class RowInfo
    {
		public List<CellInfo> cellInfos { get; set; }
    }

	public class ColumnInfo
	{

	}
	public class CellInfo
    {
		public int loc { get; set; }
		public string txt { get; set; }

		public string font { get; set; }

		public string tColor { get; set; }

		public string bColor { get; set; }

		public string cColor { get; set; }

		public string formula { get; set; }	

		public int h_ali { get; set; }

		public int v_ali { get; set; }
		
		public string link { get; set; }
		
		public string size { get; set; }
		
		public string ca { get; set; }

		/// <summary>
		/// Two cells are equal only if every field matches. String fields use value equality, so
		/// two null strings match but null and an empty string do not. A null argument is never
		/// equal.
		/// </summary>
		public bool IsEqualWith(CellInfo cellInfo)
        {
			if(cellInfo == null)
            {
				return false;
            }
			if(cellInfo.loc != this.loc)
            {
				return false;
            }
			if (cellInfo.txt != this.txt)
			{
				return false;
			}
			if (cellInfo.font != this.font)
			{
				return false;
			}
			if (cellInfo.tColor != this.tColor)
			{
				return false;
			}
			if (cellInfo.bColor != this.bColor)
			{
				return false;
			}
			if (cellInfo.cColor != this.cColor)
			{
				return false;
			}
			if (cellInfo.formula != this.formula)
			{
				return false;
			}
			if (cellInfo.h_ali != this.h_ali)
			{
				return false;
			}
			if (cellInfo.v_ali != this.v_ali)
			{
				return false;
			}
			if (cellInfo.link != this.link)
			{
				return false;
			}
			if (cellInfo.size != this.size)
			{
				return false;
			}
			if (cellInfo.ca != this.ca)
			{
				return false;
			}
			return true;
		}
	}
}
