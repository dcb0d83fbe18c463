// Stand-in for Syncfusion's SfListView (Syncfusion.SfListView.XForms), which no registry serves:
// it shows one templated view per item of its ItemsSource, raises ItemAppearing for each item it
// shows, and selects as the real list does. It does not virtualise or scroll.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum LoadMoreOption
    {
        None,
        Manual,
        Auto,
        AutoOnScroll
    }

    public enum AutoFitMode
    {
        None,
        Height,
        DynamicHeight
    }

    public enum ListViewCachingStrategy
    {
        RecycleTemplate,
        RetainElement
    }

    public class ItemAppearingEventArgs : EventArgs
    {
        public object ItemData { get; internal set; }
    }

    public class ItemSelectionChangingEventArgs : EventArgs
    {
        public IList<object> AddedItems { get; internal set; }
        public IList<object> RemovedItems { get; internal set; }
        public bool Cancel { get; set; }
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public IList<object> AddedItems { get; internal set; }
        public IList<object> RemovedItems { get; internal set; }
    }

    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), propertyChanged: (b, o, n) => ((SfListView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), propertyChanged: (b, o, n) => ((SfListView)b).Rebuild());
        public static readonly BindableProperty LoadMoreCommandProperty = BindableProperty.Create(nameof(LoadMoreCommand), typeof(ICommand), typeof(SfListView));
        public static readonly BindableProperty SelectionBackgroundColorProperty = BindableProperty.Create(nameof(SelectionBackgroundColor), typeof(Color), typeof(SfListView), Color.Default);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        /// <summary>
        /// LoadMoreCommand and LoadMoreOption are only stored here and nothing executes the
        /// command, unlike Syncfusion's list, which runs it when the end of the list is reached or
        /// its load-more view is tapped.
        /// </summary>
        public ICommand LoadMoreCommand { get => (ICommand)GetValue(LoadMoreCommandProperty); set => SetValue(LoadMoreCommandProperty, value); }
        /// <summary>
        /// SelectionBackgroundColor is stored but never applied to a shown item, unlike
        /// Syncfusion's list, which colours the selected item with it.
        /// </summary>
        public Color SelectionBackgroundColor { get => (Color)GetValue(SelectionBackgroundColorProperty); set => SetValue(SelectionBackgroundColorProperty, value); }
        public LoadMoreOption LoadMoreOption { get; set; }
        public AutoFitMode AutoFitMode { get; set; }
        public ListViewCachingStrategy ListViewCachingStrategy { get; set; }
        /// <summary>
        /// Setting IsBusy shows no busy indicator here, unlike Syncfusion's list.
        /// </summary>
        public bool IsBusy { get; set; }

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        public event EventHandler<ItemAppearingEventArgs> ItemAppearing;
        public event EventHandler<ItemSelectionChangingEventArgs> SelectionChanging;
        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;

        readonly StackLayout _Items = new StackLayout { Spacing = 0 };
        object _SelectedItem;

        public SfListView()
        {
            Content = _Items;
            SelectedItems.CollectionChanged += (sender, e) =>
            {
                if (SelectedItems.Count == 0)
                {
                    _SelectedItem = null;
                }
            };
        }

        /// <summary>
        /// Selection changes only when SelectedItem is set: tapping an item selects nothing here,
        /// unlike Syncfusion's list, where a tap selects it.
        /// </summary>
        public object SelectedItem
        {
            get => _SelectedItem;
            set
            {
                var added = value == null ? new List<object>() : new List<object> { value };
                var removed = SelectedItems.ToList();
                var changing = new ItemSelectionChangingEventArgs { AddedItems = added, RemovedItems = removed };
                SelectionChanging?.Invoke(this, changing);
                if (changing.Cancel)
                {
                    return;
                }
                SelectedItems.Clear();
                _SelectedItem = value;
                if (value != null)
                {
                    SelectedItems.Add(value);
                }
                OnPropertyChanged(nameof(SelectedItem));
                SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs { AddedItems = added, RemovedItems = removed });
            }
        }

        void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnCollectionChanged;
            }
            if (newSource is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnCollectionChanged;
            }
            Rebuild();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex == _Items.Children.Count)
            {
                foreach (object item in e.NewItems)
                {
                    Show(item);
                }
            }
            else
            {
                Rebuild();
            }
        }

        void Rebuild()
        {
            _Items.Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
            {
                return;
            }
            foreach (object item in ItemsSource.Cast<object>().ToList())
            {
                Show(item);
            }
        }

        void Show(object item)
        {
            ItemAppearing?.Invoke(this, new ItemAppearingEventArgs { ItemData = item });
            DataTemplate template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            View view = (View)template.CreateContent();
            view.BindingContext = item;
            _Items.Children.Add(view);
        }
    }
}
