/*
 * Defines a persistent job that does no work of its own and only carries the name of another job,
 * its UTC creation time and an idle timeout read from its arguments. A job built with a name
 * writes the name and creation ticks into the argument dictionary it exposes, so the XML job
 * manager persists them. A job built with the parameterless constructor, as when recreated on
 * load, reads both back once its Arguments are assigned. IsTimedOut adds the timeout to the
 * creation time and compares the sum with the current UTC time, so one of those two paths must
 * have set the creation time first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Net
{
    public class SuspendedJob : k_PersistentClientJobBase
    {
        private static readonly string JobNameArg = "_inner_job_name";
        private static readonly string CreationTimeUtcArg = "_creation_time_utc";
        private static readonly string TimeoutArg = "UserIdleTimeout";
        private static readonly string UserIdleRequiredArg = "UserIdleRequired";

        private DateTime creationTimeUtc;
        private bool readPropertiesFromArgs;

        /// <summary>
        /// True only when the UserIdleRequired value equals "true" ignoring case and the timeout
        /// parses to a positive number of minutes.
        /// </summary>
        public static bool IsUserIdleRequired(IDictionary<string, string> args)
        {
            if (args == null)
            {
                return false;
            }

            if (!args.ContainsKey(UserIdleRequiredArg) ||
                !String.Equals(args[UserIdleRequiredArg], "true", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return UserIdleTimeoutInMin(args) > 0;
        }

        public static int UserIdleTimeoutInMin(IDictionary<string, string> args)
        {
            int retVal = -1;
            if (args != null && args.ContainsKey(TimeoutArg))
            {
                // TryParse resets retVal to 0 on a bad value, so a missing key gives -1 and an
                // unparsable one gives 0; neither counts as required.
                Int32.TryParse(args[TimeoutArg], out retVal);
            }

            return retVal;
        }

        public SuspendedJob()
            : base("SuspendedJob")
        {
            creationTimeUtc = new DateTime();
            NameOfJobToSuspend = null;
            readPropertiesFromArgs = true;
        }

        public SuspendedJob(string nameOfJobToSuspend)
            : base("SuspendedJob")
        {
            if (String.IsNullOrEmpty(nameOfJobToSuspend))
            {
                throw new ArgumentException("name is null or empty");
            }

            this.creationTimeUtc = DateTime.UtcNow;
            this.NameOfJobToSuspend = nameOfJobToSuspend;
            this.readPropertiesFromArgs = false;
        }

        public String NameOfJobToSuspend { get; private set; }

        public TimeSpan Timeout
        {
            get
            {
                return TimeSpan.FromMinutes(UserIdleTimeoutInMin(base.Arguments));
            }
        }

        public bool IsTimedOut
        {
            get
            {
                // The default DateTime means neither the named constructor nor the Arguments
                // setter has run.
                if (this.creationTimeUtc == new DateTime())
                {
                    throw new InvalidOperationException();
                }

                // Example: created at 10:00 with a 30-minute timeout, this turns true after 10:30
                // UTC.
                return this.creationTimeUtc + Timeout < DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Only sets the state and returns a completed task; the job has nothing else to run.
        /// </summary>
        protected override Task<bool> RunMethod(ISuspendNextJob suspender)
        {
            this.State = e_JobExecutionState.RunStarted;
            return Task.FromResult(true);
        }

        protected override Task<bool> PauseMethod()
        {
            this.State = e_JobExecutionState.Paused;
            return Task.FromResult(true);
        }

        public override IDictionary<string, string> Arguments
        {
            get
            {
                // Adding the two keys to the copy throws ArgumentException if the base arguments
                // already contain either of them.
                return this.readPropertiesFromArgs
                    ? base.Arguments
                    : new Dictionary<string, string>(base.Arguments)
                {
                    { JobNameArg, this.NameOfJobToSuspend },
                    { CreationTimeUtcArg, this.creationTimeUtc.Ticks.ToString(CultureInfo.InvariantCulture) }
                };
            }
            set
            {
                base.Arguments = value;
                // A missing name or ticks key throws KeyNotFoundException here; the ticks are
                // turned back into a UTC DateTime.
                if (this.readPropertiesFromArgs)
                {
                    this.NameOfJobToSuspend = base.Arguments[JobNameArg];
                    this.creationTimeUtc = new DateTime(Int64.Parse(base.Arguments[CreationTimeUtcArg]), DateTimeKind.Utc);
                }
            }
        }

        public override bool IsStartedAfterLoad
        {
            get
            {
                return true;
            }
        }
    }
}
