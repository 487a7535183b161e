/*
 * Stores named statistics streams in a database reached through a DbProviderFactory.
 * core_definitions maps each stream name to an id and value type, and core_data holds timestamped
 * values per stream. k_StatisticsManager keeps an in-memory copy of the definitions, reloaded
 * after each insert. After construction that dictionary is the lock for both dictionary and
 * connection access. Streams must be added with AddDefinition before AddData accepts samples for
 * them. k_StatisticsManagerComponent creates either this database-backed manager or a
 * StatisticsManager depending on the Active argument, registers it in the service locator and
 * offers a job that works on it.
 */
namespace Dralevio.Longinus.Client.StatisticsSystem
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using global::System.Data;
    using global::System.Data.Common;
    using global::System.Text;
    using global::System.Xml;
    using global::System.Xml.Serialization;
    using Dralevio.Longinus.Common.SiteKiosk;
    using Common;
    using Common.Components;
    using Diagnostic;
    using Framework;
    using global::SiteKiosk.Remote.Client;
    using global::SiteKiosk.Remote.Client.Local;
    using global::SiteKiosk.Remote.Client.SiteKiosk;
    using Microsoft;
    using Dralevio.Common.Components;
    using Dralevio.Common.FileSystem;
    using Dralevio.Configuration.ConfigFile;
    using Dralevio.Data;
    using Dralevio.Longinus.Client.Net;
    using Dralevio.Longinus.Common;


    public class k_StatisticsManager : IStatisticsManager
    {
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private DbProviderFactory factory;
        /// <summary>
        /// The one connection every command uses; it is opened in Setup, and later access to it is
        /// serialized by locking definitions.
        /// </summary>
        private DbConnection dbConnection;


        /// <summary>
        /// Maps stream name to definition, mirroring core_definitions; the same instance serves as
        /// the lock object.
        /// </summary>
        private IDictionary<string, k_StreamDefinition> definitions;
        /// <summary>
        /// Assigned before Setup runs because Setup's recovery path reads it to delete and rebuild
        /// the database file.
        /// </summary>
        private string m_StatisticsDbFullName;


        public k_StatisticsManager( IDbFactoryCreator dbFactoryCreator, string as_StatisticsDbFullName )
        {
            m_StatisticsDbFullName = as_StatisticsDbFullName;
            Setup(dbFactoryCreator.Create(), $"Data Source={as_StatisticsDbFullName};FailIfMissing=False;Pooling=True;BinaryGUID=False");
        }

        /// <summary>
        /// Opens the connection, ensures the tables and loads the definitions. If any step throws
        /// and a database path is known, a backup is attempted, the file is deleted and the three
        /// steps are repeated on an empty database; a failure in that second attempt propagates.
        /// Without a path, the original exception is rethrown.
        /// </summary>
        private void Setup(DbProviderFactory dbFactory, string connString)
        {
            factory = dbFactory;
            dbConnection = factory.CreateConnection();

            dbConnection.ConnectionString = connString;
            definitions = new Dictionary<string, k_StreamDefinition>();

            try
            {
                dbConnection.Open();
                CreateTables();
                LoadDefinitions();
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(m_StatisticsDbFullName))
                {
                    dbConnection.Close();

                    try
                    {
                        var backup = new k_FileBackup( m_StatisticsDbFullName, 5 );
                        // Writes an empty byte array through k_FileBackup; any failure here is
                        // ignored so the rebuild goes on.
                        backup.Write( new byte[0] );
                    }
                    catch
                    {
                    }

                    // Deleting the file discards all stored definitions and samples; the warning
                    // is logged only after the rebuild has succeeded.
                    File.Delete( m_StatisticsDbFullName );
                    dbConnection.Open();
                    CreateTables();
                    LoadDefinitions();
                    log.Warn($"Deleted broken db {m_StatisticsDbFullName}: {ex.Message}");
                }
                else
                {
                    throw;
                }
            }
        }


        /// <summary>
        /// Creates the tables and indexes only when missing, so it is harmless on every start.
        /// Exceptions are ignored here and only show up later when LoadDefinitions queries
        /// core_definitions.
        /// </summary>
        private void CreateTables()
        {
            try
            {
                dbConnection.ExecuteNonQuery(@"CREATE TABLE IF NOT EXISTS core_definitions (
  idx INTEGER PRIMARY KEY AUTOINCREMENT,
  name     VARCHAR(255) UNIQUE,
  valuetype      VARCHAR(100)
)");

                // Samples reference definitions by idx. timestamp holds DateTime ticks, so
                // ordering by it is chronological, and value holds whatever the provider stores
                // for a DbType.Object parameter.
                dbConnection.ExecuteNonQuery(@"CREATE TABLE IF NOT EXISTS core_data (
  idx_stream INTEGER NOT NULL,
  timestamp INTEGER NOT NULL,
  value  BLOB NOT NULL,
  FOREIGN KEY(idx_stream) REFERENCES core_definitions(idx)
)" );

                dbConnection.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS i_stream ON core_data (
  idx_stream
)");

                dbConnection.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS i_value ON core_data (
  value
)");

                dbConnection.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS i_timestamp ON core_data (
  timestamp
)" );
            }
            catch ( Exception )
            {
                
            }
            
        }

        /// <summary>
        /// Replaces the dictionary contents with the rows of core_definitions. Value types are
        /// parsed back from the names AddDefinition wrote via ToString, so an unknown name in the
        /// table makes Enum.Parse throw. The lock is reentrant, so AddDefinition can call this
        /// while already holding it.
        /// </summary>
        private void LoadDefinitions()
        {
            using (var cmd = dbConnection.CreateCommand(@"SELECT idx, name, valuetype FROM core_definitions" ))
            {
                lock ( definitions )
                {
                    definitions.Clear();

                    using ( var reader = cmd.ExecuteReader() )
                    {
                        while ( reader.Read() )
                        {
                            definitions.Add( reader.GetString(1), new k_StreamDefinition( reader.GetInt64(0), reader.GetString(1), (e_StatisticsValueType) Enum.Parse( typeof(e_StatisticsValueType), reader.GetString(2) ) ) );
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// Builds a DELETE whose WHERE clause holds only the given filters. (null, MinValue)
        /// deletes every sample. A definition with Idx 3 and MinValue gives "idx_stream = ?" bound
        /// to 3. (null, t) gives "timestamp &lt;= ?" bound to t.Ticks. Both filters are joined by
        /// AND, with parameters in placeholder order.
        /// </summary>
        private void ClearData(k_StreamDefinition awc_Definition, DateTime ar_TimeStamp)
        {
            using ( var cmd = dbConnection.CreateCommand() )
            {
                StringBuilder sb = new StringBuilder(@"DELETE FROM core_data", 128);
                // A null definition and DateTime.MinValue each mean no filter on that column.
                if ( awc_Definition != null || ar_TimeStamp > DateTime.MinValue )
                {
                    sb.Append(" WHERE ");

                    if ( awc_Definition != null )
                    {
                        sb.Append(" idx_stream = ? ");
                        cmd.AddParameter( awc_Definition.Idx );
                    }

                    if ( ar_TimeStamp  > DateTime.MinValue )
                    {
                        if ( awc_Definition != null )
                        {
                            sb.Append(" AND ");
                        }

                        sb.Append(" timestamp <= ? ");
                        // Compares ticks, matching how AddData stores timestamps, so samples at
                        // exactly the given time are deleted too.
                        cmd.AddParameter( ar_TimeStamp.Ticks);
                    }
                }
                
                cmd.CommandText = sb.ToString();
                
                lock ( definitions )
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reads the stream's samples oldest first, rebuilding timestamps from ticks as UTC; values
        /// keep whatever type the provider returns. Any database error yields null instead of an
        /// exception.
        /// </summary>
        private IStreamData LoadData( k_StreamDefinition awc_Definition )
        {
            {
                var samples = new List<IStatisticsSample<Object>>();
                lock (definitions)
                {
                    try
                    {
                        using (var cmd = dbConnection.CreateCommand(@"SELECT timestamp, value FROM core_data WHERE idx_stream = ? ORDER BY timestamp ASC"))
                        {
                            cmd.AddParameter(awc_Definition.Idx);
                            using (var reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    samples.Add(new k_StatisticsSample<Object>(new DateTime(reader.GetInt64(0), DateTimeKind.Utc), reader.GetValue(1)));
                                }
                            }
                        }
                    }
                    catch
                    {
                        return null;
                    }
                    
                }
                return new StatisticsStreamData( awc_Definition, samples.ToArray());
            }

        }

        /// <summary>
        /// Raised after each AddData call outside the lock, even when an insert failed and was only
        /// logged or ignored.
        /// </summary>
        public event Action<IStatisticsManager> SampleAdded;

        /// <summary>
        /// An unknown stream name throws before anything is written or SampleAdded is raised; an
        /// insert failure is only logged.
        /// </summary>
        public void AddData<T>( string as_StreamName, IStatisticsSample<T> ak_Sample )
        {
            lock ( definitions )
            {
                k_StreamDefinition def;
                if ( !definitions.TryGetValue( as_StreamName, out def ) )
                {
                    throw new ArgumentOutOfRangeException( nameof(as_StreamName), "no stream with that name" );
                }

                try
                {
                    using ( var cmd = dbConnection.CreateCommand(@"INSERT INTO core_data (idx_stream, timestamp, value) VALUES (?, ?, ?)"))
                    {
                        cmd.AddParameter( def.Idx );
                        cmd.AddParameter( ak_Sample.UtcTimeStamp.Ticks );
                        // Typed as DbType.Object so any sample type T can be bound to the value
                        // column.
                        cmd.AddParameter( DbType.Object, ak_Sample.Value );
                        cmd.ExecuteNonQuery();
                    }
                }
                catch ( Exception ex)
                {
                    log.Warn( ex, "not possible" );
                }
            }

            SampleAdded?.Invoke(this);
        }

        /// <summary>
        /// Inserts one row per sample, enumerating ak_Samples while holding the lock. The first
        /// failing insert ends the loop silently, and rows already inserted stay because no
        /// transaction wraps them. An empty sequence inserts nothing but still raises SampleAdded.
        /// </summary>
        public void AddData<T>( string as_StreamName, IEnumerable<IStatisticsSample<T>> ak_Samples )
        {
            lock ( definitions )
            {
                k_StreamDefinition def;
                if ( !definitions.TryGetValue( as_StreamName, out def ) )
                {
                    throw new ArgumentOutOfRangeException( nameof(as_StreamName), "no stream with that name" );
                }

                try
                {
                    foreach ( var sample in ak_Samples )
                    {
                        using ( var cmd = dbConnection.CreateCommand(@"INSERT INTO core_data (idx_stream, timestamp, value) VALUES (?, ?, ?)" ))
                        {
                            cmd.AddParameter( def.Idx );
                            cmd.AddParameter( sample.UtcTimeStamp.Ticks );
                            cmd.AddParameter( DbType.Object, sample.Value );
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch ( Exception  )
                {
                }
            }

            SampleAdded?.Invoke(this);
        }

        /// <summary>
        /// Rejects a name already in the dictionary, inserts the row, then reloads every definition
        /// so the dictionary gains the idx assigned by the database. The name column is also
        /// UNIQUE, so a name present in the table but not in the dictionary makes the insert throw.
        /// </summary>
        public void AddDefinition( IStreamDefinition ak_StreamDefinition )
        {
            lock ( definitions )
            {
                if ( definitions.ContainsKey( ak_StreamDefinition.Name ) )
                {
                    throw new ArgumentException( "stream with that name already exists", nameof(ak_StreamDefinition) );
                }

                using ( var cmd = dbConnection.CreateCommand(@"INSERT INTO core_definitions (name, valuetype) VALUES (?, ?)" ))
                {
                    cmd.AddParameter( ak_StreamDefinition.Name );
                    cmd.AddParameter( ak_StreamDefinition.ValueType.ToString() );
                    cmd.ExecuteNonQuery();
                }

                LoadDefinitions();
            }
        }

        /// <summary>
        /// Every public ClearData overload funnels into the private one, passing null or MinValue
        /// for the filter it does not use.
        /// </summary>
        public void ClearData()
        {
            ClearData((k_StreamDefinition)null, DateTime.MinValue);
        }

        public void ClearData( DateTime ar_TimeStamp )
        {
            ClearData( (k_StreamDefinition)null, ar_TimeStamp );
        }

        public void ClearData( string as_StreamName )
        {
            ClearData( as_StreamName, DateTime.MinValue );
        }

        /// <summary>
        /// Unknown names throw ArgumentOutOfRangeException; the definition lookup and the delete
        /// each take the lock separately.
        /// </summary>
        public void ClearData( string as_StreamName, DateTime ar_TimeStamp )
        {
            if ( GetDefinition( as_StreamName ) is k_StreamDefinition definition )
            {
                ClearData( definition, ar_TimeStamp );
            }
            else
            {
                throw new ArgumentOutOfRangeException( nameof(as_StreamName), "no stream with that name" );
            }
        }

        public bool ContainsDefinition( string as_StreamName )
        {
            lock ( definitions )
            {
                return definitions.ContainsKey( as_StreamName );
            }
        }

        /// <summary>
        /// Returns only streams whose data loaded and holds at least one sample; a stream whose
        /// query failed is skipped rather than reported.
        /// </summary>
        public IEnumerable<IStreamData> GetData()
        {
            lock ( definitions )
            {
                List<IStreamData> result = new List<IStreamData>();

                foreach ( var streamDefinition in definitions.Values )
                {
                    var streamData = LoadData( streamDefinition );
                    if ( streamData != null && streamData.GetData<Object>().Length > 0 )
                    {
                        result.Add( streamData );
                    }
                }

                return result.ToArray();
            }
        }

        /// <summary>
        /// Unlike the parameterless GetData, this returns a stream even when it is empty, and null
        /// when reading failed.
        /// </summary>
        public IStreamData GetData( string as_StreamName )
        {
            if ( GetDefinition( as_StreamName ) is k_StreamDefinition def )
            {
                return LoadData( def );
            }
            else
            {
                throw new ArgumentOutOfRangeException( nameof(as_StreamName), "no stream with that name" );
            }
        }

        private IStreamDefinition GetDefinition(string as_StreamName)
        {
            k_StreamDefinition result;
            lock ( definitions )
            {
                definitions.TryGetValue( as_StreamName, out result );
            }

            return result;
        }

        /// <summary>
        /// Returns a snapshot array, so callers can enumerate it after the lock is released.
        /// </summary>
        public IEnumerable<IStreamDefinition> GetDefinitions()
        {
            lock ( definitions )
            {
                return definitions.Values.ToArray();
            }
        }

        /// <summary>
        /// Deletes the stream's samples first, so no core_data row references the removed idx, then
        /// deletes the definition row. Returns false for an unknown name or when no definition row
        /// was deleted; in that second case the samples are already gone and the dictionary entry
        /// remains.
        /// </summary>
        public bool RemoveDefiniton( string as_StreamName )
        {
            lock ( definitions )
            {
                if ( definitions.TryGetValue( as_StreamName, out var streamDef ) )
                {
                    ClearData( streamDef, DateTime.MinValue );

                    using ( var cmd = dbConnection.CreateCommand("DELETE FROM core_definitions WHERE name = ?" ) )
                    {
                        cmd.AddParameter( streamDef.Name );
                        if ( cmd.ExecuteNonQuery() > 0 )
                        {
                            definitions.Remove( streamDef.Name );
                            return true;
                        }
                    }
                }

                return false;
            }
        }
    }

    /// <summary>
    /// Configured through StatisticManagerComponentArguments; Initialize rejects null or any other
    /// argument type.
    /// </summary>
    [ComponentConfigurationType(typeof(StatisticManagerComponentArguments))]
    public class k_StatisticsManagerComponent : Dralevio.Common.Components.IComponent, IClientJobCreator
    {
        /// <summary>
        /// Config files internal statistics db to file location
        /// </summary>
        [XmlRoot( "Arguments", Namespace = "http://schemas.vendor.example/Pcf/LoaderConfig/2006" )]
        public class StatisticManagerComponentArguments
        {
            /// <summary>
            /// Database file path. It may contain placeholders expanded through
            /// IProductEnvironmentDescription.ExpandPath, and it is required only when Active is
            /// true.
            /// </summary>
            [XmlElement("StatisticsDbFullName")]
            public string StatisticsDbFullName { get; set; }

            /// <summary>
            /// When false, Initialize creates a StatisticsManager instead of the database-backed
            /// manager, and no path is needed.
            /// </summary>
            [XmlElement( "Active" )]
            public bool Active { get; set; }

        }



        private IStatisticsManager statisticsManager;
        private Dralevio.Common.Components.IServiceLocator serviceLocator;
        private IProxyClientJobCreator proxyClientJobCreator;

        /// <summary>
        /// Validates the arguments, then picks the manager: with Active set, the path is expanded
        /// and the database is opened; otherwise a StatisticsManager is created. The manager is
        /// registered in the locator. When a proxy job creator exists, this component is added to
        /// it; without one, jobs cannot be created through it.
        /// </summary>
        public void Initialize( Dralevio.Common.Components.IServiceLocator serviceLocator, object argObject )
        {
            Requires.NotNull( argObject, nameof(argObject) );
            Requires.Argument( argObject is StatisticManagerComponentArguments, nameof(argObject), $"must be of type {typeof(StatisticManagerComponentArguments).FullName}" );
            var args = argObject as StatisticManagerComponentArguments;

            if ( args.Active )
            {
                // Checked before the locator is stored or used, so a missing path fails Initialize
                // without side effects.
                Verify.Operation( args.StatisticsDbFullName != null, "No statistics connection string given" );
            }
            
            this.serviceLocator = serviceLocator;

            if ( args.Active )
            {
                string statisticsDbFullName
                    = serviceLocator.FindThrow<IProductEnvironmentDescription>().ExpandPath(args.StatisticsDbFullName);
                statisticsManager = new k_StatisticsManager( serviceLocator.FindThrow<IDbFactoryCreator>(), statisticsDbFullName );
            }
            else
            {
                statisticsManager = new StatisticsManager();
            }

            serviceLocator.TryRegister( statisticsManager );

            if ( serviceLocator.TryFind( out proxyClientJobCreator ) )
            {
                proxyClientJobCreator.AddJobCreator( this );
            }
        }

        /// <summary>
        /// The single supported job name, as a fresh array on each read.
        /// </summary>
        public string[] SupportedJobs => new[] { k_StatsDefinitionsClientJob.c_CmdIdStatsDefinition };

        public IClientJob Create( string as_Name )
        {
            // Every created job shares the one statistics manager chosen in Initialize.
            return IsSupported( as_Name ) ? new k_StatsDefinitionsClientJob( statisticsManager ) : null;
        }

        public bool IsSupported( string as_Name )
        {
            return Array.IndexOf( SupportedJobs, as_Name ) != -1;
        }

        public object FindService( Type ak_Type )
        {
            if ( ak_Type == typeof(IStatisticsManager) )
            {
                return statisticsManager;
            }

            return null;
        }

        /// <summary>
        /// Reverses Initialize's registrations: the manager leaves the locator and this component
        /// leaves the proxy job creator.
        /// </summary>
        public void Dispose()
        {
            if ( serviceLocator != null )
            {
                serviceLocator.TryUnregister( statisticsManager );
            }

            proxyClientJobCreator?.RemoveJobCreator( this );
            proxyClientJobCreator = null;
            serviceLocator = null;
            statisticsManager = null;
        }
    }
}
