/*
 * Runs a warehouse job loop on the game's script tick: it builds the managers once, then each
 * frame ticks them and checks where the player is to drive the on-foot license exam, the timeclock
 * and changing-room menu, goods inspection, and forklift pickup and drop-off. A shift starting or
 * ending is detected from the job manager's IsShiftActive flag against the _shiftNpcSpawned latch,
 * so shift setup and teardown each run once per change. A single route blip (_navBlip) walks the
 * player through the GuidanceStep stages. The _eKeyWasDown, _jKeyWasDown and _nKeyWasDown flags
 * turn held keys into single presses. On abort the script removes what it spawned and saves.
 */
using System;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using Fachlagerrist.Config;
using Fachlagerrist.Core;
using Fachlagerrist.Managers;
using Fachlagerrist.UI;

namespace Fachlagerrist
{
    [ScriptAttributes(Author = "LorraRo", SupportURL = "")]
    public class Main : Script
    {
        /// <summary>
        /// Each manager is built once in the constructor and shared with the managers that take it
        /// as a constructor argument.
        /// </summary>
        private readonly DataManager          _data;
        private readonly WarehouseManager     _warehouse;
        private readonly ForkLiftManager      _forklift;
        private readonly PropSpawnManager     _props;
        private readonly JobManager           _job;
        private readonly EconomyManager       _economy;
        private readonly NPCManager           _npc;
        private readonly EventManager         _events;
        private readonly HudManager           _hud;
        private readonly WarehouseUIManager   _ui;
        /// <summary>
        /// Game time in milliseconds at which the next SaveAll runs; each save moves it forward by
        /// WarehouseConfig.AutosaveIntervalMs.
        /// </summary>
        private          int                  _nextAutosave;
        /// <summary>
        /// Latch set when shift setup has run and cleared by teardown; OnTick compares it with
        /// IsShiftActive to detect the start and end of a shift.
        /// </summary>
        private          bool                 _shiftNpcSpawned;
        /// <summary>
        /// Game time before which CheckPickupBox attaches nothing; CheckDropZone sets it 2000 ms
        /// ahead after each store or disposal.
        /// </summary>
        private          int                  _pickupCooldownUntil;
        /// <summary>
        /// Drawable and texture pairs for components 11, 3, 4, 6 and 8, in that order; null while
        /// no outfit is saved.
        /// </summary>
        private          int[]                _savedClothing;
        private          Prop                 _receptionDesk;
        private          Prop                 _receptionLaptop;
        /// <summary>
        /// The laptop is placed relative to this position and uses the same heading.
        /// </summary>
        private static readonly Vector3 ReceptionDeskPos = new Vector3(124.7382f, -3109.642f, 5.9625f);
        private const           float   ReceptionDeskHeading = 180.1f;
        /// <summary>
        /// Makes InitWorldProps run only on the first tick.
        /// </summary>
        private          bool                 _worldInitDone;
        private          Blip                 _disposalBlip;
        private          Blip                 _timeclockBlip;
        /// <summary>
        /// Whether the work outfit is on; it is passed to the changing-room menu and stops shift
        /// start from applying the outfit twice.
        /// </summary>
        private          bool                 _hasWorkClothing;
        private          Blip                 _licenseBlip;
        /// <summary>
        /// Whether the player was already in the exam radius last frame, so the "approach"
        /// notification shows once per entry rather than every frame.
        /// </summary>
        private          bool                 _nearLicenseExam;
        /// <summary>
        /// Exam state: while active, CheckLicenseExam only shows the current question and reads
        /// answers, ignoring distance.
        /// </summary>
        private          bool                 _licenseExamActive;
        private          int                  _licenseQuestionIndex;
        private          int                  _licenseCorrectAnswers;
        /// <summary>
        /// Game time before which number keys are ignored, so one held key is not read as answers
        /// to several questions.
        /// </summary>
        private          int                  _licenseAnswerCooldown;
        /// <summary>
        /// Shuffled permutation of indices into WarehouseConfig.LicenseQuestions;
        /// _licenseQuestionIndex walks through it.
        /// </summary>
        private          int[]                _licenseQuestionOrder;
        private          Vehicle              _trailer1;
        private          Vehicle              _trailer2;
        private          Blip                 _trailer1Blip;
        private          Blip                 _trailer2Blip;
        /// <summary>
        /// Both trailers share one heading and are frozen where they spawn; the blips are created
        /// at these same fixed points.
        /// </summary>
        private static readonly Vector3 Trailer1Pos = new Vector3(165.35f, -3151.00f, 5.90f);
        private static readonly Vector3 Trailer2Pos = new Vector3(165.16f, -3177.25f, 5.35f);
        private const           float   TrailerHeading = 181.0f;
        private          Blip                 _forkLiftBlip;
        /// <summary>
        /// Tutorial stages: WalkToForklift becomes PickUpBox on first entry into the forklift,
        /// PickUpBox becomes DeliverBox on a pickup, a store or disposal returns to PickUpBox, and
        /// HandleAllDelivered sets ClockOut.
        /// </summary>
        private enum GuidanceStep { None, WalkToForklift, PickUpBox, DeliverBox, ClockOut }
        private          GuidanceStep   _guidanceStep;
        /// <summary>
        /// Whether the player was in the forklift last frame; it detects the moment of entry.
        /// </summary>
        private          bool           _wasInForklift;
        /// <summary>
        /// The one routed waypoint; every SetNavBlip call replaces it, so only the latest target
        /// shows a route.
        /// </summary>
        private          Blip           _navBlip;
        /// <summary>
        /// AwaitingConfirm means a pallet was inspected and the player must answer with J or N
        /// before another inspection can start.
        /// </summary>
        private enum InspectionState { None, AwaitingConfirm }
        private InspectionState _inspection = InspectionState.None;
        /// <summary>
        /// The pallet under inspection and whether it is a wrong delivery; set together on E and
        /// cleared together when the inspection ends.
        /// </summary>
        private Prop            _pendingProp;
        private Pallet          _pendingPallet;
        private bool            _pendingIsWrong;
        private bool            _nearOffice;
        private bool            _nearForklift;
        private bool            _nearTimeclock;
        /// <summary>
        /// Key states from the previous frame; a press counts only when the key is down now and was
        /// up then.
        /// </summary>
        private bool            _eKeyWasDown;
        private bool            _jKeyWasDown;
        private bool            _nKeyWasDown;

        // ------ HELPERS ------

