/*
 * Resolves and maintains links between mind-map nodes. It finds nodes that match a dotted path the
 * user typed, builds and shortens readable dotted paths, creates and deletes link records on a
 * source node, and checks whether text is a web or file address. GetNodePath builds paths from
 * root to node and writes an empty text as a single space. Both search methods split on '.' and
 * compare against that same convention, so path building and matching must change together.
 * ValidateAndRepairNodeLinkForMap looks up internal link targets by identifier first and by path
 * as a fallback, and saves changed nodes through NodeRepository.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using MM.Constant.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.Business.Model.Link
{
    public class LinkNodeManager
    {
        private static LinkNodeManager _instance;

        /// <summary>
        /// Used only as the foreground of the FormattedText objects built to measure text width;
        /// its colour has no effect on the measured size.
        /// </summary>
        private SolidColorBrush NormalBrush = new SolidColorBrush(Colors.Black);

        private LinkNodeManager()
        { }

        /// <summary>
        /// Creates the instance lazily on the first call and returns that same instance afterwards.
        /// </summary>
        public static LinkNodeManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new LinkNodeManager();
            }
            return _instance;
        }

        /// <summary>
        /// Returns link candidates for a dotted query such as "Plan.Tasks": the last segment may
        /// occur anywhere in a node's text, and each earlier segment must exactly equal the text of
        /// the matching ancestor, nearest parent first. Nodes come from every map under the root
        /// file, so candidates can lie in maps other than nodeModel's. nodeModel itself is left
        /// out, and nodeModel and its MapModel are read before the empty-text check, so both must
        /// be non-null even for empty input.
        /// </summary>
        public List<LinkAssociateModel> SearchNodeTextMatchedNodes(string text, NodeModel nodeModel)
        {
            List<LinkAssociateModel> matchedNodes = new List<LinkAssociateModel>();
            MapModel rootMap = nodeModel.MapModel.RootFileModel;
            if (string.IsNullOrEmpty(text))
            {
                return matchedNodes;
            }

            List<MapModel> allMapModels = rootMap.GetAllMapModel();
            List<NodeModel> totalNodeModels = new List<NodeModel>();

            foreach (var map in allMapModels)
            {
                var nodes = map.GetNodeModels().ToList();
                totalNodeModels.AddRange(nodes);
            }

            // With "Plan.Tasks", linkText becomes "Tasks" and nameList keeps ["Plan"]; with no
            // dot, nameList ends empty and every node containing the text is a candidate.
            List<string> nameList = text.Split('.').ToList();
            string linkText = nameList.LastOrDefault();
            nameList.RemoveAt(nameList.Count - 1);
            // Contains is an ordinal, case-sensitive substring test, so "ask" also finds a node
            // named "Tasks".
            var findNodes = totalNodeModels.FindAll(p => !string.IsNullOrEmpty(p.Text) && p.Text.Contains(linkText));
            if (nameList.Count > 0)
            {
                // Iterates over a copy because findNodes is changed inside the loop, and removing
                // from the list being enumerated would throw.
                foreach (var findNode in findNodes.ToList())
                {
                    var parentNameMatchedNode = findNode.Parent;
                    // A root node has no parent to compare with the remaining segments, so it is
                    // dropped.
                    if (null == parentNameMatchedNode)
                    {
                        findNodes.Remove(findNode);
                        continue;
                    }
                    // Segments are consumed right to left while walking upwards. Only as many
                    // ancestors as there are segments are compared, so "Plan.Tasks" still matches
                    // when Plan has further ancestors. Running out of ancestors before segments
                    // drops the node.
                    for (int i = nameList.Count - 1; i >= 0; i--)
                    {
                        var nameText = nameList[i];
                        if (null == parentNameMatchedNode)
                        {
                            findNodes.Remove(findNode);
                            break;
                        }
                        var parentText = parentNameMatchedNode.Text;
                        if (string.IsNullOrEmpty(parentText))
                        {
                            // Uses the same single-space placeholder that GetNodePath writes for
                            // empty texts, so a path copied from GetNodePath still matches.
                            parentText = " ";
                        }
                        if (!parentText.Equals(nameText))
                        {
                            findNodes.Remove(findNode);
                            break;
                        }
                        parentNameMatchedNode = parentNameMatchedNode.Parent;
                    }
                }
            }

            foreach(var matchedNode in findNodes)
            {
                if (matchedNode != nodeModel)
                {
                    // level receives the node's depth from GetNodePath, 0 for a root.
                    int level = 0;
                    LinkAssociateModel associateModel = new LinkAssociateModel();
                    associateModel.NodeModel = matchedNode;
                    string linkPath = GetNodePath(matchedNode, ref level, false);
                    string briefLinkPath = GetBriefLinkPath(linkPath);
                    associateModel.LinkPath = linkPath;
                    associateModel.BriefLinkPath = briefLinkPath;
                    associateModel.level = level;
                    matchedNodes.Add(associateModel);
                }
            }
            // Shallower nodes come first; among nodes of equal depth, the shorter displayed path
            // comes first.
            matchedNodes = matchedNodes.OrderBy(i => i.level).ThenBy(i => i.BriefLinkPath.Length).ToList();
            return matchedNodes;
        }

        /// <summary>
        /// Shortens a path only when it renders wider than 420 units in SimSun at size 12. It keeps
        /// as many leading characters as fit in 210 units and as many trailing characters as fit in
        /// 210 units, then joins the two with "...". Paths that fit are returned unchanged.
        /// </summary>
        public string GetBriefLinkPath(string linkPath)
        {
            string briefLinkPath = linkPath;
            Typeface typeface = new Typeface("SimSun");
            FormattedText cutText = new FormattedText(linkPath, System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight, typeface, 12, NormalBrush);
            if (cutText.Width > 420)
            {
                int position = FindPosition(linkPath, typeface);
                // The tail is found by running FindPosition on the reversed string, so
                // positionRight counts characters taken from the end; their width is measured in
                // reversed order.
                string reversetext = string.Concat(linkPath.ToCharArray().Reverse());
                int positionRight = FindPosition(reversetext, typeface);
                briefLinkPath = linkPath.Substring(0, position) + "..." + linkPath.Substring(linkPath.Length - positionRight, positionRight);
            }
            return briefLinkPath;
        }

        /// <summary>
        /// Binary search for the longest prefix that renders within 210 units, measuring
        /// inputString.Substring(0, center) at each step. Prefix lengths below left are known to
        /// fit and lengths above right are known not to. When the loop ends, left is one past the
        /// longest fitting tested length, and left - 1 is returned. For example, if prefixes of up
        /// to 30 characters fit and 31 does not, left ends at 31 and 30 is returned.
        /// </summary>
        private int FindPosition(string inputString, Typeface typeface)
        {
            int left = 0;
            int right = inputString.Length - 1;
            while (left <= right)
            {
                int center = (left + right) / 2;
                FormattedText formattedText = new FormattedText(inputString.Substring(0, center), System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight, typeface, 12, NormalBrush);
                if (formattedText.Width <= 210)
                {
                    left = center + 1;
                }
                else
                {
                    right = center - 1;
                }
            }
            if (left == 0)
            {
                return -1;
            }
            return left - 1;
        }

        public bool CheckTargetStringIsUri(string urlString)
        {
            bool isUri = Uri.TryCreate(urlString, UriKind.Absolute, out Uri uri) &&
                                  (uri.Scheme == Uri.UriSchemeFile ||
                                  uri.Scheme == Uri.UriSchemeFtp ||
                                  uri.Scheme == Uri.UriSchemeGopher ||
                                  uri.Scheme == Uri.UriSchemeHttp ||
                                  uri.Scheme == Uri.UriSchemeHttps ||
                                  uri.Scheme == Uri.UriSchemeMailto ||
                                  uri.Scheme == Uri.UriSchemeNews ||
                                  uri.Scheme == Uri.UriSchemeNntp ||
                                  uri.Scheme == Uri.UriSchemeNetTcp);
            if (!isUri)
            {
                urlString = urlString.Replace("\r", "").Replace("\n", "");
                isUri = CheckIsUrlFormat(urlString);
            }
            return isUri;
        }

        public static bool CheckIsUrlFormat(string strValue)
        {
            return CheckIsFormat(@"^((http\://)|(https\://)|(ftp\://)|(www\.))[a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&$%\$#\=~])*$", strValue);
        }

        /// <summary>
        /// Null, empty and whitespace-only values never match; otherwise the pattern is compiled on
        /// each call and tested with IsMatch.
        /// </summary>
        public static bool CheckIsFormat(string strRegex, string strValue)
        {
            if (strValue != null && strValue.Trim() != "")
            {
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(strRegex);
                if (regex.IsMatch(strValue))
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Builds an internal link: LinkUri stays empty, which is how
        /// ValidateAndRepairNodeLinkForMap tells internal links apart. The target's identifier and
        /// its full, unshortened path are both stored, so either one can be used later to find the
        /// target.
        /// </summary>
        public LinkModel GenerateNodeLinkForSourceNode(Range range, string linkText, NodeModel linkNode)
        {
            int level = 0;
            LinkModel nodeLink = new LinkModel
            {
                LinkRange = range,
                LinkText = linkText,
                LinkNodeId = linkNode.Identifier,
                LinkPath = GetNodePath(linkNode, ref level, false),
                LinkUri = string.Empty,
            };
            return nodeLink;
        }

        /// <summary>
        /// Builds an external link: the address goes into LinkUri, LinkPath is empty and no node
        /// identifier is set.
        /// </summary>
        public LinkModel GenerateNodeLinkForUrl(Range range, string linkText, string linkUrl)
        {
            LinkModel nodeLink = new LinkModel
            {
                LinkRange = range,
                LinkText = linkText,
                LinkUri = linkUrl,
                LinkPath = string.Empty
            };
            return nodeLink;
        }

        /// <summary>
        /// 校验思维导图中的所有内部链接是否还可用
        /// </summary>
        /// <param name="mapModel"></param>
        public void ValidateAndRepairNodeLinkForMap(MapModel mapModel)
        {
            if (null == mapModel)
            {
                return;
            }
            // Targets are looked up across every map of the root file, but only the links on
            // mapModel's own nodes are checked.
            List<MapModel> allMapModels = mapModel.RootFileModel.GetAllMapModel();
            List<NodeModel> totalNodeModels = new List<NodeModel>();

            foreach (var map in allMapModels)
            {
                totalNodeModels.AddRange(map.GetNodeModels());
            }

            var allNodes = mapModel.GetNodeModels().ToList();
            List<NodeModel> repairedNodes = new List<NodeModel>();
            foreach (var node in allNodes)
            {
                // Nodes without text are skipped entirely, so their links keep whatever LinkIsLost
                // value they had.
                if (string.IsNullOrEmpty(node.Text))
                {
                    continue;
                }
                if (node.LinkModels == null || node.LinkModels.Count <= 0)
                {
                    continue;
                }
                foreach (var link in node.LinkModels)
                {
                    // Stays false for external links, so every URL link on a checked node has
                    // LinkIsLost reset to false.
                    bool isFailed = false;
                    //判断是否是内部链接
                    if (string.IsNullOrEmpty(link.LinkUri))
                    {
                        var linkModelId = link.LinkNodeId;
                        NodeModel matchedNode = totalNodeModels.FirstOrDefault(p => p.Identifier.Equals(linkModelId));
                        // The target still exists by identifier, so only its path can have
                        // changed; the stored path is refreshed so it can serve as the fallback
                        // later.
                        if (matchedNode != null)
                        {
                            int level = 0;
                            string nodePath = GetNodePath(matchedNode, ref level, false);
                            if (!nodePath.Equals(link.LinkPath))
                            {
                                link.LinkPath = nodePath;
                                // A node is added once per repaired link, so it can appear more
                                // than once in repairedNodes.
                                repairedNodes.Add(node);
                            }
                        }
                        else
                        {
                            // The identifier is gone, so the stored path is resolved by exact
                            // full-path match and the first match's identifier is adopted.
                            matchedNode = GetNodeByNodePath(link.LinkPath, totalNodeModels).FirstOrDefault();
                            if (matchedNode != null)
                            {
                                link.LinkNodeId = matchedNode.Identifier;
                                repairedNodes.Add(node);
                            }
                            else
                            {
                                isFailed = true;
                            }
                        }
                    }
                    link.LinkIsLost = isFailed;
                }
            }
            // Only repairs are saved; a change to LinkIsLost alone does not trigger a save.
            if (repairedNodes.Count > 0)
            {
                NodeRepository nodeRepository = new NodeRepository(DatabaseType.MMPackageDB);
                nodeRepository.SaveToDatabase(repairedNodes);
            }
        }

        /// <summary>
        /// Joins the texts from the root down to nodeModel with '.', writes a single space for
        /// empty texts, and sets level to the number of ancestors. For Root &gt; Chapter &gt; Intro
        /// the result is "Root.Chapter.Intro" with level 2. With briefPath, each text longer than 8
        /// characters is cut to its first and last four, so "Introduction" becomes "Intr...tion".
        /// Returns an empty string and leaves level unchanged when the node or its MapModel is
        /// null.
        /// </summary>
        public string GetNodePath(NodeModel nodeModel, ref int level, bool briefPath = false)
        {
            if(null == nodeModel)
            {
                return string.Empty;
            }
            if(null == nodeModel.MapModel)
            {
                return string.Empty;
            }
            var text = nodeModel.Text;
            if(string.IsNullOrEmpty(text))
            {
                text = " ";
            }
            else if(briefPath && text.Length > 8)
            {
                string left = text.Substring(0, 4);
                string right = text.Substring(text.Length - 4, 4);
                text = string.Format("{0}...{1}", left, right);
            }

            List<string> textList = new List<string> { text };
            var parent = nodeModel.Parent;
            while(parent != null)
            {
                text = parent.Text;
                if (string.IsNullOrEmpty(text))
                {
                    text = " ";
                }
                else if (briefPath && text.Length > 8)
                {
                    string left = text.Substring(0, 4);
                    string right = text.Substring(text.Length - 4, 4);
                    text = string.Format("{0}...{1}", left, right);
                }
                // Inserting at the front while climbing keeps the list in root-to-node order.
                textList.Insert(0, text);
                parent = parent.Parent;
            }

            var nodePath = string.Join(".", textList.ToArray());
            level = textList.Count - 1;
            return nodePath;
        }

        /// <summary>
        /// Returns every node whose full path from its root equals nodePath. The last segment must
        /// equal the node's text exactly, the node must have exactly as many ancestors as there are
        /// remaining segments, and each ancestor, nearest first, must equal the segment before it.
        /// Unlike SearchNodeTextMatchedNodes, all comparisons are exact and the whole chain up to
        /// the root must match.
        /// </summary>
        private List<NodeModel> GetNodeByNodePath(string nodePath, List<NodeModel> allNodes)
        {
            List<NodeModel> nodes = new List<NodeModel>();
            if (string.IsNullOrEmpty(nodePath))
            {
                return nodes;
            }
            var names = nodePath.Split('.').ToList();
            if (names == null || names.Count <= 0)
            {
                return nodes;
            }
            var currentNodeName = names.LastOrDefault();
            List<NodeModel> matchedNodes = new List<NodeModel>();
            foreach (var node in allNodes)
            {
                var text = node.Text;
                if (string.IsNullOrEmpty(text))
                {
                    text = " ";
                }
                if (text.Equals(currentNodeName))
                {
                    matchedNodes.Add(node);
                }
            }
            if (matchedNodes.Count == 0)
            {
                return nodes;
            }
            names.RemoveAt(names.Count - 1);
            foreach (var node in matchedNodes)
            {
                List<string> tempNames = new List<string>();
                tempNames.AddRange(names);
                bool matched = true;
                var parentNode = node.Parent;
                List<NodeModel> parentModels = new List<NodeModel>();
                while (parentNode != null)
                {
                    parentModels.Add(parentNode);
                    parentNode = parentNode.Parent;
                }
                // A node at a different depth cannot have this full path, so its ancestors are not
                // compared.
                if (parentModels.Count == tempNames.Count)
                {
                    parentNode = node.Parent;
                    // tempNames is a per-node copy because segments are removed as they match.
                    while (tempNames.Count > 0)
                    {
                        var name = tempNames.LastOrDefault();
                        if (null == parentNode)
                        {
                            matched = false;
                            break;
                        }
                        var text = parentNode.Text;
                        if(string.IsNullOrEmpty(text))
                        {
                            text = " ";
                        }
                        if (name.Equals(text))
                        {
                            tempNames.RemoveAt(tempNames.Count - 1);
                            parentNode = parentNode.Parent;
                        }
                        else
                        {
                            matched = false;
                            break;
                        }
                    }
                    if (matched)
                    {
                        nodes.Add(node);
                    }
                }
            }
            return nodes;
        }

        /// <summary>
        /// Removes the first link on sourceNode whose range has the same Location and whose text is
        /// equal, then saves sourceNode; when nothing matches, nothing is saved. Only the range's
        /// Location is compared, not its length.
        /// </summary>
        public void DeleteNodeLinkForSourceNode(Range range, string linkText, NodeModel sourceNode)
        {
            if (sourceNode.LinkModels != null && sourceNode.LinkModels.Count > 0)
            {
                var linkModel = sourceNode.LinkModels.FirstOrDefault(p => p.LinkRange.Location == range.Location && p.LinkText.Equals(linkText));
                if (null != linkModel)
                {
                    sourceNode.LinkModels.Remove(linkModel);
                    NodeRepository nodeRepository = new NodeRepository(DatabaseType.MMPackageDB);
                    nodeRepository.SaveToDatabase(sourceNode);
                }
            }
        }
    }
}
