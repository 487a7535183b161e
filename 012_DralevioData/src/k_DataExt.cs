/*
 * Extension methods that reduce common ADO.NET steps to single calls: a DbProviderFactory yields
 * connections and commands, a connection or transaction yields commands and runs one-off scalar or
 * non-query text, and a command yields typed parameters. Most overloads forward to a small core
 * made of the text-only CreateCommand on a connection, the DbType-plus-object CreateParameter and
 * AddParameter methods, and CheckDateTime, which every DateTime overload passes its value through.
 * The core methods turn null into DBNull.Value, so the typed overloads inherit that behaviour. No
 * state is kept, and returned connections, commands and parameters are the caller's to dispose or
 * attach.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;

namespace Dralevio.Data
{
    public static class k_DataExt
    {
        // Factory
        public static DbConnection CreateConnection(this DbProviderFactory ak_DbProviderFactory,
            string as_ConnectionString)
        {
            // The connection comes back unopened; the caller opens and disposes it, or uses
            // OpenConnection instead.
            var lk_DbConnection = ak_DbProviderFactory.CreateConnection();
            lk_DbConnection.ConnectionString = as_ConnectionString;
            return lk_DbConnection;
        }

        public static DbConnection OpenConnection(this DbProviderFactory ak_DbProviderFactory,
            string as_ConnectionString)
        {
            var lk_DbConnection = ak_DbProviderFactory.CreateConnection();
            lk_DbConnection.ConnectionString = as_ConnectionString;
            // ExecuteScalar and ExecuteNonQuery below never open a connection, so connections
            // passed to them should come from this method or be opened by hand.
            lk_DbConnection.Open();
            return lk_DbConnection;
        }

        public static DbCommand CreateCommand(this DbProviderFactory ak_DbProviderFactory,
            string as_CommandText)
        {
            // A command made by the factory has no Connection, so the caller must set it, and
            // Transaction if one is pending, before executing.
            var lk_DbCommand = ak_DbProviderFactory.CreateCommand();
            lk_DbCommand.CommandText = as_CommandText;
            return lk_DbCommand;
        }

        // Transaction
        public static DbCommand CreateCommand(this DbTransaction ak_DbTransaction,
            string as_CommandText)
        {
            var lk_DbCommand = ak_DbTransaction.Connection.CreateCommand(as_CommandText);
            // Enlisting matters because a provider such as SqlClient refuses to run a command on a
            // connection with a pending local transaction unless the command's Transaction is set.
            lk_DbCommand.Transaction = ak_DbTransaction;
            return lk_DbCommand;
        }

        // Connection
        public static DbCommand CreateCommand(this DbConnection ak_DbConnection,
            string as_CommandText)
        {
            var lk_DbCommand = ak_DbConnection.CreateCommand();
            lk_DbCommand.CommandText = as_CommandText;
            return lk_DbCommand;
        }

        public static DbCommand CreateCommand(this DbConnection ak_DbConnection,
            string as_CommandFormat, params object[] ak_Params)
        {
            // Arguments are written into the SQL text by string.Format rather than bound as
            // parameters, so literal braces in the format must be doubled, as in "{{" for "{". A
            // call with only a string binds to the overload above, because C# prefers the
            // non-params form.
            return ak_DbConnection.CreateCommand(string.Format(as_CommandFormat, ak_Params));
        }

        public static object ExecuteScalar(this DbConnection ak_DbConnection,
            string as_CommandText)
        {
            // The command is disposed after the call but the connection stays open. ExecuteScalar
            // returns the first column of the first row, null when there are no rows, and
            // DBNull.Value when that column is NULL.
            using (var lk_DbCommand = ak_DbConnection.CreateCommand(as_CommandText))
            {
                return lk_DbCommand.ExecuteScalar();
            }
        }

        public static object ExecuteScalar(this DbTransaction ak_DbTransaction,
            string as_CommandText)
        {
            // Going through the transaction overload of CreateCommand makes the statement part of
            // the transaction, and commit or rollback is left to the caller.
            using (var lk_DbCommand = ak_DbTransaction.CreateCommand(as_CommandText))
            {
                return lk_DbCommand.ExecuteScalar();
            }
        }

        public static int ExecuteNonQuery(this DbConnection ak_DbConnection,
            string as_CommandText)
        {
            using (var lk_DbCommand = ak_DbConnection.CreateCommand(as_CommandText))
            {
                // This is the provider's affected-row count, which is -1 for statements such as
                // SELECT.
                return lk_DbCommand.ExecuteNonQuery();
            }
        }

        public static int ExecuteNonQuery(this DbTransaction ak_DbTransaction,
            string as_CommandText)
        {
            using (var lk_DbCommand = ak_DbTransaction.CreateCommand(as_CommandText))
            {
                return lk_DbCommand.ExecuteNonQuery();
            }
        }

        // Command
        public static DbParameter CreateParameter(this DbCommand ak_DbCommand,
            string as_Name, DbType ae_DbType, object ak_Value)
        {
            // The parameter is created but not added to Parameters; the caller adds it, or calls
            // AddParameter instead.
            var lk_DbParameter = ak_DbCommand.CreateParameter();
            lk_DbParameter.ParameterName = as_Name;
            lk_DbParameter.DbType = ae_DbType;
            // In ADO.NET a null Value is not a database NULL, but DBNull.Value is. For example,
            // CreateParameter("@s", (string)null) gives DbType.String with DBNull.Value.
            lk_DbParameter.Value = ak_Value ?? DBNull.Value;
            return lk_DbParameter;
        }

        public static DbParameter CreateParameter(this DbCommand ak_DbCommand,
            DbType ae_DbType, object ak_Value)
        {
            // No ParameterName is set, which suits providers that bind by position, such as "?"
            // placeholders, where the order in which parameters are added decides which
            // placeholder each one fills.
            var lk_DbParameter = ak_DbCommand.CreateParameter();
            lk_DbParameter.DbType = ae_DbType;
            lk_DbParameter.Value = ak_Value ?? DBNull.Value;
            return lk_DbParameter;
        }

        public static DbParameter CreateParameter(this DbCommand ak_DbCommand,
            string as_Name, bool ab_Value)
        {
            // The typed overloads only choose the DbType, and C# picks among them by static
            // argument type. A literal 5 goes to the int overload (Int32), a byte needs a cast
            // such as (byte)5, and a bare null is ambiguous between string and byte[] and needs a
            // cast.
            return ak_DbCommand.CreateParameter(as_Name, DbType.Boolean, ab_Value);
        }

        public static DbParameter CreateParameter(this DbCommand ak_DbCommand,
            string as_Name, byte ac_Value)
        {
            return ak_DbCommand.CreateParameter(as_Name, DbType.Byte, ac_Value);
        }

        public static DbParameter CreateParameter(this DbCommand ak_DbCommand,
            string as_Name, short aw_Value)
        {
            return ak_DbCommand.CreateParameter(as_Name, DbType.Int16, aw_Value);
        }

        public static DbParameter CreateParameter(this DbCommand ak_DbCommand,
            string as_Name, int ai_Value)
        {
            return ak_DbCommand.CreateParameter(as_Name, DbType.Int32, ai_Value);
        }

        public static DbParameter CreateParameter(this DbCommand ak_DbCommand,
            string as_Name, long al_Value)
        {
            return ak_DbCommand.CreateParameter(as_Name, DbType.Int64, al_Value);
        }

        public static DbParameter CreateParameter(this DbCommand ak_DbCommand,
            string as_Name, string as_Value)
        {
            // DbType.String is the Unicode variable-length type, and no Size is set here.
            return ak_DbCommand.CreateParameter(as_Name, DbType.String, as_Value);
        }

        public static DbParameter CreateParameter(this DbCommand ak_DbCommand,
            string as_Name, DateTime ar_Value)
        {
            // A value outside SqlDateTime's range is clamped rather than rejected, so
            // DateTime.MinValue is stored as the SQL minimum.
            return ak_DbCommand.CreateParameter(as_Name, DbType.DateTime, CheckDateTime(ar_Value));
        }

        public static DbParameter CreateParameter(this DbCommand ak_DbCommand,
            string as_Name, byte[] ak_Value)
        {
            return ak_DbCommand.CreateParameter(as_Name, DbType.Binary, ak_Value);
        }

        public static DbParameter CreateParameter(this DbCommand ak_DbCommand,
            bool ab_Value)
        {
            return ak_DbCommand.CreateParameter(DbType.Boolean, ab_Value);
        }

        public static DbParameter CreateParameter(this DbCommand ak_DbCommand,
            byte ac_Value)
        {
            return ak_DbCommand.CreateParameter(DbType.Byte, ac_Value);
        }

        public static DbParameter CreateParameter(this DbCommand ak_DbCommand,
            short aw_Value)
        {
            return ak_DbCommand.CreateParameter(DbType.Int16, aw_Value);
        }

        public static DbParameter CreateParameter(this DbCommand ak_DbCommand,
            int ai_Value)
        {
            return ak_DbCommand.CreateParameter(DbType.Int32, ai_Value);
        }

        public static DbParameter CreateParameter(this DbCommand ak_DbCommand,
            long al_Value)
        {
            return ak_DbCommand.CreateParameter(DbType.Int64, al_Value);
        }

        public static DbParameter CreateParameter(this DbCommand ak_DbCommand,
            string as_Value)
        {
            // Given a single string argument this unnamed overload wins, so CreateParameter("@x")
            // makes an unnamed parameter whose value is "@x".
            return ak_DbCommand.CreateParameter(DbType.String, as_Value);
        }

        public static DbParameter CreateParameter(this DbCommand ak_DbCommand,
            DateTime ar_Value)
        {
            return ak_DbCommand.CreateParameter(DbType.DateTime, CheckDateTime(ar_Value));
        }

        public static DbParameter CreateParameter(this DbCommand ak_DbCommand,
            byte[] ak_Value)
        {
            return ak_DbCommand.CreateParameter(DbType.Binary, ak_Value);
        }

        public static void AddParameter(this DbCommand ak_DbCommand,
            string as_Name, DbType ae_DbType, object ak_Value)
        {
            var lk_DbParameter = ak_DbCommand.CreateParameter();
            lk_DbParameter.ParameterName = as_Name;
            lk_DbParameter.DbType = ae_DbType;
            // This repeats the CreateParameter core, then adds the result to Parameters. Names
            // already present are not checked here.
            lk_DbParameter.Value = ak_Value ?? DBNull.Value;
            ak_DbCommand.Parameters.Add(lk_DbParameter);
        }

        public static void AddParameter(this DbCommand ak_DbCommand,
            DbType ae_DbType, object ak_Value)
        {
            var lk_DbParameter = ak_DbCommand.CreateParameter();
            lk_DbParameter.DbType = ae_DbType;
            lk_DbParameter.Value = ak_Value ?? DBNull.Value;
            ak_DbCommand.Parameters.Add(lk_DbParameter);
        }

        public static void AddParameter(this DbCommand ak_DbCommand,
            string as_Name, bool ab_Value)
        {
            ak_DbCommand.AddParameter(as_Name, DbType.Boolean, ab_Value);
        }

        public static void AddParameter(this DbCommand ak_DbCommand,
            string as_Name, byte ac_Value)
        {
            ak_DbCommand.AddParameter(as_Name, DbType.Byte, ac_Value);
        }

        public static void AddParameter(this DbCommand ak_DbCommand,
            string as_Name, short aw_Value)
        {
            ak_DbCommand.AddParameter(as_Name, DbType.Int16, aw_Value);
        }

        public static void AddParameter(this DbCommand ak_DbCommand,
            string as_Name, int ai_Value)
        {
            ak_DbCommand.AddParameter(as_Name, DbType.Int32, ai_Value);
        }

        public static void AddParameter(this DbCommand ak_DbCommand,
            string as_Name, long al_Value)
        {
            ak_DbCommand.AddParameter(as_Name, DbType.Int64, al_Value);
        }

        public static void AddParameter(this DbCommand ak_DbCommand,
            string as_Name, string as_Value)
        {
            ak_DbCommand.AddParameter(as_Name, DbType.String, as_Value);
        }

        public static void AddParameter(this DbCommand ak_DbCommand,
            string as_Name, DateTime ar_Value)
        {
            // Only these DateTime overloads clamp; a DateTime passed through the
            // DbType-plus-object overload is bound unchanged.
            ak_DbCommand.AddParameter(as_Name, DbType.DateTime, CheckDateTime(ar_Value));
        }

        public static void AddParameter(this DbCommand ak_DbCommand,
            string as_Name, byte[] ak_Value)
        {
            ak_DbCommand.AddParameter(as_Name, DbType.Binary, ak_Value);
        }

        public static void AddParameter(this DbCommand ak_DbCommand,
            bool ab_Value)
        {
            ak_DbCommand.AddParameter(DbType.Boolean, ab_Value);
        }

        public static void AddParameter(this DbCommand ak_DbCommand,
            byte ac_Value)
        {
            ak_DbCommand.AddParameter(DbType.Byte, ac_Value);
        }

        public static void AddParameter(this DbCommand ak_DbCommand,
            short aw_Value)
        {
            ak_DbCommand.AddParameter(DbType.Int16, aw_Value);
        }

        public static void AddParameter(this DbCommand ak_DbCommand,
            int ai_Value)
        {
            ak_DbCommand.AddParameter(DbType.Int32, ai_Value);
        }

        public static void AddParameter(this DbCommand ak_DbCommand,
            long al_Value)
        {
            ak_DbCommand.AddParameter(DbType.Int64, al_Value);
        }

        public static void AddParameter(this DbCommand ak_DbCommand,
            string as_Value)
        {
            // As with CreateParameter, AddParameter("@x") reaches this overload and adds an
            // unnamed parameter holding "@x".
            ak_DbCommand.AddParameter(DbType.String, as_Value);
        }

        public static void AddParameter(this DbCommand ak_DbCommand,
            DateTime ar_Value)
        {
            ak_DbCommand.AddParameter(DbType.DateTime, CheckDateTime(ar_Value));
        }

        public static void AddParameter(this DbCommand ak_DbCommand,
            byte[] ak_Value)
        {
            ak_DbCommand.AddParameter(DbType.Binary, ak_Value);
        }

        // Clamps the DateTime to the range supported by SQL Server, keeping its Kind
        public static DateTime CheckDateTime(DateTime ar_DateTime)
        {
            // Kind is copied onto both bounds so that a returned bound keeps the input's Kind.
            // DateTime comparisons use ticks only and ignore Kind.
            var lr_Kind = ar_DateTime.Kind;
            var lr_Min = DateTime.SpecifyKind(SqlDateTime.MinValue.Value, lr_Kind);
            var lr_Max = DateTime.SpecifyKind(SqlDateTime.MaxValue.Value, lr_Kind);

            // Example: default(DateTime), in year 1, is below the minimum, so SqlDateTime.MinValue
            // comes back as a DateTime with the input's Kind. A value inside the range is returned
            // unchanged.
            if (ar_DateTime > lr_Max) return lr_Max;
            if (ar_DateTime < lr_Min) return lr_Min;
            return ar_DateTime;
        }
    }
}
