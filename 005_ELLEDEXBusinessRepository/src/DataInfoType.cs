/*
 * Declares a two-member enum that tells insert-or-replace entries apart from delete entries.
 */
namespace ELLEDEX.Business.Repository
{
    public enum DataInfoType
    {
        InsertOrReplace,
        Delete,
    }
}
