/*
 * Holds one fixed connection string and returns a new, unopened MySqlConnection on each call; the
 * caller opens and disposes it.
 */
using MySql.Data.MySqlClient;

namespace belvonix;

/// <summary>
/// Creates connections to the monitoring database.
/// </summary>
public sealed class Database
{
    private readonly string connectionString =
        "Server=localhost;Port=3306;Database=belvonix;Uid=zenlelio_app;Pwd=YOUR_DATABASE_PASSWORD;SslMode=Preferred;";

    public MySqlConnection GetConnection()
    {
        return new MySqlConnection(connectionString);
    }
}
