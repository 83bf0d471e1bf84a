/*
 * Pairs one mind map with the nodes a search found in it; the constructor stores both references
 * as given, without copying the list.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using System.Collections.Generic;

namespace ELLEDEX.Business.Model.Basic
{
    /// <summary>
    /// 搜索结果对象
    /// </summary>
    public class SearchResult
    {
        /// <summary>
        /// 思维导图对象
        /// </summary>
        public MapModel mapModel;

        /// <summary>
        /// 主题对象
        /// </summary>
        public List<NodeModel> nodeModels;

        /// <summary>
        /// 构造方法
        /// </summary>
        public SearchResult(MapModel mapModel, List<NodeModel> nodeModels)
        {
            this.mapModel = mapModel;
            this.nodeModels = nodeModels;
        }
    }
}
