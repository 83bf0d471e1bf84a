namespace MM.DAL.Entity
{
    /// <summary>
    /// Row of the formula item table: one formula key in a group.
    /// </summary>
    public class FormulaItemTable
    {
        public string identifier { get; set; }
        public string key { get; set; }
        public string groupIdentifier { get; set; }
        public int itemindex { get; set; }
    }
}
