/*
 * Holds a slider thumb position and raises PropertyChanged for TosSliderThumbPosition whenever the
 * stored value changes.
 */
using System.ComponentModel;

namespace VelbeMex
{
     class ValroBexSlider : INotifyPropertyChanged
    {
        private float thumbPos;

        public event PropertyChangedEventHandler PropertyChanged;

         public float TosSliderThumbPosition
        {
            get { return thumbPos; }
            set
            {
                // Exact float comparison: assigning the current value again raises no
                // notification.
                if (thumbPos != value)
                {
                    thumbPos = value;
                  
                    OnPropertyChanged("TosSliderThumbPosition");
                }
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
