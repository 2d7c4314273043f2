// Stand-in for DevExpress.Data: how a grouped column or list groups its rows.
namespace DevExpress.Data
{
    public enum ColumnGroupInterval
    {
        Value
    }
}
