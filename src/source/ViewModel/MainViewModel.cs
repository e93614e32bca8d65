/*
 * Simulates two trains on one circular track of radius 160 centred at (200, 200), reporting every
 * state change through PropertyChanged. A 50 ms timer drives it: each tick measures the shorter
 * arc between the trains, changes one train's speed by a random amount according to which is
 * ahead, then advances both and turns their arc positions into Left and Top coordinates. A gap
 * under 10 units, or trains closing from opposite directions, disposes the timer, which ends the
 * ticks and shows a message. The steps share private fields, and the setters run on the timer's
 * thread.
 */
using System;
using System.ComponentModel;
using System.Timers;
using System.Windows;

namespace RALRANO.ViewModel
{
    internal class MainViewModel : INotifyPropertyChanged
    {
        #region Private fields

        private const int Radius = 160;
        private const int DefaultVelocity = 20;

        private const int CenterX = 200;
        private const int CenterY = 200;

        /// <summary>
        /// Track circumference, about 1005.31, in the same units as positions, which are arc
        /// lengths measured from angle zero.
        /// </summary>
        private const double LoopLength = 2 * Math.PI * Radius;

        private Random _rand;
        private Timer _timer;

        private double _minDistance;
        private double _firstTrainDistance;
        private double _secondTrainDistance;

        /// <summary>
        /// Brake applied to each train in the current tick; zero means that train was not braked
        /// and gets a fresh random speed when it moves.
        /// </summary>
        private int _firstTrainBreak;
        private int _secondTrainBreak;
        /// <summary>
        /// Brake amount, drawn anew on every tick by AdjustBreakIfNeeded, so the initial 5 is
        /// overwritten before it is used.
        /// </summary>
        private int Break = 5;

        private double _firstTrainVelocity;
        private double _secondTrainVelocity;

        private double _firstTrainCurrentPosition;
        private double _secondTrainCurrentPosition;

        private int _firstTrainTop;
        private int _secondTrainTop;
        private int _firstTrainLeft;
        private int _secondTrainLeft;

        #endregion Private fields

        #region Public properties

        public double MinimumDistance
        {
            get { return _minDistance; }
            set
            {
                _minDistance = value;
                NotifyPropertyChanged("MinimumDistance");
            }
        }

        public double FirstTrainDistance
        {
            get { return _firstTrainDistance; }
            set
            {
                _firstTrainDistance = value;
                NotifyPropertyChanged("FirstTrainDistance");
            }
        }

        public double SecondTrainDistance
        {
            get { return _secondTrainDistance; }
            set
            {
                _secondTrainDistance = value;
                NotifyPropertyChanged("SecondTrainDistance");
            }
        }

        public int FirstTrainBreak
        {
            get { return _firstTrainBreak; }
            set
            {
                _firstTrainBreak = value;
                NotifyPropertyChanged("FirstTrainBreak");
            }
        }

        public int SecondTrainBreak
        {
            get { return _secondTrainBreak; }
            set
            {
                _secondTrainBreak = value;
                NotifyPropertyChanged("SecondTrainBreak");
            }
        }

        public double FirstTrainVelocity
        {
            get { return _firstTrainVelocity; }
            set
            {
                // Values outside 0 to 60 are discarded and the previous speed stays, yet the
                // notification is still raised; for example 3 minus a brake of 5 gives -2, which
                // is ignored, so the speed remains 3.
                if (value >= 0 && value <= 60)
                    _firstTrainVelocity = value;
                NotifyPropertyChanged("FirstTrainVelocity");
            }
        }

        public double SecondTrainVelocity
        {
            get { return _secondTrainVelocity; }
            set
            {
                if (value >= 0 && value <= 60)
                    _secondTrainVelocity = value;
                NotifyPropertyChanged("SecondTrainVelocity");
            }
        }

        public double FirstTrainPosition
        {
            get { return _firstTrainCurrentPosition; }
            set
            {
                _firstTrainCurrentPosition = value;
                NotifyPropertyChanged("FirstTrainPosition");
            }
        }

        public double SecondTrainPosition
        {
            get { return _secondTrainCurrentPosition; }
            set
            {
                _secondTrainCurrentPosition = value;
                NotifyPropertyChanged("SecondTrainPosition");
            }
        }

        #endregion Public properties

        #region Constructors

        public MainViewModel()
        {
            Initialize();
        }

        #endregion Constructors

        #region Private instance methods

