/*
 * Prism aggregator event whose subscribers receive a single Associate payload when it is
 * published.
 */
using Microsoft.Practices.Prism.Events;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Map;

namespace ELLEDEX.Business.Model.Events
{
    public class AssociateEvent : CompositePresentationEvent<Associate>
    {

    }
}
