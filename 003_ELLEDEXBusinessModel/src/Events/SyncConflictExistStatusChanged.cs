using Microsoft.Practices.Prism.Events;

namespace ELLEDEX.Business.Model.Events
{
    /// <summary> 存在冲突状态改变 </summary>
    public class SyncConflictExistStatusChanged : CompositePresentationEvent<bool>
    {
    }
}
