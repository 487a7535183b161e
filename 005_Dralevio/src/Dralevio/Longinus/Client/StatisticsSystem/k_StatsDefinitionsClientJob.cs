using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Microsoft;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.StatisticsSystem
{
	/// <summary>
	/// Synchronizes the locally known stream definitions with the stream definitions passed in the job argument.
	/// </summary>
	public class k_StatsDefinitionsClientJob : k_ClientJobBase
	{
		public const string c_CmdIdStatsDefinition = "StatsDefinitions";
		public const string c_ArgStatsDefinition = "Streams";

		public class k_StreamArgument
		{
			[XmlAttribute("Name")]
			public string ms_Name;

			[XmlAttribute("ValueType")]
			public string ms_ValueType;
		}

		[XmlRoot("Streams")]
		public class k_StreamsArgument
		{
			[XmlElement("Stream")]
			public k_StreamArgument[] mk_Streams;
		}

		private IStatisticsManager m_StatisticsManager;

		public k_StatsDefinitionsClientJob(IStatisticsManager statisticsManager)
			: base(c_CmdIdStatsDefinition)
		{
			Requires.NotNull(statisticsManager, "statisticsManager");

			m_StatisticsManager = statisticsManager;
		}

		protected override Task<bool> RunMethod(ISuspendNextJob suspender)
		{
			if (!Arguments.TryGetValue(c_ArgStatsDefinition, out var argValue))
			{
				Result = e_JobResult.Critical;
				ErrorMessage = "Passed argument is null!";
				return Task.FromResult(true);
			}

			var xmlSerializer = new XmlSerializer(typeof(k_StreamsArgument));

			var kStreamsArgument = (k_StreamsArgument)xmlSerializer.Deserialize(new StringReader(argValue));
			kStreamsArgument.mk_Streams ??= new k_StreamArgument[0]; // no stream elements: none is kept
			var streamDefinitions = m_StatisticsManager.GetDefinitions();

			// The passed xml defines how the stream definitions should look like.
			// Any existing definition that is not listed within is removed.
			foreach(var item in streamDefinitions)
			{
				if (!kStreamsArgument.mk_Streams.Any(x => x.ms_Name == item.Name))
				{
					m_StatisticsManager.RemoveDefiniton(item.Name);
				}
			}

			// Afterwards, the streams passed in the argument xml are either added as new
			// definitions, left as they are, or updated if their value types don't match.
			foreach (var item in kStreamsArgument.mk_Streams)
			{
				e_StatisticsValueType valueType;
				try
				{
					valueType = (e_StatisticsValueType)Enum.Parse(typeof(e_StatisticsValueType), item.ms_ValueType);
				}
				catch (ArgumentException)
				{
					throw new k_ClientJobException(this, "The stream attempts to use the invalid value type " + item.ms_ValueType + "!");
				}

				var existingDefinition = streamDefinitions.FirstOrDefault(x => x.Name == item.ms_Name);

				if (existingDefinition == null)
				{
					m_StatisticsManager.AddDefinition(new k_StreamDefinition(item.ms_Name, valueType));
				}
				else if (existingDefinition.ValueType != valueType)
				{
					m_StatisticsManager.UpdateDefinition(new k_StreamDefinition(item.ms_Name, valueType));
				}
			}

			State = e_JobExecutionState.Finished;

			return Task.FromResult(true);
		}
	}
}
