/*
 * Turns each OnCurrentMeasureUpdated message from the hub into a Refreshscroll event; that
 * forwarding is all this view model does.
 */
using Easy.MessageHub;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using static Ralsanex.TestFlow.Plugin.OLX.Model.GroupElementsModel;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
	public class LinkDetailsViewModel : BaseViewModel
	{
		public delegate void RefreshScroll();
		public event RefreshScroll Refreshscroll;

		public LinkDetailsViewModel(IMessageHub messageHub) : base(messageHub)
		{
			Subscribe<OnCurrentMeasureUpdated>(UpdatedCurrentMeasure);
		}

		private void UpdatedCurrentMeasure(OnCurrentMeasureUpdated obj)
		{
			// Checked for null because no view may have attached a handler yet.
			if (Refreshscroll != null)
				Refreshscroll();
		}
	}
}