        private void Initialize()
        {
            _firstTrainLeft = 40;
            _firstTrainTop = CenterY;

            // Half the loop, round(502.65) = 503, puts the first train opposite the second, which
            // starts at 0; 503 / 160 is about pi radians, matching the initial Left of 40.
            _firstTrainCurrentPosition = Math.Round(LoopLength / 2);

            _firstTrainVelocity = DefaultVelocity;

            // Mirrors the first train across the centre: 2 * 200 - 40 = 360, the screen spot for
            // position 0.
            _secondTrainLeft = 2 * CenterX - _firstTrainLeft;
            _secondTrainTop = CenterY;

            _secondTrainCurrentPosition = 0;

            _secondTrainVelocity = DefaultVelocity;

            _rand = new Random();

            _timer = new Timer();
            // Elapsed runs on a thread-pool thread because no synchronizing object is set.
            _timer.Interval = 50;
            _timer.Elapsed += OnTimerElapsed;
            // Disposal is the collision signal: AdjustBreakIfNeeded disposes the timer and this
            // handler reports it on the thread that called Dispose.
            _timer.Disposed += _timer_Disposed;

            // The simulation begins as soon as the view model is constructed.
            _timer.Start();
        }

        private void _timer_Disposed(object sender, EventArgs e)
        {
            MessageBox.Show("Crash!");
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Clearing both brakes first means only a train braked in this tick keeps its reduced
            // speed; the other gets a new random speed when moved.
            FirstTrainBreak = 0;
            SecondTrainBreak = 0;

            AdjustBreakIfNeeded();

            // Dispose stops the timer and leaves Enabled false, so after a collision neither train
            // moves on this tick.
            if (_timer.Enabled == false)
            {
                return;
            }
            RecalculateFirstTrainPosition();
            RecalculateSecondTrainPosition();
        }

        private void AdjustBreakIfNeeded()
        {
            // Example: positions 503 and 0 give distance 503 and, the other way round, 1005.31 -
            // 503 = 502.31, so the shorter gap is 502.31 and it crosses position 0.
            var distance = Math.Abs(_firstTrainCurrentPosition - _secondTrainCurrentPosition);
            var linearDistance = Math.Min(distance, LoopLength - distance);
            MinimumDistance = Math.Round(linearDistance);
            // Under 10 units counts as a collision; the rest of the method still runs on this
            // tick.
            if (linearDistance < 10)
            {
                _timer.Dispose();
            }

            // The upper bound of Next is exclusive, so the brake is 2 to 7, or 5 to 8 when the
            // trains are within 250 units.
            Break = _rand.Next(2, 8);
            if (linearDistance < 250)
                Break = _rand.Next(5, 9);

            // True when the shorter gap does not cross position 0, so the train with the larger
            // position is ahead in the direction of increasing position.
            if (linearDistance == distance)
            {
                // Opposite signs mean one speed is negative; the timer is disposed when the train
                // ahead is the one moving backward, toward the other.
                if (_firstTrainVelocity * _secondTrainVelocity < 0)
                {
                    if (_firstTrainCurrentPosition > _secondTrainCurrentPosition)
                    {
                        if (_firstTrainVelocity < 0)
                        {
                            _timer.Dispose();
                        }
                    }
                    else
                    {
                        if (_secondTrainVelocity < 0)
                        {
                            _timer.Dispose();
                        }
                    }
                }
                else if (_secondTrainVelocity > 0)
                {
                    if (_firstTrainCurrentPosition > _secondTrainCurrentPosition)
                    {
                        SecondTrainVelocity -= Break;
                        SecondTrainBreak = Break;
                    }
                    else
                    {
                        FirstTrainVelocity -= Break;
                        FirstTrainBreak = Break;
                    }
                }
                else
                {
                    if (_firstTrainCurrentPosition > _secondTrainCurrentPosition)
                    {
                        FirstTrainVelocity += Break;
                        FirstTrainBreak = Break;
                    }
                    else
                    {
                        SecondTrainVelocity += Break;
                        SecondTrainBreak = Break;
                    }
                }
            }
            else
            {
                if (_firstTrainVelocity * _secondTrainVelocity < 0)
                {
                    if (_firstTrainCurrentPosition > _secondTrainCurrentPosition)
                    {
                        if (_firstTrainVelocity > 0)
                        {
                            _timer.Dispose();
                        }
                    }
                    else
                    {
                        if (_secondTrainVelocity > 0)
                        {
                            _timer.Dispose();
                        }
                    }
                }
                else if (_secondTrainVelocity > 0)
                {
                    if (_firstTrainCurrentPosition > _secondTrainCurrentPosition)
                    {
                        FirstTrainVelocity -= Break;
                        FirstTrainBreak = Break;
                    }
                    else
                    {
                        SecondTrainVelocity -= Break;
                        SecondTrainBreak = Break;
                    }
                }
                else
                {
                    if (_firstTrainCurrentPosition > _secondTrainCurrentPosition)
                    {
                        SecondTrainVelocity += Break;
                        SecondTrainBreak = Break;
                    }
                    else
                    {
                        FirstTrainVelocity += Break;
                        FirstTrainBreak = Break;
                    }
                }
            }
        }

