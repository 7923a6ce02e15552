/*
 * Holds one value of type T, raising PropertyChanged for Value and then running the optional
 * Action_WasSet callback whenever the stored value actually changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace RENBERA.PDFSignerPlus.ViewModel
{
    public class PropertyModelViewOld<T> : INotifyPropertyChanged
    {


        private T _Value;

        public T Value
        {

            get
            {
                return _Value;


            }
            set
            {


                // For example, setting 5 over an existing 5 returns here with no notification or
                // callback.
                if (EqualityComparer<T>.Default.Equals(_Value, value))
                {
                    return;
                }


                _Value = value;

                // Listeners see the new value before Action_WasSet runs, because the event is
                // raised first.
                RaisePropertyChanged(nameof(Value));
                Action_WasSet?.Invoke();


            }

        }

        public System.Action Action_WasSet;

        /// <summary>
        /// Lets bindings re-read Value without a change, and skips Action_WasSet.
        /// </summary>
        public void Refresh()
        {
            RaisePropertyChanged(nameof(Value));
        }

        /// <summary>
        /// Null until a handler subscribes, which is why RaisePropertyChanged uses the
        /// null-conditional call.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
