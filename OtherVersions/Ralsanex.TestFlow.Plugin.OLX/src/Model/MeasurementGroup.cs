/*
 * Observable list of test records that also carries a long and a short name, both set by the
 * constructor.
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
