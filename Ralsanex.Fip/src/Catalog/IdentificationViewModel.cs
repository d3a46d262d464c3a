using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Ralsanex.Fip.Models;
using Ralsanex.Fip.Models.Identifications;
using Ralsanex.Fip.ViewModels.ViewModels.Identifications;
using Ralsanex.Mvvm;

namespace Ralsanex.Catalog.Fip.ViewModels.Identification
{
    /// <summary>
    /// The identifiers of the current measure. A tap on the location opens the map; the civic
    /// address of the location can be written into a field the user picks, unless the host keeps
    /// the fields read-only.
    /// </summary>
    public class IdentificationViewModel : NotifierObject
    {
        public static readonly string PropertyRequestUserSelection = nameof(RequestUserSelection);

        private readonly FipIdentification _identification;
        private bool _requestUserSelection;
        private Action<GeolocationIdentificationField> _openMapAction;

        public IdentificationViewModel(IIdentificationRepository identificationRepository, BindingOverrides overrides)
        {
            _identification = identificationRepository.Identification;
            MapAdressCommand = new MapAddressCommand(this, !overrides.UseReadonlyIdentificationFields);
            _identification.GeolocationField.Command = MapAdressCommand.GeoLocationCommand;
            Fields = _identification.Fields.Select(field => new IdentificationFieldViewModel(field, overrides.UseReadonlyIdentificationFields)).ToList();
        }

        public MapAddressCommand MapAdressCommand { get; private set; }

        public IEnumerable<IdentificationFieldViewModel> Fields { get; private set; }

        public bool RequestUserSelection
        {
            get { return _requestUserSelection; }
            private set { ChangeProperty(PropertyRequestUserSelection, value, ref _requestUserSelection); }
        }

        /// <summary>
        /// The fields the address can be written to: the editable text fields.
        /// </summary>
        public string[] AddressIdentificationFieldsName
        {
            get
            {
                return Fields.Where(f => f.IsEditable && !(f.OriginalField is DateTimeIdentificationField) && !(f.OriginalField is GeolocationIdentificationField))
                    .Select(f => f.Name).ToArray();
            }
        }

        public void SetOpenMapAction(Action<GeolocationIdentificationField> openMapAction)
        {
            _openMapAction = openMapAction;
        }

        /// <summary>
        /// An empty selection cancels; otherwise the address goes into the field of that name.
        /// </summary>
        public void SubmitUserSelection(string fieldName)
        {
            RequestUserSelection = false;
            if (string.IsNullOrEmpty(fieldName))
                return;

            var field = Fields.FirstOrDefault(f => f.Name == fieldName);
            if (field != null)
                field.Value = _identification.Geolocation?.Address ?? _identification.GeolocationField.Value;

            _identification.CommitChanges();
        }

        private void RequestAddressField()
        {
            RequestUserSelection = true;
        }

        private void OpenMap()
        {
            if (_identification.Geolocation != null)
                _openMapAction?.Invoke(_identification.GeolocationField);
        }

        /// <summary>
        /// Asks for the field that gets the civic address; GeoLocationCommand opens the map of the
        /// location.
        /// </summary>
        public class MapAddressCommand : ICommand
        {
            private readonly IdentificationViewModel _viewModel;

            public MapAddressCommand(IdentificationViewModel viewModel, bool isVisible)
            {
                _viewModel = viewModel;
                IsVisible = isVisible;
                GeoLocationCommand = new DelegateCommand(viewModel.OpenMap);
            }

            public event EventHandler CanExecuteChanged;

            public bool IsVisible { get; private set; }

            public ICommand GeoLocationCommand { get; private set; }

            public bool CanExecute(object parameter)
            {
                return IsVisible && _viewModel._identification.Geolocation != null && _viewModel.AddressIdentificationFieldsName.Length > 0;
            }

            public void Execute(object parameter)
            {
                if (CanExecute(parameter))
                    _viewModel.RequestAddressField();
            }
        }
    }
}
