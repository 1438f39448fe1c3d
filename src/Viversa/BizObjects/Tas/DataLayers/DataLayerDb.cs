using System;
using System.Configuration;
using System.Data;

using Mono.Data.Sqlite;

namespace Viversa.BizObjects.Tas.DataLayers
{
    /// <summary>
    /// The data layer. The program's database is SQL Server, which can't run here: SQLite, through
    /// Mono.Data.Sqlite, stands in for it, with the tables of src/QuestionImporter/schema.sql.
    /// </summary>
    public class DataLayerDb
    {
        private readonly SqliteConnection _connection;

        /// <summary>Uses the connection string "Viversa" of the program's own config file.</summary>
        public DataLayerDb() : this(ConfigurationManager.ConnectionStrings["Viversa"].ConnectionString)
        {
        }

        public DataLayerDb(string connectionString)
        {
            _connection = new SqliteConnection(connectionString);
        }

        public IDbTransaction BeginTransaction()
        {
            Open();
            return _connection.BeginTransaction();
        }

        /// <summary>Runs a query whose values are given as @p0, @p1, ...</summary>
        public DataTable GetDataTable(IDbTransaction transaction, string sql, params object[] values)
        {
            DataTable table = new DataTable();
            using (IDbCommand command = CreateCommand(transaction, sql, values))
            using (IDataReader reader = command.ExecuteReader())
            {
                table.Load(reader);
            }
            return table;
        }

        /// <summary>Runs a statement whose values are given as @p0, @p1, ...; returns the rows it changed.</summary>
        public int ExecuteNonQuery(IDbTransaction transaction, string sql, params object[] values)
        {
            using (IDbCommand command = CreateCommand(transaction, sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Gives each question category of the mandator one learning recommendation naming the seminars
        /// that the category was imported with: missing ones are created, present ones refreshed.
        /// </summary>
        public void UpdateAllLearningRecommendations(Guid mandatorId, out int updated, out int created, int userId)
        {
            updated = 0;
            created = 0;
            DataTable categories = GetDataTable(null,
                "SELECT category_id, MAX(seminars) FROM question_categories WHERE mandator_id = @p0 GROUP BY category_id", mandatorId);
            foreach (DataRow category in categories.Rows)
            {
                object[] values = { mandatorId, category[0], category[1], userId };
                if (ExecuteNonQuery(null, "UPDATE learning_recommendations SET seminars = @p2, changed_by = @p3 " +
                                          "WHERE mandator_id = @p0 AND category_id = @p1", values) > 0)
                {
                    updated++;
                }
                else
                {
                    ExecuteNonQuery(null, "INSERT INTO learning_recommendations (mandator_id, category_id, seminars, changed_by) " +
                                          "VALUES (@p0, @p1, @p2, @p3)", values);
                    created++;
                }
            }
        }

        private void Open()
        {
            if (_connection.State != ConnectionState.Open)
                _connection.Open();
        }

        private IDbCommand CreateCommand(IDbTransaction transaction, string sql, object[] values)
        {
            Open();
            IDbCommand command = _connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = transaction;
            for (int i = 0; i < values.Length; i++)
            {
                // Guids are stored as their text.
                command.Parameters.Add(new SqliteParameter("@p" + i, values[i] is Guid ? values[i].ToString() : values[i]));
            }
            return command;
        }
    }
}
