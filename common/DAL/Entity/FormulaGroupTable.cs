namespace MM.DAL.Entity
{
    /// <summary>
    /// Row of the formula group table.
    /// </summary>
    public class FormulaGroupTable
    {
        public string identifier { get; set; }
        public string name { get; set; }
        public int groupindex { get; set; }
        public int type { get; set; }
    }
}