        private void SetNavBlip(Vector3 pos, BlipColor color, BlipSprite sprite = BlipSprite.Standard)
        {
            // Deletes any previous route blip first, so there is never more than one routed
            // waypoint.
            if (_navBlip != null && _navBlip.Exists()) _navBlip.Delete();
            _navBlip          = World.CreateBlip(pos);
            _navBlip.Sprite   = sprite;
            _navBlip.Color    = color;
            _navBlip.Scale    = 1.0f;
            _navBlip.ShowRoute = true;
        }

        /// <summary>
        /// Safe to call when no blip exists; the field always ends up null.
        /// </summary>
        private void ClearNavBlip()
        {
            if (_navBlip != null && _navBlip.Exists()) _navBlip.Delete();
            _navBlip = null;
        }

        /// <summary>
        /// Points the route at the undelivered box nearest to from, green when some inspected box
        /// is ready to load; if no box is left, the current blip is left unchanged.
        /// </summary>
        private void SetNextBoxNavBlip(Vector3 from)
        {
            var next = _props.GetNearestUndeliveredBoxPosition(from);
            if (!next.HasValue) return;
            bool ready = _props.HasInspectedBoxesReady();
            SetNavBlip(next.Value, ready ? BlipColor.Green : (BlipColor)66, (BlipSprite)478);
        }

        // ------ CTOR ------

        public Main()
        {
            // Any exception during setup is shown as a notification; handlers after the failing
            // line are then never attached, so the script stays loaded but inactive.
            try
            {
                // Order matters: each manager is passed managers built before it, and a field not
                // yet assigned would be passed as null.
                _data      = new DataManager();
                _warehouse = new WarehouseManager(_data);
                _forklift  = new ForkLiftManager(_data);
                _props     = new PropSpawnManager();
                _economy   = new EconomyManager(_data);
                _npc       = new NPCManager();
                _job       = new JobManager(_data, _warehouse, _economy, _npc, _props);
                _events    = new EventManager(_data, _job, _economy, _forklift);
                _hud       = new HudManager(_data, _job, _forklift, _warehouse);
                _ui        = new WarehouseUIManager(_data, _job, _warehouse, _forklift);
                // Putting clothes on saves the current outfit first (inside ApplyWorkClothing),
                // and taking them off restores it and clears the saved copy.
                _ui.ChangingRoom.OnPutOnClicked  += () =>
                {
                    ApplyWorkClothing();
                    _hasWorkClothing = true;
                    Notification.Show("~g~Work clothes on! ~w~You are ready for the shift.");
                };
                _ui.ChangingRoom.OnTakeOffClicked += () =>
                {
                    RestoreClothing();
                    _hasWorkClothing = false;
                    Notification.Show("~w~Work clothes removed.");
                };
                // Clock-in only starts the job's shift; the spawning for it happens on the next
                // tick, when OnTick sees IsShiftActive turn true.
                _ui.ChangingRoom.OnClockInClicked  += () =>
                {
                    _job.StartShift(8);
                };
                _ui.ChangingRoom.OnClockOutClicked += OnClockOutFromMenu;
                // The first autosave is one full interval after load.
                _nextAutosave = Game.GameTime + WarehouseConfig.AutosaveIntervalMs;

                // Tick does the per-frame work, KeyDown handles the F6 menu, and Aborted cleans up
                // when the script stops.
                Tick      += OnTick;
                KeyDown   += OnKeyDown;
                Aborted   += OnAborted;

                Notification.Show("~g~Fachlagerrist ~w~loaded! ~b~F6 ~w~= Menu | Go to the ~y~Timeclock~w~ to clock in.");
            }
            catch (Exception ex)
            {
                // Only the message is shown; the script keeps running.
                Notification.Show("~r~[Fachlagerrist] Init error: " + ex.Message);
            }
        }

        // ------ TICK ------

        private void OnTick(object sender, EventArgs e)
        {
            // Each frame the UI is ticked first, then the HUD and the world managers, then the
            // player checks; any exception is reported and the next frame runs again.
            try
            {
                // Run on the first tick, guarded by the flag, so the blips and props are created
                // only once.
                if (!_worldInitDone) { InitWorldProps(); _worldInitDone = true; }
                // CheckProximity runs after the managers, so it sees this frame's forklift state,
                // such as a newly reported damaged pallet.
                _ui.Tick();
                _hud.Tick();
                _forklift.Tick();
                _npc.Tick();
                _warehouse.Tick();
                _job.Tick();
                _events.Tick();
                CheckProximity();

                // Compared against game time, so game pauses also delay the autosave.
                if (Game.GameTime >= _nextAutosave)
                {
                    _nextAutosave = Game.GameTime + WarehouseConfig.AutosaveIntervalMs;
                    _data.SaveAll();
                }

                // Shift start: spawns NPCs, the forklift and trailers, starts events, and sets up
                // guidance; the latch keeps this from repeating on later frames.
                if (_job.IsShiftActive && !_shiftNpcSpawned)
                {
                    _npc.SpawnShiftNPCs();
                    _forklift.SpawnForklift();
                    _events.StartEventCycle();
                    SpawnTrailers();
                    ShowTrailerBlips();
                    // If the player clocked in without changing, the outfit is applied here so the
                    // saved clothes are still captured for restore at shift end.
                    if (!_hasWorkClothing) { ApplyWorkClothing(); _hasWorkClothing = true; }
                    _shiftNpcSpawned = true;
                    // Start guidance: show forklift nav blip first
                    _guidanceStep = GuidanceStep.WalkToForklift;
                    _wasInForklift = false;
                    Notification.Show("~g~Shift started! ~w~Go to the ~y~Forklift~w~ and get in.");
                    // Create persistent blip on forklift
                    if (_forklift.ForkLift != null && _forklift.ForkLift.Exists())
                    {
                        // The forklift keeps its own blip until the player first gets in,
                        // alongside the routed nav blip.
                        if (_forkLiftBlip == null || !_forkLiftBlip.Exists())
                        {
                            _forkLiftBlip = _forklift.ForkLift.AddBlip();
                            _forkLiftBlip.Sprite = (BlipSprite)522;
                            _forkLiftBlip.Color  = (BlipColor)66;
                            _forkLiftBlip.Name   = "Forklift";
                            _forkLiftBlip.Scale  = 1.0f;
                        }
                        // The route first points at the forklift.
                        SetNavBlip(_forklift.ForkLift.Position, (BlipColor)66, (BlipSprite)545);
                    }
                    // This replaces the forklift route just set, because SetNavBlip keeps only one
                    // blip, unless no undelivered box exists.
                    SetNextBoxNavBlip(Game.Player.Character.Position);
                }
                else if (!_job.IsShiftActive && _shiftNpcSpawned)
                {
                    // Shift end: removes spawned entities and blips, restores clothing and resets
                    // guidance and any pending inspection, whether the shift ended from the menu
                    // or inside the job manager.
                    _npc.CleanUp();
                    _forklift.CleanUp();
                    CleanUpTrailers();
                    RestoreClothing();
                    _hasWorkClothing = false;
                    if (_forkLiftBlip != null && _forkLiftBlip.Exists())
                    {
                        _forkLiftBlip.Delete();
                        _forkLiftBlip = null;
                    }
                    ClearNavBlip();
                    ClearDisposalBlip();
                    // Clearing the latch lets the next shift start run setup again.
                    _shiftNpcSpawned = false;
                    _guidanceStep    = GuidanceStep.None;
                    _inspection      = InspectionState.None;
                    _pendingProp     = null;
                    _pendingPallet   = null;
                }
            }
            catch (Exception ex)
            {
                Notification.Show("~r~[Fachlagerrist] Tick error: " + ex.Message);
            }
        }

