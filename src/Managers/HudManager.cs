/*
 * Draws the warehouse job's on-screen panels while a shift is active. It only reads state from the
 * job, forklift and warehouse managers and never changes them. Tick draws the shift panel on the
 * left, then the open-orders panel at the top right, which stores its bottom edge so the forklift
 * panel can sit just below it when the player is in the forklift. Cargo details appear at the
 * bottom centre whenever a pallet is attached. All drawing goes through two static helpers that
 * wrap the native rectangle and text calls, with positions given as screen fractions from 0 to 1.
 */
using System;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using Fachlagerrist.Core;

namespace Fachlagerrist.Managers
{
    public class HudManager
    {
        private readonly DataManager _data;
        private readonly JobManager _job;
        private readonly ForkLiftManager _forklift;
        private readonly WarehouseManager _warehouse;

        /// <summary>
        /// Bottom edge of the open-orders panel from the most recent DrawActiveTaskPanel call. The
        /// 0.1 start value is only a placeholder until the first draw.
        /// </summary>
        private float _taskPanelBottom = 0.1f;

        public HudManager(DataManager data, JobManager job, ForkLiftManager forklift, WarehouseManager warehouse)
        {
            _data = data; _job = job; _forklift = forklift; _warehouse = warehouse;
        }

        // ─── Main Tick ───────────────────────────────────────────────────────
        public void Tick()
        {
            // Nothing is drawn unless the job is in ClockedIn or TaskActive.
            if (!_job.IsShiftActive) return;
            DrawShiftPanel();
            // Must run before the forklift HUD, because it refreshes _taskPanelBottom, which
            // positions that panel in the same frame.
            DrawActiveTaskPanel();
            // The forklift panel needs the vehicle to exist and the player to be inside it. The
            // pallet panel below only checks for an attached pallet.
            if (_forklift.ForkLift != null && _forklift.ForkLift.Exists() &&
                Game.Player.Character.IsInVehicle(_forklift.ForkLift))
                DrawForkLiftHud(_taskPanelBottom + 0.005f);
            if (_forklift.AttachedPallet != null)
                DrawPalletInfo(_forklift.AttachedPallet);
        }

        // ─── Panels ───────────────────────────────────────────────────────────

        private void DrawShiftPanel()
        {
            if (_job.CurrentShift == null) return;

            float x = 0.01f, y = 0.16f, w = 0.22f, h = 0.10f;
            // DRAW_RECT takes a centre point, so half the width and height are added to the
            // top-left corner.
            DrawRect(x + w / 2, y + h / 2, w, h, 0, 0, 0, 180);

            var elapsed = DateTime.Now - _job.CurrentShift.StartTime;
            // PlannedRealMinutes wins when set. JobManager sets it to 10 + 1.1 per box, so 30
            // boxes gives 43 minutes, or 2580 s. Otherwise game hours are converted through
            // GameHourToRealMinutes.
            float plannedSeconds = _job.CurrentShift.PlannedRealMinutes > 0
                ? _job.CurrentShift.PlannedRealMinutes * 60f
                : _job.CurrentShift.PlannedHours * Config.WarehouseConfig.GameHourToRealMinutes * 60f;
            // Clamped at zero, so an overrun shows 00:00 instead of a negative time. For example,
            // 2580 s planned with 2600 s elapsed gives 0.
            var remaining = TimeSpan.FromSeconds(Math.Max(0, plannedSeconds - elapsed.TotalSeconds));
            // Truncated TotalMinutes keeps hours folded into minutes, so 65 min 30 s shows as
            // "65:30" and not "05:30".
            string remainStr = $"{(int)remaining.TotalMinutes:D2}:{remaining.Seconds:D2}";
            string elapsStr  = $"{(int)elapsed.TotalMinutes:D2}:{elapsed.Seconds%60:D2}";
            // Truncated to whole minutes, so 43.5 planned minutes displays as "43:00".
            int plannedTotalMin = (int)(plannedSeconds / 60f);

            float tx = x + 0.005f;
            DrawText($"LOS SANTOS LOGISTICS CENTER", tx, y + 0.005f, 0.35f, 255, 100, 180, 255, 4);
            DrawText($"Shift: {elapsStr} / {plannedTotalMin:D2}:00 min", tx, y + 0.024f, 0.28f, 230, 230, 230, 255);
            // Under 300 seconds (five minutes) the line turns orange (255,160,0); otherwise it
            // stays light grey.
            DrawText($"Remaining: {remainStr} min", tx, y + 0.040f, 0.28f,
                    remaining.TotalSeconds < 300 ? (byte)255 : (byte)230,
                    remaining.TotalSeconds < 300 ? (byte)160 : (byte)230,
                    remaining.TotalSeconds < 300 ? (byte)0   : (byte)230, 255);
            DrawText($"Earnings: ${_job.CurrentShift.NetPay:F2}", tx, y + 0.056f, 0.28f, 230, 230, 230, 255);
        }

