using Ralsanex.Mvvm;

namespace Ralsanex.TestFlowNG.ViewModels.Create
{
    /// <summary>
    /// Test type view model.
    /// </summary>
    public class TestTypeViewModel : SelectableViewModel
    {
        /// <summary>
        /// Test type display name property.
        /// </summary>
        public static readonly string PropertyTestTypeDisplayName = "TestTypeDisplayName";

        /// <summary>
        /// Is selected property.
        /// </summary>
        public static readonly string PropertyIsSelected = "IsSelected";

        /// <summary>
        /// Is editable property.
        /// </summary>
        public static readonly string PropertyIsEditable = "IsEditable";

        private string testTypeDisplayName;

        /// <summary>
        /// Test type display name.
        /// </summary>
        public string TestTypeDisplayName
        {
            get => testTypeDisplayName;
            // No change notification; set this before binding.
            set => testTypeDisplayName = value;
        }

        private bool isSelected;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            // The change notification drives single selection in TestTypeDataList.
            set => ChangeProperty(PropertyIsSelected, value, ref isSelected);
        }

        private bool isEditable;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is editable.
        /// </summary>
        public bool IsEditable
        {
            get => isEditable;
            // IsEditable decides whether TestTypeDataList may clear this type when another is
            // selected.
            set => ChangeProperty(PropertyIsEditable, value, ref isEditable);
        }

        private string testName;
        
        /// <summary>
        /// Test name.
        /// </summary>
        public string TestName
        {
            get => testName;
            // No change notification; TestName is the key that matches job categories and
            // SelectedTestTypes.
            set => testName = value;
        }

        private string displayName;

        /// <summary>
        /// Display name.
        /// </summary>
        public string DisplayName
        {
            get => displayName;
            set => displayName = value;
        }

        /// <summary>
        /// Test type display name.
        /// </summary>
        public string Name => testTypeDisplayName;

        /// <inheritdoc />
        public override string PropertyName => PropertyTestTypeDisplayName;

        /// <inheritdoc />
        public override string PropertyIsChecked => PropertyIsSelected;

        /// <inheritdoc />
        public override string PropertyIsEnabled => PropertyIsEditable;
    }
}
