/*
 * Turns the synchronization service's state and the login registry into a status line made of
 * Online, LastSyncMessage and an error flag. A change to the service's online state or last-sync
 * time, or to the registry's update count, triggers RefreshSyncDateTime. That method stores a
 * formatted last-sync date in the registry and rebuilds the message from it. The download and
 * upload exception handlers replace the message with an error text and set IsExceptionOccured,
 * after which refreshes stop changing the message.
 */
namespace Ralsanex.TestFlowNG.ViewModels.Common
{
  using System.ComponentModel;
  using Ralsanex.Mvvm;
  using Ralsanex.TestFlow.Utility.Network;
  using Ralsanex.TestFlowNG.ViewModels.Login;
  using Ralsanex.TestFlowNG.ViewModels.Services;
  using Ralsanex.TestFlowNGMobile.MobileResources;
  using Ralsanex.TestFlow.Utility.Logging;
  using Ralsanex.TestFlowNGMobile.BusinessLogic;
  using Ralsanex.TestFlow.JobManager.Definitions;
  using System.Resources;

  public class SynchronizationStatusViewModel : BaseViewModel
  {
    public static readonly string PropertyOnline = "Online";
    public static readonly string PropertyIsExceptionOccured = "IsExceptionOccured";
    public static readonly string PropertyLastSyncMessage = "LastSyncMessage";

    private readonly SynchronizationService _synchronizationService;
    private readonly IApplication _infoService;
    private readonly LoginRegistry _registry;
    private bool _online;
    private bool _isExceptionOccured;
    /// <summary>
    /// Set by GetLastSyncDateMessage from the registry's user check. RefreshSyncDateTime reads it
    /// before the message is rebuilt, so it reflects the previous refresh.
    /// </summary>
    private bool _userConfirmed;
    private string _lastSyncMessage;

    public SynchronizationStatusViewModel(SynchronizationService synchronizationService,
      
      IApplication infoService,
      LoginRegistry registry)
    {
      _synchronizationService = synchronizationService;
      _infoService = infoService;
      _registry = registry;
      
      // Runs before the handlers are attached and while _userConfirmed is still false, so this
      // first call never writes the registry's last-sync date.
      RefreshSyncDateTime();

      _synchronizationService.PropertyChanged += SynchronizationServiceOnPropertyChanged;
      _registry.PropertyChanged += RegistryOnChanged;
    }

    /// <summary>
    /// Detaches the handlers added in the constructor so the service and the registry no longer
    /// reference this instance.
    /// </summary>
    public override void Dispose()
    {
      _registry.PropertyChanged -= RegistryOnChanged;
      _synchronizationService.PropertyChanged -= SynchronizationServiceOnPropertyChanged;
      base.Dispose();
    }

