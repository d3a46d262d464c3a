/*
 * Adds nothing to FiberLiveVideoView; its constructor only passes the controls and capture-button
 * views to the base in swapped order.
 */
using FipMobile.Ui.Controls.LiveVideo;

namespace FipMobile.UiNew.LiveVideo
{
    class SingleFiberLiveVideoView : FiberLiveVideoView
    {
        public SingleFiberLiveVideoView(LiveVideoView liveVideoView, ProbeControlsView probeControlsView, ProbeCaptureButtonView probeButtonsView) 
            : base(liveVideoView, probeButtonsView, probeControlsView)
        {
        }
    }
}
