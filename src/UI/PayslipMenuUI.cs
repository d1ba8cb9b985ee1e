/*
 * Payslip submenu rebuilt on every open as disabled, read-only rows: the running shift's pay
 * breakdown from JobManager, up to five finished shifts from the save data, and lifetime totals.
 * Nothing on it can be selected, so it has no select handler.
 */
using System.Linq;
using NativeUI;
using Fachlagerrist.Managers;

namespace Fachlagerrist.UI
{
    /// <summary>Shows current shift details and player statistics.</summary>
    public class PayslipMenuUI
    {
        private readonly DataManager _data;
        private readonly JobManager _job;

        public UIMenu Menu { get; }

        public PayslipMenuUI(MenuPool pool, UIMenu parent, DataManager data, JobManager job)
        {
            _data = data;
            _job  = job;

            Menu = pool.AddSubMenu(parent, "Payslip");
            Menu.SetMenuWidthOffset(100);
            Menu.OnMenuOpen += OnOpen;
        }

        private void OnOpen(UIMenu sender)
        {
            Menu.Clear();

            Menu.AddItem(new UIMenuItem("── CURRENT SHIFT ──", "") { Enabled = false });

            // Without a running shift the breakdown becomes a single line; the history and
            // statistics below are still shown.
            if (_job.CurrentShift != null)
            {
                var shift = _job.CurrentShift;
                // The description shows the wage and the duration in hours with one decimal, e.g.
                // $15.00/h × 7.5h.
                Menu.AddItem(new UIMenuItem($"Base pay: ${shift.BasePay:F2}", $"${shift.HourlyWage:F2}/h × {shift.Duration.TotalHours:F1}h") { Enabled = false });
                Menu.AddItem(new UIMenuItem($"Bonuses: +${shift.TotalBonuses:F2}", "") { Enabled = false });
                Menu.AddItem(new UIMenuItem($"Deductions: -${shift.TotalDeductions:F2}", $"{shift.ErrorCount} errors") { Enabled = false });
                Menu.AddItem(new UIMenuItem($"Net pay: ${shift.NetPay:F2}", "~g~Paid out on clock-out") { Enabled = false });
            }
            else
            {
                Menu.AddItem(new UIMenuItem("No active shift", "") { Enabled = false });
            }

            Menu.AddItem(new UIMenuItem("────────────────────", "") { Enabled = false });
            Menu.AddItem(new UIMenuItem("── RECENT SHIFTS ──", "") { Enabled = false });

            // Active shifts are left out, the rest are sorted by EndTime newest first, and at most
            // five are kept; fewer saved shifts simply give fewer rows.
            var recentShifts = _data.Save.Shifts.Where(s => !s.IsActive).OrderByDescending(s => s.EndTime).Take(5);
            foreach (var shift in recentShifts)
            {
                // Hours and Minutes are TimeSpan components, not totals, e.g. 8.5 hours shows as
                // 8h 30min.
                Menu.AddItem(new UIMenuItem(
                    $"{shift.StartTime:dd.MM.yy HH:mm} – ${shift.NetPay:F2}",
                    $"Duration: {shift.Duration.Hours}h {shift.Duration.Minutes}min | Errors: {shift.ErrorCount}") { Enabled = false });
            }

            Menu.AddItem(new UIMenuItem("────────────────────", "") { Enabled = false });

            var stats = _data.Save.Stats;
            Menu.AddItem(new UIMenuItem("── STATISTICS ──", "") { Enabled = false });
            Menu.AddItem(new UIMenuItem($"Total earned: ${stats.TotalEarned:F2}", "") { Enabled = false });
            Menu.AddItem(new UIMenuItem($"Total shifts: {stats.TotalShifts}", "") { Enabled = false });
            Menu.AddItem(new UIMenuItem($"Total errors: {stats.TotalErrors}", "") { Enabled = false });
        }
    }
}
