/*
 * Lists report templates from a ReportTemplateSelectionViewModel as name cells and records the
 * chosen one in that view model. Selecting a row resets the model's test types, marks the row's
 * ReportTemplateViewModel as selected and copies its Template into SelectedTemplate. Each cell
 * binds its selected and enabled state to that row's IsSelected and IsEditable.
 */
using Ralsanex.TestFlowNG.ViewModels.Report;
using Ralsanex.TestFlowNG.ViewModels.Reports;
using Ralsanex.TestFlowNGMobile.App.Converters;
using Ralsanex.TestFlowNGMobile.App.Views.Create;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views.Reports
{
	public class ReportTemplateListView : ListView
	{
		public ReportTemplateListView()
		{
			HasUnevenRows = true;
			SeparatorColor = Color.LightGray;
			RowHeight = 44;
			// ItemsSource and HeightRequest both come from the view model bound to this list. For
			// the height binding, BaseViewCell.Height supplies only the property name.
			SetBinding( ItemsSourceProperty, new Binding( nameof(ReportTemplateSelectionViewModel.ReportTemplateList), BindingMode.TwoWay ) );
			SetBinding( HeightRequestProperty, new Binding( nameof( BaseViewCell.Height ) ) );
			ItemTemplate= new DataTemplate( typeof( TemplateLinkCell ) );
			BackgroundColor = Color.Transparent;
			ItemSelected += SelectedTemplate;
		}

		private void SelectedTemplate( object sender, SelectedItemChangedEventArgs args )
		{
			// A null selection, as raised when the selection is cleared, is ignored.
			if( args.SelectedItem == null )
			{
				return;
			}

			// Both casts are direct, so the binding context must be a
			// ReportTemplateSelectionViewModel and each item a ReportTemplateViewModel, or they
			// throw. Test types are reset before the new template is marked and stored.
			var model = (ReportTemplateSelectionViewModel)BindingContext;
			model.ResetTestTypes();
			var template = (ReportTemplateViewModel) args.SelectedItem;
			template.IsSelected = true;
			model.SelectedTemplate = template.Template;
		}

		internal class TemplateLinkCell : BaseViewCell
		{
			public TemplateLinkCell()
			{
				var nameLabel = new Label
				{
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Margin = new Thickness(20, 5, 0, 5),
					LineBreakMode = LineBreakMode.TailTruncation,
					FontSize = 16
				};
				nameLabel.SetBinding( Label.TextProperty, new Binding( nameof(ReportTemplateViewModel.DisplayName), BindingMode.TwoWay ) );
				// The text colour follows IsEditable through EnabledDisabledColorConverter,
				// matching the cell's IsEnabled binding below.
				nameLabel.SetBinding( Label.TextColorProperty, new Binding( nameof(ReportTemplateViewModel.IsEditable), converter: new EnabledDisabledColorConverter() ) );

				var cellLayout = new StackLayout
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					Orientation = StackOrientation.Horizontal,
					BackgroundColor = Color.White,
					Children = { nameLabel }
				};
				// The binding is two-way, so the cell's selected state and the row's IsSelected
				// stay in step in both directions.
				SetBinding( IsSelectedProperty, new Binding( nameof(ReportTemplateViewModel.IsSelected), BindingMode.TwoWay ) );
				SetBinding( IsEnabledProperty, new Binding( nameof(ReportTemplateViewModel.IsEditable) ) );
				View = cellLayout;
			}
		}
	}
}
