/*
 * Mutable view model for one link element's display: center and side images, distances to
 * neighbours, info text, verdict and flags. MeasureCore gets one from LinkElementBuilder for its
 * selection, and ElementDetailsValues gets one per sub-element.
 */
using Ralsanex.Olm;

namespace Ralsanex.Olx.Core.Models
{
    public class LinkElementCore
    {
        public LinkElementCore()
        {
        }

        public LinkElementCenterImages ImagesCenter { get; set; }
        public LinkElementLeftRightImages ImagesLeft { get; set; }
        public LinkElementLeftRightImages ImagesRight { get; set; }
        public string PreviousElementDistance { get; set; }
        public string NextElementDistance { get; set; }
        public string TextInfo { get; set; }
        public TestVerdict TestVerdict { get; set; }
        public bool ShowAsFail { get; set; }
        public bool Changed { get; set; }
        public bool HasDiagnosis { get; set; }
        public int SplitterRatio
        {
            get;
            set;
        }
    }
}
