/*
 * Holds display data for one sub-element of a link element: subtype, position, index, loss and
 * reflectance as preformatted strings, a connector flag, separate verdicts for status, loss and
 * reflectance, and a last-element flag. The loss and reflectance labels are read from localized
 * resources on every access.
 */
using Ralsanex.Olx.Core.Models;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
    public class GroupElementsModel
    {
        public string SubType { get; set; }
        public string PositionValue { get; set; }
        public string SubElementIndex { get; set; }
        public string LossValue { get; set; }
        public string ReflectanceValue { get; set; }
        public bool IsConnector { get; set; }
        public TestVerdict StatusVerdict { get; set; }
        public TestVerdict LossVerdict { get; set; }
        public TestVerdict RefelectanceVerdict { get; set; }
        public bool IsLastElement { get; set; }
        public string ScaledUnit { get; set; }
        public LinkElementCore SubLinkElementCore { get; set; }
        public string LossText => Resources.Resources.LossText;
        public string ReflectanceText => Resources.Resources.ReflectanceText;
    }
}
