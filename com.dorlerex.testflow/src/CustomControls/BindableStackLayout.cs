/*
 * Shows the views of a bindable collection as the children of an inner StackLayout held by a
 * ContentView. Assigning ItemsSource clears the previous children and adds each item of the new
 * source as a view, and the Orientation property switches the inner stack between horizontal and
 * vertical. The source is enumerated once per assignment, so only a new ItemsSource updates the
 * children, and changes inside the same collection do not.
 */
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
	public class BindableStackLayout : ContentView
	{
		#region fields

		public static readonly BindableProperty ItemContentProperty = BindableProperty.Create(
			propertyName: "ItemContent",
			returnType: typeof(DataTemplate),
			declaringType: typeof(BindableStackLayout),
			defaultValue: null);

		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
			propertyName: "ItemsSource",
			returnType: typeof(IEnumerable),
			declaringType: typeof(BindableStackLayout),
			defaultValue: null,
			propertyChanged: GetEnumerator);

		ScrollOrientation scrollOrientation;

		#endregion

		#region constructors
		public BindableStackLayout()
		{
			Stacklayout = new StackLayout()
			{
				Spacing = -1
			};
			Content = Stacklayout;
		}
		#endregion

		#region Properties

		StackLayout Stacklayout { get; set; }
		public DataTemplate ItemContent
		{
			get { return (DataTemplate)GetValue(ItemContentProperty); }
			set { SetValue(ItemContentProperty, value); }
		}
		public ScrollOrientation Orientation
		{
			get { return scrollOrientation; }
			set
			{
				scrollOrientation = value;
				// Only Horizontal gives a horizontal stack. Every other ScrollOrientation value,
				// including Both, gives a vertical one.
				Stacklayout.Orientation = (value == ScrollOrientation.Horizontal) ? StackOrientation.Horizontal : StackOrientation.Vertical;
			}
		}

		public IEnumerable ItemsSource
		{
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		static void GetEnumerator(BindableObject bindable, object oldValue, object newValue)
		{
			// When there was no previous source, the existing children stay in place.
			if (oldValue != null)
			{
				try
				{
					((bindable as BindableStackLayout).Stacklayout.Children as ICollection<View>).Clear();
				}
				catch (System.Exception ex)
				{
					System.Console.WriteLine(ex);
				}
			}
			if (newValue != null)
			{
				foreach (var item in newValue as IEnumerable)
				{
					try
					{
						// Each view in the source is added in turn, so the whole source is
						// stacked. An item that is not a View is logged and skipped.
						View controlContent = (View)item;
						(bindable as BindableStackLayout).Stacklayout.Children.Add(controlContent);
					}
					catch (System.Exception ex)
					{
						System.Console.WriteLine(ex);
					}
				}
			}
		}
		#endregion
	}
}
