/*
 * Callback signatures for reporting a NodeModel's image export succeeding or failing.
 */
using ELLEDEX.Business.Model.Node;
 
namespace ELLEDEX.Infrastructure
{
    public delegate void ImageExportSucceedCallback(NodeModel nodeModel);

    public delegate void ImageExportFailedCallback(NodeModel nodeModel);
}