        private void DrawActiveTaskPanel()
        {
            // Open items are counted up front so the background can be sized before any text is
            // drawn.
            int openLines = _job.ActiveDeliveries.FindAll(d => !d.IsComplete).Count;
            int openPick  = _job.ActivePickLists.FindAll(p => !p.IsComplete).Count;
            int openShip  = _job.ActiveShipments.FindAll(s => !s.IsComplete).Count;
            int events    = _job.PendingEvents.FindAll(e => !e.IsResolved).Count;

            // Rows are the title, one per open delivery, pick list and shipment, one for events if
            // any, and one for storage. For example, 1 delivery, 2 picks and an event give 6 rows,
            // so h = 6 × 0.016 + 0.018 = 0.114.
            int totalLines = 1 + openLines + openPick + openShip + (events > 0 ? 1 : 0) + 1;
            float x = 0.78f, y = 0.01f, w = 0.22f;
            float lineH = 0.016f;
            float h = totalLines * lineH + 0.018f;

            DrawRect(x + w / 2, y + h / 2, w, h, 0, 0, 0, 180);

            float tx = x + 0.005f, ty = y + 0.005f;
            DrawText("OPEN ORDERS", tx, ty, 0.30f, 100, 180, 255, 255, 4);
            ty += 0.018f;

            foreach (var d in _job.ActiveDeliveries)
                if (!d.IsComplete) { DrawText($"Del. {d.OrderId} Dock{d.DockIndex+1} ({d.UnloadedPallets}/{d.TotalPallets})", tx, ty, 0.26f, 230, 230, 230, 255); ty += lineH; }
            foreach (var p in _job.ActivePickLists)
                if (!p.IsComplete) { DrawText($"{(p.IsExpress?"[EXP] ":"")}Pick {p.ListId} {p.PickedItems}/{p.TotalItems}", tx, ty, 0.26f, p.IsExpress?(byte)255:(byte)230, p.IsExpress?(byte)160:(byte)230, 0, 255); ty += lineH; }
            foreach (var s in _job.ActiveShipments)
                if (!s.IsComplete) { DrawText($"Ship {s.OrderId} → {s.Destination}", tx, ty, 0.26f, 230, 230, 230, 255); ty += lineH; }
            if (events > 0) { DrawText($"{events}x Event active!", tx, ty, 0.26f, 255, 160, 0, 255); ty += lineH; }

            // Above 85% occupancy the storage line turns orange; otherwise it is green.
            bool full = _warehouse.OccupancyPercent > 85f;
            DrawText($"Storage: {_warehouse.OccupiedSlots}/{_warehouse.TotalSlots} ({_warehouse.OccupancyPercent:F0}%)",
                tx, ty, 0.26f, full ? (byte)255 : (byte)80, full ? (byte)160 : (byte)220, 0, 255);

            // Read by Tick to place the forklift panel 0.005 below this panel.
            _taskPanelBottom = y + h;
        }

        private void DrawForkLiftHud(float startY)
        {
            float x = 0.78f, y = startY, w = 0.14f, h = 0.12f;
            DrawRect(x + w / 2, y + h / 2, w, h, 0, 0, 0, 180);

            float tx = x + 0.005f, ty = y + 0.005f;
            DrawText("FORKLIFT", tx, ty, 0.28f, 100, 180, 255, 255, 4);

            // Fork height bar
            float barX = tx, barY = y + 0.025f, barW = 0.012f, barH = 0.065f;
            // Dark background of the full bar; the coloured fill is drawn over it.
            DrawRect(barX + barW / 2, barY + barH / 2, barW, barH, 60, 60, 60, 200);
            // The value is used as a fraction of the bar height; zero or less draws no fill.
            float fill = _forklift.ForkHeightNormalized;
            if (fill > 0f)
            {
                float fillH = barH * fill;
                // Anchored at the bottom so the fill grows upward. At fill 0.5, fillH is 0.0325,
                // centred at barY + 0.04875, so it covers the lower half.
                DrawRect(barX + barW / 2, barY + barH - fillH / 2, barW, fillH, 30, 130, 220, 255);
            }

            float labelX = tx + 0.018f;
            DrawText($"Height:  {_forklift.ForkHeight:F1} m", labelX, y + 0.025f, 0.26f, 230, 230, 230, 255);
            DrawText($"Tilt:    {_forklift.ForkTiltAngle:F1}°", labelX, y + 0.042f, 0.26f, 230, 230, 230, 255);
            DrawText(_forklift.IsDefective ? "Defect: YES" : "Defect: NO", labelX, y + 0.058f, 0.26f,
                    _forklift.IsDefective ? (byte)255 : (byte)80,
                    _forklift.IsDefective ? (byte)50  : (byte)220, 0, 255);
            // These lines only show key hints; no input is read here.
            DrawText("[Num8/2] Raise/Lower", tx, y + 0.085f, 0.22f, 180, 180, 180, 200);
            DrawText("[Num4/6] Tilt", tx, y + 0.098f, 0.22f, 180, 180, 180, 200);
        }

