using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.pgamobile.v2.interfaces;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.Droid.dependency
{
    /// <summary>
    /// Has only a parameterless constructor and keeps no state.
    /// </summary>
    class SQLiteClient : ISQLiteClient
    {

        public SQLiteClient()
        {
        }
    }
}
