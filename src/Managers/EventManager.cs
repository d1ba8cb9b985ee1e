/*
 * Runs random events during an active shift, checked once per interval of game time. Tick keeps
 * pushing the next check forward while no shift is active, then after each elapsed interval rolls
 * a 40% chance and picks an event type at random. Each trigger records a RandomEvent in
 * ActiveEvents and shows a notification; most also hand the event to JobManager as a task, and a
 * forklift breakdown marks ForkLiftManager defective. ResolveEvent marks an event resolved, and
 * Reset empties the list.
 */
using System;
using System.Collections.Generic;
using GTA.UI;
using Fachlagerrist.Core;

namespace Fachlagerrist.Managers
{
    /// <summary>
    /// Generates and manages random in-shift events (damaged goods, wrong delivery, etc.).
    /// </summary>
    public class EventManager
    {
        private readonly DataManager _data;
        private readonly JobManager  _job;
        private readonly EconomyManager _economy;
        private readonly ForkLiftManager _forklift;
        /// <summary>
        /// A GameTime value in milliseconds; no check runs before it is reached.
        /// </summary>
        private int _nextEventTick;
        private readonly Random _rng = new Random();

        public List<RandomEvent> ActiveEvents { get; } = new List<RandomEvent>();

        public EventManager(DataManager data, JobManager job,
                            EconomyManager economy, ForkLiftManager forklift)
        {
            _data      = data;
            _job       = job;
            _economy   = economy;
            _forklift  = forklift;
        }

        public void StartEventCycle()
        {
            // First event 10 real minutes into the shift
            _nextEventTick = GTA.Game.GameTime + Config.WarehouseConfig.RandomEventIntervalMs;
        }

        public void Tick()
        {
            // Without a shift the window keeps moving, so a clock-in handled earlier in the same
            // tick does not roll at once and the first roll comes 10 minutes into the shift.
            if (!_job.IsShiftActive) { StartEventCycle(); return; }

            // Inside an active shift, nothing happens until the scheduled time has passed.
            if (GTA.Game.GameTime < _nextEventTick) return;

            // Schedule next event in 10 real minutes
            _nextEventTick = GTA.Game.GameTime + Config.WarehouseConfig.RandomEventIntervalMs;
            // The next check is scheduled before the roll, so a failed roll still waits a full
            // interval.
            TryTriggerEvent();
        }

        private void TryTriggerEvent()
        {
            // 40% chance per check
            if (_rng.NextDouble() > 0.40) return;

            // Each defined enum value is equally likely; with six values each type has a 0.40 / 6
            // ≈ 6.7% chance per check. A value with no case below produces no event for that
            // check.
            var types = Enum.GetValues(typeof(RandomEventType));
            var type  = (RandomEventType)types.GetValue(_rng.Next(types.Length));

            switch (type)
            {
                case RandomEventType.DamagedGoods:
                    TriggerDamagedGoods();
                    break;
                case RandomEventType.WrongDelivery:
                    TriggerWrongDelivery();
                    break;
                case RandomEventType.ExpressOrder:
                    TriggerExpressOrder();
                    break;
                case RandomEventType.ForkLiftBreakdown:
                    TriggerForkliftBreakdown();
                    break;
                case RandomEventType.SecurityCheck:
                    TriggerSecurityCheck();
                    break;
                case RandomEventType.InventoryDifference:
                    TriggerInventoryDifference();
                    break;
            }
        }

        private void TriggerDamagedGoods()
        {
            var ev = RandomEvent.Create(RandomEventType.DamagedGoods,
                "Damaged goods discovered! Please inspect the pallet and report.", null);
            ActiveEvents.Add(ev);
            Notification.Show("~o~[EVENT] ~w~Damaged goods found at goods receiving!");
            // Handing the event to JobManager as a task is what makes it part of the shift's work.
            _job.AddRandomEventTask(ev);
        }

        private void TriggerWrongDelivery()
        {
            var ev = RandomEvent.Create(RandomEventType.WrongDelivery,
                "Wrong delivery received! Check delivery note and contact the carrier.", null);
            ActiveEvents.Add(ev);
            Notification.Show("~o~[EVENT] ~w~Wrong delivery! Please check immediately.");
            _job.AddRandomEventTask(ev);
        }

        private void TriggerExpressOrder()
        {
            var ev = RandomEvent.Create(RandomEventType.ExpressOrder,
                "Express order received! Pick within 10 minutes.", null);
            ActiveEvents.Add(ev);
            Notification.Show("~y~[EXPRESS] ~w~Rush order! Immediate picking required.");
            _job.AddRandomEventTask(ev);
            // Besides the task, an express event asks JobManager for a pick list with the flag set
            // to true.
            _job.GeneratePickList(true);
        }

        private void TriggerForkliftBreakdown()
        {
            // The breakdown and the security check add no job task and are only kept in
            // ActiveEvents.
            _forklift.SetDefective(true);
            var ev = RandomEvent.Create(RandomEventType.ForkLiftBreakdown,
                "Forklift defective! Request repair or switch to another forklift.", null);
            ActiveEvents.Add(ev);
            Notification.Show("~r~[BREAKDOWN] ~w~Forklift defective! Contact maintenance.");
        }

        private void TriggerSecurityCheck()
        {
            var ev = RandomEvent.Create(RandomEventType.SecurityCheck,
                "Security check! Have your badge ready and keep your work area tidy.", null);
            ActiveEvents.Add(ev);
            Notification.Show("~b~[INSPECTION] ~w~Security check started!");
        }

        private void TriggerInventoryDifference()
        {
            var ev = RandomEvent.Create(RandomEventType.InventoryDifference,
                "Inventory discrepancy reported! Check stock levels and recount.", null);
            ActiveEvents.Add(ev);
            Notification.Show("~o~[INVENTORY] ~w~Stock discrepancy detected! Please recount.");
            _job.AddRandomEventTask(ev);
        }

        public void ResolveEvent(string eventId)
        {
            // Finds the first event with a matching id; an unknown id is ignored without notice.
            var ev = ActiveEvents.Find(e => e.EventId == eventId);
            if (ev == null) return;
            // Resolved events stay in ActiveEvents until Reset is called.
            ev.IsResolved = true;
            // Math.Min keeps Substring in range for descriptions shorter than 40 characters.
            Notification.Show($"~g~Event resolved: {ev.Description.Substring(0, Math.Min(40, ev.Description.Length))}");
        }

        public void Reset()
        {
            // Clears resolved and unresolved events alike; the forklift's defective flag and the
            // job's tasks are left as they are.
            ActiveEvents.Clear();
        }
    }
}
