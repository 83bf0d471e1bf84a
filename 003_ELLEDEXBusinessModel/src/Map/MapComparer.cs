using System.Collections.Generic;

namespace ELLEDEX.Business.Model.Map
{
    /// <summary>
    /// 按标识比较导图
    /// </summary>
    public class MapComparer : IEqualityComparer<MapModel>
    {
        public bool Equals(MapModel x, MapModel y)
        {
            return ReferenceEquals(x, y) || (x != null && y != null && x.Identifier == y.Identifier);
        }

        public int GetHashCode(MapModel obj)
        {
            return obj?.Identifier?.GetHashCode() ?? 0;
        }
    }
}