        /// <summary>
        /// The timeclock blip is always made; the exam blip only if no license is saved yet. Each
        /// prop's model is requested with a 1000 ms wait, and if it has not loaded the prop is
        /// skipped without notice.
        /// </summary>
        private void InitWorldProps()
        {
            // Timeclock map blip
            _timeclockBlip = World.CreateBlip(WarehouseConfig.TimeclockPosition);
            _timeclockBlip.Sprite         = (BlipSprite)407;
            _timeclockBlip.Color          = (BlipColor)66;
            _timeclockBlip.Scale          = 0.9f;
            _timeclockBlip.Name           = "Timeclock";
            _timeclockBlip.IsShortRange   = false;

            // License exam map blip (only before license is obtained)
            if (!_data.Save.Stats.HasForkLiftLicense)
            {
                // Long-range blip, so it shows on the map from anywhere.
                _licenseBlip = World.CreateBlip(WarehouseConfig.LicenseExamPosition);
                _licenseBlip.Sprite       = (BlipSprite)525;
                _licenseBlip.Color        = (BlipColor)66;
                _licenseBlip.Scale        = 0.9f;
                _licenseBlip.Name         = "Forklift License Exam";
                _licenseBlip.IsShortRange = false;
            }

            // Reception desk
            var deskModel = new Model("v_corp_cd_rectable");
            // Request waits up to 1000 ms; IsLoaded then decides whether the desk is spawned.
            deskModel.Request(1000);
            // The desk is frozen so the player or vehicles cannot push it.
            if (deskModel.IsLoaded)
            {
                _receptionDesk = World.CreateProp(deskModel, ReceptionDeskPos,
                    new Vector3(0f, 0f, ReceptionDeskHeading), false, false);
                if (_receptionDesk != null && _receptionDesk.Exists())
                    Function.Call(Hash.FREEZE_ENTITY_POSITION, _receptionDesk.Handle, true);
            }
            // Releasing the model after spawning lets the game unload it; the spawned prop stays.
            deskModel.MarkAsNoLongerNeeded();

            // Laptop on desk
            var laptopModel = new Model("bkr_ware05_pclatopbasic1");
            laptopModel.Request(1000);
            if (laptopModel.IsLoaded)
            {
                // Same X and Y as the desk and 0.85 higher, so the laptop sits on the desk top.
                var laptopPos = new Vector3(
                    ReceptionDeskPos.X,
                    ReceptionDeskPos.Y,
                    ReceptionDeskPos.Z + 0.85f);
                _receptionLaptop = World.CreateProp(laptopModel, laptopPos,
                    new Vector3(0f, 0f, ReceptionDeskHeading), false, false);
                if (_receptionLaptop != null && _receptionLaptop.Exists())
                    Function.Call(Hash.FREEZE_ENTITY_POSITION, _receptionLaptop.Handle, true);
            }
            laptopModel.MarkAsNoLongerNeeded();
        }

        /// <summary>
        /// Runs every frame. The order of the checks matters: the exam and inspection read
        /// _eKeyWasDown before CheckTimeclockAndChangingRoom updates it, so all three see last
        /// frame's E state.
        /// </summary>
        private void CheckProximity()
        {
            var pos = Game.Player.Character.Position;

            // Pulse drop zone markers each frame so player can see where to deliver
            if (_job.IsShiftActive && !_props.AllDelivered)
                _props.DrawDropZoneMarkers();

            // Box labels are drawn during the whole shift, even after all are delivered, unlike
            // the drop-zone markers above.
            if (_job.IsShiftActive)
                _props.DrawBoxLabels(pos);

            // Show routed blip to disposal zone when a damaged pallet was reported
            if (_forklift.LastDamagedPalletId != null)
            {
                // The damaged id is consumed and cleared, so the disposal blip and route are set
                // once per report and not each frame.
                _props.MarkDamaged(_forklift.LastDamagedPalletId);
                _forklift.ClearLastDamagedPalletId();
                ShowDisposalBlip();
                SetNavBlip(WarehouseConfig.DisposalZonePosition, (BlipColor)51);
            }

            // Both take the same position read at the start of the frame.
            CheckLicenseExam(pos);
            CheckInspectionOnFoot(pos);

            // Timeclock & Changing Room (on foot)
            CheckTimeclockAndChangingRoom(pos);

            // Office hint
            _nearOffice = pos.DistanceTo(WarehouseConfig.OfficePosition) <= WarehouseConfig.OfficeInteractRadius;
            if (_nearOffice)
                GTA.UI.Screen.ShowHelpTextThisFrame("Press ~INPUT_CONTEXT~ to enter the office.");
            // Uses the game's context control instead of the E key flags, so it has its own edge
            // detection.
            if (_nearOffice && Game.IsControlJustPressed(GTA.Control.Context) && !_ui.IsAnyMenuOpen)
                _ui.OpenMainMenu();

            // Forklift proximity
            _nearForklift = _forklift.IsPlayerNearForklift();

            // The forklift must exist and hold the player; otherwise the pickup and drop checks
            // below are skipped.
            bool inForklift = _forklift.ForkLift != null && _forklift.ForkLift.Exists() &&
                              Game.Player.Character.IsInVehicle(_forklift.ForkLift);

            // Trigger PickUpBox step when player enters the forklift for the first time
            if (inForklift && !_wasInForklift && _guidanceStep == GuidanceStep.WalkToForklift)
            {
                // Only the first entry in the WalkToForklift stage advances guidance; later
                // entries change nothing.
                _guidanceStep = GuidanceStep.PickUpBox;
                if (_forkLiftBlip != null && _forkLiftBlip.Exists())
                {
                    _forkLiftBlip.Delete();
                    _forkLiftBlip = null;
                }
                SetNextBoxNavBlip(pos);
            }
            // Updated every frame, whatever the stage, so the entry edge is measured against last
            // frame.
            _wasInForklift = inForklift;

            // Without a pallet the forklift looks for one to pick up; with one it looks for a
            // place to drop it.
            if (inForklift)
            {
                // Only one of the two runs each frame, so a pallet cannot be picked up and dropped
                // in the same frame.
                if (_forklift.AttachedPallet == null)
                    CheckPickupBox(pos);
                else
                    CheckDropZone(pos);
            }
        }

