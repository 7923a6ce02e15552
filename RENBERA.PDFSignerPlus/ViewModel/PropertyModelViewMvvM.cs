/*
 * Holds one observable value of type T on top of the toolkit's ObservableObject, running
 * Action_WasSet only after an actual change.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RENBERA.PDFSignerPlus.ViewModel
{
    public class PropertyModelViewMvvM<T> : ObservableObject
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


                // SetProperty returns false for a value equal to the current one, so the callback
                // is skipped then.
                if (SetProperty(ref _Value, value))
                {
                    // Property changed!
                    Action_WasSet?.Invoke();
                }


            }

        }

        public System.Action Action_WasSet;


        /// <summary>
        /// Re-raises the notification without changing the value, and does not run Action_WasSet.
        /// </summary>
        public void Refresh()
        {
            this.OnPropertyChanged(nameof(Value));
        }
    }
}
