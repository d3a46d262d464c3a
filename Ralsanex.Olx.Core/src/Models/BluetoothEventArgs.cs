/*
 * Event argument types for Bluetooth: one carries a new BluetoothEvent, and the other carries a
 * pairing passkey padded to six digits.
 */
using System;

namespace Ralsanex.Olx.Core.Models
{
	public class BluetoothEventEventArgs : EventArgs
	{
		public BluetoothEventEventArgs(BluetoothEvent newEvent)
		{
			NewEvent = newEvent;
		}

		public BluetoothEvent NewEvent { get; private set; }
	}

	public class BluetoothPairingRequestEventArgs : EventArgs
	{
		public String PassKey { get; private set; }

		public BluetoothPairingRequestEventArgs(String passkey)
		{
			int result = 0;
			// For example, "1234" becomes "001234". A non-numeric passkey leaves PassKey null.
			if (Int32.TryParse(passkey, out result))
			{
				PassKey = result.ToString("D6");
			}
		}
	}
}
