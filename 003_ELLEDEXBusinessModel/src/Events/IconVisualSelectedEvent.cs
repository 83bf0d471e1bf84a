/*
 * Prism aggregator event publishing an IconVisualKindEnum paired with a string as one key-value
 * payload.
 */
using Microsoft.Practices.Prism.Events;
using MM.Constant.Enums;
using System.Collections.Generic;

namespace ELLEDEX.Business.Model.Events
{
    public class IconVisualSelectedEvent : CompositePresentationEvent<KeyValuePair<IconVisualKindEnum, string>>
    {
    }
}
