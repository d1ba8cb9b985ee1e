using NativeUI;
using Fachlagerrist.Managers;

namespace Fachlagerrist.UI
{
    /// <summary>
    /// Zentrale UI-Verwaltung für das Lagerhaus.
    /// Verwaltet NativeUI-Menüs für Schicht, Aufträge, Pickliste, Inventar, Lohnabrechnung und Umkleide.
    /// </summary>
    public class WarehouseUIManager
    {
        /// <summary>
        /// A single pool holds the root menu, all submenus and the changing room menu, so Tick and
        /// CloseAll cover every one of them.
        /// </summary>
        public MenuPool Pool { get; } = new MenuPool();

        private readonly UIMenu _root;
        private readonly ShiftMenuUI _shiftMenu;
        private readonly OrderListMenuUI _orderMenu;
        private readonly PickListMenuUI _pickMenu;
        private readonly InventoryMenuUI _invMenu;
        private readonly PayslipMenuUI _payMenu;
        public readonly ChangingRoomUI ChangingRoom;

        public WarehouseUIManager(DataManager data, JobManager job,
            WarehouseManager warehouse, ForkLiftManager forklift)
        {
            _root = new UIMenu("Los Santos Logistics Center", "~b~Warehouse & Logistics Center");
            _root.SetMenuWidthOffset(60);
            // The root menu has to be in the pool before the submenus are built, because each
            // submenu attaches to it through AddSubMenu.
            Pool.Add(_root);

            _shiftMenu   = new ShiftMenuUI(Pool, _root, job);
            _orderMenu   = new OrderListMenuUI(Pool, _root, job, warehouse);
            _pickMenu    = new PickListMenuUI(Pool, _root, job, warehouse, data, forklift);
            _invMenu     = new InventoryMenuUI(Pool, _root, data, warehouse);
            _payMenu     = new PayslipMenuUI(Pool, _root, data, job);
            // The changing room is a separate top-level menu in the same pool. It is not reachable
            // from the root menu.
            ChangingRoom = new ChangingRoomUI(Pool);
        }

        /// <summary>Call every frame to update and draw open menus.</summary>
        public void Tick() => Pool.ProcessMenus();

        /// <summary>Show the root warehouse menu.</summary>
        public void OpenMainMenu()
        {
            // Setting Visible only when the menu is hidden avoids raising its open handlers again
            // while it is already showing.
            if (!_root.Visible)
            {
                _root.Visible = true;
            }
        }

        /// <summary>Close all menus immediately.</summary>
        public void CloseAll() => Pool.CloseAllMenus();

        /// <summary>Whether any menu is currently open.</summary>
        public bool IsAnyMenuOpen => Pool.IsAnyMenuOpen();
    }
}
