using System;
using Ralsanex.Mvvm;

namespace Ralsanex.TestFlowNG.ViewModels.Create
{
    /// <summary>
    /// Template view model.
    /// </summary>
    public class TemplateViewModel : SelectableViewModel
    {
        /// <summary>
        /// Template name property.
        /// </summary>
        public const string PropertyTemplateName = "TemplateName";

        /// <summary>
        /// Is selected property.
        /// </summary>
        public const string PropertyIsSelected = "IsSelected";

        /// <summary>
        /// Is editable property.
        /// </summary>
        public const string PropertyIsEditable = "IsEditable";

        /// <summary>
        /// Backing field shared by TemplateName and Name, so both always return the same value.
        /// </summary>
        private string templateName;

        /// <summary>
        /// Operator A of the template.
        /// </summary>
        public string OperatorA { get; set; }

        /// <summary>
        /// Operator B of the template.
        /// </summary>
        public string OperatorB { get; set; }

        /// <summary>
        /// Company of the template.
        /// </summary>
        public string Company { get; set; }

        /// <summary>
        /// Customer of the template.
        /// </summary>
        public string Customer { get; set; }

        /// <summary>
        /// Name of the Job of the template.
        /// </summary>
        public string JobName { get; set; }

        /// <summary>
        /// ID of the job of the template.
        /// </summary>
        public Guid JobGuid { get; set; }

        /// <summary>
        /// Location A of the template.
        /// </summary>
        public string LocationA { get; set; }

        /// <summary>
        /// Location B of the template.
        /// </summary>
        public string LocationB { get; set; }

        /// <summary>
        /// Backing field for IsSelected; it is written only through ChangeProperty so that
        /// listeners are notified.
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            // Raises a change notification for IsSelected, which the owning TemplateListViewModel
            // listens to in order to keep a single template selected.
            set => ChangeProperty(PropertyIsSelected, value, ref isSelected);
        }

        private bool isEditable;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is editable.
        /// </summary>
        public bool IsEditable
        {
            get => isEditable;
            // IsEditable decides whether the owning list may clear this entry's selection when
            // another template is chosen.
            set => ChangeProperty(PropertyIsEditable, value, ref isEditable);
        }

        private string displayName;

        /// <summary>
        /// Name of the template.
        /// </summary>
        public string TemplateName
        {
            // No change notification is raised here, so a bound view does not see a rename made
            // after binding.
            get => templateName;
            set => templateName = value;
        }

        /// <summary>
        /// Display name of the template.
        /// </summary>
        public string DisplayName
        {
            get => displayName;
            set => displayName = value;
        }

        /// <summary>
        /// Name of the template.
        /// </summary>
        public string Name => templateName;

        /// <inheritdoc />
        public override string PropertyName => PropertyTemplateName;

        /// <inheritdoc />
        public override string PropertyIsChecked => PropertyIsSelected;

        /// <inheritdoc />
        public override string PropertyIsEnabled => PropertyIsEditable;
    }
}
