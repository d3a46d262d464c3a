/*
 * Exposes the app's internal cache directory and flags an emulator when the build fingerprint
 * contains "vbox" or "generic"; a null fingerprint counts as a real device.
 */
using System;
using Ralsanex.Olx.DeviceApi;

namespace Ralsanex.TestFlow.Plugin.OLX.Android
{
	internal class HostEnvironment : IHostEnvironment
	{
		public string CacheFilesDirectory => global::Android.App.Application.Context.CacheDir.AbsolutePath;

		public bool IsRunningOnEmulator
		{
			get
			{
				var fingerprint = global::Android.OS.Build.Fingerprint;

				return fingerprint != null && (fingerprint.Contains("vbox") || fingerprint.Contains("generic"));
			}
		}
	}
}
