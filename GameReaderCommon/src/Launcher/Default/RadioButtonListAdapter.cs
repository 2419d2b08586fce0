/*
 * Wraps a list of values as selectable items for radio-button binding and keeps one selection in
 * sync with an outside setting. Each RadioButtonListAdapterItem raises IsSelectedChanged only when
 * its flag actually changes. The adapter listens to all items, clears the others when one becomes
 * selected, and reports keys through the SelectedValueChanged callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using WoteverCommon;

namespace GameReaderCommon.Launcher.Default
{
    public class RadioButtonListAdapterItem<T> : INotifyPropertyChanged
    {
        private bool _isSelected;

        public RadioButtonListAdapterItem(T value, bool isSelected)
        {
            Value = value;
            IsSelected = isSelected;
        }

        public T Value { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // This guard ends the recursion in the adapter, because setting an item to its
                // current value raises no event.
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                // Fires before PropertyChanged, so the adapter updates the other items before
                // bindings hear about this one.
                OnIsSelectedChanged();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public void OnIsSelectedChanged()
        {
            IsSelectedChanged?.Invoke(this, null);
        }

        public event EventHandler IsSelectedChanged;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }
    }

    public class RadioButtonListAdapter<T>
    {
        public RadioButtonListAdapter(IEnumerable<T> values, Func<T, string> keySelector, string selectedValue, Action<string> selectedValueChanged)
        {
            if (values != null)
            {
                // Initial flags are set in the item constructor before the handler is attached, so
                // building the list never calls SelectedValueChanged. Every item whose key equals
                // selectedValue starts selected.
                Items = values.Select(i => new RadioButtonListAdapterItem<T>(i, keySelector(i) == selectedValue)).ToList();
                foreach (var item in Items)
                {
                    item.IsSelectedChanged += Item_IsSelectedChanged;
                }
            }
            else
            {
                Items = new List<RadioButtonListAdapterItem<T>>();
            }
            KeySelector = keySelector;
            SelectedKey = selectedValue;
            SelectedValueChanged = selectedValueChanged;

        }

        private void Item_IsSelectedChanged(object sender, EventArgs e)
        {
            var item = sender as RadioButtonListAdapterItem<T>;
            var key = KeySelector(item.Value);
            // Trace with keys A (selected) and B: checking B runs the loop, which sets A to false,
            // and that nested call reports A. The loop leaves B unchanged, and the outer call
            // reports B last, so the callback ends on the selected key. A deselection on its own
            // reports the deselected key.
            if (item.IsSelected)
            {
                foreach (var option in Items)
                {
                    option.IsSelected = KeySelector(option.Value) == key;
                }
            }
            SelectedValueChanged?.Invoke(key);
        }

        public IEnumerable<RadioButtonListAdapterItem<T>> Items { get; }
        public Func<T, string> KeySelector { get; }
        /// <summary>
        /// Holds only the key passed to the constructor; later selections do not update it.
        /// </summary>
        public string SelectedKey { get; }
        public Action<string> SelectedValueChanged { get; }
    }
}
