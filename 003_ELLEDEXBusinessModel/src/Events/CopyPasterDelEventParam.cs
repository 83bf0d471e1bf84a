/*
 * Prism aggregator event carrying an EditMenuType value to its subscribers.
 */
using Microsoft.Practices.Prism.Events;
using MM.Constant.Enums;

namespace ELLEDEX.Business.Model.Events
{
    public class CopyPasterDelEventParam : CompositePresentationEvent<EditMenuType>
    {
    }
}
