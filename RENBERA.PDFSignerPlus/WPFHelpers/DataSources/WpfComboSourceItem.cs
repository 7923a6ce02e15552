/*
 * Item for combo box sources with a key, a display name and a selectable flag, each stored as a
 * dependency property. Each property's change callback copies the new value into a private shadow
 * field. The CLR setters compare against that field, skip unchanged writes and invoke
 * Action_WasSet only after a real change. Refresh raises PropertyChanged for all three names to
 * handlers attached directly to that event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace RENBERA.PDFSignerPlus.WPFHelpers.DataSources
{
    public class WpfComboSourceItem<T> : DependencyObject
    {
        /// <summary>
        /// Shadow copies are updated only by the change callbacks, so they also follow values set
        /// through SetValue or bindings, not just through the CLR setters.
        /// </summary>
        private String _Name;
        private T _Key;
        private bool _IsSelectable;

        /// <summary>
        /// Called after a CLR setter changes a value. A binding or a direct SetValue call bypasses
        /// the setter and does not trigger it.
        /// </summary>
        public Action Action_WasSet;

        /// <summary>
        /// The default is String.Empty, but _Name starts as null, so setting Name to null on a
        /// fresh item counts as no change and Name stays empty.
        /// </summary>
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(String), typeof(WpfComboSourceItem<T>), new PropertyMetadata(String.Empty, (d, e) => { ((WpfComboSourceItem<T>)d).NameChanged((String)e.OldValue, (String)e.NewValue); }));

        /// <summary>
        /// Both the default and _Key start as default(T), so assigning default(T) in a constructor
        /// is skipped as no change.
        /// </summary>
        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.Register("Key", typeof(T), typeof(WpfComboSourceItem<T>), new PropertyMetadata(default(T), (d, e) => { ((WpfComboSourceItem<T>)d).KeyChanged((T)e.OldValue, (T)e.NewValue); }));

        /// <summary>
        /// Defaults to false here, but every constructor sets it, to true unless the three-argument
        /// overload passes false.
        /// </summary>
        public static readonly DependencyProperty IsSelectableProperty =
            DependencyProperty.Register("IsSelectable", typeof(bool), typeof(WpfComboSourceItem<T>), new PropertyMetadata(false, (d, e) => { ((WpfComboSourceItem<T>)d).IsSelectableChanged((bool)e.OldValue, (bool)e.NewValue); }));

        private void NameChanged(string oldValue, string newValue)
        {
            this._Name = newValue;
        }

        private void KeyChanged(T oldValue, T newValue)
        {
            this._Key = newValue;
        }

        private void IsSelectableChanged(bool oldValue, bool newValue)
        {
            this._IsSelectable = newValue;
        }


        public String Name
        {
            get { return (String)GetValue(NameProperty); }
            set
            {
                if (this._Name == value)
                    return;

                SetValue(NameProperty, value);
                Action_WasSet?.Invoke();
            }
        }

        public T Key
        {
            get { return (T)GetValue(KeyProperty); }
            set
            {
                // EqualityComparer<T>.Default compares null references and value types alike. An
                // equal key returns without calling SetValue or Action_WasSet.
                if (EqualityComparer<T>.Default.Equals(this._Key, value))
                    return;


                SetValue(KeyProperty, value);
                Action_WasSet?.Invoke();
            }
        }


        public bool IsSelectable
        {
            get { return (bool)GetValue(IsSelectableProperty); }
            set
            {
                if (this._IsSelectable == value)
                    return;

                SetValue(IsSelectableProperty, value);
                Action_WasSet?.Invoke();

            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(String propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Constructors

        public WpfComboSourceItem()
        {
            IsSelectable = true;
        }

        public WpfComboSourceItem(T key, string name)
        {
            Key = key;
            Name = name;
            IsSelectable = true;
        }

        public WpfComboSourceItem(T key, string name, bool isSelectable)
        {
            Key = key;
            Name = name;
            IsSelectable = isSelectable;
        }
        #endregion

        /// <summary>
        /// Raises PropertyChanged three times, in the order Name, Key, IsSelectable.
        /// </summary>
        public void Refresh()
        {
            this.RaisePropertyChanged(nameof(Name));
            this.RaisePropertyChanged(nameof(Key));
            this.RaisePropertyChanged(nameof(IsSelectable));
        }
    }
}
