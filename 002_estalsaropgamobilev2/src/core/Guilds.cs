using es.talsaro.pgamobile.v2.core.dto;
using System;

namespace es.talsaro.pgamobile.v2.core
{
    /// <summary>
    /// Key-value table of DTOGuild records stored in the local database; dispose it to release the
    /// connection it opens.
    /// </summary>
    class Guilds : es.talsaro.utils.app.KeyValueTable<DTOGuild>, IDisposable
    {
        dataaccess.DataBase _db;
        public Guilds() : base()
        {
            _db = new dataaccess.DataBase();

            // The table runs its queries through this connection's statement, so the connection
            // must stay open for the table's whole life.
            setStatement(_db.Statement);
            Mode = es.talsaro.utils.app.EKeyValueTableMode.CheckTableExist;
        }

        #region IDisposable Support
        private bool disposedValue = false; // Para detectar llamadas redundantes

        /// <summary>
        /// Runs once; further calls do nothing, and the connection is only released when called
        /// from Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_db != null)
                    {
                        _db.Dispose();
                        _db = null;
                    }
                }
                disposedValue = true;
            }
        }

        // Este código se agrega para implementar correctamente el patrón descartable.
        public void Dispose()
        {
            // No cambie este código. Coloque el código de limpieza en Dispose (bool disposing) anterior.
            Dispose(true);
        }
        #endregion
    }
}
