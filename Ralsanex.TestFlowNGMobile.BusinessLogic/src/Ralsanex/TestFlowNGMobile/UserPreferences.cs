using System.Globalization;
using Ralsanex.TestFlow.JobManager.Definitions;
using Xamarin.Essentials;

namespace Ralsanex.TestFlowNGMobile
{
    /// <summary>
    /// Caches each setting in a field and writes it to Xamarin.Essentials Preferences only when the
    /// value actually changes.
    /// </summary>
    public class UserPreferences :IUserPreferences
    {
		const string keyLaunchTestInBackground = "keyLTIB";
		const string keyOperator_A_UnassignedJob = "KeyOpAUJ";
		const string keyOperator_B_UnassignedJob = "KeyOpBUJ";
        const string keyDistanceUnitSetting = "KeyDUS";
        const string keyLocalReportGeneration = "KeyLRG";

		// preference values
		const string distanceUnitMetric   = "Metric";
		const string distanceUnitImperial = "Imperial";

        const string regionUSA = "US";

        // factory setting defaults
        const bool defLaunchTestInBackground = false;
		const bool defOperator_A_UnassignedJob = true;
		const bool defOperator_B_UnassignedJob = false;
		const bool defLocalReportGeneration = false;
        string defDistanceUnitSetting;

		bool _launchTestInBackground;
		bool _operatorAUnassignedJob;
		bool _operatorBUnassignedJob;
		bool _localReportGeneration;
		string _distanceUnitSetting;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Ralsanex.TestFlowNGMobile.UserPreferences"/> class.
        /// </summary>
        public UserPreferences()
        {
            // Must run before the reads below, because the stored distance unit falls back to the
            // region-based default computed here.
            SetDistanceUnit();
			_launchTestInBackground   = Preferences.Get(keyLaunchTestInBackground, defLaunchTestInBackground);
			_operatorAUnassignedJob    = Preferences.Get(keyOperator_A_UnassignedJob, defOperator_A_UnassignedJob);
			_operatorBUnassignedJob    = Preferences.Get(keyOperator_B_UnassignedJob, defOperator_B_UnassignedJob);
			_distanceUnitSetting       = Preferences.Get(keyDistanceUnitSetting, defDistanceUnitSetting);
			_localReportGeneration     = Preferences.Get(keyLocalReportGeneration, defLocalReportGeneration);
        }

        /// <summary>
        /// Sets the distance unit.
        /// </summary>
        void SetDistanceUnit()
        {
            string regionname = string.Empty;
            regionname = RegionInfo.CurrentRegion.ToString();
            // Region "US" defaults to Imperial; every other region, including an unrecognised one,
            // defaults to Metric.
            defDistanceUnitSetting =  (regionname.ToString() == regionUSA ) ? distanceUnitImperial : distanceUnitMetric;
        }

        /// <summary>
        /// Launch Test in Background
        /// </summary>
        /// <value>
        ///     <c>true</c> if true Launch Test in Background; otherwise, <c>false</c>.
        /// </value>
		public bool LaunchTestInBackground
        {
			get { return _launchTestInBackground; }
            set
            {
				if (_launchTestInBackground != value)
                {
					_launchTestInBackground = value;
					Preferences.Set(keyLaunchTestInBackground, value);
                }
            }
        }

        /// <summary>
        /// Operator A , Shows All Unassigned Jobs
        /// </summary>
        /// <value>
        ///  <c>true</c> if true ; otherwise, <c>false</c>.
        /// </value>
		public bool OperatorAUnAssignedJobs
        {
			get { return _operatorAUnassignedJob; }
            set
            {
				if (_operatorAUnassignedJob != value)
                {
					_operatorAUnassignedJob = value;
					Preferences.Set(keyOperator_A_UnassignedJob, value);
                }
            }
        }

        /// <summary>
        /// Operator B , Shows All Unassigned Jobs
        /// </summary>
        /// <value>
        ///  <c>true</c> if true ; otherwise, <c>false</c>.
        /// </value>
		public bool OperatorBUnAssignedJobs
        {
			get { return _operatorBUnassignedJob; }
            set
            {
				if (_operatorBUnassignedJob != value)
                {
					_operatorBUnassignedJob = value;
					Preferences.Set(keyOperator_B_UnassignedJob, value);
                }
            }
        }


        /// <summary>
        /// Gets or sets the distance unit.
        /// </summary>
        /// <value>The distance unit.</value>
        public string DistanceUnit
        {
			get { return _distanceUnitSetting; }
            set
            {
				if (_distanceUnitSetting != value)
                {
					_distanceUnitSetting = value;
					Preferences.Set(keyDistanceUnitSetting, value);
                }
            }
        }

		/// <summary>
		/// Revert  all Settings to factory Settings.
		/// </summary>
		public void RevertSettingsToFactory()
		{
			// LocalReport is not touched here, so it keeps its current value after a factory
			// reset.
			LaunchTestInBackground = defLaunchTestInBackground;
			OperatorAUnAssignedJobs = defOperator_A_UnassignedJob;
			OperatorBUnAssignedJobs = defOperator_B_UnassignedJob;
			// Resets to the region default worked out at construction, not to a fixed unit.
			DistanceUnit = defDistanceUnitSetting;
		}

        public bool IsMetricSelected()
        {
            // Any stored value other than exactly "Metric" counts as not metric, including
            // Imperial and unexpected strings.
            return DistanceUnit == distanceUnitMetric;
        }

        /// <summary>
        /// Report Should be sent to the Server Only at the time Test Completion
        /// </summary>
        /// <value>
        ///  <c>true</c> if true ; otherwise, <c>false</c>.
        /// </value>
		public bool LocalReport
        {
			get { return _localReportGeneration; }
            set
            {
				if (_localReportGeneration != value)
                {
					_localReportGeneration = value;
					Preferences.Set(keyLocalReportGeneration, value);
                }
            }
        }
    }
}