        private void RecalculateFirstTrainPosition()
        {
            // An unbraked train gets a fresh speed of 20 to 29, while a braked one keeps its
            // reduced speed, so braking on successive ticks slows it further.
            if (FirstTrainBreak == 0)
                FirstTrainVelocity = _rand.Next(10) + DefaultVelocity;
            if (FirstTrainVelocity < 0)
            {
                FirstTrainVelocity = 0;
            }

            // The notification carries the unwrapped position; the wrap below writes the field
            // directly without raising another notification.
            FirstTrainPosition += Math.Round(_firstTrainVelocity);
            // Passing the backing field by reference lets the wrap change it in place.
            RecalculatePositionIfNeeded(ref _firstTrainCurrentPosition);
            // Position divided by the radius gives the angle in radians, and the cast truncates
            // toward zero; position 251 gives about 1.569 rad, so Left is 200 and Top is 200 + 159
            // = 359.
            FirstTrainLeft = CenterX + (int)(Radius * Math.Cos(_firstTrainCurrentPosition / Radius));
            FirstTrainTop = CenterY + (int)(Radius * Math.Sin(_firstTrainCurrentPosition / Radius));
        }

        private void RecalculateSecondTrainPosition()
        {
            if (SecondTrainBreak == 0)
                SecondTrainVelocity = _rand.Next(10) + DefaultVelocity;
            if (SecondTrainVelocity < 0)
            {
                SecondTrainVelocity = 0;
            }

            // The speed is added without rounding; it is a whole number either way, since it comes
            // only from whole-number defaults, random values and brakes.
            SecondTrainPosition += _secondTrainVelocity;
            RecalculatePositionIfNeeded(ref _secondTrainCurrentPosition);
            SecondTrainLeft = CenterX + (int)(Radius * Math.Cos(_secondTrainCurrentPosition / Radius));
            SecondTrainTop = CenterY + (int)(Radius * Math.Sin(_secondTrainCurrentPosition / Radius));
        }

        /// <summary>
        /// Wraps a position that has run past the circumference by subtracting the rounded length
        /// 1005; for example 1000 + 20 = 1020 becomes 15, while a position exactly equal to the
        /// length, or a negative one, is left unchanged.
        /// </summary>
        private void RecalculatePositionIfNeeded(ref double position)
        {
            if (position > LoopLength)
            {
                position = position - Math.Round(LoopLength);
            }
        }

        #endregion Private instance methods

        #region Public properties

        /// <summary>
        /// Screen coordinates of each train, recomputed from its position on every tick that moves
        /// the trains.
        /// </summary>
        public int FirstTrainTop
        {
            get { return _firstTrainTop; }
            set
            {
                _firstTrainTop = value;
                NotifyPropertyChanged("FirstTrainTop");
            }
        }

        public int SecondTrainTop
        {
            get { return _secondTrainTop; }
            set
            {
                _secondTrainTop = value;
                NotifyPropertyChanged("SecondTrainTop");
            }
        }

        public int FirstTrainLeft
        {
            get { return _firstTrainLeft; }
            set
            {
                _firstTrainLeft = value;
                NotifyPropertyChanged("FirstTrainLeft");
            }
        }

        public int SecondTrainLeft
        {
            get { return _secondTrainLeft; }
            set
            {
                _secondTrainLeft = value;
                NotifyPropertyChanged("SecondTrainLeft");
            }
        }

        #endregion Public properties

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Private instance methods

        private void NotifyPropertyChanged(String propertyName)
        {
            // Copying the delegate to a local keeps a handler removed by another thread between
            // the check and the call from causing a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion Private instance methods
    }
}
