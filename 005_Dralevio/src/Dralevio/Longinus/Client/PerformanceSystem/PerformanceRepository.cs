/*
 * Keeps a set of performance counters and their timestamped samples in an SQLite database with two
 * tables, one row per counter in principle_t and one row per sample in perfdata_t, joined by iidx.
 * An in-memory list mirrors the counter rows, and each counter object is built from a definition
 * by the injected helper. Init must run before any other call, because it opens the connection
 * that every command is bound to. The counter list doubles as the lock that serializes all list
 * changes and all database access, and a transaction stored in a field is attached to each command
 * created while it is set. Counter add and remove, sample add and disposal are announced through
 * three events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft;
using SiteKiosk.Remote.Client;
using Dralevio.Common.FileSystem;
using Dralevio.Common.Utilities;
using Dralevio.Framework.Diagnostic;
using System.Data;
using System.Data.Common;
using Dralevio.Framework;

namespace Dralevio.Longinus.Client.PerformanceSystem
{
    /// <summary>
    /// This class stores counters in an Sqlite database.
    /// </summary>
    public class PerformanceRepository : IPerformanceRepository, IDisposable
    {
        /// <summary>
        /// Serves as the monitor for every lock in the class, so it guards both the counter list
        /// and the shared connection; Monitor locks are reentrant, so the nested locks taken by
        /// helper calls on the same thread do not deadlock.
        /// </summary>
        private IList<k_CounterBase> m_k_Counters = new List<k_CounterBase>();
        private readonly IPerformanceCounterHelper m_k_PerfCounterHelper;
        private readonly string m_s_PerformanceDbFullName;
        private readonly ILogger m_k_Logger;
        /// <summary>
        /// Stays null until Init creates it, so every command-building path depends on Init having
        /// run first.
        /// </summary>
        private DbConnection m_k_Connection;
        private DbProviderFactory m_k_ProviderFactory;
        /// <summary>
        /// Set only for the duration of RemoveCounter and read by CreateDbCommand, so any command
        /// built during that window, including the one in ClearCounterData, joins the transaction.
        /// </summary>
        private DbTransaction m_k_Transaction;
        private bool m_b_Disposed;

        private Action<k_CounterBase> m_k_OnCounterAdded;
        /// <summary>
        /// An event that is fired when a new counter is added.
        /// </summary>
        public event Action<k_CounterBase> CounterAdded
        {
            add { m_k_OnCounterAdded += value; }
            remove { m_k_OnCounterAdded -= value; }
        }

        private Action<k_CounterBase> m_k_OnCounterDeleted;
        /// <summary>
        /// An event that is fired when a counter is deleted.
        /// </summary>
        public event Action<k_CounterBase> CounterRemoved
        {
            add { m_k_OnCounterDeleted += value; }
            remove { m_k_OnCounterDeleted -= value; }
        }

        private Action<ICounterDefinition, ICounterSample> m_k_OnCounterSampleAdded;
        /// <summary>
        /// An event that is fired when a counter sample has been added.
        /// </summary>
        public event Action<ICounterDefinition, ICounterSample> SampleAdded
        {
            add { m_k_OnCounterSampleAdded += value; }
            remove { m_k_OnCounterSampleAdded -= value; }
        }

        /// <summary>
        /// Gets our counters' definitions.
        /// </summary>
        public ICounterDefinition[] CounterDefinitions
        {
            get
            {
                FailIfDisposed();
                // Projects a new array under the lock so callers get a snapshot that later adds
                // and removes cannot change.
                lock (m_k_Counters) {
                    return m_k_Counters.Select(k_Counter => k_Counter.CounterDefinition)
                        .ToArray();
                }
            }

            set
            {
                FailIfDisposed();
                // Valid definitions are expanded first, so a definition whose instance is Any
                // becomes one definition per concrete instance the helper reports, or none when
                // expansion fails.
                List<ICounterDefinition> k_ExpandedCounters = new List<ICounterDefinition>();
                List<ICounterDefinition> k_InvalidCounters = new List<ICounterDefinition>();
                foreach (ICounterDefinition k_CounterDefinition in value)
                {
                    // A definition is rejected when any name is null or its interval is zero or
                    // negative, the same test AddCounter applies.
                    if (k_CounterDefinition.CategoryName == null ||
                        k_CounterDefinition.CounterName == null ||
                        k_CounterDefinition.InstanceName == null ||
                        k_CounterDefinition.QueryInterval.Ticks < 1)
                    {
                        k_InvalidCounters.Add(k_CounterDefinition);
                    }
                    else
                    {
                        k_ExpandedCounters.AddRange(ExpandCounterDefinition(k_CounterDefinition));
                    }
                }
                // The whole sync runs under one lock, so readers never see a partly replaced set.
                lock (m_k_Counters)
                {
                    // Remove counters not in new set
                    List<ICounterDefinition> k_RemoveCounters = new List<ICounterDefinition>();
                    // Definitions to drop are gathered first and removed in a second loop, because
                    // RemoveCounter changes m_k_Counters and would break this enumeration.
                    foreach (k_CounterBase k_Counter in m_k_Counters)
                    {
                        // Compares with Equals against the expanded set, so an Any definition
                        // whose expansion came back empty causes every existing counter under it
                        // to be removed.
                        if (!k_ExpandedCounters.Any(k_CounterDefinition => k_Counter.CounterDefinition.Equals(k_CounterDefinition)))
                        {
                            k_RemoveCounters.Add(k_Counter.CounterDefinition);
                        }

                    }
                    // RemoveCounter logs its own failures and returns false, so a failed removal
                    // leaves that counter in place without stopping the sync.
                    foreach (ICounterDefinition k_CounterDefinition in k_RemoveCounters)
                    {
                        RemoveCounter(k_CounterDefinition);
                    }
                    // Add new counters
                    foreach (ICounterDefinition k_CounterDefinition in k_ExpandedCounters)
                    {
                        // Only definitions not already held in memory or in the database are
                        // added, and a failure on one is logged and skipped so the rest still go
                        // in.
                        if (!ContainsCounter(k_CounterDefinition))
                        {
                            try
                            {
                                AddCounter(k_CounterDefinition);
                            }
                            catch (Exception ex)
                            {
                                m_k_Logger.Warn(ex, "Failed to add counter '{0}\\{1}\\{2}': {3}",
                                    k_CounterDefinition.CategoryName,
                                    k_CounterDefinition.CounterName,
                                    k_CounterDefinition.InstanceName,
                                    ex.Message);
                            }
                        }
                    }
                }

                // Invalid definitions are reported only after the valid ones have been applied, so
                // the caller gets an exception even though the repository has already changed.
                if (k_InvalidCounters.Count > 0)
                {
                    StringBuilder k_Message = new StringBuilder("The following counter definitions are invalid:\n");
                    foreach (ICounterDefinition k_CounterDefinition in k_InvalidCounters)
                    {
                        k_Message.Append(k_CounterDefinition.CategoryName ?? "null");
                        k_Message.Append("\\");
                        k_Message.Append(k_CounterDefinition.CounterName ?? "null");
                        k_Message.Append("\\");
                        k_Message.Append(k_CounterDefinition.InstanceName ?? "null");
                        k_Message.Append("@");
                        k_Message.Append(k_CounterDefinition.QueryInterval.ToString());
                        k_Message.Append('\n');
                    }
                    // Each bad entry is listed as category\counter\instance@interval, with null
                    // shown literally; for example a definition with no instance and a one-second
                    // interval appears as "Cat\Ctr\null@00:00:01".
                    throw new ArgumentException(k_Message.ToString());
                }
            }
        }

        /// <summary>
        /// Hands out a copied array, so callers can enumerate without holding the lock while
        /// counters are added or removed.
        /// </summary>
        IEnumerable<k_CounterBase> IPerformanceRepository.Counters
        {
            get
            {
                lock (m_k_Counters)
                {
                    return m_k_Counters.ToArray();
                }
            }
        }

        /// <param name="as_PerformanceDbFullName">A full path to the db. If null, a datbase will be created in memory.</param>
        public PerformanceRepository(IDbFactoryCreator dbFactoryCreator, IPerformanceCounterHelper counterCreator, string as_PerformanceDbFullName, ILoggerFactory loggerFactory)
        {
            Requires.NotNull(counterCreator, nameof(counterCreator));
            Requires.NotNull(dbFactoryCreator, nameof(dbFactoryCreator));

            Requires.NotNull(loggerFactory, nameof(loggerFactory));

            m_k_Logger = loggerFactory.Create("PerformanceRepository");
            
            // A null path is allowed here; Init only uses it when building the connection string
            // and when deciding whether to recover a broken file.
            m_s_PerformanceDbFullName = as_PerformanceDbFullName;
            m_k_PerfCounterHelper = counterCreator;

            // The provider factory is created once and reused to create the connection, the
            // commands and the parameters.
            m_k_ProviderFactory = dbFactoryCreator.Create();
        }

        /// <summary>
        /// Adds a counter.
        /// </summary>
        public void AddCounter(ICounterDefinition counterDefinition)
        {
            FailIfDisposed();
            // Rejects definitions with a null name or a non-positive interval before anything
            // touches the database.
            if (counterDefinition.CategoryName == null ||
                counterDefinition.CounterName == null ||
                counterDefinition.InstanceName == null ||
                counterDefinition.QueryInterval.Ticks < 1)
            {
                throw new ArgumentException("Invalid counter definition.");
            }
            // Each expanded definition is inserted and registered on its own, so if a later one
            // throws, the earlier ones stay inserted and registered.
            ICounterDefinition[] ak_Counters = ExpandCounterDefinition(counterDefinition);
            lock (m_k_Counters)
            {
                foreach (ICounterDefinition ak_Counter in ak_Counters)
                {
                    // Checks both the in-memory list and the database, so a definition already
                    // stored in principle_t but not loaded also counts as a duplicate.
                    if (ContainsCounter(ak_Counter))
                    {
                        throw new ArgumentException("Counter already exists in repository.");
                    }
                    // Parameters are positional, so the four Add calls must stay in the same order
                    // as the column list.
                    using (DbCommand cmd = CreateDbCommand("INSERT INTO principle_t (category, counter, instance, iquery) " +
                    "VALUES (?, ?, ?, ?)"))
                    {
                        cmd.Parameters.Add(CreateDbParameter(DbType.String, ak_Counter.CategoryName));
                        cmd.Parameters.Add(CreateDbParameter(DbType.String, ak_Counter.CounterName));
                        cmd.Parameters.Add(CreateDbParameter(DbType.String, ak_Counter.InstanceName));
                        cmd.Parameters.Add(CreateDbParameter(DbType.Int64, ak_Counter.QueryInterval.Ticks));
                        cmd.ExecuteNonQuery();
                    }
                    long idx;
                    // The new row's key is assigned by SQLite because iidx is an INTEGER PRIMARY
                    // KEY, so it is read back with a lookup on the same fields.
                    if (!TryGetIdx(ak_Counter, out idx))
                    {
                        throw new Exception("Failed to add counter.");
                    }

                    // Builds the live counter object from the stored key and registers it, which
                    // raises CounterAdded while this method still holds the lock.
                    k_CounterBase k_Counter = CreateCounter(idx, ak_Counter);
                    AddCounter(k_Counter);
                }
            }
        }

        /// <summary>
        /// Adds a sample to the database. 
        /// </summary>
        public void AddSample(k_CounterBase counter, DateTime timeStamp, float value)
        {
            Requires.NotNull(counter, nameof(counter));
            // The row is written before SampleAdded fires, so handlers see a sample that is
            // already stored.
            InternalAddSample(counter.Idx, timeStamp, value);
            // Handlers receive a fresh sample object built from the same timestamp and value, not
            // anything read back from the table.
            m_k_OnCounterSampleAdded?.Invoke(counter.CounterDefinition, new k_CounterSample(timeStamp, value));
        }

        /// <summary>
        /// A definition of null with a timestamp of zero ticks means all counters and no time
        /// filter, so every sample row is deleted.
        /// </summary>
        void IPerformanceRepository.ClearCounterData()
        {
            ((IPerformanceRepository)this).ClearCounterData(null, new DateTime(0));
        }

        /// <summary>
        /// Clears all data which was recorded to or after the given time. 
        /// </summary>
        public void ClearCounterData(DateTime ar_TimeStamp)
        {
            ((IPerformanceRepository)this).ClearCounterData(null, ar_TimeStamp);
        }

        /// <summary>
        /// Passes a zero timestamp, so every stored sample of the matching counters is deleted,
        /// whatever its time.
        /// </summary>
        public void ClearCounterData(ICounterDefinition ak_CounterDefinition)
        {
            ((IPerformanceRepository)this).ClearCounterData(ak_CounterDefinition, new DateTime(0));
        }

        /// <summary>
        /// Clears all data which was recorded to or after the given time. 
        /// </summary>
        void IPerformanceRepository.ClearCounterData(ICounterDefinition counterDefinition, DateTime time)
        {
            FailIfDisposed();
            DbCommand command;
            // Because && binds tighter than ||, the whole table is targeted either when the
            // definition is null or when all four fields hold their wildcard values together.
            if (counterDefinition == null ||
                counterDefinition.CategoryName == null &&
                counterDefinition.CounterName == null &&
                counterDefinition.InstanceName == null &&
                counterDefinition.QueryInterval.Ticks == -1)
            {
                command = CreateDbCommand("DELETE FROM perfdata_t");
            }
            else
            {
                // An instance of Any is rewritten to null before comparing with Matches, the same
                // form AddParametersToCommand uses to leave the instance out of its filter.
                if (counterDefinition.InstanceName == k_CounterDefinition.Any)
                {
                    counterDefinition = new k_CounterDefinition(counterDefinition.CategoryName, counterDefinition.CounterName,
                        null, counterDefinition.QueryInterval);
                }
                List<long> ai_CounterIdx = new List<long>();
                lock (m_k_Counters)
                {
                    foreach (k_CounterBase counter in m_k_Counters)
                    {
                        if (counter.CounterDefinition.Matches(counterDefinition))
                        {
                            ai_CounterIdx.Add(counter.Idx);
                        }
                    }
                }

                // With no matching counters the method returns before any command is created, so
                // nothing is deleted.
                if (ai_CounterIdx.Count < 1)
                {
                    return;
                }

                // The IN list holds long keys joined by ", "; for keys 3 and 7 the text becomes
                // "DELETE FROM perfdata_t WHERE iidx IN (3, 7)".
                command = CreateDbCommand(null);
                command.CommandText = $@"DELETE FROM perfdata_t
WHERE iidx IN ({string.Join(", ", ai_CounterIdx)})";
            }

            // Only a positive tick count adds a time filter, which is why the overloads pass new
            // DateTime(0) to mean no limit.
            if (time.Ticks > 0)
            {
                // The connector depends on whether a WHERE already exists; without a counter
                // filter the text becomes "DELETE FROM perfdata_t WHERE itimestamp >= ?", and with
                // one it becomes "... IN (3, 7) AND itimestamp >= ?".
                command.CommandText += (command.CommandText.Contains("WHERE") ? " AND" : " WHERE") + " itimestamp >= ?";
                command.Parameters.Add(CreateDbParameter(DbType.Int64, time.Ticks));
            }

            // The command was created before this lock, so it picks up any transaction
            // RemoveCounter holds at the time of the call.
            lock (m_k_Counters)
            {
                command.ExecuteNonQuery();
            }

            command.SafeDispose();
        }

        /// <summary>
        /// Checks if the repo already contains the given counter.
        /// </summary>
        public bool ContainsCounter(ICounterDefinition counterDefinition)
        {
            FailIfDisposed();
            // Any is rewritten to null so the memory check and the database lookup can match every
            // instance of the category and counter.
            if (counterDefinition.InstanceName == k_CounterDefinition.Any)
            {
                counterDefinition = new k_CounterDefinition(counterDefinition.CategoryName, counterDefinition.CounterName,
                    null, counterDefinition.QueryInterval);
            }
            lock (m_k_Counters)
            {
                foreach (k_CounterBase counter in m_k_Counters)
                {
                    if (counter.CounterDefinition.Matches(counterDefinition))
                    {
                        return true;
                    }
                }
            }

            // The database lookup throws ArgumentException for a null category or counter name or
            // a non-positive interval, so such a definition fails here rather than returning
            // false.
            long i_Idx;
            return TryGetIdx(counterDefinition, out i_Idx);
        }

        IEnumerable<ICounterData> IPerformanceRepository.GetCounterData()
        {
            return ((IPerformanceRepository)this).GetCounterData(null);
        }

        /// <summary>
        /// Gets counter data for the given counter.
        /// </summary>
        IEnumerable<ICounterData> IPerformanceRepository.GetCounterData(ICounterDefinition ak_Counter)
        {
            FailIfDisposed();
            // A null request is replaced by an all-null definition with an interval of -1 ticks,
            // the same shape the clear and filter code treat as no filter.
            ak_Counter ??= new k_CounterDefinition(null, null, null, new TimeSpan(-1));
            if (ak_Counter.InstanceName == k_CounterDefinition.Any)
            {
                ak_Counter = new k_CounterDefinition(ak_Counter.CategoryName, ak_Counter.CounterName,
                    null, ak_Counter.QueryInterval);
            }
            List<ICounterData> ak_CounterSamples = new List<ICounterData>();
            lock (m_k_Counters)
            {
                foreach (k_CounterBase k_LonginusCounter in m_k_Counters)
                {
                    if (k_LonginusCounter.CounterDefinition.Matches(ak_Counter))
                    {
                        // Each matching counter's samples are read from the database right away,
                        // so the returned list is fully built before the lock is released.
                        ak_CounterSamples.Add(ToCounterData(k_LonginusCounter));
                    }
                }
            }

            return ak_CounterSamples;
        }

        /// <summary>
        /// Initializes the repository and opens the Database.
        /// </summary>
        public void Init()
        {
            m_k_Connection = m_k_ProviderFactory.CreateConnection();
            // The path is concatenated as it is, so a null path yields "Data
            // Source=;Pooling=True".
            m_k_Connection.ConnectionString = "Data Source=" + m_s_PerformanceDbFullName + ";Pooling=True";

            try
            {
                m_k_Connection.Open();

                // InitializeDb logs and swallows its own errors, so an exception reaching the
                // catch comes from Open or from loading counter rows.
                InitializeDb();
                CreateCountersFromDbRows();
            }
            catch (Exception ex)
            {
                // Recovery applies only to a file-backed database; with no path the original
                // exception is rethrown unchanged.
                if (!string.IsNullOrEmpty(m_s_PerformanceDbFullName))
                {
                    m_k_Connection.Close();

                    // The file is handed to k_FileBackup with the argument 5 before it is deleted,
                    // so the unreadable database is removed only after that step.
                    k_FileBackup file = new(m_s_PerformanceDbFullName, 5);
                    file.Write(new byte[0]);
                    File.Delete(m_s_PerformanceDbFullName);
                    
                    // The same connection object is reopened on the freshly deleted path, and the
                    // schema and counters are rebuilt; an error during this second attempt is not
                    // caught.
                    m_k_Connection.Open();
                    InitializeDb();
                    CreateCountersFromDbRows();

                    // The warning is written only after recovery has succeeded, and it carries the
                    // first error's message.
                    m_k_Logger.Warn("Error while trying to open performance database at {db_path}: {message}", m_s_PerformanceDbFullName, ex.Message);
                }
                else
                {
                    throw;
                }
            }

            m_k_Logger.Info("Initialized");
        }

        /// <summary>
        /// Removes a counter.
        /// </summary>
        public bool RemoveCounter(ICounterDefinition counterDefinition)
        {
            // A category is required, so a removal request can never become the unfiltered delete
            // that would clear principle_t entirely.
            Requires.NotNull(counterDefinition, nameof(counterDefinition));
            Requires.Argument(counterDefinition.CategoryName != null, "category",
                "Counter category cannot be null.");
            FailIfDisposed();

            bool b_Result = false;
            // Any becomes null, so AddParametersToCommand leaves the instance out and every
            // instance of the counter is removed.
            if (counterDefinition.InstanceName == k_CounterDefinition.Any)
            {
                counterDefinition = new k_CounterDefinition(counterDefinition.CategoryName,
                    counterDefinition.CounterName, null, counterDefinition.QueryInterval);
            }
            try
            {
                lock (m_k_Counters)
                {
                    using DbTransaction transaction = m_k_Transaction = BeginDbTransaction();
                    // The delete text is built first, then ClearCounterData removes the sample
                    // rows while the in-memory counters still exist to resolve their keys, and
                    // only then are the principle_t rows deleted; all three steps share the
                    // transaction stored in m_k_Transaction.
                    using (DbCommand cmd = CreateDbCommand(null))
                    {
                        // Build command to remove counters
                        StringBuilder cmdBuilder = new StringBuilder("DELETE FROM principle_t");

                        AddParametersToCommand(counterDefinition, cmdBuilder, cmd);

                        cmd.CommandText = cmdBuilder.ToString();

                        // Remove data for the counters being removed
                        ClearCounterData(counterDefinition);

                        // Reports true only when at least one principle_t row was deleted;
                        // counters found only in memory still get removed below but yield false.
                        b_Result = cmd.ExecuteNonQuery() != 0;
                    }

                    // Remove counters from memory
                    List<k_CounterBase> counters = new List<k_CounterBase>();
                    // Matching counters are collected before removal, because
                    // RemoveCounter(k_CounterBase) changes the list being enumerated.
                    foreach (k_CounterBase k_Counter in m_k_Counters)
                    {
                        if (k_Counter.CounterDefinition.Matches(counterDefinition))
                        {
                            counters.Add(k_Counter);
                        }
                    }

                    if (counters.Count > 0)
                    {
                        foreach (k_CounterBase k_Counter in counters)
                        {
                            RemoveCounter(k_Counter);
                        }
                    }
                    // Commit runs only if every step succeeded; on an exception the using disposes
                    // the transaction uncommitted, which under ADO.NET rolls back the deletes.
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged rather than thrown, so callers learn of them only through
                // the false result.
                m_k_Logger.Info(ex, "Failed to remove counter ('{counter}'): {message}", counterDefinition, ex.Message);
                b_Result = false;
            }
            finally
            {
                // Cleared in every case so later commands are not bound to a finished transaction.
                m_k_Transaction = null;
            }
            return b_Result;
        }

        /// <summary>
        /// Expands a counter definition into definitions of related counter instances.
        /// </summary>
        private ICounterDefinition[] ExpandCounterDefinition(ICounterDefinition counterDefinition)
        {
            Requires.NotNull(counterDefinition, nameof(counterDefinition));
            // Only an instance of Any is expanded; any other definition is returned as a
            // one-element array.
            if (counterDefinition.InstanceName != k_CounterDefinition.Any)
            {
                return new ICounterDefinition[] { counterDefinition };
            }

            try
            {
                return m_k_PerfCounterHelper.ExpandCounterDefinition(counterDefinition);
            }
            catch (Exception ex)
            {
                m_k_Logger.Debug(ex, "No counters found under ({category}\\{counterName})", counterDefinition.CategoryName, counterDefinition.CounterName);
                // An expansion error yields an empty array, so adding an Any definition with no
                // instances adds nothing and throws nothing.
                return Array.Empty<ICounterDefinition>();
            }
        }

        /// <summary>
        /// Dispose the PerformanceRepository and its resources.
        /// </summary>
        public void Dispose()
        {
            m_k_Logger.Info("Disposing performance repository");
            // The flag makes a second call skip the cleanup, although the two log lines still run
            // on every call.
            if (!m_b_Disposed)
            {
                m_b_Disposed = true;
                lock (m_k_Counters)
                {
                    foreach (var counter in m_k_Counters)
                    {
                        // CounterRemoved fires for each counter before it is disposed, so handlers
                        // still get a live object.
                        m_k_OnCounterDeleted?.Invoke(counter);
                        counter.Dispose();
                    }
                    m_k_Counters.Clear();
                    m_k_Connection.Close();
                    m_k_Connection.Dispose();
                    // The helper's shared resources are released last, after every counter built
                    // from it has been disposed.
                    m_k_PerfCounterHelper.CloseSharedResources();
                }
            }
            m_k_Logger.Info("Performance repository disposed");
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Throws an ObjectDisposedException if this PerformanceRepository is disposed.
        /// </summary>
        private void FailIfDisposed()
        {
            if (m_b_Disposed)
            {
                throw new ObjectDisposedException("PerformanceRepository");
            }
        }

        /// <summary>
        /// Creates a counter from a counter index and a counter definition.
        /// </summary>
        private k_CounterBase CreateCounter(long idx, ICounterDefinition counterDefinition)
        {
            // Counter objects are built only by the helper, both for new rows and for rows loaded
            // from the database.
            return m_k_PerfCounterHelper.CreateCounter(idx, counterDefinition);
        }

        /// <summary>
        /// Initializes the Database.
        /// </summary>
        private void InitializeDb()
        {
            // The UNIQUE constraint covers category, counter and instance but not iquery, so one
            // instance cannot be stored twice with different intervals.
            DbCommand cmd_Counter = CreateDbCommand("CREATE TABLE IF NOT EXISTS principle_t (" +
            "iidx INTEGER PRIMARY KEY, " +
            "category TEXT NOT NULL, " +
            "counter TEXT NOT NULL, " +
            "instance TEXT NOT NULL, " +
            "iquery INTEGER NOT NULL, " +
            "UNIQUE(category, counter, instance))");
            DbCommand cmd_CounterIdx = CreateDbCommand("CREATE INDEX IF NOT EXISTS principle_idx " +
                "ON principle_t (category, counter, instance, iquery)");
            // ON CONFLICT REPLACE on (iidx, itimestamp) means a second sample for the same counter
            // at the same tick overwrites the first rather than failing.
            DbCommand cmd_Data = CreateDbCommand("CREATE TABLE IF NOT EXISTS perfdata_t (" +
                "iidx INTEGER, itimestamp INTEGER NOT NULL, valu REAL NOT NULL, " +
                "CONSTRAINT C_principle_in_data FOREIGN KEY (iidx) REFERENCES principle_t(iidx), " +
                "CONSTRAINT C_uniqueSample UNIQUE(iidx, itimestamp) ON CONFLICT REPLACE)");
            DbCommand cmd_DataIdx = CreateDbCommand("CREATE INDEX IF NOT EXISTS perfdata_idx " +
                "ON perfdata_t(iidx, itimestamp)");
            // Switches the database to SQLite's write-ahead log journal.
            DbCommand cmd_WalMode = CreateDbCommand("PRAGMA JOURNAL_MODE=WAL");
            // Statements run in order and the first failure stops the rest; the error is only
            // logged, so Init carries on against a possibly incomplete schema.
            try
            {
                cmd_Counter.ExecuteNonQuery();
                cmd_CounterIdx.ExecuteNonQuery();
                cmd_Data.ExecuteNonQuery();
                cmd_DataIdx.ExecuteNonQuery();
                cmd_WalMode.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                m_k_Logger.Error(ex, $"Database initialization failed: {ex.Message}");
            }
            cmd_Counter.SafeDispose();
            cmd_CounterIdx.SafeDispose();
            cmd_Data.SafeDispose();
            cmd_DataIdx.SafeDispose();
            cmd_WalMode.SafeDispose();
        }

        /// <summary>
        /// Writes a sample to the database.
        /// </summary>
        private void InternalAddSample(long iidx, DateTime timeStamp, float value)
        {
            using DbCommand cmd_InsertSample = CreateDbCommand(
@"REPLACE INTO perfdata_t (iidx, itimestamp, valu)
VALUES (?, ?, ?)");
            // Positional parameters follow the column order; the timestamp is stored as DateTime
            // ticks, so ToCounterData can rebuild it exactly.
            cmd_InsertSample.Parameters.Add(CreateDbParameter(DbType.Int64, iidx));
            cmd_InsertSample.Parameters.Add(CreateDbParameter(DbType.Int64, timeStamp.Ticks));
            // The float value is stored as a double and read back with GetFloat.
            cmd_InsertSample.Parameters.Add(CreateDbParameter(DbType.Double, value));
            // Executing under the shared lock keeps sample writes from overlapping other use of
            // the single connection.
            lock (m_k_Counters)
            {
                cmd_InsertSample.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Starts a new database transaction.
        /// </summary>
        private DbTransaction BeginDbTransaction()
        {
            // Also stores the transaction in the field so that every command created afterwards is
            // enlisted in it.
            return m_k_Transaction = m_k_Connection.BeginTransaction();
        }

        private void AddParametersToCommand(ICounterDefinition k_CounterDefinition, StringBuilder cmdBuilder, DbCommand cmd_Sqlite)
        {
            // A null or all-wildcard definition adds no WHERE clause, so the statement applies to
            // every row of the table.
            if (k_CounterDefinition == null ||
                k_CounterDefinition.CategoryName == null &&
                k_CounterDefinition.CounterName == null &&
                k_CounterDefinition.InstanceName == null &&
                k_CounterDefinition.QueryInterval.Ticks == -1)
            {
                return;
            }

            // Each non-wildcard field appends its condition and its parameter together, keeping
            // the ? marks and the positional parameters in the same order.
            cmdBuilder.Append(" WHERE");
            bool b_First = true;
            // For category "A", counter "B", instance null and a ten-second interval, the result
            // is " WHERE category=? AND counter=? AND iquery=?" with parameters "A", "B" and
            // 100000000.
            if (k_CounterDefinition.CategoryName != null)
            {
                if (!b_First)
                {
                    cmdBuilder.Append(" AND");
                }
                b_First = false;
                cmdBuilder.Append(" category=?");
                cmd_Sqlite.Parameters.Add(CreateDbParameter(DbType.String,
                    k_CounterDefinition.CategoryName));
            }
            if (k_CounterDefinition.CounterName != null)
            {
                if (!b_First)
                {
                    cmdBuilder.Append(" AND");
                }
                b_First = false;
                cmdBuilder.Append(" counter=?");
                cmd_Sqlite.Parameters.Add(CreateDbParameter(DbType.String,
                    k_CounterDefinition.CounterName));
            }
            if (k_CounterDefinition.InstanceName != null)
            {
                if (!b_First)
                {
                    cmdBuilder.Append(" AND");
                }
                b_First = false;
                cmdBuilder.Append(" instance=?");
                cmd_Sqlite.Parameters.Add(CreateDbParameter(DbType.String,
                    k_CounterDefinition.InstanceName));
            }
            // Only -1 ticks counts as no interval filter; zero or any other value is matched
            // exactly.
            if (k_CounterDefinition.QueryInterval.Ticks != -1)
            {
                if (!b_First)
                {
                    cmdBuilder.Append(" AND");
                }
                b_First = false;
                cmdBuilder.Append(" iquery=?");
                cmd_Sqlite.Parameters.Add(CreateDbParameter(DbType.Int64, k_CounterDefinition.QueryInterval.Ticks));
            }
        }

        /// <summary>
        /// Creates a database command with a given command string.
        /// </summary>
        private DbCommand CreateDbCommand(string s_CommandText)
        {
            DbCommand k_DbCommand = m_k_ProviderFactory.CreateCommand();
            k_DbCommand.CommandText = s_CommandText;
            k_DbCommand.Connection = m_k_Connection;
            // Attaches whatever transaction is current, so a command built inside RemoveCounter
            // runs in that transaction and one built elsewhere runs without one.
            k_DbCommand.Transaction = m_k_Transaction;
            return k_DbCommand;
        }

        /// <summary>
        /// Creates a database parameter with the given value.
        /// </summary>
        private DbParameter CreateDbParameter(DbType type, object value)
        {
            DbParameter db_Param = m_k_ProviderFactory.CreateParameter();
            db_Param.DbType = type;
            // Parameters are unnamed and bound by position to the ? marks in the command text.
            db_Param.Value = value;
            return db_Param;
        }

        /// <summary>
        /// Gets all the samples of a given counter datum.
        /// </summary>
        private ICounterData ToCounterData(k_CounterBase k_CounterBase)
        {
            FailIfDisposed();
            List<ICounterSample> c_Samples = new List<ICounterSample>();
            // Samples come back in ascending timestamp order.
            using (DbCommand cmd_TimeCounterRows = CreateDbCommand("SELECT itimestamp, valu FROM perfdata_t " +
                "WHERE iidx = ? ORDER BY itimestamp"))
            {
                cmd_TimeCounterRows.Parameters.Add(CreateDbParameter(DbType.Int64, k_CounterBase.Idx));
                lock (m_k_Counters)
                {
                    using DbDataReader reader = cmd_TimeCounterRows.ExecuteReader();
                    int ordTickstamp = reader.GetOrdinal("itimestamp");
                    int ordValue = reader.GetOrdinal("valu");
                    while (reader.Read())
                    {
                        // Stored ticks are turned back into a DateTime marked as UTC, whatever
                        // kind the caller passed to AddSample.
                        DateTime time = new DateTime(reader.GetInt64(ordTickstamp), DateTimeKind.Utc);
                        float value = reader.GetFloat(ordValue);
                        k_CounterSample sample = new k_CounterSample(time, value);
                        c_Samples.Add(sample);
                    }
                }
            }
            return new k_CounterData(k_CounterBase.CounterDefinition, c_Samples.ToArray());
        }

        /// <summary>
        /// Tries to get a counter index from a given counter description.
        /// </summary>
        private bool TryGetIdx(ICounterDefinition counterDefinition, out long idx)
        {
            FailIfDisposed();
            // The instance may be null here, and then the lookup matches any instance of the
            // category and counter.
            if (counterDefinition.CategoryName == null ||
                counterDefinition.CounterName == null ||
                counterDefinition.QueryInterval.Ticks < 1)
            {
                throw new ArgumentException("Invalid counter definition.");
            }
            using DbCommand cmd_SelectIdx = CreateDbCommand(null);
            StringBuilder builder = new StringBuilder("SELECT iidx FROM principle_t");
            // The definition's fields become the WHERE clause, so the lookup uses the same filter
            // rules as the removal delete.
            AddParametersToCommand(counterDefinition, builder, cmd_SelectIdx);
            cmd_SelectIdx.CommandText = builder.ToString();
            bool result;
            lock (m_k_Counters)
            {
                // SingleRow reads at most one row, so when several instances match only the first
                // key returned is reported.
                using (DbDataReader reader = cmd_SelectIdx.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if (!reader.HasRows)
                    {
                        // Zero is the fallback key when no row matches; callers must check the
                        // returned flag.
                        idx = 0;
                        result = false;
                    }
                    else
                    {
                        reader.Read();
                        idx = reader.GetInt64(reader.GetOrdinal("iidx"));
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Adds a new counter to this repository.
        /// </summary>
        private void AddCounter(k_CounterBase k_AddCounter)
        {
            // Callers such as AddCounter(ICounterDefinition) already hold this lock, so
            // CounterAdded handlers may run while it is still held.
            lock (m_k_Counters)
            {
                m_k_Counters.Add(k_AddCounter);
            }
            m_k_OnCounterAdded?.Invoke(k_AddCounter);
        }

        private void RemoveCounter(k_CounterBase k_RemoveCounter)
        {
            // CounterRemoved fires before the counter leaves the list, so handlers can still find
            // it among the repository's counters.
            m_k_OnCounterDeleted?.Invoke(k_RemoveCounter);
            lock (m_k_Counters)
            {
                m_k_Counters.Remove(k_RemoveCounter);
            }
        }

        /// <summary>
        /// Creates counter objects using counter data loaded from db rows.
        /// </summary>
        private void CreateCountersFromDbRows()
        {
            FailIfDisposed();
            using DbCommand cmd_Counter = CreateDbCommand("SELECT iidx, category, counter, instance, iquery FROM principle_t");
            // The reader stays open under the lock while counters are created and registered, so
            // each CounterAdded handler runs during the load.
            lock (m_k_Counters)
            {
                using DbDataReader reader = cmd_Counter.ExecuteReader();
                int ordIdx = reader.GetOrdinal("iidx");
                int ordCategory = reader.GetOrdinal("category");
                int ordCounter = reader.GetOrdinal("counter");
                int ordInstance = reader.GetOrdinal("instance");
                int ordQuery = reader.GetOrdinal("iquery");

                while (reader.Read())
                {
                    long idx = reader.GetInt64(ordIdx);
                    string category = reader.GetString(ordCategory);
                    string counter = reader.GetString(ordCounter);
                    string instance = reader.GetString(ordInstance);
                    // The stored interval is read back as ticks, matching how AddCounter wrote
                    // QueryInterval.Ticks.
                    TimeSpan query = new TimeSpan(reader.GetInt64(ordQuery));

                    ICounterDefinition counterDescription = new k_CounterDefinition(category, counter, instance, query);
                    k_CounterBase k_PerfCounter;
                    // A row whose counter cannot be created is logged and skipped, and it stays in
                    // principle_t for later lookups.
                    try
                    {
                        k_PerfCounter = CreateCounter(idx, counterDescription);
                        AddCounter(k_PerfCounter);
                    }
                    catch (Exception ex)
                    {
                        m_k_Logger.Debug(ex, "Failed to load counter ('{counterDefinition}') from Database: {message}", counterDescription, ex.Message);
                        continue;
                    }
                }
            }
        }
    }
}
