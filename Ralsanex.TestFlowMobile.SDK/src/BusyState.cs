namespace Ralsanex.TestFlowMobile.SDK {
/// <summary>
	/// Enum definiting the busy state of TestFlow, INITIALIZING is before platform and services are ready (see EventHandling)
	///
	/// READY - occurs when all platform services are ready and initialized, and TestFlow is ready to initialize
	/// extensions (see LoadExtensionManifest)
	/// 
	/// TESTING - Occurs when testing has startes - (see StartTesting).
	/// </summary>
	public enum BusyState
	{
		/// <summary>
		/// Initial state, before TestFlow initialized
		/// </summary>
		Initializing, 
		/// <summary>
		/// Ready - after TestFlow initialization, also first action might be to start TMaaS service
		/// </summary>
		Ready,
		/// <summary>
		///  Testing state - after StartTesting event occured.
		/// </summary>
		Testing
	}
}
