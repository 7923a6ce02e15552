namespace RENBERA.SQLiteDatabase.Helpers.DapperHelpers
{
    /// <summary>
    /// Atributo que especifica metadados sobre uma propriedade de uma classe, referentes à coluna da tabela de banco de dados a
    /// que ela faz referência
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property, AllowMultiple = false)]
    public class ColumnAttribute : System.Attribute
    {
        /// <summary>
        /// Nome da coluna do banco de dados
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Construtor de atributo <see cref="ColumnAttribute"/>
        /// </summary>
        public ColumnAttribute(string name)
        {
            // The name is stored exactly as passed, with no check for null or empty text, and the
            // private setter keeps it fixed afterwards.
            Name = name;
        }
    }
}
