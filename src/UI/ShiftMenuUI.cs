/*
 * Shift submenu with a single status row. Its description is refreshed on each open and shows the
 * running shift's elapsed time, net pay and errors, or a clock-in hint.
 */
using System;
using GTA.UI;
using NativeUI;
using Fachlagerrist.Managers;

namespace Fachlagerrist.UI
{
    /// <summary>NativeUI menu showing the current shift status.</summary>
    public class ShiftMenuUI
    {
        private readonly JobManager _job;
        /// <summary>
        /// Created once in the constructor; only its description changes afterwards.
        /// </summary>
        private UIMenuItem _itemStatus;

        public UIMenu Menu { get; }

        public ShiftMenuUI(MenuPool pool, UIMenu parent, JobManager job)
        {
            _job = job;

            Menu = pool.AddSubMenu(parent, "Shift");
            Menu.SetMenuWidthOffset(50);

            _itemStatus = new UIMenuItem("Shift Status", "No active shift.");
            Menu.AddItem(_itemStatus);

            Menu.OnMenuOpen += OnOpen;
        }

        private void OnOpen(UIMenu sender)
        {
            if (_job.CurrentShift != null)
            {
                // Hours and Minutes are TimeSpan components padded to two digits, e.g. 2 h 5 min
                // shows as 02:05. The value stays fixed until the next open.
                var elapsed = DateTime.Now - _job.CurrentShift.StartTime;
                _itemStatus.Description = $"~w~Time: {elapsed.Hours:D2}:{elapsed.Minutes:D2} | " +
                                          $"Earnings: ~g~${_job.CurrentShift.NetPay:F2}~w~ | " +
                                          $"Errors: ~r~{_job.CurrentShift.ErrorCount}";
            }
            else
            {
                _itemStatus.Description = "No active shift. Go to the ~y~Timeclock~w~ to clock in.";
            }
        }
    }
}
