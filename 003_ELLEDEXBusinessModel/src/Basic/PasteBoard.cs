/*
 * Keeps copied maps, nodes and brackets on one shared clipboard for pasting. DefaultPasteBoard
 * creates the single instance on first call, with paste type None. Each Add method stores its
 * models and sets the paste type to Unit. ClearNodeModel empties only the nodes and sets the type
 * back to None.
 */
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using MM.Constant.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELLEDEX.Business.Model.Basic
{
    public class PasteBoard
    {
        public List<MapModel> pasteMapModels;
        public List<NodeModel> pasteNodeModels;
        public Dictionary<string, BracketModel> pasteBacketModels;

        private static PasteBoard _pasteBoard;
        public CurrentVaildPasteType VaildPasteType;
        private PasteBoard()
        {
            pasteMapModels = new List<MapModel>();
            pasteNodeModels = new List<NodeModel>();
            pasteBacketModels = new Dictionary<string, BracketModel>();
        }
        public static PasteBoard DefaultPasteBoard()
        {
            if (_pasteBoard == null)
            {
                _pasteBoard = new PasteBoard();
                _pasteBoard.VaildPasteType = CurrentVaildPasteType.None;
            }
            return _pasteBoard;
        }

        public void AddNodeModels(List<NodeModel> models)
        {
            // Nodes build up across calls, and any node whose Identifier is already stored is
            // skipped. Duplicates inside models itself are all added, because the check only looks
            // at nodes stored before this call.
            List<NodeModel> notRepeationModels = models.FindAll(p => !pasteNodeModels.Select(s => s.Identifier).Contains(p.Identifier));
            this.pasteNodeModels.AddRange(notRepeationModels);
            this.VaildPasteType = CurrentVaildPasteType.Unit;
        }
        public void AddMapModels(List<MapModel> models)
        {
            // Unlike nodes, maps and brackets replace whatever was stored before instead of adding
            // to it.
            this.pasteMapModels = new List<MapModel>();
            pasteMapModels.AddRange(models);
            this.VaildPasteType = CurrentVaildPasteType.Unit;
        }

        public void AddBracketModel(Dictionary<string, BracketModel> models)
        {
            this.pasteBacketModels = new Dictionary<string, BracketModel>();
            pasteBacketModels.AddRange(models);
            this.VaildPasteType = CurrentVaildPasteType.Unit;
        }

        /// <summary>
        /// Stored maps and brackets stay in place even though the paste type becomes None.
        /// </summary>
        public void ClearNodeModel()
        {
            this.pasteNodeModels.Clear();
            this.VaildPasteType = CurrentVaildPasteType.None;
        }
    }
}
