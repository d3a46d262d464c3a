/*
 * A selectable picker entry that wraps any content. Both properties raise change notifications
 * under the names held in the public constants, and ToString returns the content's own text.
 */
using Ralsanex.Mvvm;

namespace FipMobile.ViewModels.Ui
{
    class ModalPickerItemViewModel : BaseViewModel
    {
        public static readonly string IsSelectedPropertyName = "IsSelected";
        public static readonly string ContentPropertyName = "Content";

        private bool _isSelected;
        private object _content;

        public bool IsSelected
        {
            get => _isSelected;
            set => this.ChangeProperty(IsSelectedPropertyName, value, ref _isSelected);
        }

        public object Content
        {
            get => _content;
            set => this.ChangeProperty(ContentPropertyName, value, ref _content);
        }

        public override string ToString()
        {
            // Throws NullReferenceException when Content is null.
            return Content.ToString();
        }
    }
}
