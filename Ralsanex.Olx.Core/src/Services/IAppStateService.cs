/*
 * Shared application state: the main and OLX measurement states, the menu and drawer states, the
 * set of loaded dialogs, and the specialized test and advisor settings, with change notification
 * through INotifyPropertyChanged. It also offers application restart and device reboot, and raises
 * RestartApplicationIsAsked.
 */
using static Ralsanex.Otdr.OtdrFormatter;
using Ralsanex.Olx.Core.Models;
using System;
using System.ComponentModel;

namespace Ralsanex.Olx.Core.Services
{
    public interface IAppStateService : INotifyPropertyChanged
    {
        event EventHandler<EventArgs> RestartApplicationIsAsked;

        MainState MainState { get; set; }

        OlxMeasurementState OlxMeasurementState { get; set; }

        /// <summary>
        /// LoadedDialog is a DialogState flag set with no setter; single dialogs are added and
        /// removed through AddLoadedDialog and RemoveLoadedDialog.
        /// </summary>
        DialogState LoadedDialog { get; }

        void AddLoadedDialog(DialogState dialogStateToAdd);

        void RemoveLoadedDialog(DialogState dialogStateToRemove);

        MainMenuState MainMenuState { get; set; }

        MeasurementDrawerState MeasurementDrawerState { get; set; }

        DistanceFormatProvider LaunchReceiveEditionFormatter { get; }

        void RestartApplication();
        void Reboot();

        bool SpecializedTestEnabled { get;  }
        SpecializedTest[] SupportedSpecializedTests { get; }
        SpecializedTest SelectedSpecializedTest { get; }
        SpecializedTest CurrentSpecializedTest { get; }

        Boolean AutoWavelengthEnabled { get;  }

        bool AdvisorMode { get; }
    }
}
