/*
 * Internal SQLite database type that passes its connection string unchanged to the
 * GsSQLiteDatabase base constructor.
 */
using GEOSOFT.Funktionen.Datenbank.SQLite;
using GEOSOFT.Funktionen.SQLite;
using Serilog;

namespace JallaTia.Data.Datenhaltung.SQLiteDatenbank
{
    internal class DORRENIX_Datenbank : GsSQLiteDatabase
    {
        public DORRENIX_Datenbank(string connectionString) : base(connectionString)
        {
        }
    }
}
