namespace RENBERA.SQLiteDatabase.Entity
{
    public class DatabaseSettingsEntity
    {
        public const string CONST_TableName = "DatabaseSettings";

        /// <summary>
        /// The single value kept in the DatabaseSettings table.
        /// </summary>
        public int Version { get; set; }
    }
}
