/*
 * Prepares the verdict picker for one test item. Activate finds the item's test category type in
 * the job and builds the choices allowed for that type. It also initializes a verdict-change
 * command for the item. When the type offers no choices, the command runs at once and no picker is
 * shown; otherwise the picker and the command are exposed for the view. Close dismisses the popup
 * through a factory command.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.MobileResources;
using System;
using System.Collections.Generic;

namespace Ralsanex.TestFlowNG.ViewModels.Tests
{
	public class AssignVerdictViewModel : BaseViewModel
	{
		private readonly CommandFactory commandFactory;
		public ChangeGenericTaskVerdictCommand TaskVerdictCommand { get; private set; }

		public AssignVerdictViewModel(CommandFactory commandFactory)
		{
			this.commandFactory = commandFactory;
		}

		public static readonly string PropertyPickerChoice = "PickerChoice";
		private PickerChoiceViewModel _pickerChoice;
		public PickerChoiceViewModel PickerChoice
		{
			get { return _pickerChoice; }
			private set { ChangeProperty(PropertyPickerChoice, value, ref _pickerChoice); }
		}

		/// <summary>
		/// Returns true when a picker should be shown. For a category type that is neither
		/// three-state nor four-state, the choice list is empty: the command is executed
		/// immediately with a null parameter and false is returned. In that case PickerChoice and
		/// TaskVerdictCommand keep whatever they held before.
		/// </summary>
		public bool Activate(IJobManager jobManager, TestItemViewModel testItem)
		{
			var type = Utility.GetTestCategory(jobManager.Job, testItem.TestObjectUniqueIdentifier).Type;
			var choices = FillStatusChoices(type, testItem.Verdict);
            var command = commandFactory.Get<ChangeGenericTaskVerdictCommand>();
            command.Initialize(testItem, jobManager);
            if (choices.Count == 0)
			{
				command.Execute(null);
				return false;
			}

			// The picker gets an empty title. TaskVerdictCommand is kept so the view can run it
			// once a choice is made.
			PickerChoice = new PickerChoiceViewModel(string.Empty, choices);
			TaskVerdictCommand = command;
			return true;
		}

		/// <summary>
		/// Each choice is marked as selected when it matches the current verdict. For example, a
		/// four-state type with verdict ToBeVerified marks the "done" item. The three-state check
		/// comes first, so a type that satisfies both tests gets three choices.
		/// </summary>
		private List<PickerChoiceItemViewModel> FillStatusChoices(string type, TestVerdict verdict)
		{
			var choices = new List<PickerChoiceItemViewModel>();
			if (TestCategories.IsThreeStateTaskTestCategory(type))
			{
				var Pass = new PickerChoiceItemViewModel(ResourceTestFlowMobile.PASS_TEST, verdict == TestVerdict.Passed, "ic_tfm_status_pass.png");
				var Fail = new PickerChoiceItemViewModel(ResourceTestFlowMobile.FAIL_TEST, verdict == TestVerdict.Failed, "ic_tfm_status_fail.png");
				var Done = new PickerChoiceItemViewModel(ResourceTestFlowMobile.GENERAL_NOT_DONE, verdict == TestVerdict.NotDone, "ic_tfm_status_notdone.png");

				choices.Add(Pass);
				choices.Add(Fail);
				choices.Add(Done);
			}
			else if (TestCategories.IsFourStateTaskTestCategory(type))
			{
				var Pass = new PickerChoiceItemViewModel(ResourceTestFlowMobile.PASS_TEST, verdict == TestVerdict.Passed, "ic_tfm_status_pass.png");
				var Fail = new PickerChoiceItemViewModel(ResourceTestFlowMobile.FAIL_TEST, verdict == TestVerdict.Failed, "ic_tfm_status_fail.png");
				var Done = new PickerChoiceItemViewModel(ResourceTestFlowMobile.GENERAL_DONE, verdict == TestVerdict.ToBeVerified, "ic_tfm_status_nostatus.png");
				var Notdone = new PickerChoiceItemViewModel(ResourceTestFlowMobile.GENERAL_NOT_DONE, verdict == TestVerdict.NotDone, "ic_tfm_status_notdone.png");

				choices.Add(Pass);
				choices.Add(Fail);
				choices.Add(Done);
				choices.Add(Notdone);
			}

			return choices;
		}

		public void Close()
		{
			commandFactory.Get<PopPopupPageCommand>().Execute(null);
		}
	}
}
