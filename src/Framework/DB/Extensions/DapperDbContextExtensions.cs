using Dapper;
using System.Data;

namespace GALREVAN.Framework.DB.Extensions
{
    /// <summary>
    /// SQL helpers shared by the Dapper extensions.
    /// </summary>
    public static class DapperDbContextExtensions
    {
        /// <summary>
        /// Adds one parameter per value to the dictionary and returns "[column] IN (@…, @…)".
        /// </summary>
        public static string BuildListExpression(IEnumerable<string> values, string columnName, Dictionary<string, object?> parameters)
        {
            var names = new List<string>();
            foreach (var value in values)
            {
                var name = $"@{columnName}_{names.Count}";
                parameters.Add(name, value);
                names.Add(name);
            }
            return $"[{columnName}] IN ({string.Join(", ", names)})";
        }

        /// <summary>
        /// Deletes the rows matching the where clause; the table name goes into the SQL as given.
        /// Returns the rows that the output clause gives.
        /// </summary>
        public static async Task<IEnumerable<T>> DeleteAsync<T>(this IDbConnection connection, string tableName, string outputClause, string whereClause, Dictionary<string, object?> parameters)
        {
            return await connection.QueryAsync<T>($"DELETE FROM {tableName} {outputClause} WHERE {whereClause}", parameters);
        }
    }
}
