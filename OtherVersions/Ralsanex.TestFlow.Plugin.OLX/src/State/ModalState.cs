/*
 * Identifiers for the modal screens the plugin can show, with None for no modal.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.State
{
    public enum ModalState
    {
        None,
        OX1SettingPage,
        ConnectToOX1,
        DisconnectFromOX1,
        MeasurementList,
        MesurmentDetails,
        PDFReports,
        SynJob
    }
}
