/*
 * A Xamarin.Forms tile that shows the status of one test item. It takes a TestItemViewModel from
 * BindingContext and listens to its PropertyChanged. When the verdict, comment, attachment,
 * progress or attention state changes, it redraws the status, comment and attachment images on the
 * UI thread. An attention request pulses the indicator's opacity in a loop, and in-progress state
 * shows a running indicator. Before a verdict is drawn, the attention animation is stopped and
 * then the progress animation, each inside the previous Stop callback. A long press is wired to
 * MoreTestCommand, and a single click runs OpenTestExtensionCommand.
 */
using System;
using System.ComponentModel;
using System.Resources;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Ralsanex.TestFlowNGMobile.App.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class TestItemView : ContentView, IDisposable, ILongPressedEffectView
  {
    private const string AttentionAnimation = "attention";
    private const string InProgressAnimation = "progress";

    private const string AttentionRequestImage = "ic_tfm_status_requestforattention.png";
    private const string InProgressImage = "ic_tfm_InProgress_Ani.gif";
    private const string FailImage = "ic_tfm_fail.png";
    private const string PassImage = "ic_tfm_pass_icon.png";
    private const string DoneImage = "ic_tfm_done.png";
    private const string NotDoneImage = "ic_tfm_not_done.png";
    private const string CommentImage = "ic_tfm_comment.png";
    private const string BlankImage = "ic_tfm_comment_Blank.png";
    private const string AttachmentImage = "ic_tfm_attachment.png";


    private TestItemViewModel testItemViewModel;

    private readonly CustomAnimation progressAnimation;
    private readonly CustomAnimation attentionRequestAnimation;
    /// <summary>
    /// Set once by the static constructor below, so every tile gets the same width from the screen
    /// size at type initialisation.
    /// </summary>
    public static readonly double ItemWidthRequest;

    public TestItemView()
    {
      InitializeComponent();
      this.WidthRequest = ItemWidthRequest;

      var longPressEffect = new LongPressedEffect();
      Effects.Add(longPressEffect);

      this.progressAnimation = new CustomAnimation(v => this.Rotation = v, 0, 0, Easing.Linear);
      // Over each cycle the opacity fades from 1 to 0 during the first half and back to 1 during
      // the second half, so each 1000 ms attention cycle is one dip and return.
      var composicAttentionAnimation = new Animation(v => this.Opacity = v, 1, 0);
      var composicProgressAnimation = new Animation(v => this.Opacity = v, 0, 1);
      var attentionAnimation = new CustomAnimation();
      attentionAnimation.Add(0, 0.5, composicAttentionAnimation);
      attentionAnimation.Add(0.5, 1, composicProgressAnimation);
      this.attentionRequestAnimation = attentionAnimation;

      // Nothing is bound yet at construction, so this returns at once; the real drawing happens in
      // OnBindingContextChanged.
      Refresh();
    }

    public void Dispose()
    {
      this.DisposeViewModel();
    }

    private void DisposeViewModel()
    {
      // Removing the handler stops a released view model from refreshing this view, and clearing
      // the effect's command drops the long-press link to it.
      if (this.testItemViewModel != null)
      {
        this.testItemViewModel.PropertyChanged -= this.ViewModelOnPropertyChanged;

        LongPressedEffect.SetCommand(this, null);
        LongPressedEffect.SetCommandParameter(this, null);

        this.testItemViewModel = null;

      }
    }


    public object GetCommandParameter()
    {
      return this.testItemViewModel;
    }

    public bool SupportSingleClick
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Does nothing when unbound or when the command is missing or refuses the view model as its
    /// parameter.
    /// </summary>
    public void ExecuteSingleClick()
    {


      var command = this.testItemViewModel?.OpenTestExtensionCommand;

      if (command == null)
      {
        return;
      }

      if (command.CanExecute(this.testItemViewModel))
      {
        command.Execute(this.testItemViewModel);
      }

    }

    protected override void OnBindingContextChanged()
    {
      base.OnBindingContextChanged();

      // A BindingContext that is not a TestItemViewModel yields null, which unbinds the old model
      // and leaves the tile unbound. The same model returns early so the handler is never attached
      // twice.
      var newVm = this.BindingContext as TestItemViewModel;
      if (newVm == this.testItemViewModel)
      {
        return;
      }

      this.DisposeViewModel();

      this.testItemViewModel = newVm;
      this.Refresh();

      if (this.testItemViewModel != null)
      {

        LongPressedEffect.SetCommand(this, this.testItemViewModel.MoreTestCommand);
        LongPressedEffect.SetCommandParameter(this, this.testItemViewModel);
        LongPressedEffect.SetCommandParameter(this, null);
        // Subscribing after Refresh means the first draw comes from the current state, not from an
        // event.
        this.testItemViewModel.PropertyChanged += this.ViewModelOnPropertyChanged;


      }
    }

    private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only these five properties change the images. Other property names are ignored, and the
      // redraw is posted to the UI thread because it touches visual elements.
      if (e.PropertyName == TestItemViewModel.PropertyVerdict || e.PropertyName == TestItemViewModel.PropertyHasComments || e.PropertyName == TestItemViewModel.PropertyInProgress || e.PropertyName == TestItemViewModel.PropertyAttentionRequest || e.PropertyName == TestItemViewModel.PropertyHasAttachment)
      {
        TaskRunner.Current.RunOnUiThread(this.RefreshImage);
      }


    }

    private void Refresh()
    {
      if (this.testItemViewModel == null)
      {
        return;
      }

      this.AutomationId = this.testItemViewModel.TestObjectUniqueIdentifier.ToString();

      this.RefreshImage();
    }

    private void RefreshImage()
    {
      if (this.testItemViewModel == null)
      {
        return;
      }

      // An attention request takes priority over progress and verdict. This branch leaves the
      // attachment and comment images as they were.
      if (this.testItemViewModel.AttentionRequest)
      {
        this.StatusIndicator.Source = TestItemView.AttentionRequestImage;
        this.StatusIndicator.IsVisible = true;
        this.InProgressView.IsRunning = false;
        this.attentionRequestAnimation.Start(this.StatusIndicator, AttentionAnimation, 1000, this.ContinueAttentionRequestAnimation);
        return;
      }

      // The Stop callbacks may run after a wait, so each one checks again whether a model is still
      // bound.
      this.attentionRequestAnimation.Stop(() =>
      {
        if (this.testItemViewModel == null)
        {
          return;
        }

        if (this.testItemViewModel.InProgress)
        {
          this.SetProgressImage();
          return;
        }

        this.progressAnimation.Stop(() =>
          {
            if (this.testItemViewModel == null)
            {
              return;
            }

            this.Attachment.Source = this.testItemViewModel.HasAttachments ? TestItemView.AttachmentImage : TestItemView.BlankImage;
            this.Comment.Source = this.testItemViewModel.HasComments ? TestItemView.CommentImage : TestItemView.BlankImage;
            this.InProgressView.IsRunning = false;

            // Success and ToBeVerified share the done image. Any verdict not listed here,
            // including unset ones, shows the not-done image.
            switch (this.testItemViewModel.Verdict)
            {
              // Done: a two-state task's Success, the picker's Done (ToBeVerified).
              case TestVerdict.Success:
              case TestVerdict.ToBeVerified:
                this.StatusIndicator.Source = DoneImage;
                break;
              case TestVerdict.Passed:
                this.StatusIndicator.Source = PassImage;
                break;
              case TestVerdict.Failed:
                this.StatusIndicator.Source = FailImage;
                break;
              default:
                this.StatusIndicator.Source = NotDoneImage;
                break;
            }

            this.StatusIndicator.IsVisible = true;



          }



         );


      });

    }

    /// <summary>
    /// While in progress, the status, comment and attachment images are hidden or blanked, and only
    /// the running indicator shows.
    /// </summary>
    private void SetProgressImage()
    {
      this.StatusIndicator.IsVisible = false;
      this.Attachment.Source = TestItemView.BlankImage;
      this.Comment.Source = TestItemView.BlankImage;

      this.InProgressView.IsRunning = true;
      this.progressAnimation.Start(this.StatusIndicator, InProgressAnimation, 750, this.ContinueProgressAnimation);
    }

    private bool ContinueProgressAnimation()
    {
      if (this.testItemViewModel == null)
      {
        return false;
      }
      // The progress loop ends once the item leaves progress or an attention request arrives, so
      // RefreshImage can switch to the attention image.
      return this.testItemViewModel.InProgress && !this.testItemViewModel.AttentionRequest;
    }

    private bool ContinueAttentionRequestAnimation()
    {
      if (this.testItemViewModel == null)
      {
        return false;
      }
      return this.testItemViewModel.AttentionRequest;
    }

    static TestItemView()
    {
      var width = TestFlowNgMobileApplication.ScreenSize.Width;
      // Six tiles per screen width, minus 6 for spacing. For example, a width of 360 gives 360 / 6
      // − 6 = 54, while a width of 240 gives 34, which is raised to the 37 minimum.
      ItemWidthRequest = (width / 6) - 6.0;
      if (ItemWidthRequest < 37.0)
      {
        ItemWidthRequest = 37.0;
      }

    }

    /// <summary>
    /// Adds a repeat predicate and running/stopped flags to Animation, so a caller can ask a
    /// looping animation to end and be called back once it has.
    /// </summary>
    private class CustomAnimation : Animation
    {
      private Func<bool> continueCondition;
      /// <summary>
      /// Volatile because Stop's background loop reads these flags while the animation's repeat
      /// check writes them.
      /// </summary>
      private volatile bool running;
      private volatile bool stopped;

      public CustomAnimation() : base()
      {
      }

      public CustomAnimation(Action<double> callback, double start, double end, Easing easing) : base(callback, start, end, easing)
      {
      }


      public void Start(IAnimatable owner, string name, uint length, Func<bool> continueThisCondition)
      {
        this.stopped = false;
        this.continueCondition = continueThisCondition;
        this.running = true;
        // Runs at a 16 ms frame rate. After each cycle, ContinueCondition decides whether the
        // animation repeats.
        this.Commit(owner, name, 16, length, null, null, this.ContinueCondition);
      }

      public void Stop(Action onAnimationStopped)
      {

        // If the loop has already ended, the callback runs at once on the caller's thread.
        if (!this.running)
        {
          onAnimationStopped();
          return;
        }
        this.stopped = true;
        // Polls every 250 ms off the UI thread until the repeat check clears running, so the
        // callback can wait for the current cycle to finish before it is posted to the UI thread.
        TaskRunner.Current.RunNotOnUiThread(() =>
        {

          while (this.running)
          {
            TaskRunner.Current.Sleep(250);
          }

          TaskRunner.Current.RunOnUiThread(onAnimationStopped);

        });

      }
      private bool ContinueCondition()
      {
        // The caller's condition is evaluated first. Either a false condition or a Stop request
        // ends the repetition and marks the loop as no longer running.
        if (!this.continueCondition() || this.stopped)
        {
          this.running = false;
          return false;
        }
        return true;
      }
    }
  }


}