        /// <summary>
        /// Does nothing once the license is saved. While an exam runs it only shows the question
        /// and reads input, wherever the player is; otherwise it offers the exam inside
        /// LicenseExamRadius.
        /// </summary>
        private void CheckLicenseExam(Vector3 playerPos)
        {
            if (_data.Save.Stats.HasForkLiftLicense) return;

            bool nearExam = playerPos.DistanceTo(WarehouseConfig.LicenseExamPosition) <= WarehouseConfig.LicenseExamRadius;

            // Distance is ignored during the exam, so walking away does not stop it.
            if (_licenseExamActive)
            {
                ShowLicenseQuestion();
                HandleLicenseInput();
                return;
            }

            // Leaving the radius resets the flag, so the notification shows again on the next
            // approach.
            if (!nearExam) { _nearLicenseExam = false; return; }
            if (!_nearLicenseExam)
            {
                _nearLicenseExam = true;
                Notification.Show("~y~Forklift License Exam~n~~w~Approach and press ~b~[E]~w~ to start the exam.");
            }
            GTA.UI.Screen.ShowHelpTextThisFrame("~b~[E]~w~ Start Forklift License Exam");
            // E counts only if it was up last frame and no menu is open; _eKeyWasDown is refreshed
            // later this frame in CheckTimeclockAndChangingRoom.
            if (Game.IsKeyPressed(Keys.E) && !_eKeyWasDown && !_ui.IsAnyMenuOpen)
                StartLicenseExam();
        }

        /// <summary>
        /// Builds a random order of every question, then resets the index, score and answer
        /// cooldown.
        /// </summary>
        private void StartLicenseExam()
        {
            // A new Random each exam, seeded by the runtime.
            var rng = new Random();
            int total = WarehouseConfig.LicenseQuestions.Length;
            _licenseQuestionOrder = new int[total];
            for (int i = 0; i < total; i++) _licenseQuestionOrder[i] = i;
            // Fisher-Yates shuffle
            for (int i = total - 1; i > 0; i--)
            {
                // j is drawn from 0..i inclusive, so each position can stay in place; with 4
                // questions, i runs 3, 2, 1.
                int j = rng.Next(i + 1);
                int tmp = _licenseQuestionOrder[i];
                _licenseQuestionOrder[i] = _licenseQuestionOrder[j];
                _licenseQuestionOrder[j] = tmp;
            }
            _licenseExamActive    = true;
            _licenseQuestionIndex = 0;
            _licenseCorrectAnswers = 0;
            _licenseAnswerCooldown = 0;
            // The notification text states fixed counts and a fixed pass mark; the real pass mark
            // is WarehouseConfig.LicensePassScore.
            Notification.Show("~y~~h~Forklift License Exam started!~n~~w~Answer 10 questions using ~b~[1]~w~–~b~[4]~w~.~n~At least ~g~7 correct~w~ to pass.");
        }

        /// <summary>
        /// Shows the current question and its four answers through the shuffled order; it returns
        /// once the index reaches the end.
        /// </summary>
        private void ShowLicenseQuestion()
        {
            if (_licenseQuestionIndex >= WarehouseConfig.LicenseQuestions.Length) return;
            // Every question is expected to have at least four answers, since indices 0 to 3 are
            // read.
            var q = WarehouseConfig.LicenseQuestions[_licenseQuestionOrder[_licenseQuestionIndex]];
            int qNum = _licenseQuestionIndex + 1;
            GTA.UI.Screen.ShowHelpTextThisFrame(
                $"~y~Question {qNum}/10:~w~ {q.Text}~n~" +
                $"~b~[1]~w~ {q.Answers[0]}   ~b~[2]~w~ {q.Answers[1]}~n~" +
                $"~b~[3]~w~ {q.Answers[2]}   ~b~[4]~w~ {q.Answers[3]}");
        }

        /// <summary>
        /// Reads one answer per press window: after a number key is accepted, further keys are
        /// ignored for 1000 ms, and the index moves to the next question.
        /// </summary>
        private void HandleLicenseInput()
        {
            // Held number keys are read again once the cooldown passes, so holding a key for over
            // a second answers the next question too.
            if (Game.GameTime < _licenseAnswerCooldown) return;
            if (_licenseQuestionIndex >= WarehouseConfig.LicenseQuestions.Length) return;

            var q = WarehouseConfig.LicenseQuestions[_licenseQuestionOrder[_licenseQuestionIndex]];
            int chosen = -1;
            // If several number keys are down, the lowest number wins.
            if (Game.IsKeyPressed(Keys.D1)) chosen = 0;
            else if (Game.IsKeyPressed(Keys.D2)) chosen = 1;
            else if (Game.IsKeyPressed(Keys.D3)) chosen = 2;
            else if (Game.IsKeyPressed(Keys.D4)) chosen = 3;

            if (chosen < 0) return;
            // The cooldown starts only when an answer is taken; frames with no key pressed cost
            // nothing.
            _licenseAnswerCooldown = Game.GameTime + 1000;

            if (chosen == q.CorrectIndex)
            {
                _licenseCorrectAnswers++;
                Notification.Show(string.Format("~g~Correct! ~w~({0} correct)", _licenseCorrectAnswers));
            }
            else
            {
                Notification.Show("~r~Wrong! ~w~Correct answer: ~g~" + q.Answers[q.CorrectIndex]);
            }

            // After the last question the exam ends right away, in the same frame as the final
            // answer.
            _licenseQuestionIndex++;
            if (_licenseQuestionIndex >= WarehouseConfig.LicenseQuestions.Length)
                FinishLicenseExam();
        }

