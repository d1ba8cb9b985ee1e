/*
 * Timeclock and changing-room menu, a standalone menu rather than a submenu, that offers only the
 * actions the player's current state allows and reports choices through events instead of acting
 * itself. Callers pass shift, clothing and license state to Open, which stores it in fields.
 * OnOpen turns those fields into enabled flags and descriptions, and OnSelect checks the same
 * fields again before closing the menu and raising the matching event. Subscribers do the actual
 * clock-in, clock-out or outfit change and pass fresh state on the next Open.
 */
using NativeUI;

namespace Fachlagerrist.UI
{
    /// <summary>
    /// NativeUI menu for the timeclock and changing room: Clock in / out, Put on / Take off work clothes, and Close option.
    /// </summary>
    public class ChangingRoomUI
    {
        private readonly UIMenuItem _itemClockIn;
        private readonly UIMenuItem _itemClockOut;
        private readonly UIMenuItem _itemPutOn;
        private readonly UIMenuItem _itemTakeOff;
        private readonly UIMenuItem _itemClose;
        /// <summary>
        /// Snapshot of player state taken in Open and read by both OnOpen and OnSelect, so item
        /// states reflect the most recent Open call.
        /// </summary>
        private bool _shiftActive;
        private bool _hasWorkClothing;
        private bool _hasLicense;

        public UIMenu Menu { get; }

        public event System.Action OnClockInClicked;
        public event System.Action OnClockOutClicked;
        public event System.Action OnPutOnClicked;
        public event System.Action OnTakeOffClicked;

        public ChangingRoomUI(MenuPool pool)
        {
            Menu = new UIMenu("Timeclock & Changing Room", "~b~Los Santos Logistics Center");
            Menu.SetMenuWidthOffset(60);
            pool.Add(Menu);

            _itemClockIn   = new UIMenuItem("~g~Clock In ~w~(8h Shift)",     "Start your shift. Requires a valid forklift license.");
            _itemClockOut  = new UIMenuItem("~r~Clock Out",                  "End current shift and show payslip.");
            _itemPutOn     = new UIMenuItem("Put on work clothes",  "Puts on the warehouse work uniform.");
            _itemTakeOff   = new UIMenuItem("Take off work clothes","Restores your normal clothes.");
            _itemClose     = new UIMenuItem("Close",                "Close this menu.");

            Menu.AddItem(_itemClockIn);
            Menu.AddItem(_itemClockOut);
            Menu.AddItem(_itemPutOn);
            Menu.AddItem(_itemTakeOff);
            Menu.AddItem(_itemClose);

            Menu.OnMenuOpen  += OnOpen;
            Menu.OnItemSelect += OnSelect;
        }

        public void Open(bool shiftActive, bool hasWorkClothing, bool hasLicense)
        {
            // The fields are written before the menu is shown so the open handler sees this call's
            // state. If the menu is already visible, only the fields change: enabled flags and
            // descriptions keep their old values until the next open, while OnSelect uses the new
            // values at once.
            _shiftActive     = shiftActive;
            _hasWorkClothing = hasWorkClothing;
            _hasLicense      = hasLicense;
            if (!Menu.Visible)
            {
                Menu.Visible = true;
            }
        }

        private void OnOpen(UIMenu sender)
        {
            // Clock in needs both no running shift and a license. The description below gives one
            // reason, and a missing license takes priority over an active shift.
            _itemClockIn.Enabled  = !_shiftActive && _hasLicense;
            _itemClockOut.Enabled = _shiftActive;
            if (!_hasLicense)
            {
                _itemClockIn.Description = "~r~No forklift license! ~w~Go to the ~y~exam location~w~.";
            }
            else if (_shiftActive)
            {
                _itemClockIn.Description = "~r~You are already clocked in.";
            }
            else
            {
                _itemClockIn.Description = "Start your shift (8 hours).";
            }
            _itemClockOut.Description = _shiftActive ? "End current shift and show payslip." : "~r~No active shift.";

            _itemPutOn.Enabled    = !_hasWorkClothing;
            _itemTakeOff.Enabled  = _hasWorkClothing;
            _itemPutOn.Description   = _hasWorkClothing ? "~r~You are already wearing work clothes." : "Puts on the warehouse work uniform.";
            _itemTakeOff.Description = _hasWorkClothing ? "Restores your normal clothes."           : "~r~You are not wearing work clothes.";
        }

        private void OnSelect(UIMenu sender, UIMenuItem item, int index)
        {
            // Each branch repeats its item's enable condition, so selecting an action that is not
            // allowed does nothing. The menu is hidden before the event fires, so a handler can
            // open another menu or call Open again without this one on top.
            if (item == _itemClockIn && !_shiftActive && _hasLicense)
            {
                Menu.Visible = false;
                OnClockInClicked?.Invoke();
            }
            else if (item == _itemClockOut && _shiftActive)
            {
                Menu.Visible = false;
                OnClockOutClicked?.Invoke();
            }
            else if (item == _itemPutOn && !_hasWorkClothing)
            {
                Menu.Visible = false;
                OnPutOnClicked?.Invoke();
            }
            else if (item == _itemTakeOff && _hasWorkClothing)
            {
                Menu.Visible = false;
                OnTakeOffClicked?.Invoke();
            }
            else if (item == _itemClose)
            {
                // Close only hides the menu and raises no event.
                Menu.Visible = false;
            }
        }
    }
}
