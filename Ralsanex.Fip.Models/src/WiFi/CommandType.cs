/*
 * Names each command kind passed to ICommandProcessor.ProcessCommand. They cover connection, video
 * streaming, capture, device settings and firmware update.
 */
namespace Ralsanex.Fip.Models.WiFi
{
	public enum CommandType
	{
		/// <summary>
		/// Members take implicit values from 0 in order, so inserting one shifts every later
		/// number.
		/// </summary>
		Connect,
		Disconnect,
		AskFirmwareVersion,
		AskEepromVersion,
		LiveVideo,
		Sampling,
		Heartbeat,
		GetSerial,
		GetModel,
		StartStream,
		StopStream,
		SetBrightness,
		SetAutoCenter,
		SetAutoFocus,
		SetAutoCapture,
		SetMagnification,
		UpdateFirmware,
		SetPolarityAnalysis,
		SetTestConfig,
		SetTip,
		Capture,
		SetLed,
		ResetAutoFocus,
		SetConnector,
		CaptureMfLeft,
		CaptureMfMiddle,
		CaptureMfRight,
		PowerSaveMode,
		ResetCaptureButton,
		AutonomousProbe,
		SetMfOverlay,
		CapturePolarityContinuity,
		SetARCoating,
		GetOptions,
		SetOptions,
	}
}
