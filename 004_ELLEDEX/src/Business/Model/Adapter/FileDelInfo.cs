/*
 * Holds a list of TopFileDeleteRecord entries in one data property.
 */
using ELLEDEX.Business.Model.Basic;
using System.Collections.Generic;

namespace ELLEDEX.Business.Model.Adapter
{
    public class FileDelInfo
    {
        public List<TopFileDeleteRecord> data { get; set; }
    }
}
