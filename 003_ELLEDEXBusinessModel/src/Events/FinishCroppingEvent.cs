/*
 * Prism aggregator event whose only payload is a single bool flag.
 */
using Microsoft.Practices.Prism.Events;

namespace ELLEDEX.Business.Model.Events
{
    public class FinishCroppingEvent : CompositePresentationEvent<bool>
    {
    }
}
