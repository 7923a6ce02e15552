/*
 * Plain observable version of the combo item that keeps the key, name and selectable flag in
 * backing fields. ObservableObject raises PropertyChanged after every set, even when the value
 * does not change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace RENBERA.PDFSignerPlus.WPFHelpers.DataSources
{
    public class WpfComboSourceItemOld<T> : ObservableObject
    {
        private String _name;
        private T _key;
        private bool _isSelectable;


        public bool IsSelectable
        {
            // Unlike the dependency-property version, no equality check guards these setters, so
            // assigning the same value still raises a notification.
            get => _isSelectable;
            set {
                _isSelectable = value;
                OnPropertyChanged(); }
        }


        public T Key
        {
            get => _key;
            set { 
                _key = value;
                OnPropertyChanged();
            }
        }

        public String Name
        {
            get => _name;
            set {
                _name = value;
                OnPropertyChanged(); 
            }
        }

        /// <summary>
        /// IsSelectable starts true, Key stays default(T) and Name stays null until they are set.
        /// </summary>
        public WpfComboSourceItemOld()
        {
            IsSelectable = true;
        }
        public WpfComboSourceItemOld(T key, string name)
        {
            Key = key;
            Name = name;
            IsSelectable = true;
        }

        /// <summary>
        /// The only constructor that can create an item that is not selectable from the start.
        /// </summary>
        public WpfComboSourceItemOld(T key, string name, bool isSelectable)
        {
            Key = key;
            Name = name;
            IsSelectable = isSelectable;
        }
    }
}
