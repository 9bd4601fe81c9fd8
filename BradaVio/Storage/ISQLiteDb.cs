/*
 * Lets callers obtain an async SQLite connection without knowing how it is created.
 */
using SQLite;

namespace BradaVio.Storage
{
    public interface ISQLiteDb
    {
        SQLiteAsyncConnection GetConnection();
    }
}
