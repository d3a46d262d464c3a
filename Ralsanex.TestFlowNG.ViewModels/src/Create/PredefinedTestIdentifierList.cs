/*
 * Builds the fixed list of ten predefined identifier types, each starting unselected, and keeps at
 * most one of them selected. When an item becomes selected, every other editable item is set back
 * to unselected.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Create
{
    public class PredefinedTestIdentifierList : List<IdentifierTypeViewModel>
    {
        private List<string> identifierTypes = new List<string>
        {
            ResourceTestFlowMobile.TEST_IDENTIFIER_OLT,
            ResourceTestFlowMobile.TEST_IDENTIFIER_ONT,
            ResourceTestFlowMobile.TEST_IDENTIFIER_FDH,
            ResourceTestFlowMobile.TEST_IDENTIFIER_Drop_Terminal,
            ResourceTestFlowMobile.TEST_IDENTIFIER_Splitter,
            ResourceTestFlowMobile.TEST_IDENTIFIER_Fiber_ID,
            ResourceTestFlowMobile.TEST_IDENTIFIER_Cable_ID,
            ResourceTestFlowMobile.TEST_IDENTIFIER_Location_A,
            ResourceTestFlowMobile.TEST_IDENTIFIER_Location_B,
            ResourceTestFlowMobile.TEST_IDENTIFIER_Connector_ID
        };

        public PredefinedTestIdentifierList()
        {
            foreach (var identifierType in this.identifierTypes)
            {
                var predefinedIdentifierTypeViewModel = new IdentifierTypeViewModel();
                predefinedIdentifierTypeViewModel.IdentifierName = identifierType;
                predefinedIdentifierTypeViewModel.IsSelected = false;
                // Each item is watched so that a change to its selection can update the rest of
                // the list.
                predefinedIdentifierTypeViewModel.PropertyChanged += this.IdentifierTypeViewModel_PropertyChanged;
                Add(predefinedIdentifierTypeViewModel);
            }
        }

        private void IdentifierTypeViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the selection property is acted on; other property changes are ignored.
            if (e.PropertyName == TestTypeViewModel.PropertyIsSelected)
            {
                RefreshIdentifierTypeSelection(sender as IdentifierTypeViewModel);
            }
        }

        private void RefreshIdentifierTypeSelection(IdentifierTypeViewModel identifierTypeViewModel)
        {
            // Clearing a selection needs no follow-up, so only a newly selected item starts the
            // update. Setting the other items to false re-enters this handler for them, but this
            // check stops it there.
            if (identifierTypeViewModel.IsSelected)
            {
                foreach (var identifierType in this)
                {
                    // The handler is taken off the selected item while it is reassigned, so its
                    // own assignment does not start this update again.
                    identifierTypeViewModel.PropertyChanged -= this.IdentifierTypeViewModel_PropertyChanged;
                    // Items are matched by name, so the item carrying the selected name stays
                    // selected and every other item is cleared.
                    if (identifierType.IdentifierName == identifierTypeViewModel.IdentifierName && identifierType.IsEditable)
                    {
                        identifierType.IsSelected = identifierTypeViewModel.IsSelected;
                    }
                    else if (identifierType.IsEditable)
                    {
                        identifierType.IsSelected = false;
                    }
                    identifierTypeViewModel.PropertyChanged += this.IdentifierTypeViewModel_PropertyChanged;
                }
            }
        }
    }
}
