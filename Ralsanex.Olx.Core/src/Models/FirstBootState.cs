/*
 * Steps of first-boot setup in order, running from NotDone to Done.
 */
namespace Ralsanex.Olx.Core.Models
{
    public enum FirstBootState
    {
        NotDone,
        SetLanguage,
        LicenseAgreement,
        SetDateAndTime,
        SetDistanceUnit,
        QuickReferenceGuide,
        Done
    }
}
