namespace Fachlagerrist.Core
{
    public enum RandomEventType
    {
        /// <summary>
        /// Inline notes give the task each event expects from the player.
        /// </summary>
        DamagedGoods,       // Box arrives damaged, requires inspection + disposal
        WrongDelivery,      // Wrong goods delivered, must be returned
        ExpressOrder,       // Rush order, tight deadline, extra bonus
        ForkLiftBreakdown,  // Forklift malfunction
        SecurityCheck,      // Warehouse inspection during shift
        InventoryDifference // Count mismatch, must be reconciled
    }

    /// <summary>
    /// The first two match BonusErrorFreeShift and BonusExpressComplete; InventoryAccurate has no
    /// amount in WarehouseConfig.
    /// </summary>
    public enum BonusType
    {
        ErrorFreeShift,
        ExpressComplete,
        InventoryAccurate
    }

    /// <summary>
    /// Each member matches a Deduction* amount in WarehouseConfig.
    /// </summary>
    public enum DeductionType
    {
        Damage,
        WrongSlot,
        Accident,
        MissedDeadline
    }
}