        /// <summary>
        /// Passing needs correct answers at or above LicensePassScore; for example, with a pass
        /// score of 7, 7 correct passes and 6 fails.
        /// </summary>
        private void FinishLicenseExam()
        {
            _licenseExamActive = false;
            int score     = _licenseCorrectAnswers;
            int threshold = WarehouseConfig.LicensePassScore;

            // On a pass the license is saved at once and the exam blip removed, so
            // CheckLicenseExam stops running from the next frame.
            if (score >= threshold)
            {
                _data.Save.Stats.HasForkLiftLicense = true;
                _data.SaveAll();
                if (_licenseBlip != null && _licenseBlip.Exists())
                {
                    _licenseBlip.Delete();
                    _licenseBlip = null;
                }
                Notification.Show(string.Format("~g~~h~Forklift license passed!~n~~w~Score: ~g~{0}/10~w~ correct.~n~You can now clock in at the ~y~Timeclock~w~!", score));
            }
            else
            {
                Notification.Show(string.Format("~r~~h~Failed!~n~~w~Score: ~r~{0}/10~w~ correct (at least {1} required).~n~Press ~b~[E]~w~ to retry the exam.", score, threshold));
                // Failing leaves the license unset, so standing in the radius and pressing E
                // starts a new shuffled exam.
                _nearLicenseExam = false; // allow re-trigger
            }
        }

        /// <summary>
        /// Also owns the E-key edge state: it stores this frame's E state after the earlier checks
        /// have read last frame's, and it does so before the distance test, so the flag stays
        /// current everywhere.
        /// </summary>
        private void CheckTimeclockAndChangingRoom(Vector3 playerPos)
        {
            bool nearTc = playerPos.DistanceTo(WarehouseConfig.TimeclockPosition) <= WarehouseConfig.TimeclockRadius;
            _nearTimeclock = nearTc;

            // eFirst is true only on the frame E goes down, so holding E opens the menu once.
            bool eDown  = Game.IsKeyPressed(Keys.E);
            bool eFirst = eDown && !_eKeyWasDown;
            _eKeyWasDown = eDown;

            // Returns after the key state is stored, so walking away does not leave the flag
            // stale.
            if (!nearTc) return;

            GTA.UI.Screen.ShowHelpTextThisFrame("~b~[E]~w~ Timeclock & Changing Room");

            // The menu gets the shift, outfit and license state so it can decide which actions to
            // offer.
            if (eFirst && !_ui.IsAnyMenuOpen)
                _ui.ChangingRoom.Open(_job.IsShiftActive, _hasWorkClothing, _data.Save.Stats.HasForkLiftLicense);
        }


        /// <summary>
        /// Box counts and the shift object are read first, then the shift is ended, and the summary
        /// uses the values read before EndShift.
        /// </summary>
        private void OnClockOutFromMenu()
        {
            int  total      = _props.TotalBoxes;
            int  delivered  = _props.DeliveredBoxes;
            int  discarded  = _props.DiscardedBoxes;
            var  shift      = _job.CurrentShift;
            // Ending the shift here makes OnTick run the shift teardown on the next frame.
            _job.EndShift();
            ShowShiftSummary(total, delivered, discarded, shift);
        }

        /// <summary>Press E when on foot near an uninspected pallet to inspect goods.</summary>
        private void CheckInspectionOnFoot(Vector3 playerPos)
        {
            // Active only during a shift and on foot. In AwaitingConfirm it waits for J or N about
            // the pending pallet; otherwise it offers E on the nearest uninspected box within 3 m.
            if (!_job.IsShiftActive) return;
            if (Game.Player.Character.IsInVehicle()) return;

            // J and N states are stored before any early return, so their press edges stay
            // correct.
            bool jDown  = Game.IsKeyPressed(Keys.J);
            bool nDown  = Game.IsKeyPressed(Keys.N);
            bool jFirst = jDown  && !_jKeyWasDown;
            bool nFirst = nDown  && !_nKeyWasDown;
            _jKeyWasDown = jDown;
            _nKeyWasDown = nDown;

            // While awaiting an answer, no other box can be inspected, and the method returns at
            // the end of this block.
            if (_inspection == InspectionState.AwaitingConfirm)
            {
                // A wrong delivery accepts only N; J does nothing.
                if (_pendingIsWrong)
                {
                    GTA.UI.Screen.ShowHelpTextThisFrame(
                        "~r~~h~WRONG DELIVERY!~n~~w~" + _pendingPallet?.ArticleName +
                        "~n~~r~Does not belong to our order!~n~~b~[N]~w~ Reject & leave in place");
                    if (nFirst)
                    {
                        // RejectBox reports whether that rejection leaves every box handled, which
                        // leads to the all-delivered flow.
                        bool rejAllDel = _props.RejectBox(_pendingPallet.PalletId);
                        Notification.Show("~o~Wrong delivery rejected – goods left in place.");
                        _inspection    = InspectionState.None;
                        _pendingProp   = null;
                        _pendingPallet = null;
                        // On the all-delivered path the box route is not set again.
                        if (rejAllDel) { HandleAllDelivered(); return; }
                        SetNextBoxNavBlip(playerPos);
                    }
                }
                else
                {
                    GTA.UI.Screen.ShowHelpTextThisFrame(
                        "~g~Goods OK: ~y~" + _pendingPallet?.ArticleName + "~n~" +
                        string.Format("~w~{0}  |  {1:F0} kg~n~", _pendingPallet?.Category, _pendingPallet?.WeightKg) +
                        "~b~[J]~w~ Approve (forklift can load)   ~b~[N]~w~ Cancel");
                    if (jFirst)
                    {
                        // Approving only marks the pallet inspected; CheckPickupBox can then
                        // attach it from the forklift.
                        _props.MarkInspected(_pendingPallet.PalletId);
                        _inspection    = InspectionState.None;
                        _pendingProp   = null;
                        _pendingPallet = null;
                    }
                    else if (nFirst)
                    {
                        Notification.Show("~y~Inspection cancelled.");
                        _inspection    = InspectionState.None;
                        _pendingProp   = null;
                        _pendingPallet = null;
                    }
                }
                return;
            }

            // Guard for any other state value; only None can start a new inspection.
            if (_inspection != InspectionState.None) return;

            // The 3 m search uses the player position read at the start of the frame.
            if (!_props.TryGetUninspectedBoxNear(playerPos, 3f,
                    out var nearProp, out var nearPallet)) return;

            GTA.UI.Screen.ShowHelpTextThisFrame("~b~[E]~w~ Inspect goods");
            // E press edge uses the flag from last frame; a menu being open does not block this
            // one.
            if (Game.IsKeyPressed(Keys.E) && !_eKeyWasDown)
            {
                _pendingProp  = nearProp;
                _pendingPallet = nearPallet;
                _pendingIsWrong = _props.IsWrongDelivery(nearPallet.PalletId);
                _inspection   = InspectionState.AwaitingConfirm;

                if (_pendingIsWrong)
                    Notification.Show("~r~~h~WRONG DELIVERY detected!~n~~w~Item: ~y~" + nearPallet.ArticleName +
                        "~n~~r~This goods does not belong to our order!~n~~w~Press ~b~[N]~w~ to reject.");
                else
                    Notification.Show("~g~Goods inspection OK!~n~~y~" + nearPallet.ArticleName + "~n~" +
                        string.Format("~w~Art. No.: {0}  |  {1}  |  {2:F0} kg~n~",
                            nearPallet.ArticleId, nearPallet.Category, nearPallet.WeightKg) +
                        "Press ~b~[J]~w~ to approve or ~b~[N]~w~ to cancel.");
            }
        }

