/*
 * Identifies each main menu screen. Home is set to 0 and every other member follows in declaration
 * order, so Settings is 5. Inserting a member shifts the numeric value of every later one.
 */
using System;

namespace Ralsanex.Olx.Core.Models
{
    public enum MainMenuLevel
    {
        Home = 0,
        BrowserOffJob,
        BrowserOnJob,
        BrowserShareMeasurements,
        Notifications,
        Settings,
        Support,
        ScreenTestDrawingPad,
        WavelengthsSelection,
        TestCables,
        OlxThresholds,
        PowerMeasurement,
        OpticalOutputDiagnostic,
        PowerCheckerThresholds,
        Language,
        DateAndTime,
        Date,
        Time,
        TimeZone,
        DistanceUnit,
        Wifi,
        SetSleepTimer,
        FactoryReset,
        About,
        SWUpdate,
        QuickRef,
        LicenceAgreement,
        OpenSource,
        DemarcationSectionThresholds,
        SpecializedTests
    }
}
