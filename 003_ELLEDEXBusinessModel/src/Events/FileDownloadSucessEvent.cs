/*
 * Prism aggregator event carrying a MapModel payload; its explicit constructor is empty and adds
 * no setup.
 */
using ELLEDEX.Business.Model.Map;
using Microsoft.Practices.Prism.Events;


namespace ELLEDEX.Business.Model.Events
{
    /// <summary> 远端文件下载完成后，发布该事件 </summary>
    public class FileDownloadSucessEvent: CompositePresentationEvent<MapModel>
    {
        public FileDownloadSucessEvent()
        {
        }
    }
}
