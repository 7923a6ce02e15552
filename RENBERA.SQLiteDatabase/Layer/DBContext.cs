/*
 * Wraps one SQLite connection, and optionally one transaction, and runs SQL scripts on it through
 * Dapper's Execute. The one-argument constructor leaves the connection closed, and each RunScript
 * variant opens it on first use. The two-argument constructor opens the connection at once and
 * starts a transaction, which it exposes as Trans. Dispose and the finalizer share
 * DisposeInternal. It releases the transaction before the connection and nulls both, so a second
 * call does nothing.
 */
using Dapper;
using RENBERA.SQLiteDatabase.Properties;
using System;
using System.Data;
using System.Data.SQLite;

namespace RENBERA.SQLiteDatabase.Layer
{
    public class DBContext : IDisposable
    {
        public IDbConnection db { get; private set; }

        public IDbTransaction Trans { get; private set; }

        ~DBContext()
        {
            DisposeInternal();
        }

        public DBContext(String connectionString)
        {
            db = new SQLiteConnection(connectionString);
        }

        public DBContext(String connectionString, System.Data.IsolationLevel level) : this(connectionString)
        {
            db.Open();

            Trans = db.BeginTransaction(level);
        }

        public void RunScript(string script)
        {
            // Opens only when the Open flag is missing, so repeated calls reuse a connection that
            // is already open.
            if (!db.State.HasFlag(System.Data.ConnectionState.Open))
                db.Open();

            // Commit runs only if Execute returns. If it throws, the using block disposes the
            // transaction without committing.
            using (var trans = db.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
            {
                db.Execute(script, transaction: trans);
                trans.Commit();
            }
        }

        /// <summary>
        /// The caller owns the transaction passed in, so this method neither commits nor disposes
        /// it.
        /// </summary>
        public void RunScript(string script, IDbTransaction trans)
        {
            if (!db.State.HasFlag(System.Data.ConnectionState.Open))
                db.Open();

            db.Execute(script, transaction: trans);
        }

        /// <summary>
        /// Executes with no transaction, so SQLite applies each statement on its own.
        /// </summary>
        public void RunScript_NoTransaction(string script)
        {
            if (!db.State.HasFlag(System.Data.ConnectionState.Open))
                db.Open();

            db.Execute(script, transaction: null);
        }

        #region IDisposable Support

        public void Dispose()
        {
            DisposeInternal();

            GC.SuppressFinalize(this);
        }

        private void DisposeInternal()
        {
            Trans?.Dispose();
            Trans = null;

            db?.Dispose();
            db = null;
        }
        #endregion
    }
}
