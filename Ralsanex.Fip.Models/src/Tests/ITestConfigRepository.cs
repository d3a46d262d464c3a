/*
 * Declares the contract for holding test configurations. It covers a list loaded from a file path
 * and one selected configuration for each test kind, plus a general selection. It also holds the
 * string key map and the connector, tip, fiber and polarity settings of the current choice, with
 * flags for which analyses run. Save persists the state.
 */
using System.Collections.Generic;

using Ralsanex.Fip.Models.Fip;



namespace Ralsanex.Fip.Models.Tests
{
	public interface ITestConfigRepository
	{
		List<ITestConfig> TestConfigs
		{
			get;
			set;
		}

		ITestConfig SingleFiberSelectedTestConfig
		{
			get; set;
		}

		ITestConfig TransceiverSelectedTestConfig
		{
			get; set;
		}

		ITestConfig MultiFiberSelectedTestConfig
		{
			get; set;
		}

		ITestConfig MfTransceiverSelectedTestConfig
		{
			get; set;
		}

		ITestConfig SelectedTestConfig
		{
			get;
			set;
		}

		Dictionary<string, string> SelectedTestConfigKeys
		{
			get;
			set;
		}

		ConnectorSubType ConnectorSubType
		{
			get;
			set;
		}

		Tip Tip
		{
			get;
			set;
		}

		bool KeyOrientation
		{
			get;
			set;
		}

		FiberArrangement FiberArrangement
		{
			get;
			set;
		}

		Polarity PolarityExpected
		{
			get;
			set;
		}

		bool PolarityAnalysis
		{
			get;
			set;
		}

		bool ContinuityAnalysis
		{
			get;
			set;
		}

		bool InspectionAnalysis
		{
			get;
			set;
		}

		void Save();

		List<ITestConfig> LoadTestConfigs(string filePath);
	}
}
