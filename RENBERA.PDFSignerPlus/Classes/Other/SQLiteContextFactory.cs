using RENBERA.SQLiteDatabase.Layer;
using System;
using System.Data;
using RENBERA.PDFSignerPlus.Helpers.FileFolder;

namespace RENBERA.PDFSignerPlus.Classes.Other
{
    /// <summary>
    /// Методы по созданию контекста (подключение к БД)
    /// </summary>
    static class SQLiteContextFactory
    {
        #region properties

        // путь к БД
        private static string _defaultDBFile;

        // строка подключения
        // сформирована методом CreateConnectionString
        private static string _connection = null;
        
        // таймаут
        private static int _defaultTimeout = 0;


        /// <summary>
        /// Путь к БД по умолчанию
        /// </summary>
        public static string DefaultDBFile
        {
            get { return _defaultDBFile; }
            // Setting this fills _connection directly, so Connection then skips creating and
            // migrating the file. The stored timeout is 0.
            set
            {
                _defaultDBFile = value;
                _connection = CreateConnectionString(_defaultDBFile, _defaultTimeout);
            }
        }
        #endregion

        /// <summary>
        /// Soubor výchozí databáze: nastavený, jinak LTVCoreDB.db v %LOCALAPPDATA%\Renbera\PDFSigner+ vedle profilů a logů
        /// (i dokud ji nic neotevřelo)
        /// </summary>
        public static string DBFile
        {
            // Only computes the path and never creates the file.
            get { return _defaultDBFile ?? Helper_Paths.Get_AppDataPath("LTVCoreDB.db"); }
        }

        /// <summary>
        /// Připojení k výchozí databázi (DBFile), při prvním použití založené ze šablony a zmigrované
        /// </summary>
        private static string Connection
        {
            get
            {
                // The lock makes creation and migration run once even when several threads request
                // a context at the same time.
                lock (_lock)
                {
                    if (_connection == null)
                    {
                        string file = DBFile;
                        SQLiteDBManipulator.CreateEmptyIfNotExist(file);
                        SQLiteDBManipulator.CheckVersionAndUpdate(file);
                        // Assigning through the property remembers the file and fills _connection,
                        // which ends the lazy initialisation.
                        DefaultDBFile = file;
                    }
                    return _connection;
                }
            }
        }
        private static readonly object _lock = new object();

        /// <summary>
        /// Создать контекст и подключиться
        /// </summary>
        /// <param name="open">Открывать подключение сразу</param>
        /// <returns></returns>
        public static DBContext Create( bool open = true )
        {
            // The first call creates and migrates the default database.
            return CreateContext(Connection, open);
        }


        /// <summary>
        /// Создать контекст с транзакцией
        /// </summary>
        /// <param name="level">Уровень блокировки транзакции</param>
        /// <returns></returns>
        public static DBContext CreateWithTransact( IsolationLevel level = IsolationLevel.ReadCommitted ) {
            return new DBContext( Connection, level );
        }


        /// <summary>
        /// Создать контекст и подключиться
        /// </summary>
        /// <param name="fileDb">файл БД</param>
        /// <param name="open">Открывать подключение сразу</param>
        /// <returns></returns>
        public static DBContext Create_ByFileDb( string fileDb, int timeout, bool open = true ) {
            // Bypasses the cached connection and the create and migrate step. The caller chooses
            // the timeout.
            return CreateContext(CreateConnectionString(fileDb, timeout), open);
        }

        /// <summary>
        /// Создать контекст и подключиться и создать транзакцию
        /// </summary>
        /// <param name="fileDb"></param>
        /// <param name="open"></param>
        /// <returns></returns>
        public static DBContext Create_ByFileDb_WithTransaction( string fileDb, int timeout, IsolationLevel level = IsolationLevel.ReadCommitted, bool open = true ) {
            return CreateContext( CreateConnectionString( fileDb, timeout ), open, level );
        }


        /// <summary>
        /// Создать контекст и подключиться
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        private static DBContext CreateContext( string connection, bool open, IsolationLevel? level = null )
        {
            var context = level.HasValue ? new DBContext( connection, level.Value ) : new DBContext( connection );
            // Opens only if the DBContext has not already opened the connection.
            if ( !context.db.State.HasFlag( ConnectionState.Open ) ) {
                context.db.Open();
            }
            return context;
        }


        /// <summary>
        /// получить строку подключения
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        private static string CreateConnectionString(string fileName, int timeout)
        {
            // For example, "C:\a.db" with timeout 10 gives "Data
            // Source=C:\a.db;Version=3;timeout=10".
            return $"Data Source={fileName};Version=3;timeout={timeout}"; ;
        }
    } // end static class SQLiteContextFactory
} // end namespace RENBERA.PDFSignerPlus.Classes.Other
