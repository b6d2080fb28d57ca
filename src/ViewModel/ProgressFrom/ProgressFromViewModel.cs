/*
 * View model for a progress dialog. The ReportProgress overloads set a clamped Schedule value
 * and/or a Message, and each one ends by calling DispatcherHelper.DoEvents. Close sets
 * DialogResult to true.
 */
using NorreNex.ViewModel.Common;
using NorreNex.ViewModel.Base;


namespace NorreNex.ViewModel.ProgressFrom
{
    class ProgressFromViewModel: BaseViewModel
    {
        public ProgressFromViewModel(int total = 1)
        {
            _total = total;
        }

        public void ReportProgress(double prgsValue, string text, int count = 1)
        {
            Schedule = prgsValue;
            Message = text;
            // The counter suffix is added whenever the total is not 1. For example, total 5 and
            // count 2 turn "Copying" into "Copying (2/5)".
            if (_total != 1)
            {
                Message += string.Format(" ({0}/{1})", count, _total);
            }

            DispatcherHelper.DoEvents();
        }
        public void ReportProgress(string text)
        {
            Message = text;

            DispatcherHelper.DoEvents();
        }
        public void ReportProgress(double prgsValue)
        {
            Schedule = prgsValue;
            DispatcherHelper.DoEvents();
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public void Close()
        {
            DialogResult = true;
        }

        public void CloseForShow()
        {
        }


        private int _total;
        private double _schedule;
        private double _maxSchedule = SysInfo.ScheduleValue(1);
        private string _message;


        public double MaxSchedule
        {
            get { return _maxSchedule; }
            set
            {
                // Changing the maximum does not re-clamp the Schedule value already stored.
                _maxSchedule = value;
                RaisePropertyChanged("MaxSchedule");
            }
        }

        public double Schedule
        {
            get
            {
                return _schedule;
            }
            set
            {
                // Clamps the value into the range 0 to MaxSchedule. If MaxSchedule were 100,
                // setting 150 stores 100 and setting -3 stores 0. The change is raised even when
                // the stored value is clamped.
                if (MaxSchedule < value)
                {
                    _schedule = MaxSchedule;
                }
                else if (0 > value)
                {
                    _schedule = 0;
                }
                else
                {
                    _schedule = value;
                }

                RaisePropertyChanged("Schedule");
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                RaisePropertyChanged("Message");
            }
        }

    }


}
