using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace StratumWin.Controls;

/// <summary>
/// A scrolling row list that builds only the rows in view: each row's element comes from the
/// factory given with the items, when its container is realized, and is built again when a
/// recycled container takes another item.
/// </summary>
public abstract class VirtualizingItemList : ItemsControl
{
    private Func<object, UIElement> _factory = _ => new Border();

    protected VirtualizingItemList()
    {
        var scroller = new FrameworkElementFactory(typeof(ScrollViewer));
        scroller.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
        scroller.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
        scroller.SetValue(ScrollViewer.CanContentScrollProperty, true);
        scroller.SetValue(UIElement.FocusableProperty, false);
        scroller.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
        Template = new ControlTemplate(typeof(ItemsControl)) { VisualTree = scroller };
        ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(VirtualizingStackPanel)));
        VirtualizingPanel.SetIsVirtualizing(this, true);
        VirtualizingPanel.SetVirtualizationMode(this, VirtualizationMode.Recycling);
        VirtualizingPanel.SetScrollUnit(this, ScrollUnit.Pixel);
        Focusable = false;
    }

    /// <summary>Installs the items and the factory that turns one item into its row.</summary>
    protected void SetItems(IList items, Func<object, UIElement> factory)
    {
        _factory = factory;
        ItemsSource = null;
        ItemsSource = items;
    }

    /// <summary>Builds the rows in view again from the current factory, keeping their containers.</summary>
    protected void RefreshRealized()
    {
        for (int i = 0; i < Items.Count; i++)
        {
            if (ItemContainerGenerator.ContainerFromIndex(i) is ContentPresenter container)
                container.Content = _factory(Items[i]);
        }
    }

    protected override DependencyObject GetContainerForItemOverride() => new ContentPresenter();

    protected override bool IsItemItsOwnContainerOverride(object item) => false;

    protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
    {
        base.PrepareContainerForItemOverride(element, item);
        if (element is ContentPresenter container)
        {
            // The row element is the content itself, so no template is looked up for the item.
            container.ContentTemplate = null;
            container.Content = _factory(item);
        }
    }

    protected override void ClearContainerForItemOverride(DependencyObject element, object item)
    {
        if (element is ContentPresenter container) container.Content = null;
        base.ClearContainerForItemOverride(element, item);
    }
}
