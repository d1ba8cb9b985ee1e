/*
 * Computes shift pay and applies bonuses and deductions, writing the results into the shift and
 * into the player's saved stats held by DataManager. CalculateShiftEarnings sets BasePay from
 * elapsed time, and ApplyBonus and ApplyDeduction add to the shift's bonus and deduction totals
 * while the shift runs. FinalizeShift recomputes BasePay, adds the error-free bonus, pays NetPay
 * into the player's money, records the shift in history and writes SaveData.json. Deductions also
 * raise ErrorCount, which decides the error-free bonus at finalization.
 */
using GTA.UI;
using Fachlagerrist.Core;
using Fachlagerrist.Config;

namespace Fachlagerrist.Managers
{
    /// <summary>
    /// Handles shift payment, bonuses, deductions and commission.
    /// </summary>
    public class EconomyManager
    {
        private readonly DataManager _data;

        public EconomyManager(DataManager data)
        {
            _data = data;
        }

        // ------------------------------------------------------------------ //
        //  Payment calculation                                                 //
        // ------------------------------------------------------------------ //

        /// <summary>
        /// Recalculates BasePay for the current shift based on real elapsed time.
        /// BasePay = HourlyWage × (elapsedRealMinutes / 5), capped at the planned real minutes.
        /// </summary>
        public float CalculateShiftEarnings(ShiftData shift)
        {
            float elapsedRealMinutes  = (float)shift.Duration.TotalMinutes;
            // A planned length of zero or less in real minutes falls back to planned game hours
            // times the real-minutes-per-game-hour factor.
            float plannedRealMinutes  = shift.PlannedRealMinutes > 0
                ? shift.PlannedRealMinutes
                : (shift.PlannedHours * WarehouseConfig.GameHourToRealMinutes);

            // Elapsed time is capped at the planned length, so overtime adds no base pay.
            float fraction = System.Math.Min(elapsedRealMinutes, plannedRealMinutes);
            // Example with PlannedRealMinutes at 0, 8 planned hours and a wage of 15: a shift that
            // ran past plan is capped at 8 hours' worth of minutes, and BasePay = 8 × 15 = 120.
            shift.BasePay = fraction / WarehouseConfig.GameHourToRealMinutes * shift.HourlyWage;
            return shift.NetPay;
        }

        public void FinalizeShift(ShiftData shift)
        {
            // EndTime is set before earnings are recomputed and is the value stored as
            // LastShiftEnd.
            shift.EndTime = System.DateTime.Now;
            CalculateShiftEarnings(shift);

            // Error-free bonus
            if (shift.ErrorCount == 0)
                ApplyBonus(shift, BonusType.ErrorFreeShift);

            float totalPaid = shift.NetPay;
            // The int cast drops the fraction, so 99.9 pays 99, and a negative NetPay takes money
            // from the player.
            GTA.Game.Player.Money += (int)totalPaid;
            _data.Save.Stats.TotalEarned += totalPaid;
            _data.Save.Stats.TotalShifts += 1;
            _data.Save.Stats.LastShiftEnd = shift.EndTime;
            _data.Save.Stats.CompletedShiftIds.Add(shift.ShiftId);
            // The history holds at most 20 shifts only if it held no more than that before, since
            // one entry is removed for each one added.
            _data.Save.Shifts.Add(shift);

            // Keep last 20 shifts in history
            if (_data.Save.Shifts.Count > 20)
                _data.Save.Shifts.RemoveAt(0);

            // Only SaveData.json is written here; inventory and slot files are left to other
            // saves.
            _data.SaveProgress();
        }

        public void ApplyBonus(ShiftData shift, BonusType type)
        {
            float amount;
            string name;
            switch (type)
            {
                case BonusType.ErrorFreeShift:
                    amount = WarehouseConfig.BonusErrorFreeShift;
                    break;
                case BonusType.ExpressComplete:
                    amount = WarehouseConfig.BonusExpressComplete;
                    break;
                case BonusType.InventoryAccurate:
                    // This bonus uses a fixed amount instead of a config value.
                    amount = 20f;
                    break;
                default:
                    amount = 0f;
                    break;
            }
            name = type switch
            {
                BonusType.ErrorFreeShift    => "Error-free shift",
                BonusType.ExpressComplete   => "Express order fulfilled",
                BonusType.InventoryAccurate => "Inventory accurate",
                _                           => "Bonus"
            };

            // Bonuses change only the shift in memory and are persisted when the shift is
            // finalized or saved.
            shift.TotalBonuses += amount;
            shift.AddLog($"Bonus: {name} +${amount:F2}");
            Notification.Show($"~g~Bonus: {name} ~w~+${amount:F2}");
        }

        public void ApplyDeduction(ShiftData shift, DeductionType type)
        {
            float amount;
            string name;
            switch (type)
            {
                case DeductionType.Damage:
                    amount = WarehouseConfig.DeductionDamage;
                    break;
                case DeductionType.WrongSlot:
                    amount = WarehouseConfig.DeductionWrongSlot;
                    break;
                case DeductionType.Accident:
                    amount = WarehouseConfig.DeductionAccident;
                    break;
                case DeductionType.MissedDeadline:
                    amount = WarehouseConfig.DeductionMissedDeadline;
                    break;
                default:
                    amount = 0f;
                    break;
            }
            name = type switch
            {
                DeductionType.Damage         => "Cargo damage",
                DeductionType.WrongSlot      => "Wrong storage slot",
                DeductionType.Accident       => "Work accident",
                DeductionType.MissedDeadline => "Missed deadline",
                _                           => "Deduction"
            };

            shift.TotalDeductions += amount;
            // Every deduction counts as an error, even an unknown type worth 0, and any error
            // blocks the error-free bonus in FinalizeShift.
            shift.ErrorCount++;
            _data.Save.Stats.TotalErrors++;
            shift.AddLog($"Deduction: {name} -${amount:F2}");
            Notification.Show($"~r~Deduction: {name} ~w~-${amount:F2}");
        }
    }
}