        /// <summary>Auto-attach when forklift is near an inspected box and player is driving.</summary>
        private void CheckPickupBox(Vector3 playerPos)
        {
            // Attaches only when no pallet is held and the cooldown has passed; it looks for an
            // inspected box within 1.5 m in 2D of a point 2.2 m ahead of the forklift.
            if (!_job.IsShiftActive) return;
            if (_forklift.AttachedPallet != null) return;      // already holding one
            // Set in CheckDropZone after each drop.
            if (Game.GameTime < _pickupCooldownUntil) return;  // cooldown after drop

            // 2.2m in front of the forklift
            float h = _forklift.ForkLift.Heading * (float)(Math.PI / 180.0);
            // Heading is turned into radians and gives the offset (-sin h, cos h) times 2.2:
            // heading 0 gives (0, 2.2, 0), heading 90 gives (-2.2, 0, 0).
            var liftTip = _forklift.ForkLift.Position + new Vector3(
                -(float)Math.Sin(h) * 2.2f,
                 (float)Math.Cos(h) * 2.2f,
                0f);

            // Only boxes that count as liftable, that is inspected, are found here; any other box
            // in range falls to the hint below.
            if (_props.TryGetLiftedBoxNear2D(liftTip, 1.5f,
                    out var liftProp, out var liftPallet))
            {
                // Marking the box as picked up and moving the route happen only if the forklift
                // manager accepted the pallet.
                if (_forklift.RegisterCarriedPallet(liftProp, liftPallet))
                {
                    _props.MarkPickedUp(liftPallet.PalletId);
                    // A damaged pallet keeps its route to the Disposal Zone.
                    if (liftPallet.IsDamaged)
                        SetNavBlip(WarehouseConfig.DisposalZonePosition, (BlipColor)51);
                    else
                        SetNavBlip(_props.GetNearestDropZone(playerPos), BlipColor.Green, BlipSprite.Standard);
                    // Guidance advances only from PickUpBox, so a pickup during WalkToForklift
                    // does not skip a stage.
                    if (_guidanceStep == GuidanceStep.PickUpBox)
                        _guidanceStep = GuidanceStep.DeliverBox;
                }
            }
            else if (_props.TryGetBoxNear(liftTip, 1.5f, out _, out _))
            {
                // Shown only when a box is in range but not liftable, telling the player to
                // inspect it on foot.
                GTA.UI.Screen.ShowHelpTextThisFrame(
                    "~r~Goods not inspected!~n~~w~Exit the forklift and inspect the goods on foot with ~b~[E]~w~.");
            }
        }

        /// <summary>
        /// Completes only the first active delivery, clears the task and trailer blips, sets the
        /// ClockOut stage, and tells the player how much shift time is left and what leaving early
        /// would cost.
        /// </summary>
        private void HandleAllDelivered()
        {
            // With no active delivery, nothing is completed, but the rest still runs.
            var delivery = _job.ActiveDeliveries.Count > 0 ? _job.ActiveDeliveries[0] : null;
            if (delivery != null) _job.CompleteDelivery(delivery.OrderId);
            _warehouse.ClearTaskBlip();
            HideTrailerBlips();
            _guidanceStep = GuidanceStep.ClockOut;
            if (_job.CurrentShift != null)
            {
                // Measured in real minutes from the shift's start time.
                float elapsed   = (float)(DateTime.Now - _job.CurrentShift.StartTime).TotalMinutes;
                // Without a planned real duration, five real minutes per planned hour are assumed:
                // an 8-hour shift gives 40 minutes.
                float realMins  = _job.CurrentShift.PlannedRealMinutes > 0f
                                    ? _job.CurrentShift.PlannedRealMinutes
                                    : _job.CurrentShift.PlannedHours * 5f;
                float remaining = realMins - elapsed;
                if (remaining > 1f)
                {
                    // Remaining real minutes are turned into game hours and priced at the hourly
                    // wage; with 40 planned and 25 elapsed, 15 minutes are divided by
                    // GameHourToRealMinutes and multiplied by HourlyWage.
                    float earlyPay = (remaining / WarehouseConfig.GameHourToRealMinutes) * WarehouseConfig.HourlyWage;
                    Notification.Show(
                        "~g~~h~All boxes stored!~w~~n~" +
                        string.Format("~y~{0:F0} min~w~ of shift time remaining.~n~", remaining) +
                        string.Format("You can clock out now (~r~-${0:F2}~w~) or wait until the shift ends.", earlyPay));
                }
                else
                {
                    Notification.Show(
                        "~g~~h~All boxes stored!~w~ Go to the ~y~Timeclock~w~ to clock out.");
                }
            }
        }