        private void DrawPalletInfo(Pallet pallet)
        {
            // Spans x from 0.28 to 0.72, so the panel is centred horizontally.
            float x = 0.28f, y = 0.82f, w = 0.44f, h = 0.105f;
            DrawRect(x + w / 2, y + h / 2, w, h, 0, 0, 0, 200);
            // A thin green strip along the top edge of the panel.
            DrawRect(x + w / 2, y + 0.004f, w, 0.006f, 80, 200, 100, 220);

            float tx = x + 0.008f;
            DrawText("CARGO ON FORKS", tx, y + 0.006f, 0.28f, 80, 220, 100, 255, 4);
            DrawText(pallet.ArticleName, tx, y + 0.026f, 0.38f, 255, 255, 255, 255, 4);
            DrawText($"Art. No.: {pallet.ArticleId}", tx, y + 0.053f, 0.26f, 180, 180, 180, 255);
            DrawText($"Category: {pallet.Category}", tx + 0.18f, y + 0.053f, 0.26f, 180, 180, 180, 255);
            // Placed 0.055 from the right edge in font 0, opposite the left-aligned article name.
            DrawText($"{pallet.WeightKg:F0} kg", x + w - 0.055f, y + 0.026f, 0.36f, 255, 220, 80, 255, 0);
            if (pallet.IsDamaged)
                DrawText("DAMAGED", x + w - 0.075f, y + 0.053f, 0.26f, 255, 80, 80, 255, 4);

            // Box health bar (forklift carried box)
            int hp = _forklift.CarriedPalletHealth;
            // The bar spans the panel width minus a 0.008 margin on each side.
            float barX = tx, barY = y + 0.072f, barW = w - 0.016f, barH = 0.014f;
            DrawRect(barX + barW / 2, barY + barH / 2, barW, barH, 40, 40, 40, 220);
            // Health is read as a percentage, so 100 fills the bar. For example, hp 40 gives 0.4.
            float fill = hp / 100f;
            // Above 60 the fill is green (50,200,50), from 31 to 60 yellow (220,180,50), and 30 or
            // below red (220,50,50).
            byte fr = hp > 60 ? (byte)50 : hp > 30 ? (byte)220 : (byte)220;
            byte fg = hp > 60 ? (byte)200 : hp > 30 ? (byte)180 : (byte)50;
            byte fb = 50;
            // Left-anchored: the centre sits at half the filled width, so the bar shrinks toward
            // the left.
            if (fill > 0f)
                DrawRect(barX + barW * fill / 2, barY + barH / 2, barW * fill, barH, fr, fg, fb, 230);
            // Uses the same thresholds as the colours. The label is drawn on top of the bar.
            string condLabel = hp > 60 ? "Condition: Good" : hp > 30 ? "Condition: Damaged" : "Condition: Critical!";
            DrawText($"{condLabel}  {hp}%", tx, barY + 0.001f, 0.23f, 220, 220, 220, 255);
        }

        // ─── Native Helpers ───────────────────────────────────────────────────
        private static void DrawRect(float cx, float cy, float w, float h, byte r, byte g, byte b, byte a)
        {
            // Takes centre position and size as screen fractions, plus RGBA colour.
            Function.Call(Hash.DRAW_RECT, cx, cy, w, h, r, g, b, a);
        }

        private static void DrawText(string text, float x, float y, float scale, byte r, byte g, byte b, byte a, int font = 0)
        {
            // SET_TEXT_* calls style only the next display command, so they must come before
            // BEGIN_TEXT_COMMAND_DISPLAY_TEXT. The "STRING" format with a substring component
            // prints the text as given. Font 0 is the default; headings pass 4.
            Function.Call(Hash.SET_TEXT_FONT, font);
            // Only the second scale argument sets the size.
            Function.Call(Hash.SET_TEXT_SCALE, 0.0f, scale);
            Function.Call(Hash.SET_TEXT_COLOUR, r, g, b, a);
            Function.Call(Hash.SET_TEXT_DROPSHADOW, 1, 0, 0, 0, 255);
            Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_TEXT, "STRING");
            Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
            Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_TEXT, x, y);
        }
    }
}
