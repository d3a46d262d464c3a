/*
 * Turns a job's pass, fail, unknown and undone counts into whole-number percentages for a status
 * display, and exposes commands to open and close that display. The public
 * UpdateJobCompletionStatus unpacks a JobModel into the private overload, and the constructor runs
 * it before building the commands. Percentages come from GetPercentage. ArrangePercentage then
 * brings a rounded total of 99, or one above 100, back to 100. Each run ends by incrementing
 * UpdateCount, and JobsViewModel watches that change name to refresh its list.
 */
namespace Ralsanex.TestFlowNG.ViewModels.Jobs
{
    using System;
    using System.Windows.Input;
    using TestFlowNG.ViewModels.Commands;
    using Ralsanex.Mvvm;
    using Ralsanex.TestFlow.JobManager.Definitions;
    using Ralsanex.TestFlowNGMobile.BusinessLogic;
    using Ralsanex.TestFlowNGMobile.MobileResources;

    public class JobStatusViewModel : BaseViewModel
    {
        #region Properties Names

        /// <summary>
        /// Incremented once per status update, so its value differs on each run and its change name
        /// marks that an update happened.
        /// </summary>
        private int _updateCount;

        /// <summary>
        /// Change names passed to ChangeProperty; JobsViewModel compares notifier events against
        /// PropertyUpdateCount.
        /// </summary>
        public static readonly string PropertyUpdateCount = "UpdateCount";
        public static readonly string PropertyDisplayStatusCommand = "DisplayStatusCommand";
        public static readonly string PropertyIdentifiersCount = "IdentifiersCount";
        public static readonly string PropertyTestsCountIDs = "TestsCountIDs";

        #endregion

        #region Public properties

        /// <summary>
        /// Raw counts copied from the JobModel on each update; only UpdateJobCompletionStatus sets
        /// them.
        /// </summary>
        public int PassCount { get; private set; }
        public int FailCount { get; private set; }
        public int UnkownCount { get; private set; }
        public int RemaingTestCount { get; private set; }

        private int identifiersCount;

        private int testsCount;
        private string _testsCountIDs;

        public JobCategory JobCategory { get; private set; }

        /// <summary>
        /// Sum of the four counts; UpdateJobCompletionStatus writes the backing field directly
        /// rather than going through this setter.
        /// </summary>
        public int IdentifiersCount
        {
            get { return identifiersCount; }
            private set { ChangeProperty(PropertyIdentifiersCount, value, ref identifiersCount); }
        }

        public int UpdateCount
        {
            get { return _updateCount; }
            private set { ChangeProperty(PropertyUpdateCount, value, ref _updateCount); }
        }

        public int TestsCount
        {
            get { return testsCount; }
            set
            {
                // The count is stored without a change notification of its own; the formatted
                // TestsCountIDs string is what raises one.
                this.testsCount = value;
                
                this.TestsCountIDs = string.Format(ResourceTestFlowMobile.GENERAL_IDS, this.testsCount);
            }
        }

        public string TestsCountIDs
        {
            get { return _testsCountIDs; }
            private set { ChangeProperty(PropertyTestsCountIDs, value, ref _testsCountIDs); }
        }

        public ICommand DisplayStatusCommand { get; private set; }

        public ICommand CloseStatusCommand { get; private set; }

        /// <summary>
        /// Whole-number percentages held as doubles; all four are 0 when no test has a pass, fail
        /// or unknown verdict.
        /// </summary>
        public double FailVerdictPercentage { get; private set; }
        public double UnDoneVerdictPercentage { get; private set; }
        public double PassVerdictPercentage { get; private set; }
        public double UnknownVerdictPercentage { get; private set; }

        #endregion

        #region Constructors

