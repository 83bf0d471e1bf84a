/*
 * Describes cloud backup data: identifiers paired with image addresses, and restore requests that
 * group identifiers under one line id.
 */
using System.Collections.Generic;

namespace ELLEDEX.Business.Model.Adapter.Server
{
    public class CloudImageURI {

        public string identifier { get; set; }

        public string imageUrl { get; set; }
    
    }



    public class CloudDataRestoreInfo
    {
        public string lineId { get; set; }

        public List<string> identifiers { get; set; }
        public CloudDataRestoreInfo()
        {
            // Starts empty, so callers can add identifiers without creating the list first.
            identifiers = new List<string>();
        }
    }
}
