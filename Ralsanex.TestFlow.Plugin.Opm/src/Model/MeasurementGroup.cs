/*
 * An observable collection of test records labelled with a long and a short name. The constructor
 * sets both names, and both can be changed later.
 */
using System.Collections.ObjectModel;

namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public sealed class MeasurementGroup : ObservableCollection<TestRecordModel>
    {
        public MeasurementGroup(string name, string sName)
        {
            LongName = name;
            ShortName = sName;
        }

        public string LongName { get; set; }

        public string ShortName { get; set; }
    }
}
