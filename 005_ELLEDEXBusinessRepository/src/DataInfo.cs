/*
 * Holds one batch of pending data changes: map and node models to write or delete, plus space IDs
 * whose maps and map IDs whose nodes should be deleted, tagged with a DataInfoType. UpdateData
 * merges another batch into this one, and CheckHasDataContent tells whether the batch holds any
 * models.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using System.Collections.Generic;
using System.Linq;

namespace ELLEDEX.Business.Repository
{
    public class DataInfo
    {
        public List<MapModel> MapModels;
        public List<NodeModel> NodeModels;
        public List<string> DeleteNodeByMapIDs;
        public List<string> DeleteMapBySpaceIDs;
        public DataInfoType DataType;

        public DataInfo()
        {
            MapModels = new List<MapModel>();
            NodeModels = new List<NodeModel>();
            DeleteNodeByMapIDs = new List<string>();
            DeleteMapBySpaceIDs = new List<string>();
        }

        /// <summary>
        /// Appends each non-null list from dataInfo and then drops duplicates with Distinct, which
        /// uses the element type's default equality; each merge replaces the list with a new one,
        /// so references to the old list are left behind. DataType is not merged and keeps this
        /// batch's value.
        /// </summary>
        public void UpdateData(DataInfo dataInfo)
        {
            if (dataInfo.MapModels != null)
            {
                this.MapModels.AddRange(dataInfo.MapModels);
                this.MapModels = this.MapModels.Distinct().ToList();
            }
            if (dataInfo.NodeModels != null)
            {
                this.NodeModels.AddRange(dataInfo.NodeModels);
                this.NodeModels = this.NodeModels.Distinct().ToList();
            }
            if (dataInfo.DeleteMapBySpaceIDs != null)
            {
                this.DeleteMapBySpaceIDs.AddRange(dataInfo.DeleteMapBySpaceIDs);
                this.DeleteMapBySpaceIDs = this.DeleteMapBySpaceIDs.Distinct().ToList();
            }
            if (dataInfo.DeleteNodeByMapIDs != null)
            {
                this.DeleteNodeByMapIDs.AddRange(dataInfo.DeleteNodeByMapIDs);
                this.DeleteNodeByMapIDs = this.DeleteNodeByMapIDs.Distinct().ToList();
            }
        }

        /// <summary>
        /// Only the two model lists are checked, so a batch holding nothing but deletion IDs
        /// returns false.
        /// </summary>
        public bool CheckHasDataContent()
        {
            if (this.MapModels.Any() || this.NodeModels.Any())
            {
                return true;
            } return false;
        }
    }
}
