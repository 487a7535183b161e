/*
 * Keeps the client's jobs in memory and mirrors the persistent ones to an XML file so they survive
 * restarts. Jobs enter through TryAddJob, which rejects a second job with the same index and
 * subscribes persistent jobs to their save requests; adding, removing and each save request
 * rewrite the whole file. LoadJobs reads that file, recreates each job by name through the
 * supplied creator, fills in its index, arguments and sender, adds it without saving and then
 * calls AfterLoad. The job list is guarded by locking the list itself, and file access by locking
 * the path string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;

using Dralevio.Configuration.ReaderWriter;
using Dralevio.Framework;
using Dralevio.Longinus.Common;

using Microsoft;

using NLog;

namespace Dralevio.Longinus.Client.Net
{
    public class k_XmlClientJobManager : IClientJobManager, IDisposable
    {
        #region Members and Events

        /// <summary>
        /// Every read or change of this list outside CleanJobList runs inside lock (mk_Jobs).
        /// </summary>
        IList<IClientJob> mk_Jobs;
        /// <summary>
        /// A null path makes SaveJobs return at once, and LoadJobs also returns early because
        /// File.Exists is false for null.
        /// </summary>
        String ms_JobFileName;
        /// <summary>
        /// Used only on load, to turn stored job names back into jobs.
        /// </summary>
        IClientJobCreator mk_JobCreator;

        static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        #endregion Members and Events

        #region Construction

        public k_XmlClientJobManager(String as_JobFileName, IClientJobCreator ak_JobCreator)
        {
            mk_Jobs = new List<IClientJob>();
            ms_JobFileName = as_JobFileName;
            mk_JobCreator = ak_JobCreator;
        }

        #endregion Construction

        #region Methods

        /// <summary>
        /// Returns null when no creator accepts the name or the created job is not persistent;
        /// assigning Arguments is where a job such as SuspendedJob reads its extra fields.
        /// </summary>
        private IPersistentClientJob CreateJob(String as_JobIdx, String as_JobName, Dictionary<String, String> ak_Arguments, string senderAddress)
        {
            IPersistentClientJob lk_Job = mk_JobCreator.Create(as_JobName) as IPersistentClientJob;
            if (lk_Job != null)
            {
                lk_Job.JobIdx = as_JobIdx;
                lk_Job.Arguments = ak_Arguments;
                lk_Job.SenderAddress = senderAddress;
            }
            return lk_Job;
        }

        public void LoadJobs()
        {
            if (!File.Exists(ms_JobFileName))
                return;

            // The path string is the lock object, so LoadJobs and SaveJobs on this manager do not
            // touch the file at the same time.
            lock (ms_JobFileName)
            {
                try
                {
                    using (FileStream lk_JobStream = File.OpenRead(ms_JobFileName))
                    using (XmlReader lk_JobReader = XmlReader.Create(lk_JobStream))
                    {
                        LoadJobs(lk_JobReader);
                    }
                }
                catch (Exception e)
                {
                    // This is a fallback, if we can't read the job ... restore a defined state (delete the job file)
                    try
                    {
                        // Jobs parsed before the failure stay in the list; only the file is
                        // removed, so the next save writes just those jobs.
                        File.Delete(ms_JobFileName);
                        Log.Warn(e, "Could not read jobs. Trying to run with an empty job list. Deleted unreadable job file (" + ms_JobFileName + "). Exception reading jobs: " + e.Message);
                    }
                    catch (Exception e2)
                    {
                        Log.Error(e2, "Could neither read jobs nor delete the job file. Trying to run with an empty job list. Exception reading jobs: " + e.Message + "\nException deleting the file (" + ms_JobFileName + "): " + e2.Message);
                    }
                }
            }
        }

        public void CleanJobList()
        {
            foreach (IClientJob lk_Job in mk_Jobs)
            {
                // Disposes each job without saving, so the file still holds them afterwards.
                lk_Job.SafeDispose(null);
            }
            mk_Jobs.Clear();
        }

        /// <summary>
        /// Expects a ResumableJobs root whose Job elements contain Idx, Name, State, Progress, an
        /// optional SenderAddress and Arguments; other elements at the Job level are skipped.
        /// </summary>
        private void LoadJobs(XmlReader jobXmlReader)
        {
            Requires.NotNull(jobXmlReader, "jobXmlReader");

            k_XmlElementReader r = new k_XmlElementReader(jobXmlReader);

            // A wrong root throws here, and the public LoadJobs handles that by deleting the file.
            Assumes.True(r.Name == "ResumableJobs", "Could not load job information, invalid format!");
            r.MoveToNext();
            while (r.Type != e_ConfigurationNodeType.EndElement)
            {
                if (r.Name != "Job")
                {
                    r.Skip();
                    continue;
                }
                r.MoveToNext();

                Object jobIdx = null;
                Object jobName = null;
                Object jobState = null;
                Object jobProgress = null;
                Object senderAddress = null;
                Dictionary<String, String> jobArgs = null;

                while (r.Type != e_ConfigurationNodeType.EndElement)
                {
                    switch (r.Name)
                    {
                        case "Idx":
                            // A failed read throws, which aborts the whole load rather than just
                            // this job.
                            Assumes.True(r.TryReadValue(typeof(String), ref jobIdx), "Could not load job information, invalid format!");
                            break;
                        case "Name":
                            Assumes.True(r.TryReadValue(typeof(String), ref jobName), "Could not load job information, invalid format!");
                            break;
                        case "State":
                            Assumes.True(r.TryReadValue(typeof(String), ref jobState), "Could not load job information, invalid format!");
                            break;
                        case "Progress":
                            Assumes.True(r.TryReadValue(typeof(UInt16), ref jobProgress), "Could not load job information, invalid format!");
                            break;
                        case "Arguments":
                            jobArgs = ReadArguments(r);
                            break;
                        case "SenderAddress":
                            // SenderAddress is optional, so a failed read is not treated as an
                            // error.
                            r.TryReadValue(typeof(String), ref senderAddress);
                            break;
                    }
                }

                // A job lacking Idx, Name or an Arguments element is dropped silently; an empty
                // Arguments element still counts, giving an empty dictionary.
                if (jobIdx != null && jobName != null && jobArgs != null)
                {
                    // Create a job
                    e_JobExecutionState loadState;
                    // A missing or unknown state name falls back to Paused; SaveJobs writes the
                    // enum name, which parses back here.
                    if (jobState == null || !Enum.TryParse((String)jobState, out loadState))
                        loadState = e_JobExecutionState.Paused;

                    UInt16 loadProgress = 0;
                    // Progress was read as UInt16, so this unboxing cast matches.
                    if (jobProgress != null)
                        loadProgress = (UInt16)jobProgress;

                    IPersistentClientJob lk_Job = CreateJob((String)jobIdx, (String)jobName, jobArgs, (String)senderAddress);
                    if (lk_Job != null)
                    {
                        // Passing false skips the save for each loaded job, so the file being read
                        // is not rewritten during the load.
                        this.TryAddJob(lk_Job, false);
                        // If the add succeeded the job is already subscribed, so any save
                        // AfterLoad requests reaches this manager.
                        lk_Job.AfterLoad(loadState, loadProgress);
                    }
                }
                // Steps past the Job end element before looking at the next sibling.
                r.MoveToNext();
            }
        }

        private static Dictionary<string, string> ReadArguments(k_XmlElementReader reader)
        {
            // Names are case-insensitive; two arguments differing only by case make Add throw,
            // which fails the whole load.
            Dictionary<String, String> args = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);

            reader.MoveToNext();
            while (reader.Type != e_ConfigurationNodeType.EndElement)
            {
                if (reader.Name != "Argument")
                {
                    reader.Skip();
                    continue;
                }
                reader.MoveToNext();

                Object argName = null;
                Object argValue = null;

                while (reader.Type != e_ConfigurationNodeType.EndElement)
                {
                    switch (reader.Name)
                    {
                        case "Name":
                            Assumes.True(reader.TryReadValue(typeof(String), ref argName), "Could not load job information, invalid format!");
                            break;
                        case "Value":
                            Assumes.True(reader.TryReadValue(typeof(String), ref argValue), "Could not load job information, invalid format!");
                            break;
                    }
                }

                // Moves past the Argument end element; an entry missing Name or Value is skipped.
                reader.MoveToNext();
                if (argName != null && argValue != null)
                    args.Add((String)argName, (String)argValue);
            }
            // Leaves the reader past the Arguments end element, so the caller's loop continues
            // with the next Job child.
            reader.MoveToNext();

            return args;
        }

        /// <summary>
        /// Writes the format LoadJobs reads; only persistent jobs with an index are written, and
        /// arguments with null values are left out.
        /// </summary>
        private void SaveJobs(XmlWriter ak_XmlWriter)
        {
            using (k_XmlElementWriter lk_Writer = new k_XmlElementWriter(ak_XmlWriter))
            {
                lk_Writer.WriteStartDocument();

                lk_Writer.WriteStartElement("ResumableJobs");
                // GetJobs returns a copy, so the list lock is not held while writing.
                foreach (IClientJob lk_Job in GetJobs())
                {
                    IPersistentClientJob lk_PJob = lk_Job as IPersistentClientJob;
                    if (lk_PJob != null && lk_PJob.JobIdx != null)
                    {
                        lk_Writer.WriteStartElement("Job");
                        lk_Writer.WriteElement("Idx", lk_PJob.JobIdx);
                        lk_Writer.WriteElement("Name", lk_PJob.Name);
                        lk_Writer.WriteElement("State", lk_PJob.State.ToString());
                        // XmlConvert keeps the number culture-independent for the UInt16 read on
                        // load.
                        lk_Writer.WriteElement("Progress", XmlConvert.ToString(lk_PJob.Progress));
                        if (lk_PJob.SenderAddress != null)
                        {
                            lk_Writer.WriteElement("SenderAddress", lk_PJob.SenderAddress);
                        }
                        lk_Writer.WriteStartElement("Arguments");
                        foreach (KeyValuePair<String, String> kvp in lk_PJob.Arguments)
                        {
                            if (kvp.Value != null)
                            {
                                lk_Writer.WriteStartElement("Argument");
                                lk_Writer.WriteElement("Name", kvp.Key);
                                lk_Writer.WriteElement("Value", kvp.Value);
                                lk_Writer.WriteEndElement();
                            }
                        }
                        lk_Writer.WriteEndElement(); // Arguments
                        lk_Writer.WriteEndElement(); // Job
                    }
                }
                lk_Writer.WriteEndElement(); // ResumableJobs

                lk_Writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// Subscribed to every persistent job that is added, so any one job's save request rewrites
        /// the file with all jobs.
        /// </summary>
        public void SaveStateEventHandler(Object ak_Object, EventArgs ak_EventArgs)
        {
            SaveJobs();
        }

        /// <summary>
        /// Jobs with a null index skip the duplicate check, so any number of them can be added.
        /// Example: adding a job with index "7" while one with "7" exists returns false and changes
        /// nothing.
        /// </summary>
        public Boolean TryAddJob(IClientJob ak_Job, Boolean ab_SaveJobs)
        {
            lock (mk_Jobs)
            {
                IClientJob lk_FoundJob;
                // TryGetJob takes lock (mk_Jobs) again, which the Monitor allows for the thread
                // already holding it.
                if ((ak_Job.JobIdx != null) && TryGetJob(ak_Job.JobIdx, out lk_FoundJob))
                    return false;

                mk_Jobs.Add(ak_Job);
            }

            if (ak_Job is IPersistentClientJob)
                (ak_Job as IPersistentClientJob).SaveStateEvent += SaveStateEventHandler;

            if (ab_SaveJobs) {
                SaveJobs();
            }

            return true;
        }

        public IEnumerable<IClientJob> GetJobs()
        {
            lock (mk_Jobs) {
                // Returns a snapshot array so callers can iterate while jobs are added or removed.
                return mk_Jobs.ToArray();
            }
        }

        public IClientJob[] GetJobs(String as_JobName)
        {
            List<IClientJob> lk_FoundJobs = new List<IClientJob>();

            lock (mk_Jobs)
            {
                foreach (IClientJob lk_Job in mk_Jobs)
                {
                    // A null name matches every job; names compare ordinally and case-sensitively.
                    if ((as_JobName == null) || (lk_Job.Name == as_JobName))
                        lk_FoundJobs.Add(lk_Job);
                }
            }

            return lk_FoundJobs.ToArray();
        }

        public void SaveJobs()
        {
            if (ms_JobFileName == null)
                return;

            try
            {
                lock (ms_JobFileName)
                {
                    // File.Create truncates an existing file, so each save replaces its whole
                    // content.
                    using (FileStream lk_JobStream = File.Create(ms_JobFileName))
                    {
                        this.SaveJobs(XmlWriter.Create(lk_JobStream));
                    }
                }
            }
            catch (Exception e)
            {
                // Save errors are logged and swallowed, so callers never see them.
                Log.Error(e, "Exception saving jobs: " + e.Message);
            }
        }

        #endregion Methods

        #region IClientJobManager Members

        public Boolean TryAddJob(IClientJob ak_Job)
        {
            // The interface path always saves immediately.
            return this.TryAddJob(ak_Job, true);
        }

        /// <summary>
        /// Linear search returning the first job with this index; a null index throws rather than
        /// matching jobs without one.
        /// </summary>
        public Boolean TryGetJob(String as_JobIdx, out IClientJob ak_Job)
        {
            if (as_JobIdx == null)
                throw new ArgumentNullException("as_JobIdx", "Getting jobs without an idx is not supported.");

            lock (mk_Jobs)
            {
                foreach (IClientJob lk_Job in mk_Jobs)
                {
                    if ((lk_Job.JobIdx != null) && (lk_Job.JobIdx == as_JobIdx))
                    {
                        ak_Job = lk_Job;
                        return true;
                    }
                }
            }

            ak_Job = null;
            return false;
        }

        public Boolean TryRemoveJob(IClientJob ak_Job)
        {
            if (ak_Job == null)
                throw new ArgumentNullException("ak_Job");

            Boolean lb_Result;
            lock (mk_Jobs)
            {
                lb_Result = mk_Jobs.Remove(ak_Job);
            }

            // Only persistent jobs are unsubscribed and trigger a save; a job that was not in the
            // list changes nothing.
            if (lb_Result && ak_Job is IPersistentClientJob)
            {
                (ak_Job as IPersistentClientJob).SaveStateEvent -= SaveStateEventHandler;
                SaveJobs();
            }

            return lb_Result;
        }

        public Boolean TryRemoveJob(String as_JobIdx)
        {
            if (as_JobIdx == null)
                throw new ArgumentNullException("as_JobIdx", "Removing jobs without an idx is not supported.");

            Boolean lb_Result = false;
            Boolean lb_Save = false;
            lock (mk_Jobs)
            {
                foreach (IClientJob lk_Job in mk_Jobs)
                {
                    if ((lk_Job.JobIdx != null) && (lk_Job.JobIdx == as_JobIdx))
                    {
                        // Breaking right after Remove is required, because continuing the foreach
                        // over a modified List would throw InvalidOperationException.
                        lb_Result = mk_Jobs.Remove(lk_Job);
                        lb_Save = lb_Result && lk_Job is IPersistentClientJob;
                        break;
                    }
                }
            }

            if (lb_Save)
                SaveJobs();

            return lb_Result;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Clears without saving; callers wanting the jobs on disk must call SaveJobs first, as
            // the component does.
            CleanJobList();
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
