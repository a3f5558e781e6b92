/*
 * Provides WPF controls that build their own visuals instead of using a template, list items made
 * of a panel with a label and an optional close button, and a toggle button that opens its context
 * menu on left click. ComplexControl owns a visual collection, and its first element gets all
 * measuring and arranging; RichComplexControl puts a RichBorder there. ClosableListItem shows its
 * close button by following the state of the RichBorder found in its template, so that hookup has
 * to wait until OnApplyTemplate.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace EvveVex
{
	[System.ComponentModel.DesignTimeVisible(false)]
	public class ComplexControl : HeaderedContentControl
	{
		/// <summary>
		/// Children are added here directly; every entry is reported as a visual child, but only
		/// the one at index 0 takes part in layout.
		/// </summary>
		public VisualCollection Visuals;
		public ComplexControl()
		{
			Template = null;
			Visuals = new VisualCollection(this);
		}

		static ComplexControl()
		{
			FocusableProperty.OverrideMetadata(typeof( ComplexControl ), new FrameworkPropertyMetadata( false ) );
		}

		protected override Size MeasureOverride( Size availableSize )
		{
			// With no child, layout falls back to the base behaviour; otherwise the first child's
			// desired size becomes this control's desired size.
			if (Visuals.Count == 0) return base.MeasureOverride( availableSize );
			FrameworkElement elem = (FrameworkElement)Visuals[ 0 ];
			elem.Measure( availableSize );
			return elem.DesiredSize;
		}
		protected override Size ArrangeOverride( Size finalSize )
		{
			if (Visuals.Count == 0) return base.ArrangeOverride( finalSize );
			FrameworkElement elem = (FrameworkElement)Visuals[ 0 ];
			// The child fills the whole final rectangle from the origin, and its render size is
			// returned as the arranged size.
			elem.Arrange( new Rect( finalSize ) );
			return elem.RenderSize;
		}
		protected override int VisualChildrenCount { get { return Visuals.Count; } }
		protected override Visual GetVisualChild( int index ) { return Visuals[ index ]; }
	}
	[System.ComponentModel.DesignTimeVisible(false)]
	public class RichComplexControl : ComplexControl
	{
		public RichBorder Border;
		public RichComplexControl()
		{
			Border = new RichBorder();
			Visuals.Add( Border );

			// The one-way binding makes the border's padding follow this control's Padding;
			// changes made on the border do not flow back.
			Binding binding = new Binding("Padding");
			binding.Source = this;
			binding.Mode = BindingMode.OneWay;
			Border.SetBinding( RichBorder.PaddingProperty, binding );
		}
	}
	[System.ComponentModel.DesignTimeVisible(false)]
	public class ComplexListItem : ListBoxItem
	{
		public StarPanel Panel;
		public RichBorder Border;
		public Label Label;
		public ComplexListItem()
		{
			// Uses the ListBoxItem style found by its type key, so this subclass looks like a
			// plain list item instead of looking for a style keyed to its own type.
			this.SetResourceReference(StyleProperty, typeof(ListBoxItem));
			HorizontalContentAlignment = HorizontalAlignment.Stretch;
			Panel = new StarPanel();
			Panel.Spacing = 4;
			Content = Panel;
			Label = new Label();
			Panel.Add(Label, 1, double.NaN);
		}
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Border stays null if the applied template gives no match, so code that uses it must
			// check it first.
			VisualHelper.FindChild(this, ref Border);
		}
	}
	[System.ComponentModel.DesignTimeVisible(false)]
	public class ClosableListItem : ComplexListItem
	{
		public Button ButtonClose;
		public ClosableListItem()
		{
			ButtonClose = new Button();
			ButtonClose.Visibility = Visibility.Hidden;
			ButtonClose.SetResourceReference(StyleProperty, "Style_SemiRedButtonClose");
			Panel.Add(ButtonClose, double.NaN, double.NaN);
			ButtonClose.Click += ButtonClose_Click;
		}
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// This is subscribed here rather than in the constructor because Border is only found
			// once the template is applied.
			if (Border != null) Border.StateChange += Border_StateChange;
		}
		private void Border_StateChange(RichBorderState state)
		{
			ButtonClose.Visibility = state==RichBorderState.Idle || state==RichBorderState.Disabled ? Visibility.Hidden : Visibility.Visible;
		}
		private void ButtonClose_Click(object sender, RoutedEventArgs e)
		{
			OnCloseClick();
		}
		protected virtual void OnCloseClick()
		{
			if (CloseClick != null) CloseClick(this);
		}
		public event Action<object> CloseClick;
	}
	public class ContextMenuButton : System.Windows.Controls.Primitives.ToggleButton
	{
		ContextMenu Last;
		public ContextMenuButton()
		{
			ContextMenuService.SetIsEnabled(this, false);
		}
		public void PerformClick()
		{
			OnClick();
		}
		protected override void OnClick()
		{
			base.OnClick();
			if (ContextMenu == null) return;
			if (IsChecked == true) {
				// Closed is hooked only when a different menu is assigned, and the old menu is
				// detached first, so each menu has a single handler.
				if (ContextMenu != Last) {
					if (Last != null) Last.Closed -= this.Menu_Closed;
					Last = ContextMenu;
					// A MousePoint placement becomes Bottom so the menu opens under the button;
					// other placements are kept.
					if (Last.Placement == PlacementMode.MousePoint) Last.Placement = PlacementMode.Bottom;
					Last.PlacementTarget = this;
					Last.Closed += this.Menu_Closed;
				}
				Last.IsOpen = true;
			} else {
				if (ContextMenu.IsOpen) ContextMenu.IsOpen = false;
			}
		}
		private void Menu_Closed(object sender, RoutedEventArgs e)
		{
			// While the button is still pressed, IsChecked is left for the pending click to
			// toggle; otherwise the menu closing unchecks the button.
			if (!IsPressed) IsChecked = false;
		}
	}
}
