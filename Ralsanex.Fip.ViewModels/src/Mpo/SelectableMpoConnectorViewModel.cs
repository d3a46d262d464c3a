using Ralsanex.Fip.Models;
using Ralsanex.Fip.Models.Measures;
using Ralsanex.Fip.ViewModels.ViewModels.LiveVideo;
using Ralsanex.Mvvm;

namespace Ralsanex.Fip.ViewModels.ViewModels.Mpo
{
    /// <summary>
    /// The multi-fibre connector overlay of a measure: shown while its connector is active.
    /// </summary>
    public class SelectableMpoConnectorViewModel : NotifierObject
    {
        public static readonly string PropertyIsActive = nameof(IsActive);

        private bool _isActive;

        public SelectableMpoConnectorViewModel(IMeasureInfo measureInfo, FocusViewModel focusViewModel)
        {
            MeasureInfo = measureInfo;
            FocusViewModel = focusViewModel;
        }

        public IMeasureInfo MeasureInfo { get; private set; }

        public FocusViewModel FocusViewModel { get; private set; }

        public ConnectorType Connector
        {
            get { return MeasureInfo.Connector.TestConfig?.Connector ?? ConnectorType.None; }
        }

        public bool IsActive
        {
            get { return _isActive; }
            private set { ChangeProperty(PropertyIsActive, value, ref _isActive); }
        }

        /// <summary>
        /// A forced refresh raises the change even when the state stays the same.
        /// </summary>
        public void RefreshConnector(bool force)
        {
            var isActive = ConnectorIsActive();
            if (force && isActive == _isActive)
                OnPropertyChanged(PropertyIsActive);

            IsActive = isActive;
        }

        protected virtual bool ConnectorIsActive()
        {
            return MeasureInfo.Connector.TestConfig != null;
        }
    }

    /// <summary>
    /// The steps of a multi-fibre capture: which part is captured next.
    /// </summary>
    public class MpoCaptureProcessViewModel : NotifierObject
    {
        public static readonly string PropertyIsLiveVideo = nameof(IsLiveVideo);

        private bool _isLiveVideo;

        public bool IsLiveVideo
        {
            get { return _isLiveVideo; }
            private set { ChangeProperty(PropertyIsLiveVideo, value, ref _isLiveVideo); }
        }

        public void Reset()
        {
            IsLiveVideo = false;
        }

        public void RefreshState(bool isLiveVideo)
        {
            IsLiveVideo = isLiveVideo;
        }
    }
}
