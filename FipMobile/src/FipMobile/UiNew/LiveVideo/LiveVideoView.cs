/*
 * Forwards the live video image of a LiveVideoViewModel to a Xamarin.Forms view as a property that
 * raises change notifications. Whenever the binding context changes, the view unhooks from the
 * previous view model and subscribes to the new one. Each later change of the view model's
 * LiveVideoImage is then copied into LiveVideoImage, which raises OnPropertyChanged so that
 * anything listening to this view sees the new frame.
 */
using System;
using System.ComponentModel;
using Ralsanex.Fip.Images;
using Ralsanex.Fip.ViewModels;
using Ralsanex.Fip.ViewModels.ViewModels.LiveVideo;
using Ralsanex.Mvvm;
using Xamarin.Forms;


namespace FipMobile.UiNew.LiveVideo
{
    class LiveVideoView : View
    {
        private LiveVideoViewModel _viewModel;
        private Object _nativeImage;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Unsubscribing first stops a replaced view model from pushing frames into this view.
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= ViewModelOnPropertyChanged;
            }

            _viewModel = BindingContext as LiveVideoViewModel;

            if (_viewModel != null)
            {
                _viewModel.PropertyChanged += ViewModelOnPropertyChanged;
            }
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == LiveVideoViewModel.PropertyLiveVideoImage)
            {
                if (_viewModel.LiveVideoImage == null)
                {
                    LiveVideoImage = null;
                }
                else
                {
                    // Only the image's Reference object is stored, not the wrapping image.
                    LiveVideoImage = _viewModel.LiveVideoImage.Reference;
                }
            }
        }

        public DrawingContextBase DrawingContext { get; set; }

        public object LiveVideoImage
        {
            get
            {
                return _nativeImage;
            }
            set
            {
                // An exception thrown by a property-changed listener is logged and swallowed, so
                // frames from the view model keep arriving.
                try
                {
                    _nativeImage = value;
                    OnPropertyChanged(nameof(LiveVideoImage));
                }
                catch (Exception exception)
                {
                    Log.LogException(this, exception);
                }
            }
        }
    }
}
