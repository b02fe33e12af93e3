// Stand-in for the application server's RemotingProxy: runs the business layer's SQL on the
// PostgreSQL that stands in for SQL Server, through Npgsql. The connection string comes from
// the environment variable PRODORDER_DB, else the local server that scripts/start-db.sh starts.
// T-SQL's TOP is rewritten to LIMIT here; ISNULL and '+' between strings come from stubs/compat.sql.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using DbCommon;
using Npgsql;
using NpgsqlTypes;

namespace ApServerProvider
{
    public class RemotingProxy
    {
        private static readonly Regex SelectTop = new Regex(@"^\s*SELECT\s+TOP\s*(\(\s*@\w+\s*\)|\d+)", RegexOptions.IgnoreCase);

        private readonly string _connectionString = Environment.GetEnvironmentVariable("PRODORDER_DB")
            ?? "Host=127.0.0.1;Port=54329;Username=postgres;Database=mes";

        public DataTable GetDataTable(string sql)
        {
            return GetDataTable(sql, null);
        }

        public DataTable GetDataTable(string sql, Hashtable ht)
        {
            using (NpgsqlConnection conn = Open())
            using (NpgsqlCommand cmd = Command(conn, sql, ht))
            {
                DataTable dt = new DataTable();
                new NpgsqlDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }

        public object GetScalar(string sql)
        {
            return GetScalar(sql, null);
        }

        public object GetScalar(string sql, Hashtable ht)
        {
            using (NpgsqlConnection conn = Open())
            using (NpgsqlCommand cmd = Command(conn, sql, ht))
            {
                return cmd.ExecuteScalar();
            }
        }

        public Hashtable ExecuteSotreProcedure(string name, List<StoreProcedureParameter> pList)
        {
            Hashtable ht = new Hashtable();
            ExecuteSotreProcedure(name, pList, ref ht);
            return ht;
        }

        /// <summary>
        /// CALL name(...) with the parameters in the list's order; the procedure's INOUT arguments
        /// come back as one row, in that order, and go into ht under the output parameters' names.
        /// </summary>
        public void ExecuteSotreProcedure(string name, List<StoreProcedureParameter> pList, ref Hashtable ht)
        {
            Hashtable args = new Hashtable();
            List<string> outputs = new List<string>();
            foreach (StoreProcedureParameter p in pList)
            {
                args.Add(p.Name, p.Value);
                if (p.Direction != ParameterDirection.Input) outputs.Add(p.Name);
            }

            string sql = string.Format("CALL {0}({1})", name, string.Join(", ", pList.ConvertAll(p => p.Name)));
            using (NpgsqlConnection conn = Open())
            using (NpgsqlCommand cmd = Command(conn, sql, args))
            using (NpgsqlDataReader reader = cmd.ExecuteReader())
            {
                if (!reader.Read()) return;
                for (int i = 0; i < outputs.Count; i++)
                    ht[outputs[i]] = reader.GetValue(i);
            }
        }

        /// <summary>
        /// Runs the statements, each with its parameters, in one transaction: all or none.
        /// </summary>
        public bool ExecuteSqlTransaction(List<string> sqls, List<Hashtable> htParas)
        {
            using (NpgsqlConnection conn = Open())
            using (NpgsqlTransaction tran = conn.BeginTransaction())
            {
                try
                {
                    for (int i = 0; i < sqls.Count; i++)
                    {
                        using (NpgsqlCommand cmd = Command(conn, sqls[i], htParas[i]))
                            cmd.ExecuteNonQuery();
                    }
                    tran.Commit();
                    return true;
                }
                catch (NpgsqlException)
                {
                    tran.Rollback();
                    return false;
                }
            }
        }

        private NpgsqlConnection Open()
        {
            NpgsqlConnection conn = new NpgsqlConnection(_connectionString);
            conn.Open();
            return conn;
        }

        /// <summary>
        /// TOP n becomes LIMIT n; strings go untyped, so that the server converts them to the
        /// column's type as SQL Server would; a null value (an output parameter) goes untyped too.
        /// </summary>
        private static NpgsqlCommand Command(NpgsqlConnection conn, string sql, Hashtable ht)
        {
            Match top = SelectTop.Match(sql);
            if (top.Success)
                sql = "SELECT" + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;

            NpgsqlCommand cmd = new NpgsqlCommand(sql, conn);
            if (ht != null)
            {
                foreach (DictionaryEntry entry in ht)
                {
                    NpgsqlParameter p = new NpgsqlParameter((string)entry.Key, entry.Value ?? DBNull.Value);
                    if (entry.Value == null || entry.Value is string) p.NpgsqlDbType = NpgsqlDbType.Unknown;
                    cmd.Parameters.Add(p);
                }
            }
            return cmd;
        }
    }
}