        private void CheckDropZone(Vector3 playerPos)
        {
            // A damaged pallet must go to the disposal zone and any other to a drop zone; each
            // successful drop sets the pickup cooldown and either finishes the run or routes to
            // the next box.
            if (_forklift.AttachedPallet == null) return;
            if (_forklift.ForkLift == null || !_forklift.ForkLift.Exists()) return;
            var forkLiftPos = _forklift.ForkLift.Position;
            // The total is read before the drop, but the remaining count uses DeliveredBoxes read
            // after DeliverBox. Discarded and rejected boxes are taken off it, as in AllDelivered.
            int totalBoxes  = _props.TotalBoxes;

            // Damaged pallet → drive to disposal zone
            if (_forklift.AttachedPallet.IsDamaged)
            {
                // Measured from the forklift, not the player, since the pallet rides on the forks.
                float disposalDist = forkLiftPos.DistanceTo(WarehouseConfig.DisposalZonePosition);
                if (disposalDist <= WarehouseConfig.DisposalZoneRadius)
                {
                    var id = _forklift.AttachedPallet.PalletId;
                    // The pallet id is read first, because the forklift no longer holds the pallet
                    // after the detach.
                    _forklift.DetachPallet();
                    bool discAllDel = _props.DiscardBox(id);
                    ClearDisposalBlip();
                    Notification.Show("~o~Damaged goods disposed.");
                    // 2000 ms before any pickup, so the forklift does not grab a box the moment
                    // the forks are free.
                    _pickupCooldownUntil = Game.GameTime + 2000;
                    if (discAllDel) { HandleAllDelivered(); return; }
                    _guidanceStep = GuidanceStep.PickUpBox;
                    SetNextBoxNavBlip(forkLiftPos);
                }
                else
                {
                    GTA.UI.Screen.ShowHelpTextThisFrame(
                        string.Format("~r~Goods damaged!~w~ Drive to the ~o~Disposal Zone~w~ ({0:F0}m)", disposalDist));
                }
                return;
            }

            // Normal delivery → drive to any drop zone
            int dropIdx = _props.GetDropZoneIndex(forkLiftPos);
            // A negative index means the forklift is in no drop zone, so only the distance hint is
            // shown.
            if (dropIdx >= 0)
            {
                var pallet = _forklift.AttachedPallet;
                var id     = pallet.PalletId;
                _forklift.DetachPallet();
                // The pallet is read before DetachPallet, because AttachedPallet is no longer
                // usable after the detach.
                bool delAllDel = _props.DeliverBox(id, dropIdx);
                // The stored pallet takes a free rack slot of its category; with none free it
                // stays unassigned.
                var slot = _warehouse.FindFreeSlot(pallet.Category);
                if (slot != null) _warehouse.AssignPallet(id, slot.SlotId);
                _pickupCooldownUntil = Game.GameTime + 2000;
                // For example, 10 boxes with 6 stored and 1 discarded leaves 3 in the message.
                int remaining = totalBoxes - _props.DeliveredBoxes - _props.DiscardedBoxes;
                if (delAllDel) { HandleAllDelivered(); return; }
                // The note appears when no inspected box is waiting, so the player knows to
                // inspect more on foot.
                string inspNote = _props.HasInspectedBoxesReady()
                    ? ""
                    : "~n~~w~Inspect more boxes on foot first.";
                Notification.Show(string.Format(
                    "~g~Stored! ~w~~y~{0}~w~ box(es) remaining.{1}",
                    remaining, inspNote));
                _guidanceStep = GuidanceStep.PickUpBox;
                SetNextBoxNavBlip(forkLiftPos);
            }
            else
            {
                // The distance is to the nearest drop zone; the count subtracts stored and
                // discarded boxes from the total.
                float dist = forkLiftPos.DistanceTo(_props.GetNearestDropZone(forkLiftPos));
                int remaining = totalBoxes - _props.DeliveredBoxes - _props.DiscardedBoxes;
                GTA.UI.Screen.ShowHelpTextThisFrame(
                    string.Format("~y~Box loaded~w~ – drive to the ~g~green drop zone~w~ ({0:F0}m)~n~~y~{1}~w~ of ~w~{2}~w~ boxes remaining",
                        dist, remaining, totalBoxes));
            }
        }

        /// <summary>
        /// Does nothing if the blip already exists, so repeated damage reports do not pile up
        /// blips.
        /// </summary>
        private void ShowDisposalBlip()
        {
            // This blip routes too, alongside any nav blip set by the caller.
            if (_disposalBlip != null && _disposalBlip.Exists()) return;
            _disposalBlip = World.CreateBlip(WarehouseConfig.DisposalZonePosition);
            _disposalBlip.Sprite       = (BlipSprite)952;
            _disposalBlip.Color        = (BlipColor)51;
            _disposalBlip.Scale        = 1.0f;
            _disposalBlip.Name         = "Disposal Zone";
            _disposalBlip.ShowRoute    = true;
        }

        /// <summary>
        /// The field is cleared only when the blip existed.
        /// </summary>
        private void ClearDisposalBlip()
        {
            if (_disposalBlip != null && _disposalBlip.Exists())
            {
                _disposalBlip.Delete();
                _disposalBlip = null;
            }
        }

        /// <summary>
        /// Works outside a shift too; F6 closes every menu if one is open, otherwise opens the main
        /// menu.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // This uses the KeyDown event, so it fires once per press without a was-down flag.
            if (e.KeyCode == Keys.F6)
            {
                if (_ui.IsAnyMenuOpen) _ui.CloseAll();
                else _ui.OpenMainMenu();
            }
        }

        // ------ CLOTHING ------

