/*
 * Returns the display name of the device's local time zone.
 */
using Ralsanex.TestFlow.Plugin.OLX.Services;
using System;

namespace Ralsanex.TestFlow.Plugin.OLX.Android
{
	public class AndroidTimeZoneService : ITimeZoneService
	{
		public string GetTimezoneInfo()
		{
			return TimeZoneInfo.Local.DisplayName;
		}
	}
}
