/*
 * Runs a level editor screen for the table. A tap on the canvas asks the game for the prop under
 * the finger, and later drags do one of three things, depending on the mode the buttons set: orbit
 * the camera, slide the selected prop over the table, or raise and lower it. Every prop move
 * passes through ClampProp, which keeps the prop inside a box around the table. Button actions
 * create, rotate, delete and toggle physics on props, start a test run, and save or export the
 * layout. Saving copies each prop's current position into its starting and temp positions, and
 * GenerateConfig serializes the starting positions to XML. The static FileName is set by the file
 * list menu before this menu loads and is read again here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using Noodles;
using Noodles.Game;
using Noodles.Input;
using Noodles.N3D;
using ShuffleBowling.Game;
using ShuffleBowling.Game.Props;
using Noodles.FengShui;
using Microsoft.Phone.Tasks;
using Noodles.IO;
using Microsoft.Advertising.Mobile.Xna;

namespace ShuffleBowling.Menu
{
    public class EditorMenu : BowlingMenu
    {
        /// <summary>
        /// Chooses what a canvas drag does in Update: MoveXZ slides the selected prop across the
        /// table plane, MoveY raises or lowers it, and Camera orbits the camera.
        /// </summary>
        private enum EditorState
        {
            MoveXZ,
            MoveY,
            Camera,
            
            Testing,
        }

        /// <summary>
        /// Written only by SetState, which keeps the mode button animations and the zoom slider's
        /// visibility in step with this value.
        /// </summary>
        private EditorState State;
        /// <summary>
        /// The editor game taken from the shell in the constructor. Every prop, the camera and the
        /// table dimensions used in this menu come from it.
        /// </summary>
        private EditorGame _game;
        
        // start time for tap detection
        private long _touchStartTime;
        /// <summary>
        /// Screen position of the last Pressed touch. Update compares it with the Released position
        /// to decide whether the touch was a tap.
        /// </summary>
        private Vector2 _touchStart;
        protected Noodles.Input.TouchDevice touchInput;
        
        // "untitled" is default
        public static string FileName = null;

        // reference to the text item
        private MenuItem filenameItem;
        
        //current selected prop
        protected Prop _currentProp = null;
        /// <summary>
        /// Use this setter rather than _currentProp so that the game's SelectedProp, the highlight
        /// colour and the object UI stay in step with the selection.
        /// </summary>
        protected Prop CurrentProp
        {
            get { return _currentProp; }
            set
            {
                // clear highlight
                if (_currentProp != null)
                {
                    // The old prop goes back to white before the reference is replaced. Otherwise
                    // it would keep whatever pulse tint Update last gave it.
                    _currentProp.DiffuseColor = Color.White;
                }

                _currentProp = value;
                _game.SelectedProp = value;

                // add highlight
                if (value != null)
                {
                    value.DiffuseColor = Color.Yellow;
                    // _currentProp is already assigned at this point, and OnPropSelected needs
                    // that because it reads CurrentProp.
                    OnPropSelected(value);
                }
                else
                {
                    // With no selection, the prop buttons and the object panel are hidden and the
                    // editor falls back to camera mode, so drags cannot try to move a missing
                    // prop.
                    this.physicsButton.Hide(0);
                    this.deleteButton.Hide(0);

                    this.Hide("object_ui");

                    // switch to camera mode
                    SetState(EditorState.Camera);
                }
            }
        }

        // highlight animation stuff
        private long _highlightPulseTime = 0L;

        // editor ui items
        MenuItem deleteButton;
        MenuItem physicsButton;
        MenuItem tooltipItem;
        
        /// <summary>
        /// Makes the prop controls visible for the new selection. Frame 1 of the physics button
        /// means the prop is in the physics space. The rotate button appears only for props that
        /// allow rotation.
        /// </summary>
        public void OnPropSelected(Prop prop)
        {
            if (!deleteButton.visible)
            {
                deleteButton.Show(0);
            }
            if (!physicsButton.visible)
            {
                physicsButton.Show(0);
            }

            Items["physics"].animation = CurrentProp.IsInSpace() ? 1 : 0;

            if (!Items["object_ui"].IsShown())
            {
                // show the props ui
                this.Show("object_ui");
            }

            Items["rotate"].visible = CurrentProp.IsRotationAllowed();
        }

        /// <summary>
        /// SetState is called here before the buttons are cached. That works because SetState only
        /// touches items by name. The "CurrentProp = null" line further down does need deleteButton
        /// and physicsButton to be cached first.
        /// </summary>
        public override void HasLoaded()
        {
            base.HasLoaded();

            // editor defaults to camera mode
            this.SetState(EditorState.Camera);

            // cache editable menu items
            tooltipItem = Items["tooltip"];
            deleteButton = Items["delete_object"];
            physicsButton = Items["physics"];
            
            // set up "new object" scrollview
            MenuItem scrollbox = Items["new_object_ui"].children["scrollbox"];
            MenuItem cloneBase = scrollbox.children["item"];
            // Each prop button is placed at the running yDelta, which starts at the template's own
            // y. After each button, yDelta grows by that button's height plus a 12 px gap. For
            // example, a template at y 10 with height 40 gives buttons at 10, 62 and 114. The
            // template itself stays in the scrollbox.
            int yDelta = cloneBase.y;

            for (int n = 0; n < BaseGame.PropNames.Length; n++)
            {
                // get a prop name
                string propName = BaseGame.PropNames[n];

                // clone the clone base
                MenuItem clone = cloneBase.Clone(this);

                // set the position, text and action
                clone.y = yDelta;
                clone.text = propName;
                // HandleAction later strips the "create_" prefix from this action to get back the
                // prop name that it passes to the game.
                clone.nav_select = "create_" + propName;

                // update clone
                clone.Prepare();
                clone.UpdateActions();
                yDelta += clone.getHeight() + 12;

                // add clone to the scrollbox
                scrollbox.children.Add(clone);
            }
            
            // update scrollbox
            scrollbox.Prepare();

            // set the file name
            string file = EditorMenu.FileName;
            // A null FileName only changes the label to "Untitled". FileName itself stays null, so
            // a later save prompts for a name.
            if (EditorMenu.FileName == null)
            {
                file = "Untitled";
            }

            // Setting the selection to null also hides the prop UI and switches to camera mode, so
            // deleteButton and physicsButton must already be cached above.
            CurrentProp = null;
            filenameItem = Items["filename"];
            filenameItem.text = file;

            // set bowling to default
            Reset();
        }

        // used to e-mail the exported level
        private EmailComposeTask emailTask;

        // constructor, setup touch input
        public EditorMenu(BowlingMenuSystem parent) : base(parent)
        {
            // get game instance
            _game = (EditorGame)BowlingShell.GetGame();

            // enable editing of the game
            _game.IsEditing = true;
            // Touches are read from this device once per Update. Only the first touch is ever
            // used.
            touchInput = InputManager.GetTouchInput();

            // no ads in the editor
            IsAdEnabled = false;

            // Created once and reused each time the level is exported by e-mail.
            emailTask = new EmailComposeTask();
        }

        /// <summary>
        /// Runs each time the menu is shown. It puts the game and camera back in their start state
        /// and sets IsEditing again, because Finished clears that flag when the menu closes.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            Items["btn_export"].visible = true;

            Reset();
            _game.IsEditing = true;
            SetState(EditorState.Camera);
        }

        public override void Finished()
        {
            base.Finished();
            _game.IsEditing = false;
        }

        /// <summary>
        /// Back first closes the new-object picker, then the editor menu, and otherwise opens the
        /// editor menu. It always returns true, so the back key never leaves the editor; leaving
        /// goes through the "quit" action.
        /// </summary>
        public override bool HandleBackKey()
        {
            // close "new object"
            if (Items["new_object_ui"].IsShown())
            {
                Items["new_object_ui"].Hide(0);
                return true;
            }
            // close editor menu
            else if(Items["menu_ui"].IsShown())
            {
                Items["menu_ui"].Hide(0);
                return true;
            }
            // show da editor menu
            else
            {
                Items["menu_ui"].Show(0);
                return true;
            }
        }

        /// <summary>
        /// Each frame does four things in order: pulse the selected prop's colour, detect taps that
        /// select a prop, handle the zoom slider, and apply a canvas drag according to State.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (_currentProp != null)
            {
                // highlight pulse
                _highlightPulseTime -= gameTime.ElapsedGameTime();
                // The pulse runs on a 500-unit cycle. The timer counts down and is topped up by
                // 500 each time it reaches zero. percent is |t - 250| / 250, so the prop is yellow
                // at t = 0 or 500 and white at t = 250. For example, t = 375 gives 0.5, which is
                // halfway between the two colours.
                int time = 250;
                if (_highlightPulseTime <= 0)
                {
                    _highlightPulseTime += time * 2;
                }
                float percent = (float)(Noodles.Math.Abs(_highlightPulseTime - time)) / time;
                _currentProp.DiffuseColor = Color.Lerp(Color.White, Color.Yellow, percent);
            }

            TouchCollection allTouches = touchInput.GetState();

            // look for a tap to select object
            if (allTouches.Count() > 0)
            {
                // Only the first touch is read. A Pressed state records where and when the touch
                // started. A Released state counts as a tap only if it comes within 400 units of
                // Time and less than 15 px from where the press started.
                TouchLocation nextTouch = allTouches.Get(0);
                // start tap input
                if (nextTouch.State == TouchState.Pressed)
                {
                    _touchStart = new Vector2()
                    {
                        X = nextTouch.X,
                        Y = nextTouch.Y
                    };
                    _touchStartTime = nextTouch.Time;
                }

                // end tap input
                if (nextTouch.State == TouchState.Released)
                {
                    // check if duration was valid
                    if (nextTouch.Time - _touchStartTime <= 400 &&
                        Vector2.Distance(_touchStart, new Vector2(nextTouch.X, nextTouch.Y)) < 15.0f)
                    {
                        // Selection needs the canvas to have focus, so taps on buttons do not pick
                        // props behind them. A tap that hits no prop keeps the current selection.
                        if (Items["canvas"].hasFocus)
                        {
                            // select the object, reset_orientation affects all props
                            Prop selectedProp = _game.SelectProp(nextTouch.X, nextTouch.Y);
                            if (null != selectedProp)
                            {
                                CurrentProp = selectedProp;
                                selectedProp.ResetOrientation();
                            }
                        }
                    }
                }
            }

            // poll the zoom slider
            {
                // read slider state
                int range = Items["slider"].parent.getHeight();
                // range is the slider track's height in pixels. It turns finger movement into a
                // fraction of the table length, and the camera depth back into a slider position.
                if (Items["slider"].hasFocus && allTouches.Count() > 0)
                {
                    // get touch state
                    TouchLocation nextTouch = allTouches.Get(0);

                    // apply delta to the depth position
                    if (nextTouch.State != TouchState.Pressed)
                    {
                        // The camera target's depth as a fraction along the table: 0 at
                        // TableFrontZ and 1 one TableLength toward lower Z. For example, with
                        // front 24 and length 40, a target Z of 4 gives 0.5. A drag then moves
                        // this fraction by the vertical finger movement divided by range.
                        float before = (_game.TableFrontZ - _game.CurrentCamera.Target.Z) / _game.TableLength;
                        float delta = (nextTouch.Y - nextTouch.PreviousY) / range;
                        // Clamping keeps the target between the table front and one table length
                        // back.
                        before = Noodles.Math.Clamp(before - delta, 0, 1);

                        // update target
                        float depth = _game.CurrentCamera.Target.Z;
                        // Turns the fraction back into a Z value. In the example above, a new
                        // fraction of 0.6 gives Z = -(40 × 0.6) + 24 = 0.
                        _game.CurrentCamera.Target.Z = -(_game.TableLength * before) + _game.TableFrontZ;
                        delta = _game.CurrentCamera.Target.Z - depth;
                        // The camera position moves by the same amount as the target, so the
                        // camera keeps its offset and angle and only slides along the table.
                        _game.CurrentCamera.Position.Z += delta;
                    }
                }

                // update slider from camera depth
                {
                    float value = (_game.TableFrontZ - _game.CurrentCamera.Target.Z) / _game.TableLength;
                    // The slider is drawn from the camera depth every frame, even when no one is
                    // touching it. A value of 0 puts it at y = range (the bottom), and 1 puts it
                    // at y = 0. For example, range 200 and value 0.25 give y 150.
                    Items["slider"].y = range - (int)(range * value);

                    // update for touch
                    if (Items["canvas"].hasFocus)
                    {
                        // Drags change the scene only while the canvas has focus. Each mode skips
                        // the Pressed frame, so only finger movement after the press is applied.
                        switch (State)
                        {
                            default:
                                break;
                            case EditorState.Camera:
                                if (allTouches.Count() > 0)
                                {
                                    TouchLocation nextTouch = allTouches.Get(0);
                                    if (nextTouch.State != TouchState.Pressed)
                                    {
                                        // don/t worry about y axis, it's camera rotation
                                        float deltaX = (nextTouch.X - nextTouch.PreviousX) * 0.25f; 
                                        // Only horizontal movement is used, scaled by 0.25 × 0.01
                                        // = 0.0025 per pixel. A 100 px swipe passes 0.25 to
                                        // RevolveAroundYAxis.
                                        _game.CurrentCamera.RevolveAroundYAxis(deltaX * 0.01f);
                                    }
                                }
                                break;
                            case EditorState.MoveY:
                                if (CurrentProp != null && allTouches.Count() > 0)
                                {
                                    TouchLocation nextTouch = allTouches.Get(0);
                                    if (nextTouch.State != TouchState.Pressed)
                                    {
                                        float deltaY = nextTouch.Y - nextTouch.PreviousY;
                                        // Moves the prop 0.04 units per pixel. The sign is flipped
                                        // below so that an upward drag raises the prop: 25 px
                                        // upward adds 1 to Y.
                                        deltaY *= 0.04f;

                                        Vector3 position = Vector3.Add(CurrentProp.Position,
                                            new Vector3(0, -deltaY, 0));

                                        // ClampProp limits the height to between just under the
                                        // table surface and 8 units above it.
                                        CurrentProp.Position = ClampProp(CurrentProp, position);
                                    }
                                }
                                break;
                            case EditorState.MoveXZ:
                                if (CurrentProp != null && allTouches.Count() > 0)
                                {
                                    TouchLocation nextTouch = allTouches.Get(0);
                                    Vector3 currentPosition = Vector3.Zero;
                                    Vector3 prevPosition = Vector3.Zero;
                                    // The current and previous finger points must both project
                                    // onto the table. If either misses, the prop does not move.
                                    // Using the world-space difference between the two points
                                    // keeps the prop under the finger whatever the camera angle.
                                    bool pointInside =
                                        _game.ProjectScreenToTable(
                                            nextTouch.X,
                                            nextTouch.Y,
                                            out currentPosition
                                        )
                                        &&
                                        _game.ProjectScreenToTable(
                                            nextTouch.PreviousX,
                                            nextTouch.PreviousY,
                                            out prevPosition
                                        );

                                    if (pointInside)
                                    {
                                        float deltax = (currentPosition.X - prevPosition.X);
                                        float deltaz = (currentPosition.Z - prevPosition.Z);
                                       
                                        if (nextTouch.State != TouchState.Pressed)
                                        {
                                            Vector3 pos = Vector3.Add(
                                                CurrentProp.Position,
                                                new Vector3(
                                                    deltax,
                                                    0,
                                                    deltaz
                                                )
                                            );
                                            CurrentProp.Position = ClampProp(CurrentProp, pos);
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }

        // stops props from going to far beyond the track
        // props are locked in this confined space
        private Vector3 ClampProp(Prop prop, Vector3 position)
        {
            // The prop's footprint is measured by transforming its model bounding box with the
            // prop's current transform. The half extents are then used, so the prop's edges, not
            // just its centre, stay inside the limits.
            Matrix transformMatrix = prop.GetTransform();
            
            BoundingBox bounds = prop.Model.GetBoundingBox();
            bounds.Min.Transform(transformMatrix);
            bounds.Max.Transform(transformMatrix);

            // Max and Min are both taken because a transform such as a rotation can make the
            // transformed Min corner larger than the transformed Max corner.
            float dimensionX = Noodles.Math.Max(bounds.Max.X, bounds.Min.X) - Noodles.Math.Min(bounds.Max.X, bounds.Min.X);
            float dimensionZ = Noodles.Math.Max(bounds.Max.Z, bounds.Min.Z) - Noodles.Math.Min(bounds.Max.Z, bounds.Min.Z);

            float halfX = dimensionX / 2.0f;
            float halfZ = dimensionZ / 2.0f;
            // Props may overhang each side of the table by 1.2 units. For example, a table 10 wide
            // gives halfDimension 6.2, so a prop 2 wide keeps its centre X within −5.2 to 5.2.
            float halfDimension = _game.TableWidth / 2.0f + 1.2f;

            position.X = Noodles.Math.Clamp(position.X, -halfDimension + halfX, halfDimension - halfX );
            // Y may go from 0.01 below the table surface, which is also where new props are
            // placed, up to 8 above it.
            position.Y = Noodles.Math.Clamp(position.Y, _game.TableSurfaceY - 0.01f, _game.TableSurfaceY + 8.0f );
            // Z runs from the back edge plus half the prop's depth to 8 units short of the front
            // edge, minus half the depth. This keeps the prop clear of the front part of the
            // table.
            position.Z = Noodles.Math.Clamp(position.Z, _game.TableBackZ + halfZ, _game.TableFrontZ - 8.0f - halfZ);

            return position;
        }

        // process button clicks from xml menu
        public override bool HandleAction(MenuItem item, string action)
        {
            bool result = base.HandleAction(item, action);
            
            // A create_ action is handled entirely in this branch and returns true, whatever the
            // base handler returned.
            if (action.StartsWith("create_"))
            {
                // get the name of the prop
                string propName = action.Substring("create_".Length);

                if (_currentProp != null)
                {
                    // The prop that was selected before goes into the physics space before the new
                    // prop replaces it as the selection.
                    _currentProp.AddToSpace(_game.Space);
                }

                // spawn it in front of the player
                CurrentProp = _game.CreateProp(propName);
                // CreateProp can give back null, for example for a name it does not know. In that
                // case the selection is simply cleared.
                if (CurrentProp != null)
                {
                    // The new prop appears at the camera target's X and Z, on the table surface,
                    // and is then clamped so it starts inside the allowed box.
                    Vector3 pos = new Vector3()
                    {
                        X = _game.CurrentCamera.Target.X,
                        Y = _game.TableSurfaceY - 0.01f,
                        Z = _game.CurrentCamera.Target.Z
                    };
                    CurrentProp.Position = ClampProp(CurrentProp, pos);
                }

                Hide("new_object_ui");
                return true;
            }

            else
            {
                switch (action)
                {
                    // activate/deactivate
                    case "active":
                        // activate this prop
                        if (CurrentProp != null)
                        {
                            if (CurrentProp.IsInSpace())
                            {
                                CurrentProp.RemoveFromSpace();
                                ShowTooltip(BowlingShell.Text["PHYSICS-DISABLED"]);
                            }
                            else
                            {
                                CurrentProp.AddToSpace(_game.Space);
                                ShowTooltip(BowlingShell.Text["PHYSICS-ENABLED"]);
                            }

                            // Keeps the physics button's frame in step with the state the prop was
                            // just toggled to.
                            Items["physics"].animation = CurrentProp.IsInSpace() ? 1 : 0;
                        }
                        break;
                    // rotate the prop
                    case "rotate":
                        if (CurrentProp != null && CurrentProp.IsRotationAllowed())
                        {
                            ShowTooltip(BowlingShell.Text["EDITOR-ROTATE"]);
                            CurrentProp.RotateClockwise();
                            CurrentProp.Update(new GameTime());
                            // The clamp runs again after the turn because ClampProp reads the
                            // prop's current transform, and a quarter turn can swap the prop's
                            // width and depth, which might push an edge past the limit.
                            CurrentProp.Position = ClampProp(CurrentProp, CurrentProp.Position);
                        }
                        break;
                    //delete this prop
                    case "delete":
                        if (CurrentProp != null)
                        {
                            // The prop is removed from the physics space, the game's prop list and
                            // the actor registry. The selection is cleared after the if, even when
                            // nothing was selected, so the prop UI is hidden either way.
                            CurrentProp.RemoveFromSpace();
                            _game.Props.Remove(CurrentProp);
                            N3DActor.RemoveActor(CurrentProp);
                            ShowTooltip(BowlingShell.Text["EDITOR-OBJECT_DELETED"]);
                        }
                        CurrentProp = null;
                        break;
                    // camera mode
                    case "camera":
                        ShowTooltip(BowlingShell.Text["EDITOR-CAMERA"]);
                        SetState(EditorState.Camera);
                        break;
                    // move mode
                    case "move_xz":
                        ShowTooltip(BowlingShell.Text["EDITOR-XZ"]);
                        SetState(EditorState.MoveXZ);
                        break;
                    // vertical move mode
                    case "move_y":
                        ShowTooltip(BowlingShell.Text["EDITOR-Y"]);
                        SetState(EditorState.MoveY);
                        break;
                    // test the table
                    case "begin_test":
                        // The current positions become the starting positions before the game
                        // resets, so the test run begins with the props where they were placed.
                        for (int i = 0; i < _game.Props.Count(); i++)
                        {
                            _game.Props[i].StartingPosition = _game.Props[i].Position;
                        }
                        CurrentProp = null;
                        _game.Reset();
                        _game.State = GameState.Aiming;
                        parent.set("game");
                        break;
                    // "enter the filename" -- set file name 
                    case "set_filename":
                        KeyboardDevice.Show("Filename", "", FileName, new KeyboardFinished(KeyboardFinished));
                        break;
                    // if no file name, prompt string parameter
                    case "save":
                        // SaveProps must run before SaveLevel because GenerateConfig reads
                        // StartingPosition. Without a name, saving carries on in
                        // SaveKeyboardFinished after the keyboard closes.
                        SaveProps();
                        if (FileName != null)
                        {
                            SaveLevel(FileName);
                        }
                        else
                        {
                            KeyboardDevice.Show("Filename", "", FileName, new KeyboardFinished(SaveKeyboardFinished));
                        }
                        break;
                    // copy the props back to where they were
                    case "reset":
                        // TempPosition is written only by SaveProps, so this puts every prop back
                        // where it was at the last save.
                        for (int i = 0; i < _game.Props.Count(); i++)
                        {
                            _game.Props[i].Reset();
                            _game.Props[i].Position = _game.Props[i].TempPosition;
                        }
                        break;
                    // quit shuffle editor
                    case "quit":
                        BowlingShell.DestroyGame();
                        this.parent.back("filelist");
                        break;
                    // The export is built from StartingPosition, so moves made since the last save
                    // or test run are not included. When FileName is null, the subject just ends
                    // after the colon.
                    case "export":
                        // e-mail the level as xml
                        var serial = new XmlSerializer(typeof(TableConfig));
                        StringBuilder sb = new StringBuilder();
                        XmlWriter writer = XmlWriter.Create(sb);
                        TableConfig config = GenerateConfig();
                        serial.Serialize(writer, config);
                        
                        emailTask.Subject = "ShuffleEditor: " + FileName;
                        emailTask.Body = sb.ToString();
                        emailTask.Show();
                        break;
                }
            }

            return result; 
        }

        /// <summary>
        /// Puts the camera in a fixed pose: 6.04 above and 10 in front of its target at Z 24. The
        /// slider and zoom code measure depth from this target.
        /// </summary>
        private void Reset()
        {
            // reset the game into initial state
            _game.Reset(true);

            // set up camera
            _game.CurrentCamera.Position.X = 0.0f;
            _game.CurrentCamera.Position.Y = 13.04f;
            _game.CurrentCamera.Position.Z = 34.00f;
            _game.CurrentCamera.Target.X = 0.0f;
            _game.CurrentCamera.Target.Y = 7.0f;
            _game.CurrentCamera.Target.Z = 24.00f;
        }

        // show a tooltip for x seconds
        public void ShowTooltip(string message)
        {
            tooltipItem.text = message;
            tooltipItem.Prepare();
            tooltipItem.Show(0);
            // The tooltip is shown at once and given a delayed hide, so each message clears
            // itself.
            tooltipItem.Hide(1500);
        }

        // set the new filename
        private void KeyboardFinished(string text)
        {
            // A null result, or an empty or whitespace-only one, leaves the current name and label
            // unchanged.
            if (text != null && text.Trim().Length > 0)
            {
                EditorMenu.FileName = text;
                filenameItem.text = text;
                filenameItem.Prepare();
            }
        }

        // set the new filename, then save the level
        private void SaveKeyboardFinished(string text)
        {
            KeyboardFinished(text);
            // If the keyboard was cancelled and there was no earlier name, nothing is saved.
            if (FileName != null && FileName.Trim().Length > 0)
            {
                SaveLevel(FileName);
            }
        }

        // change internal state and show ui according to state
        private void SetState(EditorState state)
        {
            // Frame 1 marks the button for the active mode, and the other two buttons get frame 0.
            Items["move_xz"].animation = state == EditorState.MoveXZ ? 1 : 0;
            Items["move_y"].animation = state == EditorState.MoveY ? 1 : 0;
            Items["camera"].animation = state == EditorState.Camera ? 1 : 0;

            // show the slider if it isn't already
            if (state == EditorState.Camera && !Items["slider_ui"].visible)
            {
                // The zoom slider is visible only in camera mode.
                Show("slider_ui");
            }
            // hide the slider outside camera mode
            else if (state != EditorState.Camera)
            {
                Hide("slider_ui");
            }

            State = state;
        }

        /// <summary>
        /// Copies each prop's position into both StartingPosition, which export, save and test runs
        /// read, and TempPosition, which the "reset" action restores.
        /// </summary>
        public void SaveProps()
        {
            for (int i = 0; i < _game.Props.Count(); i++)
            {
                _game.Props[i].StartingPosition = _game.Props[i].Position;
                _game.Props[i].TempPosition = _game.Props[i].Position;
            }
        }

        /// <summary>
        /// Builds one PropConfig per prop, in the order of the game's prop list, from each prop's
        /// starting position and rotation. With no props, the config has no entries.
        /// </summary>
        public TableConfig GenerateConfig()
        {
            TableConfig config = new TableConfig();

            for (int i = 0; i < _game.Props.Count(); i++)
            {
                PropConfig propConfig = new PropConfig()
                {
                    Name = _game.Props[i].Name,
                    X = _game.Props[i].StartingPosition.X,
                    Y = _game.Props[i].StartingPosition.Y,
                    Z = _game.Props[i].StartingPosition.Z,
                    R = _game.Props[i].Rotation
                };
                config.Props.Add(propConfig);
            }

            return config;
        }

        // save to persistent storage
        public void SaveLevel(string name)
        {
            TableConfig config = GenerateConfig();
            
            // serialize tableconfig to persistent storage
            try
            {
                // Create mode replaces a level saved earlier under the same name. If the stream
                // cannot be opened or written, a tooltip tells the user the level was not saved.
                Noodles.IO.FileStream s = PersistentStorage.GetFileStream("Editor/" + name + ".xml", Noodles.IO.FileMode.Create);
                XmlSerializer serial = new XmlSerializer(typeof(TableConfig));
                serial.Serialize(s.BaseStream(), config);
                s.Dispose();
            }
            catch (Exception)
            {
                // the level is left unsaved
                ShowTooltip(BowlingShell.Text["EDITOR-NOT_SAVED"]);
            }
        }
    }
}
