/*
 * Holds one employee's id, name, start and stop times and active flag, and raises PropertyChanged
 * when the times or the flag change. Listeners are told only about StartTime, StopTime and Active,
 * because the Id and Name setters raise no notification.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DraleRel.Models
{
    public class EmployeeModel: INotifyPropertyChanged
    {
        private int _id;
        private string _name;
        private DateTime _startTime;
        private DateTime? _stopTime;
        private bool _active;

        public int Id { 
            get => _id;
            set => _id = value;
        }

        public string Name { 
            get => _name;
            set => _name = value; 
        }

        public DateTime StartTime { 
            get => _startTime;
            set
            {
                _startTime = value;
                NotifyPropertyChanged(nameof(StartTime));
            }
        }

        /// <summary>
        /// Nullable, so null stands for no stop time having been set.
        /// </summary>
        public DateTime? StopTime { 
            get => _stopTime;
            set
            {
                _stopTime = value;
                NotifyPropertyChanged(nameof(StopTime));
            }
        }

        public bool Active {
            get => _active;
            set
            {
                _active = value;
                NotifyPropertyChanged(nameof(Active));
            }    
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling member's name when no argument is given, but the
        /// setters here pass it explicitly with nameof.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The null-conditional call skips raising the event when no handler is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
