using System;
using System.Globalization;

namespace Dralevio.Longinus.Client.PerformanceSystem
{
	/// <summary>
	/// Defines a performance counter, which can be instatiated by an <see cref="IPerformanceMonitor"/>, leading to a CCounter instance that performs collection.
	/// </summary>
	public class k_CounterDefinition : ICounterDefinition
	{
		private const string AppInstancePre = "$(MonitoredApp";
		private const string AppInstanceTemplate = "$(MonitoredApp{0})";

		/// <summary>The instance name that stands for all instances of the counter.</summary>
		public const string Any = "*";

        /// <summary>
        /// Creates an instance name for a monitored App, it can be added to the instanceName value of a <see cref="ICounterDefinition"/>.
        /// </summary>
        /// <param name="ai_AppIndex">Zero-based index of the monitored app.</param>
        /// <returns>An Instance name that can be used with performance counters.</returns>
        public static string GetMonitoredAppInstanceName(int ai_AppIndex)
		{
			return string.Format(CultureInfo.InvariantCulture.NumberFormat, AppInstanceTemplate, ai_AppIndex + 1);
		}

        public static bool IsMonitoredAppInstanceName(string instanceName, out int appIndex)
        {
            if (instanceName != null &&
                instanceName.StartsWith(AppInstancePre, StringComparison.OrdinalIgnoreCase) &&
                instanceName.EndsWith(")", StringComparison.OrdinalIgnoreCase) &&
                int.TryParse(
                    instanceName.Substring(AppInstancePre.Length, instanceName.Length - AppInstancePre.Length - 1),
                    NumberStyles.None, CultureInfo.InvariantCulture.NumberFormat, out appIndex))
            {
                appIndex = appIndex - 1;
                return true;
            }
            appIndex = -1;
            return false;
        }

        /// <summary>
        /// Utile for in-code counter instance spanning.
        /// </summary>
        /// <param name="source">The source CounterDefinition.</param>
        /// <param name="instanceName">Newly assigned instance name.</param>
        public static k_CounterDefinition CloneInstance(ICounterDefinition source, string instanceName)
		{
			return new k_CounterDefinition(source.CategoryName, source.CounterName, instanceName, source.QueryInterval);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="categoryName"></param>
		/// <param name="counterName"></param>
		public k_CounterDefinition(string categoryName, string counterName) : this(categoryName, counterName, null, new TimeSpan(-1)) { }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="categoryName"></param>
		/// <param name="counterName"></param>
		/// <param name="instanceName"></param>
		public k_CounterDefinition(string categoryName, string counterName, string instanceName) : this(categoryName, counterName, instanceName, new TimeSpan(-1)) { }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="categoryName"></param>
		/// <param name="counterName"></param>
		/// <param name="instanceName"></param>
		/// <param name="queryInterval"></param>
		public k_CounterDefinition(string categoryName, string counterName, string instanceName, TimeSpan queryInterval)
		{
			CategoryName = categoryName;
			CounterName = counterName;
			InstanceName = instanceName;
			QueryInterval = queryInterval;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		public k_CounterDefinition(ICounterDefinition counterDefinition)
				: this(counterDefinition.CategoryName, counterDefinition.CounterName, counterDefinition.InstanceName, counterDefinition.QueryInterval)
		{ }

		/// <summary>
		/// Gets the category, if null undefined.
		/// </summary>
		public string CategoryName { get; private set; }

		/// <summary>
		/// Gets the counter, if null undefined.
		/// </summary>
		public string CounterName { get; private set; }

		/// <summary>
		/// Gets the instance, if null undefined.
		/// </summary>
		public string InstanceName { get; private set; }

		/// <summary>
		/// Gets the query interval. Negative if undefined.
		/// </summary>
		public TimeSpan QueryInterval { get; private set; }

		/// <summary>
		/// Gets if the current and the other instance match on all defined (not null) properties.
		/// </summary>
		/// <param name="otherDefinition">The other instance.</param>
		/// <returns>True, if they match.</returns>
		public bool Matches(ICounterDefinition otherDefinition)
		{
			if (CategoryName != null && otherDefinition.CategoryName != null && CategoryName != otherDefinition.CategoryName)
				return false;
			if (CounterName != null && otherDefinition.CounterName != null && CounterName != otherDefinition.CounterName)
				return false;
			if (InstanceName != null && otherDefinition.InstanceName != null && InstanceName != otherDefinition.InstanceName)
				return false;
			if (QueryInterval.Ticks != -1)
			{
				if (otherDefinition.QueryInterval.Ticks != -1)
				{
					if (QueryInterval.Ticks != otherDefinition.QueryInterval.Ticks)
						return false;
				}
			}
			return true;
		}

		#region Equals overrides
		public override bool Equals(object obj)
		{
			if (!(obj is ICounterDefinition))
				return false;
			return Equals(obj as ICounterDefinition);
		}

		public override int GetHashCode()
		{
			return (CategoryName?.GetHashCode() ?? 0) ^ (CounterName?.GetHashCode() ?? 0) ^ (InstanceName?.GetHashCode() ?? 0) ^ QueryInterval.GetHashCode();
		}
		#endregion

		#region Object overrides
		public override string ToString()
		{
			if (string.IsNullOrEmpty(InstanceName) || InstanceName == Any)
				return CategoryName + @"\" + CounterName;
			return CategoryName + @"\" + CounterName + @"['" + InstanceName + "']";
		}
		#endregion

		#region IEquatable` Members

		public bool Equals(ICounterDefinition ak_Other)
		{
			if (ReferenceEquals(this, ak_Other))
				return true;
			if (CategoryName == ak_Other.CategoryName &&
					CounterName == ak_Other.CounterName &&
					InstanceName == ak_Other.InstanceName &&
					QueryInterval == ak_Other.QueryInterval)
				return true;
			return false;
		}
		#endregion
	}
}
