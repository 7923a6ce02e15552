/*
 * Wraps one value of type T in a WPF dependency property and also reports changes through
 * INotifyPropertyChanged and the optional Action_WasSet callback. Setting Value calls SetValue,
 * whose change callback copies the new value into _Value, then raises PropertyChanged and finally
 * runs the callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace RENBERA.PDFSignerPlus.ViewModel
{
    public class PropertyModelView<T> : DependencyObject, INotifyPropertyChanged
    {

        #region DEPENDENCY PROPERTIES

        /// <summary>
        /// The change callback keeps _Value equal to the stored value even when SetValue is called
        /// directly; such direct changes raise neither PropertyChanged nor Action_WasSet.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(T), typeof(PropertyModelView<T>), new PropertyMetadata(default(T), (d, e) =>

            // On property changed
            ((PropertyModelView<T>)d).ValueChanged((T)e.OldValue, (T)e.NewValue)));

        private void ValueChanged(T oldValue, T newValue)
        {
            _Value = newValue;
        }
        #endregion

        /// <summary>
        /// Starts with an empty handler, so the event is never null.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        private T _Value;

        public T Value
        {
            // Reads the dependency property itself rather than the _Value mirror.
            get { return (T)GetValue(ValueProperty); }
            set
            {
                // Comparing against _Value works because ValueChanged mirrors every stored change;
                // an equal value returns without notifying.
                if (EqualityComparer<T>.Default.Equals(_Value, value))
                {
                    return;
                }


                SetValue(ValueProperty, value);
                Refresh();

                Action_WasSet?.Invoke();

              

            }

        }

        public System.Action Action_WasSet;

        public void Refresh()
        {
            RaisePropertyChanged(nameof(Value));
        }



        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
