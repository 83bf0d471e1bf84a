namespace MM.DAL.Entity
{
    /// <summary>
    /// Row of the recycle table: a deleted map or folder.
    /// </summary>
    public class RecycleTable
    {
        public string identifier { get; set; }
        public int type { get; set; }
        public string name { get; set; }
    }
}
