// Stand-in for DLToolkit.Forms.Controls.FlowListView: a ListView whose rows each hold FlowColumnCount
// items of FlowItemsSource, each drawn by FlowColumnTemplate; tapping an item raises FlowItemTapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : ListView
    {
        public static readonly BindableProperty FlowItemsSourceProperty =
            BindableProperty.Create(nameof(FlowItemsSource), typeof(IList), typeof(FlowListView), null, propertyChanged: (b, o, n) => ((FlowListView)b).SourceChanged(o as IList, n as IList));

        public static readonly BindableProperty FlowColumnCountProperty =
            BindableProperty.Create(nameof(FlowColumnCount), typeof(int), typeof(FlowListView), 1, propertyChanged: (b, o, n) => ((FlowListView)b).Rebuild());

        public static readonly BindableProperty FlowColumnTemplateProperty =
            BindableProperty.Create(nameof(FlowColumnTemplate), typeof(DataTemplate), typeof(FlowListView), null);

        public static readonly BindableProperty FlowLastTappedItemProperty =
            BindableProperty.Create(nameof(FlowLastTappedItem), typeof(object), typeof(FlowListView), null);

        public FlowListView() : base(ListViewCachingStrategy.RetainElement)
        {
            ItemTemplate = new DataTemplate(() => new FlowRowCell(this));
            SelectionMode = ListViewSelectionMode.None;
            // A tap on a row of one item is a tap on that item.
            ItemTapped += (s, e) => { if (e.Item is IList row && row.Count == 1) OnFlowItemTapped(row[0]); };
        }

        /// <summary>Nothing to register: the rows are plain Forms views.</summary>
        public static void Init() { }

        public event EventHandler<ItemTappedEventArgs> FlowItemTapped;

        public IList FlowItemsSource { get => (IList)GetValue(FlowItemsSourceProperty); set => SetValue(FlowItemsSourceProperty, value); }

        public int FlowColumnCount { get => (int)GetValue(FlowColumnCountProperty); set => SetValue(FlowColumnCountProperty, value); }

        public DataTemplate FlowColumnTemplate { get => (DataTemplate)GetValue(FlowColumnTemplateProperty); set => SetValue(FlowColumnTemplateProperty, value); }

        public object FlowLastTappedItem { get => GetValue(FlowLastTappedItemProperty); set => SetValue(FlowLastTappedItemProperty, value); }

        /// <summary>Taps the item at the given position of FlowItemsSource (what a finger on its cell does).</summary>
        public void TapFlowItem(int index) => OnFlowItemTapped(FlowItemsSource[index]);

        internal void OnFlowItemTapped(object item)
        {
            FlowLastTappedItem = item;
            FlowItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item));
        }

        void SourceChanged(IList oldList, IList newList)
        {
            if (oldList is INotifyCollectionChanged o) o.CollectionChanged -= OnCollectionChanged;
            if (newList is INotifyCollectionChanged n) n.CollectionChanged += OnCollectionChanged;
            Rebuild();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        void Rebuild()
        {
            var items = FlowItemsSource?.Cast<object>().ToList() ?? new List<object>();
            int columns = Math.Max(1, FlowColumnCount);
            ItemsSource = Enumerable.Range(0, (items.Count + columns - 1) / columns)
                .Select(r => items.Skip(r * columns).Take(columns).ToList()).ToList();
        }

        sealed class FlowRowCell : ViewCell
        {
            readonly FlowListView owner;

            public FlowRowCell(FlowListView owner) { this.owner = owner; }

            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();
                var grid = new Grid { ColumnSpacing = 0 };
                int columns = Math.Max(1, owner.FlowColumnCount);
                for (int c = 0; c < columns; c++) grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                int i = 0;
                foreach (object item in (BindingContext as IEnumerable) ?? new object[0])
                {
                    View view = CreateView(owner.FlowColumnTemplate, item);
                    view.BindingContext = item;
                    object tapped = item;
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += (s, e) => owner.OnFlowItemTapped(tapped);
                    view.GestureRecognizers.Add(tap);
                    grid.Children.Add(view, i++, 0);
                }
                View = grid;
            }

            static View CreateView(DataTemplate template, object item)
            {
                if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, null);
                object content = template?.CreateContent();
                return content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
            }
        }
    }
}