        public JobStatusViewModel(JobModel jobModel, CommandFactory commandFactory)
        {
            this.UpdateJobCompletionStatus(jobModel);

            var displayStatusCommand = commandFactory.Get<DisplayStatusPopupCommand>();

            // The display command is bound to this view model before being exposed; the close
            // command gets no setup.
            displayStatusCommand.Initialize(this);

            DisplayStatusCommand = displayStatusCommand;

            CloseStatusCommand = commandFactory.Get<PopPopupPageCommand>();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Rounds numerator*100/denominator to a whole percent with halves rounded away from zero,
        /// e.g. 1 of 8 is 12.5 and gives 13, and 1 of 200 is 0.5 and gives 1. A zero denominator
        /// would throw on the decimal division; UpdateJobCompletionStatus never calls this when the
        /// total equals undone, which covers a total of 0.
        /// </summary>
        public double GetPercentage(int numerator, int denominator, bool clamp)
        {
            double value = (double)Math.Round((decimal)(numerator * 100) / denominator, 0, MidpointRounding.AwayFromZero);

            // With clamp, a nonzero count that rounds to 0 is shown as 1, so a category with
            // results never shows 0: 1 pass of 300 gives 0.33, rounds to 0, and becomes 1.
            if (clamp && (numerator > value) && (value < 1))
            {
                value = 1;
            }

            return value;
        }

        /// <summary>
        /// Unpacks the model's four counts and its category into the private overload.
        /// </summary>
        public void UpdateJobCompletionStatus(JobModel jobModel)
        {
            this.UpdateJobCompletionStatus(jobModel.PassCount, jobModel.FailCount, jobModel.UnknownCount,
                                           jobModel.UndoneCount,
                                           jobModel.JobCategory);
        }

        private void UpdateJobCompletionStatus(int pass, int fail, int unknown, int undone,
                                               JobCategory jobCategory)
        {
            this.PassCount = pass;
            this.FailCount = fail;
            this.UnkownCount = unknown;
            this.RemaingTestCount = undone;

            this.JobCategory = jobCategory;

            this.identifiersCount = pass + fail + unknown + undone;

            // For non-negative counts this holds only when pass, fail and unknown add to zero.
            // Nothing has run yet, so every percentage stays 0. This includes an empty job, whose
            // total of 0 would otherwise be a divisor.
            if (identifiersCount == undone)
            {
                this.FailVerdictPercentage = 0;
                this.PassVerdictPercentage = 0;
                this.UnDoneVerdictPercentage = 0;
                this.UnknownVerdictPercentage = 0;
            }
            else
            {
                // Executed verdicts are clamped so each nonzero one shows at least 1 percent;
                // undone is not clamped.
                PassVerdictPercentage = this.GetPercentage(pass, this.identifiersCount, true);
                FailVerdictPercentage = this.GetPercentage(fail, this.identifiersCount, true);
                UnknownVerdictPercentage = this.GetPercentage(unknown, this.identifiersCount, true);
                UnDoneVerdictPercentage = this.GetPercentage(undone, this.identifiersCount, false);

                // The casts truncate the whole-number doubles; when undone alone shows 100 percent
                // it is zeroed, like the nothing-executed case above.
                if ((long)UnknownVerdictPercentage == 0 && (long)PassVerdictPercentage == 0 &&
                    (long)FailVerdictPercentage == 0 && (long)UnDoneVerdictPercentage == 100)
                {
                    this.UnDoneVerdictPercentage = 0;
                }

                // Runs only after all four values are set, since it corrects their sum.
                this.ArrangePercentage();
            }

            // Incremented last so the UpdateCount change is raised after every count and
            // percentage above is in place.
            this.UpdateCount++;
        }

        /// <summary>
        /// Corrects rounding drift in the four percentages. A total of 99 gets one extra point, and
        /// a total above 100 loses the excess; either change goes to a single category. Totals of
        /// exactly 100, or of 98 and lower, are left as they are.
        /// </summary>
        private void ArrangePercentage()
        {
            int passPercentage = (int)this.PassVerdictPercentage;
            int failPercentage = (int)this.FailVerdictPercentage;
            int unknownPercentage = (int)this.UnknownVerdictPercentage;
            int undonePercentage = (int)this.UnDoneVerdictPercentage;

            int total = passPercentage + failPercentage + unknownPercentage + undonePercentage;

            if (total == 99)
            {
                // Tie-break for equal thirds, e.g. 1 pass, 1 fail, 1 unknown give 33+33+33=99, so
                // pass becomes 34; preference runs pass, then fail, then unknown.
                if ((passPercentage == 33 && failPercentage == 33) || (passPercentage == 33 && unknownPercentage == 33) || (passPercentage == 33 && undonePercentage == 33))
                {
                    this.PassVerdictPercentage = 34;
                    return;
                }
                if ((failPercentage == 33 && unknownPercentage == 33) || (failPercentage == 33 && undonePercentage == 33))
                {
                    this.FailVerdictPercentage = 34;
                    return;
                }
                if ((unknownPercentage == 33 && undonePercentage == 33))
                {
                    this.UnknownVerdictPercentage = 34;
                    return;
                }

                // Otherwise the largest category takes the missing point, with ties going in the
                // order pass, fail, unknown, undone. Example: 1 pass, 1 fail, 1 unknown and 4
                // undone of 7 give 14+14+14+57=99, so undone becomes 58.
                int maxValue = Math.Max(passPercentage, Math.Max(failPercentage, Math.Max(unknownPercentage, undonePercentage)));

                if (maxValue == passPercentage)
                {
                    this.PassVerdictPercentage = passPercentage + (100 - total);
                    return;
                }
                if (maxValue == failPercentage)
                {
                    this.FailVerdictPercentage = failPercentage + (100 - total);
                    return;
                }
                if (maxValue == unknownPercentage)
                {
                    this.UnknownVerdictPercentage = unknownPercentage + (100 - total);
                    return;
                }
                if (maxValue == undonePercentage)
                {
                    this.UnDoneVerdictPercentage = undonePercentage + (100 - total);
                    return;
                }

            }
            else if (total > 100)
            {
                // The largest category absorbs the excess, with the same tie order. Example: 1
                // pass and 199 fail of 200 give 0.5 rounded to 1 and 99.5 rounded to 100, a total
                // of 101, so fail drops to 99.
                int maxValue = Math.Max(undonePercentage, Math.Max(passPercentage, Math.Max(failPercentage, unknownPercentage)));
                if (maxValue == passPercentage)
                {
                    this.PassVerdictPercentage = passPercentage - (total - 100);
                    return;
                }
                if (maxValue == failPercentage)
                {
                    this.FailVerdictPercentage = failPercentage - (total - 100);
                    return;
                }
                if (maxValue == unknownPercentage)
                {
                    this.UnknownVerdictPercentage = unknownPercentage - (total - 100);
                    return;
                }
                if (maxValue == undonePercentage)
                {
                    this.UnDoneVerdictPercentage = undonePercentage - (total - 100);
                    return;
                }
            }
        }

        /// <summary>
        /// Undone tests do not count: true once any pass, fail or unknown verdict exists.
        /// </summary>
        public bool IsAnyTestExecuted()
        {
            return this.FailCount > 0 || this.PassCount > 0 || this.UnkownCount > 0;
        }
        #endregion
    }
}
