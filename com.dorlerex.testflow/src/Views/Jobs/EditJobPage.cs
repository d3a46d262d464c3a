/*
 * Builds the modal page for editing jobs: a list of job cells above a five-button toolbar, all
 * driven by a JobsViewModel through binding context. The list view watches the view model's
 * checked-count and duplicate-GUID properties and scrolls the first checked job to the centre.
 * Each toolbar button takes one EditJobCommand from the view model as its binding context, shows
 * an enabled or disabled image based on that command's CanExecute, and runs the command when
 * tapped. Going back executes the close command passed to the constructor.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.App.Effects;
using Ralsanex.TestFlowNGMobile.App.Views.Common;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views.Jobs
{
	public class EditJobPage : ModalPageBase
	{
		public EditJobPage( CloseEditJobCommand closeCommand )
			: base( new EditJobPageView(), ResourceTestFlowMobile.GENERAL_JOBS, true, CustomNavigationPage.AlternateBarColor, Color.White, Color.FromHex( "#F7F7F7" ) )
		{
			CloseCommand = closeCommand;
			// Safe-area padding as on the other modal pages (the effect has no setting for the top edge).
			Effects.Add( new SafeAreaPaddingEffect( this ) );
		}

		/// <summary>
		/// Back navigation is always allowed, and GoBack routes it through the close command.
		/// </summary>
		public override bool CanGoBack()
		{
			return true;
		}

		public override void GoBack()
		{
			// Executes with a null parameter, so the close command must not depend on one.
			CloseCommand.Execute( null );
		}

		/// <summary>
		/// Stacks the job list above the toolbar, and the grey background shows through the 1-unit
		/// spacing as a divider line between them.
		/// </summary>
		private class EditJobPageView : StackLayout
		{
			private readonly JobsListView<JobCellEdit> _jobList;
			private JobsViewModel _viewModel;
			/// <summary>
			/// Records that the first checked job has already been scrolled to for the current view
			/// model, so checked-count changes scroll only once.
			/// </summary>
			private bool _scrolled;

			public EditJobPageView()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand;
				VerticalOptions = LayoutOptions.FillAndExpand;
				BackgroundColor = Color.FromHex("#999999");
				Spacing = 1.0;

				_jobList = new JobsListView< JobCellEdit >
				{
					HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, IsVisible = true
				};
				Children.Add( _jobList );

				var toolBar = new EditJobToolBar
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.End
				};
				Children.Add( toolBar );
			}

			protected override void OnBindingContextChanged()
			{
				base.OnBindingContextChanged();

				// Detaches from the previous view model and clears _scrolled, so the old model
				// stops driving this view and a newly bound model gets its own first scroll.
				if( _viewModel != null )
				{
					_scrolled = false;
					_viewModel.PropertyChanged -= ViewModelOnChanged;
				}

				_viewModel = BindingContext as JobsViewModel;
				if( _viewModel != null )
				{
					// Scrolls at once in case a job is already checked when the model is bound.
					RefreshScroll( false );
					_viewModel.PropertyChanged += ViewModelOnChanged;
				}
			}

			private void ViewModelOnChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
			{
				if( e.PropertyName == JobsViewModel.PropertyCheckedCount )
				{
					// Both branches run the scroll on the UI thread through TaskRunner, because
					// ScrollTo acts on the list view.
					TaskRunner.Current.RunOnUiThread( () => RefreshScroll( false ) );
				}
				else if( e.PropertyName == JobsViewModel.PropertyDuplicateJobGuidToCheck )
				{
					TaskRunner.Current.RunOnUiThread( () => RefreshScroll( true ) );
				}
			}

			/// <summary>
			/// Scrolls the first checked job to the centre. With checkGuid false it scrolls once,
			/// and every later call returns because _scrolled is true. With checkGuid true it
			/// ignores _scrolled and scrolls only when DuplicateJobGuidToCheck is Guid.Empty.
			/// </summary>
			private void RefreshScroll( bool checkGuid )
			{
				if( _viewModel == null )
				{
					return;
				}
				var jobVm = _viewModel.Jobs.FirstOrDefault( x => x.IsChecked );
				// With no checked job it returns without setting _scrolled, so a later check can
				// still trigger the first scroll.
				if( jobVm == null )
				{
					return;
				}

				// && binds tighter than ||, so this reads (_scrolled && !checkGuid) || (checkGuid
				// && GUID not empty).
				if( _scrolled && !checkGuid || checkGuid && _viewModel.DuplicateJobGuidToCheck != Guid.Empty )
				{
					return;
				}
				_scrolled = true;
				_jobList.ScrollTo( jobVm, ScrollToPosition.Center, animated : false );
			}
		}

		/// <summary>
		/// The toolbar inherits the page's JobsViewModel, and each button's own BindingContext is
		/// bound to one command property of it, which the button then reads as an EditJobCommand.
		/// </summary>
		private class EditJobToolBar : Grid
		{
			public EditJobToolBar()
			{
				BackgroundColor = Color.FromHex( "#F7F7F7" );

				var commentImage = new EditToolbarButton( "ic_tfm_addcomment_alto.png", "ic_tfm_addcomment_cerulean.png" );
				commentImage.SetBinding( BindingContextProperty, JobsViewModel.PropertyEditJobComment );

				var attachImage = new EditToolbarButton( "ic_tfm_Attach_icon_alto.png", "ic_tfm_Attach_icon_cerulean.png" );
				attachImage.SetBinding( BindingContextProperty, JobsViewModel.PropertyViewAttachment );

				var assignImage = new EditToolbarButton( "ic_tfm_assign_alto.png", "ic_tfm_assign_cerulean.png" );
				assignImage.SetBinding( BindingContextProperty, JobsViewModel.PropertyAssignJob );

				var detailImage = new EditToolbarButton( "ic_tfm_properties_alto.png", "ic_tfm_properties_cerulean.png" );
				detailImage.SetBinding( BindingContextProperty, JobsViewModel.PropertyEditJobProperties );

				var otherImage = new EditToolbarButton( "ic_tfm_more_grey.png", "ic_tfm_more_blue.png" );
				otherImage.SetBinding( BindingContextProperty, JobsViewModel.PropertyEditJobPageToolbarItem );

				// Five equal star columns, one per button, in a single auto-height row.
				ColumnDefinitions.Add( new ColumnDefinition { Width = GridLength.Star } );
				ColumnDefinitions.Add( new ColumnDefinition { Width = GridLength.Star } );
				ColumnDefinitions.Add( new ColumnDefinition { Width = GridLength.Star } );
				ColumnDefinitions.Add( new ColumnDefinition { Width = GridLength.Star } );
				ColumnDefinitions.Add( new ColumnDefinition { Width = GridLength.Star } );
				RowDefinitions.Add( new RowDefinition { Height = GridLength.Auto } );
				Children.Add( commentImage, 0, 0 );
				Children.Add( attachImage, 1, 0 );
				Children.Add( assignImage, 2, 0 );
				Children.Add( detailImage, 3, 0 );
				Children.Add( otherImage, 4, 0 );
			}
		}

		/// <summary>
		/// Shows _enabledImage only while _enabled is set and the bound command can execute, and
		/// _disabledImage otherwise.
		/// </summary>
		private class EditToolbarButton : Image
		{
			private readonly string _disabledImage;
			private readonly string _enabledImage;
			private readonly TapGestureRecognizer _tap;
			private EditJobCommand _command;
			private bool _enabled = true;

			public EditToolbarButton( string disabledImage, string enabledImage )
			{
				_disabledImage = disabledImage;
				_enabledImage = enabledImage;
				HorizontalOptions = LayoutOptions.CenterAndExpand;
				Margin = new Thickness( 0, 5 );
				_tap = new TapGestureRecognizer();
				GestureRecognizers.Add( _tap );
			}

			protected override void OnBindingContextChanged()
			{
				base.OnBindingContextChanged();

				// Unsubscribes from the old command first so that its CanExecuteChanged no longer
				// updates this image. If the new context is not an EditJobCommand, the image keeps
				// its last source.
				if( _command != null )
				{
					_command.CanExecuteChanged -= CommandOnCanExecuteChanged;
				}
				_command = BindingContext as EditJobCommand;
				if( _command != null )
				{
					RefreshImage();
					_tap.Command = new TapCommand( _command, EnableImage );
					_command.CanExecuteChanged += CommandOnCanExecuteChanged;
				}
			}

			private void CommandOnCanExecuteChanged( object sender, EventArgs e )
			{
				RefreshImage();
			}

			private void RefreshImage()
			{
				// The source is set on the UI thread because refreshes can also come from
				// CanExecuteChanged and from the delayed re-enable that TapCommand starts through
				// TaskRunner.Run.
				TaskRunner.Current.RunOnUiThread( () =>
				{
					if( !_enabled || _command == null || !_command.CanExecute( null ) )
					{
						Source = _disabledImage;
						return;
					}
					Source = _enabledImage;
				} );
			}

			private void EnableImage( bool enabled )
			{
				_enabled = enabled;
				RefreshImage();
			}

			/// <summary>
			/// Wraps the EditJobCommand for the tap recognizer and forwards CanExecute and
			/// CanExecuteChanged unchanged. The _enabled flag is not consulted here and only
			/// affects which image is shown.
			/// </summary>
			private class TapCommand : ICommand
			{
				private readonly EditJobCommand _command;
				private readonly Action< bool > _enableImage;

				public event EventHandler CanExecuteChanged
				{
					add { _command.CanExecuteChanged += value; }
					remove { _command.CanExecuteChanged -= value; }
				}

				public TapCommand( EditJobCommand command, Action< bool > enableImage )
				{
					_command = command;
					_enableImage = enableImage;
				}

				public bool CanExecute( object parameter )
				{
					return _command.CanExecute( parameter );
				}

				/// <summary>
				/// Shows the disabled image, runs the command, then sleeps 500 ms in a TaskRunner
				/// task before restoring the enabled image, which still depends on CanExecute.
				/// </summary>
				public void Execute( object parameter )
				{
					_enableImage.Invoke( false );
					_command.Execute( parameter );
					TaskRunner.Current.Run(
						() =>
						{
							TaskRunner.Current.Sleep( 500 );
							_enableImage.Invoke( true );
						} );
				}
			}
		}
	}
}
