/*
 * Mirrors result-file upload progress and connectivity into bindable properties for a progress
 * view. The constructor subscribes to property changes on the synchronization service and the
 * upload progress service. Whenever the upload progress data changes, it recomputes the fraction
 * done, an "uploaded / total" label and a shortened job name. Dispose removes both handlers.
 */
namespace Ralsanex.TestFlowNG.ViewModels.Common
{
  using System;
  using System.ComponentModel;
  using System.Globalization;
  using System.Threading.Tasks;
  using Ralsanex.TestFlow.Utility.Network;
  using Ralsanex.TestFlowNGMobile.BusinessLogic.Services;
  using Ralsanex.TestFlowNGMobile.MobileResources;
  using Ralsanex.Mvvm;

  public class ResultFileUploadProgressViewModel : BaseViewModel
  {
    private readonly ResultFileUploadProgressService resultFileUploadProgressService;
    /// <summary>
    /// Job names of this length or longer are cut to their first eight characters plus "...", which
    /// gives at most eleven characters.
    /// </summary>
    private const int MAX_JOBNAME_DISPLAY_LENGTH = 11;
    private float percentCompleted;
    private bool isOnline;
    private string currentUploadStatus;
    private string jobName;

    private readonly SynchronizationService synService;

    public ResultFileUploadProgressViewModel(
      SynchronizationService synService,
      ResultFileUploadProgressService resultFileUploadProgressService)
    {
      this.resultFileUploadProgressService = resultFileUploadProgressService;
      this.synService = synService;
      this.synService.PropertyChanged += this.SynService_PropertyChanged;
      this.resultFileUploadProgressService.PropertyChanged += this.ResultFileUploadProgressServicePropertyChanged;

      // Starts at 1.0, the same value treated as complete further down.
      this.PercentCompleted = 1.0F;
      // The initial value comes from the shared SynchronizationService.Instance, while later
      // updates read the injected service.
      this.IsOnline = SynchronizationService.Instance.Online;
    }

    private void SynService_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == SynchronizationService.PropertyOnline)
      {
        this.IsOnline = this.synService.Online;
      }
    }

    public bool IsOnline
    {
      get
      {
        return this.isOnline;
      }
      private set
      {
        this.ChangeProperty("IsOnline", value, ref this.isOnline);
      }
    }

    public float PercentCompleted
    {
      get
      {
        return this.percentCompleted;
      }
      private set
      {
        this.ChangeProperty("PercentCompleted", value, ref this.percentCompleted);
      }
    }

    public string CurrentUploadStatus
    {
      get
      {
        return this.currentUploadStatus;
      }
      private set
      {
        this.ChangeProperty("CurrentUploadStatus", value, ref this.currentUploadStatus);
      }
    }
    
    public string JobName
    {
      get
      {
        return this.jobName;
      }
      private set
      {
        this.ChangeProperty("JobName", value, ref this.jobName);
      }
    }

    private void ResultFileUploadProgressServicePropertyChanged(
      object sender,
      PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "UploadProgressData")
      {
        // Uploaded over total as a fraction from 0 to 1; for example, 3 of 4 files gives 0.75. The
        // cast forces floating-point division, because integer division would yield 0 until the
        // last file.
        this.PercentCompleted = (float)this.resultFileUploadProgressService.UploadProgressData.UploadedFiles / this.resultFileUploadProgressService.UploadProgressData.TotalFiles;
        // Every progress report sets the in-progress flag, so a new upload after a finished one
        // raises it again.
        this.resultFileUploadProgressService.IsUploadInprogress = true;
        this.CurrentUploadStatus = string.Format(
         "{0} / {1} {2}",
         this.resultFileUploadProgressService.UploadProgressData.UploadedFiles.ToString(CultureInfo.InvariantCulture),
         this.resultFileUploadProgressService.UploadProgressData.TotalFiles.ToString(CultureInfo.InvariantCulture),
         ResourceTestFlowMobile.RESULT_FILES);
        // For example, the 17-character name "Fiber Route North" keeps "Fiber Ro", trimmed and
        // followed by "...", while a 10-character name is shown unchanged.
        this.JobName = this.resultFileUploadProgressService.UploadProgressData.JobName.Length < MAX_JOBNAME_DISPLAY_LENGTH ? 
          this.resultFileUploadProgressService.UploadProgressData.JobName : 
          this.resultFileUploadProgressService.UploadProgressData.JobName.Substring(0, MAX_JOBNAME_DISPLAY_LENGTH - 3).Trim() + "...";
        
        // Keeps the completed state visible for three seconds before clearing the in-progress
        // flag, without holding the upload that raised the event.
        if (this.PercentCompleted == 1.0F)
        {
          // Equality with 1.0 holds when the uploaded count equals the total, for example 4 of 4.
          Task.Delay(3000).ContinueWith(task => this.resultFileUploadProgressService.IsUploadInprogress = false);
        }
      }
    }

    /// <summary>
    /// Detaches both handlers added in the constructor before the base disposal.
    /// </summary>
    public override void Dispose()
    {
      if (this.resultFileUploadProgressService != null)
      {
        this.resultFileUploadProgressService.PropertyChanged -=
          this.ResultFileUploadProgressServicePropertyChanged;
      }

      if (this.synService != null)
      {
        this.synService.PropertyChanged -= this.SynService_PropertyChanged;
      }

      base.Dispose();
    }
  }
}
