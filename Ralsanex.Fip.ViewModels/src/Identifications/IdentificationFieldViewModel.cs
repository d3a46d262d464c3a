/*
 * Wraps one IdentificationField for display and reads and writes its value straight through to
 * that field. The read-only flag is fixed at construction. IsClickable needs both a command and a
 * non-empty value. The identifier list holds just the field's own name, and the selection starts
 * at -1, outside that one-item list.
 */
using System.Collections.Generic;
using Ralsanex.Fip.Models.Identifications;
using Ralsanex.Mvvm;

namespace Ralsanex.Fip.ViewModels.ViewModels.Identifications
{
    /// <summary>
    /// One identifier of the identification page. A field stays read-only when the host owns the
    /// identifiers, and one with a command (a location) can be clicked.
    /// </summary>
    public class IdentificationFieldViewModel : NotifierObject
    {
        public static readonly string SelectedIdentifierProperty = nameof(SelectedIdentifier);

        private int _selectedIdentifier = -1;

        public IdentificationFieldViewModel(IdentificationField originalField, bool readOnly)
        {
            OriginalField = originalField;
            IsReadOnly = readOnly;
            // The list has one entry, the field's name, so the only index inside it is 0.
            IdentifiersList = new List<string> { originalField.Name };
        }

        public IdentificationField OriginalField { get; private set; }

        public string Name
        {
            get { return OriginalField.Name; }
        }

        /// <summary>
        /// Returns the same name as Name; it holds no separate text of its own.
        /// </summary>
        public string CustomIdentifier
        {
            get { return OriginalField.Name; }
        }

        public IEnumerable<string> IdentifiersList { get; private set; }

        public int SelectedIdentifier
        {
            get { return _selectedIdentifier; }
            set { ChangeProperty(SelectedIdentifierProperty, value, ref _selectedIdentifier); }
        }

        public bool IsReadOnly { get; private set; }

        public bool IsEditable
        {
            get { return !IsReadOnly; }
        }

        public bool IsClickable
        {
            get { return OriginalField.Command != null && !string.IsNullOrEmpty(OriginalField.Value); }
        }

        public string Value
        {
            get { return OriginalField.Value; }
            set
            {
                // The value is written into the wrapped field itself, so it lands in the model at
                // once; only the Value change is announced.
                OriginalField.Value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        public int Order
        {
            get { return OriginalField.Order; }
        }
    }
}
