namespace Ralsanex.TestFlowMobile.SDK
{
	/// <summary>
	/// A list of information types that can be requested by an extension from the platform.
	/// </summary>
	public enum TestFlowInformation 
	{
		/// <summary>
		/// IAM server address.
		/// </summary>
		IAMServerAddress,

		/// <summary>
		/// TFS server address.
		/// </summary>
		TFSWebApiAddress,

		/// <summary>
		/// TAM server address.
		/// </summary>
		TAndMServerAddress,

		/// <summary>
		/// TAM measurement server address.
		/// </summary>
		TAndMMeasurementServerAddress,

		/// <summary>
		/// TAM reporting address.
		/// </summary>
		TAndMReportingServerAddress,

		/// <summary>
		/// The name of the environment to which TestFlow is deployed to.
		/// </summary>
		EnvironmentName,

		/// <summary>
		/// The user-selected distance unit. True if is Metric.  Otherwise, False.
		/// </summary>
		SelectedDistanceUnit,

		/// <summary>
		/// The name of the current extension.
		/// </summary>
		CurrentExtensionName,

        /// <summary>
        /// The user-selected report generation.
        /// </summary>
        SelectedReportGeneration
    }
}