    private void SynchronizationServiceOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == SynchronizationService.PropertyOnline ||
         e.PropertyName == SynchronizationService.PropertyLastSyncedDateTime)
      {
        RefreshSyncDateTime();
      }
    }

    private void RegistryOnChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == LoginRegistry.PropertyUpateCount)
      {
        RefreshSyncDateTime();
      }
    }

    public bool Online
    {
      get
      {
        return _online;
      }
      private set
      {
        ChangeProperty(PropertyOnline, value, ref _online);
      }
    }

    public bool IsExceptionOccured
    {
      get
      {
        return _isExceptionOccured;
      }
      private set
      {
        ChangeProperty(PropertyIsExceptionOccured, value, ref _isExceptionOccured);
      }
    }

    public string LastSyncMessage
    {
      get
      {
        return _lastSyncMessage;
      }
      private set
      {
        ChangeProperty(PropertyLastSyncMessage, value, ref _lastSyncMessage);
      }
    }

    private string GetLastSyncDateMessage()
    {
      // An invalid user clears the service's last sync time and the confirmation flag, and the
      // status line is blank.
      if (!_registry.IsValidUser())
      {
        _synchronizationService.ResetLastSyncedDateTime();
        _userConfirmed = false;
        return string.Empty;
      }

      _userConfirmed = true;
      string lastSyncDate = _registry.LastSyncDate;
      // With no stored date yet, an online device shows the synchronizing text and an offline one
      // shows nothing.
      if (string.IsNullOrEmpty(lastSyncDate))
      {
        if (Online)
        {
          return ResourceTestFlowMobile.ONLINE_SYNCHRONIZING;
        }
        else
        {
          return string.Empty;
        }
      }
      else
      {
        return string.Format(ResourceTestFlowMobile.ONLINE_LAST_SYNCHRONIZATION_FORMAT, lastSyncDate);
      }
    }

    private void RefreshSyncDateTime()
    {
      // IsExceptionOccured is only ever set to true, through its private setter. Once an error
      // message is shown, later refreshes leave both it and Online unchanged.
      if (IsExceptionOccured)
      {
        return;
      }
      var lastSyncedDateTime = _synchronizationService.LastSyncedDateTime;
      // The date is written only for a user confirmed on the previous refresh and only while
      // online. Right after login, the first refresh just confirms the user and the next one
      // stores the date.
      if (lastSyncedDateTime != null && _userConfirmed)
      {
        var date = lastSyncedDateTime.Value.ToLocalTime().ToShortDateString();
        
        var time = _infoService.ConvertToDeviceTimeFormat(lastSyncedDateTime.Value.ToLocalTime());

        if (_synchronizationService.Online)
        {
          // Stores the local short date and the device-formatted time separated by a space, which
          // GetLastSyncDateMessage reads back below.
          _registry.LastSyncDate = string.Format("{0} {1}", date, time);
        }
      }

      // Online is updated first because GetLastSyncDateMessage reads it to pick the synchronizing
      // text.
      Online = _synchronizationService.Online;
      LastSyncMessage = GetLastSyncDateMessage();
    }

    /// <summary>
    /// Picks an error text by error code, mostly with the numeric code, and adds the job name when
    /// the exception carries one. An event without an InnerException changes nothing.
    /// </summary>
    public void ServiceDownloadException(ExceptionEventArgs<TestFlowDownloadException> e)
    {
      var tfException = e.InnerException;
      if (tfException != null)
      {
        string lastSyncMessage;
        switch (tfException.ErrorCode)
        {
          case ErrorResponseCodes.MAX_JOB_LIMIT_EXCEED:
          {
            // A null JobName is not equal to string.Empty, so it takes the format that includes
            // the name.
            if (tfException.JobName == string.Empty)
            {
              lastSyncMessage = string.Format(ResourceTestFlowMobile.MSG_FAILED_TODOWNLOAD_ERROR_CONTACTEXFO_NOJOBNAME, (int)tfException.ErrorCode);
            }
            else
            {
              lastSyncMessage = string.Format(ResourceTestFlowMobile.MSG_FAILED_TODOWNLOAD_ERROR_CONTACTEXFO_WITHJOBNAME, (int)tfException.ErrorCode, tfException.JobName);
            }
          }
            break;
          // Both codes share one unsupported-protocol or data-format text that carries the code
          // and no job name.
          case ErrorResponseCodes.DownloadProtocolError:
          case ErrorResponseCodes.DownloadDataCorrupted:
          {
            lastSyncMessage = string.Format(ResourceTestFlowMobile.MSG_FAILED_TODOWNLOAD_JOB_UNSUPPORTEDPROTOCOL_DATAFORMAT_CONTACTEXFO, (int)tfException.ErrorCode);
          }
            break;
          // The disk-full texts carry only the job name, not the error code.
          case ErrorResponseCodes.DiskFull:
          {
            if (tfException.JobName == string.Empty)
            {
              lastSyncMessage = ResourceTestFlowMobile.MSG_LOCAL_FULLDISK_NO_JOB_NAME;
            }
            else
            {
              lastSyncMessage = string.Format(ResourceTestFlowMobile.MSG_LOCAL_FULLDISK_WITH_JOB_NAME, tfException.JobName);
            }
            
          }
            break;
          case ErrorResponseCodes.INVALID_COMPANY_OR_EXFOCUSTOMER:
          {
            if (tfException.JobName == string.Empty)
            {
              lastSyncMessage = string.Format(ResourceTestFlowMobile.MSG_FAILED_TODOWNLOAD_ERROR_CONTACTEXFO_NOJOBNAME, (int)tfException.ErrorCode);
            }
            else
            {
              lastSyncMessage = string.Format(ResourceTestFlowMobile.MSG_FAILED_TODOWNLOAD_ERROR_CONTACTEXFO_WITHJOBNAME, (int)tfException.ErrorCode, tfException.JobName);
            }
          }
            break;
          // Always uses the text without a job name, even when one is present.
          case ErrorResponseCodes.NO_JOB_FOUND:
          {
            lastSyncMessage = string.Format(ResourceTestFlowMobile.MSG_FAILED_TODOWNLOAD_ERROR_CONTACTEXFO_NOJOBNAME, (int)tfException.ErrorCode);
          }
            break;
          default:
          {
            if (tfException.JobName == string.Empty)
            {
              lastSyncMessage = string.Format(ResourceTestFlowMobile.MSG_FAILED_TODOWNLOAD_ERROR_CONTACTEXFO_NOJOBNAME, (int)tfException.ErrorCode);
            }
            else
            {
              lastSyncMessage = string.Format(ResourceTestFlowMobile.MSG_FAILED_TODOWNLOAD_ERROR_CONTACTEXFO_WITHJOBNAME, (int)tfException.ErrorCode, tfException.JobName);
            }
          }
            break;
        }
        IsExceptionOccured = true;
        LastSyncMessage = lastSyncMessage;
      }
    }

    /// <summary>
    /// Starts from the exception's own message and replaces it with an internal-error text carrying
    /// the code, but only for invalid company or customer, invalid user and no job found. Any other
    /// code shows the message as received.
    /// </summary>
    public void ServiceUploadException(ExceptionEventArgs<TestFlowUploadException> e)
    {
      if (e != null)
      {
        var exceptionMessage = e.InnerException;
        if (exceptionMessage != null)
        {
          string lastSyncMessage = exceptionMessage.ExceptionMessage;
          switch (exceptionMessage.ErrorCode)
          {
            case ErrorResponseCodes.INVALID_COMPANY_OR_EXFOCUSTOMER:
            case ErrorResponseCodes.INVALID_USER:
            {
              lastSyncMessage = string.Format(ResourceTestFlowMobile.MSG_FAILED_TOUPLOAD_JOB_INETERNAL_ERROR_CONTACTEXFO, (int)exceptionMessage.ErrorCode);
            }
              break;

            case ErrorResponseCodes.NO_JOB_FOUND:
            {
              lastSyncMessage = string.Format(ResourceTestFlowMobile.MSG_FAILED_TOUPLOAD_JOB_INETERNAL_ERROR_CONTACTEXFO, (int)exceptionMessage.ErrorCode);
            }
              break;
          }
          IsExceptionOccured = true;
          LastSyncMessage = lastSyncMessage;
        }
      }
    }
  }
}
