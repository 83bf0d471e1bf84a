/*
 * Prism aggregator event delivering one List of NodeModel items per publish.
 */
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;
using ELLEDEX.Business.Model.Node;

namespace ELLEDEX.Business.Model.Events
{
    public class NodeImageURIUpdated : CompositePresentationEvent<List<NodeModel>>
    {
    }
}
