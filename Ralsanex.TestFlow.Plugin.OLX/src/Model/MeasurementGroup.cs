/*
 * An observable list of TestRecordModel items with a long and a short name; adding or removing
 * items raises collection-change notifications.
 */
using System.Collections.ObjectModel;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
	public class MeasurementGroup : ObservableCollection<TestRecordModel>
	{
		public string LongName { get; set; }
		public string ShortName { get; set; }

		public MeasurementGroup(string name, string sName)
		{
			LongName = name;
			ShortName = sName;
		}
	}
}
