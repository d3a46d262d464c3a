/*
 * Lists the modal views a page can show; None, the first member, is the enum's default value.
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
