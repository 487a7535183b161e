/*
 * Runs a WMI job. It reads a query from the job arguments and gets instance data in one of two
 * ways: by running the query against the root\cimv2 namespace, or from an extension plugin chosen
 * by name. It then sends the result back over the connection as a WMI data command. Results are
 * kept in a static store keyed by the query string and shared by every instance of the job. With
 * the UpdatedOnly argument, the last data sent for each query is kept in the connection's context,
 * and data that has not changed is sent as null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security.Authentication;
using System.Threading.Tasks;

using Longinus.Client.Contracts.Monitoring;
using Longinus.Client.Contracts.Monitoring.Messages;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Storage;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.WmiExtension;
using Dralevio.Longinus.Common;

using SiteKiosk.Remote.Client;
using SiteKiosk.Remote.Client.Instrumentation;

namespace Dralevio.Longinus.Client.Jobs
{
    public class k_WMIClientJob : k_ClientJobBase
    {
        /// <summary>
        /// Bit OR'd into a property's CIM type code to mark an array value, as in WMI's CIM array
        /// flag; a string array gets its element type code combined with 0x2000.
        /// </summary>
        const int k_CimArrayFlag = 0x2000;
        /// <summary>
        /// The WMI date layout: 14 digits of date and time, a dot, six fractional digits and a
        /// literal +000 offset, always written from a value converted to UTC.
        /// </summary>
        const string k_WmiDateFormat = "yyyyMMddHHmmss.ffffff'+000'";

        static readonly TimeSpan s_CacheTime = TimeSpan.Zero;

        /// <summary>
        /// Static, so query results are shared by all job instances. The key is the query string
        /// alone, so the class name and plugin name play no part in a lookup. Entries are stored
        /// with the zero lifetime from s_CacheTime.
        /// </summary>
        static ExpirableDataStorage<string, IEnumerable<WmiInstanceData>> s_CachedData =
            new ExpirableDataStorage<string, IEnumerable<WmiInstanceData>>(s_CacheTime, false);

        private readonly ILogger m_Logger;
        /// <summary>
        /// Maps a plugin name to a creator. It may be null, and then every lookup in GetPlugin
        /// fails.
        /// </summary>
        private readonly Dictionary<string, Func<IWmiExtensionPlugin>> m_Factories;
        private readonly ILoggerFactory m_LoggerFactory;
        private readonly IWmiHelper m_WmiHelper;

        public k_WMIClientJob(
            ILoggerFactory loggerFactory,
            IWmiHelper wmiHelper, 
            Dictionary<string, Func<IWmiExtensionPlugin>> wellKnownNameToCreator)
            : base(ClientJobNames.k_WMI)
        {
            Microsoft.Requires.NotNull(loggerFactory, nameof(loggerFactory));
            Microsoft.Requires.NotNull(wmiHelper, nameof(wmiHelper));
            m_LoggerFactory = loggerFactory;
            m_Logger = loggerFactory.Create(nameof(k_WMIClientJob));
            m_WmiHelper = wmiHelper;
            m_Factories = wellKnownNameToCreator;
        }

        /// <summary>
        /// Creates a new plugin on each call. A null map or an unknown name throws. A failing
        /// creator is wrapped with the original exception kept as the inner one, so RunMethod gets
        /// either error as a plain Exception.
        /// </summary>
        IWmiExtensionPlugin GetPlugin(string className)
        {
            Func<IWmiExtensionPlugin> creator;
            if (m_Factories == null || !m_Factories.TryGetValue(className, out creator))
                throw new Exception("Plugin not found for " + className);
            try
            {
                return creator();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to create the plugin for " + className, ex);
            }
        }

        /// <summary>
        /// Returns true whenever the job finishes, including when it ends as a failure for a
        /// missing argument; errors from the query, the plugin or the send are thrown instead.
        /// Steps run in order: argument checks, cached or fresh data, the optional UpdatedOnly
        /// filter, then the send.
        /// </summary>
        protected async override Task<bool> RunMethod(ISuspendNextJob suspender)
        {
            bool retVal = false;
            string queryStr;
            // A missing QueryString argument ends the job as a failure without throwing.
            if (!Arguments.TryGetValue("QueryString", out queryStr))
            {
                Result = e_JobResult.Failure;
                ErrorMessage = "Neither Query nor Q arguments are given!";
                retVal = true;
            }
            else
            {
                // Defaults to 65535. An ItemLimit that does not parse as a ushort, such as "70000"
                // or "-1", also falls back to 65535.
                ushort itemLimit = ushort.MaxValue;
                string itemLimitStr;
                if (Arguments.TryGetValue("ItemLimit", out itemLimitStr))
                {
                    if (!ushort.TryParse(itemLimitStr, out itemLimit))
                        itemLimit = ushort.MaxValue;
                }
                IEnumerable<WmiInstanceData> wmiData;
                if (!s_CachedData.TryGetValue(queryStr, out wmiData))
                {
                    string clsName;
                    // A missing ClassName, or one equal to "wmi" in any case, takes the direct WMI
                    // path. Any other ClassName takes the plugin path, where the plugin itself is
                    // chosen by PluginName.
                    if (!Arguments.TryGetValue("ClassName", out clsName) ||
                        clsName.ToLower() == "wmi")
                    {
                        try
                        {
                            m_Logger.Trace("ExecuteQuery: {QueryStr}", queryStr);
                            wmiData = m_WmiHelper.ExecuteQuery("root\\cimv2", queryStr, itemLimit);
                        }
                        catch (Exception ex)
                        {
                            string msg = "Failed to execute query: " + queryStr + ", error: " + ex.Message;
                            // Wraps the error as a job failure carrying the query text and the
                            // original exception.
                            throw new k_ClientCommandException(Name, (int)e_JobResult.Failure, msg, false, ex);
                        }
                    }
                    else
                    {

                        string pluginName;
                        if (Arguments.TryGetValue("PluginName", out pluginName))
                        {
                            m_Logger.Trace("Retrieving wmi info from plugin: {PluginName}", pluginName);
                            var plugin = GetPlugin(pluginName);
                            plugin.Query = queryStr;
                            // The plugin name, not ClassName, becomes the Name of each returned
                            // instance.
                            wmiData = ConvertToWmiData(pluginName, plugin);
                            (plugin as IDisposable)?.Dispose();
                        }
                        else
                        {
                            // Returns early, so nothing is cached or sent when PluginName is
                            // missing.
                            Result = e_JobResult.Failure;
                            ErrorMessage = "Neither PluginName nor P arguments are given!";
                            retVal = true;
                            return retVal;
                        }
                    }
                    // Only freshly fetched data is stored; a cache hit skips this step.
                    s_CachedData.Set(queryStr, wmiData);
                }

                Dictionary<string, IEnumerable<WmiInstanceData>> sentDataCache = null;
                // Only the presence of UpdatedOnly matters, not its value.
                if (Arguments.ContainsKey("UpdatedOnly"))
                {
                    object contextVal;
                    // The sent-data dictionary lives in the connection's context under this job's
                    // type, so later runs of this job on the same connection compare against it.
                    if (Connection.Context.TryGetContext(this.GetType(), out contextVal))
                    {
                        sentDataCache = (Dictionary<string, IEnumerable<WmiInstanceData>>) contextVal;
                    }
                    else
                    {
                        sentDataCache = new Dictionary<string, IEnumerable<WmiInstanceData>>();
                        Connection.Context.TryAddContext(this.GetType(), sentDataCache);
                    }

                    // AddToCache returns false when the data matches what was last sent for this
                    // query. The command is then still sent, but with null data.
                    if (sentDataCache != null &&
                        /*IsNewData*/!AddToCache(queryStr, wmiData, sentDataCache))
                    {
                        wmiData = null; 
                    }
                }

                m_Logger.Trace("Executed query: {QueryStr}", queryStr);

                try 
                { 
                    using (var cmd = Connection.CommandFactory.WmiDataClientCommand(JobIdx, wmiData))
                    {
                        await Connection.SendCommandAsync(cmd, SenderAddress);
                    }
                }
                catch
                {
                    // If the send fails, the query's entry is dropped so the next UpdatedOnly run
                    // treats the same data as new and sends it again. The exception is then
                    // rethrown unchanged.
                    if (sentDataCache != null && wmiData != null)
                    {
                        sentDataCache.Remove(queryStr);
                    }
                    throw;
                }

                Progress = ushort.MaxValue;
                State = e_JobExecutionState.Completed;
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Returns true when the query has no earlier entry or its data differs, comparing element
        /// by element with SequenceEqual, and stores the new data in that case. For example, stored
        /// [A, B] against new [A, B] returns false and leaves the entry alone; against [A, C] it
        /// replaces the entry and returns true.
        /// </summary>
        private static bool AddToCache(string query, IEnumerable<WmiInstanceData> wmiData, IDictionary<string, IEnumerable<WmiInstanceData>> holder)
        {
            IEnumerable<WmiInstanceData> cachedData;
            if (holder.TryGetValue(query, out cachedData))
            {
                bool equal = cachedData.SequenceEqual(wmiData);
                if (!equal)
                {
                    holder.Remove(query);
                    holder.Add(query, wmiData);
                }
                return !equal;
            }
            holder.Add(query, wmiData);
            return true;
        }

        /// <summary>
        /// Reads the plugin's instances by index from 0 to InstanceCount - 1 and builds one record
        /// per instance, named after className. Each record gets one property record per key/value
        /// pair, in the order the plugin yields them.
        /// </summary>
        static List<WmiInstanceData> ConvertToWmiData(string className, IWmiExtensionPlugin plugin)
        {
            List<WmiInstanceData> wmiData = new List<WmiInstanceData>();

            for (int i = 0; i < plugin.InstanceCount; i++)
            {
                IEnumerable<KeyValuePair<string, object>> props = plugin.GetProperties(i);
                WmiInstanceData instanceData = new WmiInstanceData()
                {
                    Name = className,
                };
                foreach (KeyValuePair<string, object> prop in props)
                {
                    WmiPropertyData propObj = new WmiPropertyData()
                    {
                        Name = prop.Key
                    };
                    // Null values take the scalar branch: their type comes from GetCimType(null),
                    // and their single value is an empty string.
                    if (prop.Value == null || !prop.Value.GetType().IsArray)
                    {
                        propObj.Type = (int)Dralevio.Longinus.Client.Net.k_ClientJobBase.GetCimType(prop.Value);
                        var valueString = string.Empty;
                        if (prop.Value != null)
                        {
                            if (prop.Value is DateTime)
                            {
                                var dt = (DateTime) prop.Value;
                                dt = dt.ToUniversalTime();
                                valueString = dt.ToString( k_WmiDateFormat );
                            }
                            else
                            {
                                var formattable = prop.Value as IFormattable;
                                if (formattable != null)
                                {
                                    // Invariant culture keeps numbers the same across machine
                                    // settings, so 1.5 is written as "1.5" rather than "1,5".
                                    valueString = formattable.ToString(null,
                                        System.Globalization.CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    valueString = prop.Value.ToString();
                                }
                            }
                        }
                        propObj.Value.Add(valueString);
                    }
                    else
                    {
                        // Arrays get a list of elements instead of one value. Each element's plain
                        // ToString is added, so an int array {1, 2} becomes the values "1" and
                        // "2", with the array flag set in the type.
                        propObj.Type = (int)GetCimType(prop.Value) | k_CimArrayFlag;

                        if (prop.Value != null)
                        {
                            propObj.Value.AddRange(((Array)prop.Value).Cast<object>().Select(x => x.ToString()));
                        }
                    }

                    instanceData.Properties.Add(propObj);
                }
                wmiData.Add(instanceData);
            }
            return wmiData;
        }
    }
}