        private void ApplyWorkClothing()
        {
            // The current outfit is saved before any change, so RestoreClothing can bring it back;
            // calling this again would save the work outfit over it.
            var ped = Game.Player.Character;
            // Save current clothing in pairs: [drawable, texture, ...]
            _savedClothing = new int[]
            {
                Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, ped.Handle, 11),
                Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION,  ped.Handle, 11),
                Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, ped.Handle, 3),
                Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION,  ped.Handle, 3),
                Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, ped.Handle, 4),
                Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION,  ped.Handle, 4),
                Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, ped.Handle, 6),
                Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION,  ped.Handle, 6),
                Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, ped.Handle, 8),
                Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION,  ped.Handle, 8),
            };

            // The freemode female model gets its own outfit; every other model gets the second
            // set.
            if (ped.Model == new Model(PedHash.FreemodeFemale01))
            {
                Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 11, 74, 0, 0);
                Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 3,  84, 0, 0);
                Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 4,  101, 0, 0);
                Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 6,  24, 0, 0);
            }
            else
            {
                // This set leaves component 3 as it was, although it is saved and restored with
                // the rest.
                Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 11, 55, 3, 0);
                Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 4,  14, 0, 0);
                Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 6,  2, 0, 0);
            }
        }

        /// <summary>
        /// Puts back all five saved pairs, then clears the copy, so a second call does nothing.
        /// </summary>
        private void RestoreClothing()
        {
            // Nothing was saved, for example if the outfit was never applied.
            if (_savedClothing == null) return;
            var ped = Game.Player.Character;
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 11,
                _savedClothing[0], _savedClothing[1], 0);
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 3,
                _savedClothing[2], _savedClothing[3], 0);
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 4,
                _savedClothing[4], _savedClothing[5], 0);
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 6,
                _savedClothing[6], _savedClothing[7], 0);
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 8,
                _savedClothing[8], _savedClothing[9], 0);
            // Clearing marks that no outfit is saved, which the null check above relies on.
            _savedClothing = null;
        }

        /// <summary>
        /// Spawns both trailers from one model request with a wait of up to 5000 ms, then freezes
        /// them and makes them invincible so they stay where they were placed.
        /// </summary>
        private void SpawnTrailers()
        {
            var model = new Model("armytrailer");
            model.Request(5000);

            // Each trailer is set up only if it was created.
            _trailer1 = World.CreateVehicle(model, Trailer1Pos, TrailerHeading);
            if (_trailer1 != null && _trailer1.Exists())
            {
                _trailer1.IsInvincible = true;
                _trailer1.IsEngineRunning = false;
                Function.Call(Hash.FREEZE_ENTITY_POSITION, _trailer1.Handle, true);
            }

            _trailer2 = World.CreateVehicle(model, Trailer2Pos, TrailerHeading);
            if (_trailer2 != null && _trailer2.Exists())
            {
                _trailer2.IsInvincible = true;
                _trailer2.IsEngineRunning = false;
                Function.Call(Hash.FREEZE_ENTITY_POSITION, _trailer2.Handle, true);
            }

            // The model is released after both spawns; the trailers remain.
            model.MarkAsNoLongerNeeded();
        }

        /// <summary>
        /// Blips go first, then each trailer that still exists is released and deleted.
        /// </summary>
        private void CleanUpTrailers()
        {
            HideTrailerBlips();
            if (_trailer1 != null && _trailer1.Exists())
            {
                _trailer1.MarkAsNoLongerNeeded();
                _trailer1.Delete();
                _trailer1 = null;
            }
            if (_trailer2 != null && _trailer2.Exists())
            {
                _trailer2.MarkAsNoLongerNeeded();
                _trailer2.Delete();
                _trailer2 = null;
            }
        }

        /// <summary>
        /// Static: builds the summary only from the numbers it is given, so it is unaffected by any
        /// reset done when the shift ends.
        /// </summary>
        private static void ShowShiftSummary(int total, int delivered, int discarded, ShiftData shift)
        {
            int stored  = delivered;
            int damaged = discarded;
            // Boxes neither stored nor discarded, never below zero.
            int notProc = Math.Max(0, total - delivered - discarded);
            // The rate counts only stored boxes; with no boxes it is 0. For example, 8 of 10 gives
            // 80%, rated A.
            float rate  = total > 0 ? (float)stored / total * 100f : 0f;
            string star;
            // Thresholds are checked from the top, so each rate gets the highest grade it reaches:
            // 95 and up is S, then A, B, C, with D below 50.
            if      (rate >= 95f) star = "~g~S – Perfect!";
            else if (rate >= 80f) star = "~g~A – Excellent";
            else if (rate >= 65f) star = "~y~B – Good";
            else if (rate >= 50f) star = "~y~C – Average";
            else                  star = "~r~D – Needs improvement";
            // Without a shift object, earnings are shown as a dash.
            string earnings = shift != null ? $"${shift.NetPay:F2}" : "-";
            Notification.Show(
                "~b~~h~── SHIFT COMPLETE ──~w~~n~" +
                string.Format("~w~Total boxes:     ~y~{0}~w~~n~", total) +
                string.Format("~g~Stored:          {0}~w~~n~", stored) +
                string.Format("~r~Damaged/disposed:{0}~w~~n~", damaged) +
                string.Format("~o~Not processed:   {0}~w~~n~", notProc) +
                string.Format("~w~Delivery rate:   ~y~{0:F0}%~w~~n~", rate) +
                "~w~Rating: " + star +
                "~w~~n~~w~Earnings: ~g~" + earnings, true);
        }

        /// <summary>
        /// Makes a blip only for a trailer that exists and has none yet, so calling this again does
        /// not duplicate them.
        /// </summary>
        private void ShowTrailerBlips()
        {
            if (_trailer1 != null && _trailer1.Exists() && _trailer1Blip == null)
            {
                _trailer1Blip = World.CreateBlip(Trailer1Pos);
                _trailer1Blip.Sprite = (BlipSprite)477;
                _trailer1Blip.Color  = BlipColor.Green;
                _trailer1Blip.Name   = "Trailer 1";
                _trailer1Blip.Scale  = 0.9f;
            }
            if (_trailer2 != null && _trailer2.Exists() && _trailer2Blip == null)
            {
                _trailer2Blip = World.CreateBlip(Trailer2Pos);
                _trailer2Blip.Sprite = (BlipSprite)477;
                _trailer2Blip.Color  = BlipColor.Green;
                _trailer2Blip.Name   = "Trailer 2";
                _trailer2Blip.Scale  = 0.9f;
            }
        }

        /// <summary>
        /// Used both when all boxes are stored and in trailer cleanup.
        /// </summary>
        private void HideTrailerBlips()
        {
            if (_trailer1Blip != null && _trailer1Blip.Exists()) { _trailer1Blip.Delete(); _trailer1Blip = null; }
            if (_trailer2Blip != null && _trailer2Blip.Exists()) { _trailer2Blip.Delete(); _trailer2Blip = null; }
        }

        /// <summary>
        /// Removes every spawned entity and blip, then saves. Any exception is swallowed, so a
        /// failing step skips the steps after it, including the save.
        /// </summary>
        private void OnAborted(object sender, EventArgs e)
        {
            try
            {
                _npc.CleanUp();
                _forklift.CleanUp();
                _props.CleanUp();
                _warehouse.CleanUp();
                CleanUpTrailers();

                if (_timeclockBlip != null && _timeclockBlip.Exists()) _timeclockBlip.Delete();
                if (_licenseBlip != null && _licenseBlip.Exists()) _licenseBlip.Delete();
                ClearDisposalBlip();
                if (_forkLiftBlip != null && _forkLiftBlip.Exists()) _forkLiftBlip.Delete();
                ClearNavBlip();

                if (_receptionDesk != null && _receptionDesk.Exists())
                {
                    _receptionDesk.MarkAsNoLongerNeeded();
                    _receptionDesk.Delete();
                }
                if (_receptionLaptop != null && _receptionLaptop.Exists())
                {
                    _receptionLaptop.MarkAsNoLongerNeeded();
                    _receptionLaptop.Delete();
                }

                // Saving comes last, after all cleanup.
                _data.SaveAll();
            }
            catch { }
        }
    }
}
