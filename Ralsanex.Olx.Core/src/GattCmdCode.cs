using System;
using System.Collections.Generic;

namespace Ralsanex.Olx.Core
{
    /// <summary>
    /// The byte value is the code sent over Bluetooth, so values must not change. They are not
    /// sequential: 13 sits after 23, and 14 and 15 are unused.
    /// </summary>
    public enum GattCmdCode : byte
    {
        Undefined                               = 0,
        GetOffJobTestRecordsSummary             = 1,    //  Retrieves all the summaries of off job test records.
        GetAllLatestTestRecordsSummary          = 2,    //  Retrieves all the summaries of the latest test records taking into account all Jobs.
        GetMeasure                              = 3,    //  Obsolete
        AddNewMeasure                           = 4,    //  Obsolete
        DeleteAllMeasures                       = 5,    //  Delete all measurments present in the database.
        GetMeasureJsonLookup                    = 6,    //  Returns the lookup table for deserializing measurement using the serialized Id instead of the property name.
        SetSystemDateTimeUtc                    = 7,    //  Update the system date/time
        GetTestRecordsSummaryCount              = 8,    //  Retrieves the number of summaries of test records.
        GetOrderedPartialOffJobTestRecordsSummary = 9,       // Retrieves off job test records summary in a specific order and offset.
        GetJobHashCode                          = 10,       //  Retrieves a specific job by ID
        SyncJob                                 = 11,       //  Insert or Update a JOB (Could be a company job)
        GetUnsyncedTestRecordsSummary           = 12,            //  Retrieve the number of summaries of unsynchronized test records.
        /// <summary>
        /// The Wlan commands 16 to 23 report back on a separate response channel rather than the
        /// caller's reply.
        /// </summary>
        TurnWlanUp                              = 16,         //  Turn the Wlan On. Messages sent to UUID_RESP_WLAN
        TurnWlanDown                            = 17,         //  Turn the Wlan Off.
        BeginWlanScan                           = 18,         //  Start an Wlan scan. Result posted to UUID_RESP_WLAN
        GetWlanScannedNetworks                  = 19,         //  List of cached scans Ssids. Joined together with space.
        GetWlanSavedNetworks                    = 20,         //  List of all saved network Ssids. Joined together with space.
        GetWlanConnectedNetwork                 = 21,        //  Return crypto state of connected network, post the SSID as well.
        ConnectWlanNetwork                      = 22,         //  Connect a network using a policy established via a JSON body.
        ForgetWlanNetwork                       = 23,          //  Remove a saved network. JSON Object conveys Ssid and Crypto state.
        /// <summary>
        /// Content presumably carries a DeviceContentCommand over Bluetooth; its value 13 is out of
        /// declaration order.
        /// </summary>
        Content                                 = 13,

        /// <summary>
        /// 240 and above are reserved for simulator test access.
        /// </summary>
        SimTestGetData                          = 240,      //  Returns the internal data of the rx object
        SimTestSetData                          = 241           //  Set the internal data of the rx object
    }
}
