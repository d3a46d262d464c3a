/*
 * Holds one RecyclerView row: a FrameLayout with a transparent background view, onto which
 * BindContent places a native view rendered from a TestLineViewCell. Each bind disposes the
 * previous cell, creates a new one from the template and swaps the native view. Clicks and long
 * clicks on that view are forwarded to the current cell.
 */
using System;
using Android.Content;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Ralsanex.Mvvm;
using Android.Graphics;
using Color = Android.Graphics.Color;
using View = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Ralsanex.TestFlowNGMobile.App.Views.ReycleListView
{
    public class RecycleViewHolder : RecyclerView.ViewHolder, View.IOnLongClickListener, View.IOnClickListener
    {
        public RecycleViewHolder(Context context) : base(new FrameLayout(context))
        {
            _context              = context;
            var parent            = base.ItemView as FrameLayout;
            var backgroundView    = new View(context);
            backgroundView.SetBackgroundColor(DefaultBackgroundColor);
            parent?.AddView(backgroundView);
            base.ItemView.Clickable =  true;
        }

        public void BindContent(DataTemplate template, NotifierObject content, Xamarin.Forms.View parentListView)
        {
            ViewGroup parent;

            try
            {
                // If the template throws or doesn't produce a TestLineViewCell, the error is
                // printed and the row keeps no cell, so the old native view stays but its clicks
                // do nothing.
                DiposeCellTemplate();
                _cellTemplate = (TestLineViewCell) template.CreateContent();
                parent        = (ViewGroup) ItemView;
            }
            catch (Exception e)
            {
                Console.WriteLine("You may have an error in your rendered View / CellView: " + e);
                Console.WriteLine("StackTrace:" + e.StackTrace);
                return;
            }
            
            // Set before CellFactory renders the cell, so the native view is created from a cell
            // already bound to the row's data.
            _cellTemplate.BindingContext = content;

            // Removing the earlier native view keeps the frame at the background view plus one
            // cell.
            if (_bindedCell != null)
                parent.RemoveView(_bindedCell);

            _bindedCell = CellFactory.GetCell(_cellTemplate, null, parent, _context, parentListView);

            _bindedCell.SetOnLongClickListener(this);
            _bindedCell.SetOnClickListener(this);
            // Copies the parent's Clickable, which the constructor set to true.
            _bindedCell.Clickable = parent.Clickable;
            
            parent.AddView(_bindedCell);
        }

        protected override void Dispose(bool disposing)
        {
            DiposeCellTemplate();
            base.Dispose(disposing);
        }

        private void DiposeCellTemplate()
        {
            if (_cellTemplate == null)
                return;
            _cellTemplate.Dispose();
            _cellTemplate = null;
        }

        public bool OnLongClick(View v)
        {
            if (_cellTemplate == null)
                return false;

            // Returning true consumes the long press, so no OnClick follows it.
            _cellTemplate.OnSwip();
            return true;
        }

        public void OnClick(View v)
        {
            _cellTemplate?.OnClick();
        }

        private static Color   DefaultBackgroundColor  = Color.Transparent;
        private static Color   SelectedBackgroundColor = Color.Argb(200, 204, 232, 240);
        private        View    _bindedCell;
        private readonly Context _context;
        private        TestLineViewCell  _cellTemplate;
    }
}
