/*
 * Presents the detected probes for selection and connects to the chosen one. DisconnectedViewModel
 * copies the connection service's detected list into a generic list selection whenever detection
 * starts or the service reports a change, and its private command connects to the selected item.
 * The list selection keeps the chosen index across refreshes while it still fits and counts
 * refreshes so views can rebind. ConnectionViewModel only exposes the connected probe's name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Ralsanex.Fip.Models.Fip;
using Ralsanex.Fip.ViewModels.Models;
using Ralsanex.Fip.ViewModels.Services;
using Ralsanex.Mvvm;

namespace Ralsanex.Fip.ViewModels.ViewModels.Connection
{
    public abstract class ListSelectionViewModel : NotifierObject
    {
        public static readonly string PropertyUpdateCount = "UpdateCount";
        public static readonly string PropertySelectedIndex = "SelectedIndex";
    }

    /// <summary>
    /// A list the user picks one item of; UpdateCount grows each time the list changes.
    /// </summary>
    public class ListSelectionViewModel<T> : ListSelectionViewModel
    {
        private IList<T> _list = new List<T>();
        /// <summary>
        /// -1 means nothing is selected.
        /// </summary>
        private int _selectedIndex = -1;
        private int _updateCount;

        public IList<T> List
        {
            get { return _list; }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            // Not checked against the list: an out-of-range index is stored as given and
            // SelectedItem then yields default.
            set { ChangeProperty(PropertySelectedIndex, value, ref _selectedIndex); }
        }

        public int UpdateCount
        {
            get { return _updateCount; }
        }

        public T SelectedItem
        {
            // Example: with 3 items, index 3 or -1 returns default(T), which is null for a
            // descriptor.
            get { return _selectedIndex >= 0 && _selectedIndex < _list.Count ? _list[_selectedIndex] : default(T); }
        }

        public void SetList(IEnumerable<T> items)
        {
            // Copies the items, so later changes to the source do not reach List; a null source
            // makes ToList throw ArgumentNullException.
            _list = items.ToList();
            // The index is kept while it still fits, even if it now points at a different item;
            // example: index 2 over a new list of 2 items is reset to -1, over a list of 5 items
            // it stays 2.
            if (_selectedIndex >= _list.Count)
                SelectedIndex = -1;

            // UpdateCount rises by one on every refresh, even with identical items, so a view
            // watching it is notified each time.
            ChangeProperty(PropertyUpdateCount, _updateCount + 1, ref _updateCount);
        }
    }

    /// <summary>
    /// The probes found by the detection, and the connection to the one picked.
    /// </summary>
    public class DisconnectedViewModel : NotifierObject
    {
        public static readonly string PropertyFipsListSelection = nameof(FipsListSelection);

        private readonly IConnectionService _connectionService;

        public DisconnectedViewModel(IConnectionService connectionService)
        {
            _connectionService = connectionService;
            FipsListSelection = new ListSelectionViewModel<FipDescriptor>();
            ConnectSelectedFipCommand = new ConnectCommand(this);
            // Every change the service reports replaces the whole list.
            _connectionService.DetectedFipsChanged += (sender, args) => RefreshList();
        }

        public ListSelectionViewModel<FipDescriptor> FipsListSelection { get; private set; }

        public ICommand ConnectSelectedFipCommand { get; private set; }

        public void StartDetection()
        {
            _connectionService.StartDetection();
            // Refreshes at once so probes the service already knows appear without waiting for a
            // change event.
            RefreshList();
        }

        public void StopDetection()
        {
            _connectionService.StopDetection();
        }

        private void RefreshList()
        {
            FipsListSelection.SetList(_connectionService.DetectedFips);
        }

        private class ConnectCommand : ICommand
        {
            private readonly DisconnectedViewModel _viewModel;

            public ConnectCommand(DisconnectedViewModel viewModel)
            {
                _viewModel = viewModel;
            }

            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter)
            {
                // Enabled only while the selection index points inside the current list.
                return _viewModel.FipsListSelection.SelectedItem != null;
            }

            public void Execute(object parameter)
            {
                // Execute checks the selection again itself, so calling it with nothing selected
                // does nothing.
                if (!CanExecute(parameter))
                    return;

                _viewModel._connectionService.Connect(_viewModel.FipsListSelection.SelectedItem);
            }
        }
    }

    /// <summary>
    /// The probe being connected.
    /// </summary>
    public class ConnectionViewModel
    {
        private readonly ConnectionInfo _connectionInfo;

        public ConnectionViewModel(ConnectionInfo connectionInfo)
        {
            _connectionInfo = connectionInfo;
        }

        public string FipName
        {
            // Null when the connection info holds no probe.
            get { return _connectionInfo.Fip?.Name; }
        }
    }
}
