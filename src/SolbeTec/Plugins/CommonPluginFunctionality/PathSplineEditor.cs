/*
 * A spline-editing gadget that keeps a path resource and its spline curve in step in both
 * directions. Setting Path subscribes PathOnChange, which calls Update to rebuild the curve from
 * the path's kind, precision, closed flag and points. Edits to the spline raise OnSplineChanged,
 * and CopyCurveToPathController writes the control points back into the path as an undoable
 * action. m_bIgnoreChange suppresses change notifications raised during that write-back. The
 * editor either sits in its own window, with a shift dialog and an info panel, or serves a room
 * editor as a path layer's contents, where the bound layer's pathId and colour drive it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.GUI;
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.SplineEd;
using SolbeTec.Resources;
using SolbeTec.KeyboardShortcuts;
using CommonPluginFunctionality.RoomInterfaces;

namespace SolbeTec.Plugins.CommonPluginFunctionality
{
	[Module("Path Spline Editor", "")]
    public class PathSplineEditor : SplineEditor, IRoomLayerContents
    {
        /// <summary>
        /// Layout name used by ShiftPath(IWindowInterface) to build the shift dialog.
        /// </summary>
        private const string LAYOUT_SHIFTDIALOG = "PathEditor_ShiftDialog";
        /// <summary>
        /// Speed given to path points that CopyCurveToPathController appends when the curve has
        /// more control points than the path.
        /// </summary>
        private const int DEFAULT_SPEED = 100;

        /// <summary>
        /// Host window; only used when not running in the room editor, and null when built through
        /// the bool-only constructor.
        /// </summary>
        private readonly Window m_currentWindow;
        private readonly IProvideIDE m_module;
        /// <summary>
        /// Non-null while the shift dialog is open, so ShiftPath reuses it instead of opening a
        /// second one; cleared when the dialog begins closing.
        /// </summary>
        private Window m_shiftDialogWindow;
        /// <summary>
        /// Only created outside the room editor; UpdatePathInfoLabel does nothing while it is null.
        /// </summary>
        private Grid m_infoLabel;
        /// <summary>
        /// Raised by Update after the curve is rebuilt, unless the caller passes false.
        /// </summary>
        public WeakEventStruct<EventHandler> OnPathUpdated = new WeakEventStruct<EventHandler>();

        private GMPath m_path;
        private GMRPathLayer m_pathLayer;
        /// <summary>
        /// Kept so Destroy can remove the post-layout handler.
        /// </summary>
        private SystemWeakEventRegistration<PostLayoutEvent> m_registration_UpdatePathInfoLabel;

        public GMPath Path
        {
            get => m_path;
            // Moves the change subscription from the old path to the new one, disables the editor
            // when there is no path, and rebuilds the curve otherwise. Assigning the current path
            // returns early, so the handler is not subscribed twice.
            set
            {
                if (value == m_path)
                    return;
                if (m_path != null)
                    m_path.StopWatchingForChange(PathOnChange);
                m_path = value;
                RequestDisabled = m_path == null;
                if (m_path == null)
                    return;
                m_path.StartWatchingForChange(PathOnChange);
                Update();
            }
        }

        public GMRPathLayer PathLayer
        {
            get => m_pathLayer;
            // Swaps the layer subscription, then points Path at the layer's pathId; a null layer
            // sets Path to null, which disables the editor.
            set
            {
                if (m_pathLayer != value)
                {
                    if (m_pathLayer != null)
                        m_pathLayer.StopWatchingForChange(PathSplineEditor_PathLayerChanged);
                    m_pathLayer = value;
                    if (m_pathLayer != null)
                        m_pathLayer.StartWatchingForChange(PathSplineEditor_PathLayerChanged);

                    Path = m_pathLayer?.pathId;
                }
            }
        }

        private bool RunsInRoomEditor { get; set; }

        /// <summary>
        /// True only when opening the grid settings had to switch the grid on, so closing them
        /// switches it back off.
        /// </summary>
        private bool HideGridOnSettingsClose { get; set; }

        /// <summary>
        /// Set from outside; starts false in the room editor and true elsewhere.
        /// </summary>
        public bool Active { get; set; }

        public override bool ShowAnchorPoints
        {
            // Anchors are always shown outside the room editor; inside it only while Active.
            get { return !RunsInRoomEditor || Active; }
        }

        public PathSplineEditor(IProvideIDE _module, GMPath _path, Window _window, bool _roomEditorPlugin) : base(!_roomEditorPlugin, true)
        {
            // Path is assigned before m_currentWindow, which the Path setter does not read.
            Active = !_roomEditorPlugin;
            Type = "path_spline_editor";
            RunsInRoomEditor = _roomEditorPlugin;
            m_module = _module;
            Path = _path;
            m_currentWindow = _window;
            StyleName = "path_spline_editor";
            if (RunsInRoomEditor)
            {
                StyleName = "path_spline_editor_room_editor";
            }

            InitialiseToDefaultValues();

            // The window-dependent setup is skipped in the room editor, where the module and
            // window can be null.
            if (!RunsInRoomEditor)
            {
                AddSelfToContainer();

                m_currentWindow.FindGadget<Button>("btn_shiftpath").OnButtonClick.DoEveryTime(() => ShiftPath(m_module.Package.WindowManager));
                m_infoLabel = (Grid)GetInfoPanel();
                m_currentWindow.FindGadget<ScrollPanel>("info_panel").AddChildGadget(m_infoLabel);
            }

            if (ZoomWidget != null && ZoomWidget.GridToggleButton != null)
            {
                ZoomWidget.GridToggleButton.Pressed = ShowGrid;
                ZoomWidget.GridToggleButton.OnButtonClick.DoEveryTime(() => ToggleGrid(ZoomWidget.GridToggleButton.Pressed));
                ZoomWidget.OnGridSettingsOpened.DoEveryTime(OnGridWidgetSettingsOpened);
                ZoomWidget.OnGridSettingsClosed.DoEveryTime(OnGridWidgetSettingsClosed);
            }

            // Update runs again after the grid setup; it does nothing while there is no path or
            // curve.
            Update();
            OnSplineChanged.DoEveryTime(CopyCurveToPathController);
            OnEscape.DoEveryTime(OnEscapePressed);

            // The info label's hotkey captions are refreshed after every layout pass, so they
            // follow any change to the shortcut bindings.
            m_registration_UpdatePathInfoLabel = WindowManager.OnPostLayout.DoEveryTime(UpdatePathInfoLabel);

            if (m_contextMenu != null)
            {
                // The path entries are inserted from menu position 2 onward, in order, with a
                // separator after them; in the room editor "Pan To" is left out, so the rest move
                // up one place.
                int index = 2;

                if (!RunsInRoomEditor)
                {
                    m_contextMenu.InsertLocalisedEntry(index++, "PathEditor_SplineContextMenu_PanToPath", string.Empty, "Pan To", PanToSpline);
                }
            
                m_contextMenu.InsertLocalisedEntry(index++, "PathEditor_SplineContextMenu_Reverse", string.Empty, "Reverse Path", Reverse);
                m_contextMenu.InsertLocalisedEntry(index++, "PathEditor_SplineContextMenu_FlipHorizontalPath", string.Empty, "Mirror Path", Mirror);
                m_contextMenu.InsertLocalisedEntry(index++, "PathEditor_SplineContextMenu_FlipVerticalPath", string.Empty, "Flip Path", Flip);

                m_contextMenu.InsertSeparator(index);
            }
        }

        public PathSplineEditor(bool _roomEditorPlugin) : this(null, null, null, _roomEditorPlugin)
        {
        }

        /// <summary>
        /// The shift dialog is closed first so its hotkeys are unregistered before the editor goes
        /// away; the path and layer stop notifying it.
        /// </summary>
        public override void Destroy()
        {
            OnEditorClose();
            m_registration_UpdatePathInfoLabel?.Remove();
            m_path?.StopWatchingForChange(PathOnChange);
            m_pathLayer?.StopWatchingForChange(PathSplineEditor_PathLayerChanged);
            base.Destroy();
        }

        public override void BindModelObject(IChangeable _obj)
        {
            // Any object that is not a path layer gives a null layer, which clears Path and
            // disables the editor.
            PathLayer = _obj as GMRPathLayer;
            base.BindModelObject(_obj);
        }

        public bool AllowRoomMouseEvent(float _mx, float _my, eMouseButtons _buttons, bool _anyLayerSelectActive)
        {
            // Passes the flag through unchanged; the position and buttons are not used.
            return _anyLayerSelectActive;
        }

        /// <summary>
        /// Anchors are tested before segments. An anchor under the cursor becomes the active
        /// anchor, is added to the selection if it is not already in it, and the layer is returned.
        /// Otherwise the position is floored to integers, for example (10.7, -3.2) becomes (10,
        /// -4), and the layer is returned only if that point lies over a segment. A negative
        /// m_activeAnchor means no anchor was hit.
        /// </summary>
        public ResourceBase FindMouseOverItem(float _mx, float _my, bool _clearPrevious)
        {
            if (_clearPrevious)
                DeselectSelected();

            m_activeAnchor = GetPointUnderCursor(new point(_mx, _my));
            if (m_activeAnchor >= 0)
            {
                if (!SelectedAnchors.Contains(m_activeAnchor))
                    SelectPoint(m_activeAnchor);

                return PathLayer;
            }

            if (!PointOverSegment(new ipoint((int) Math.Floor(_mx), (int) Math.Floor(_my)), out var _, out var _))
            {
                return null;
            }
            
            return PathLayer;
        }

        /// <summary>
        /// Area selection and controller painting are not supported here: these members return
        /// null, false or an empty list, or do nothing.
        /// </summary>
        public List<ResourceBase> SelectItemsInArea(rect _area)
        {
            return null;
        }

        public bool CanPaintControllers(List<ResourceBase> _controllers)
        {
            return false;
        }

        public void PreviewPaintControllers(List<ResourceBase> _controllers, float _mouseX, float _mouseY)
        {
        }

        public List<GMRItem> PaintControllers(List<ResourceBase> _controllers, float _mouseX, float _mouseY, List<GMRItem> _selectedItems)
        {
            
            return null;
        }

        public void EndPaintControllers()
        {
        }

        public List<rect> GetItemAABounds(List<GMRItem> _exclusions)
        {
            return new List<rect>();
        }

        /// <summary>
        /// Without a selected or hovered anchor, the caption is the default one and its arguments
        /// are the captions of the three path hotkeys, each null if that hotkey is not found. With
        /// anchors, the only argument is the formatted coordinates of every selected anchor, or of
        /// the active anchor alone when none is selected. Indices for which GetPoint returns null
        /// are skipped.
        /// </summary>
        public void GetLayerStatusInfo(float _mouseX, float _mouseY, out string _localisedcaption, out string[] _localisedarguments)
        {
            _localisedcaption = "RoomEditor_NoSelectionPathLayerStatus";
            _localisedarguments = new[]{KeyboardShortcutManager.GetHotkeyByName("Translate Path")?.Caption, KeyboardShortcutManager.GetHotkeyByName("Rotate Path")?.Caption, KeyboardShortcutManager.GetHotkeyByName("Scale Path")?.Caption };

            if (SelectedAnchors.Count > 0 || m_activeAnchor >= 0)
            {
                _localisedcaption = "RoomEditor_PathLayerStatus";

                string pointstring = "";

                if (SelectedAnchors.Count > 0)
                {
                    foreach (int idx in SelectedAnchors)
                    {
                        var p = GetPoint(idx);
                        if(p != null)
                        {
                            pointstring += Language.GetString("RoomEditor_PathLayerPointStatus", p.x.ToString(), p.y.ToString());
                        }
                    }
                }
                else
                {
                    var p = GetPoint(m_activeAnchor);
                    if(p != null)
                    {
                        pointstring += Language.GetString("RoomEditor_PathLayerPointStatus", p.x.ToString(), p.y.ToString());
                    }
                }
                // Removes any trailing commas and spaces left after the last point's text.
                pointstring = pointstring.TrimEnd(',', ' ');
                _localisedarguments = new[]{pointstring};
            }
        }

        public void Update(bool _triggerEvent = true)
        {
            // Leaves the curve untouched when there is no path, no curve or no point list.
            if (Path == null || Curve == null || Path.points == null)
                return;

            // Only a straight path gives a linear curve; every other kind is drawn as Catmull-Rom.
            CurveType = Path.kind == ePathKind.Straight ? CurveType.LINEAR : CurveType.CATMULLROM;
            Smoothness = Path.precision;
            Curve.isClosed = Path.closed;

            // The curve gets new point values built from the path points, not the PathPoint
            // objects themselves.
            UpdateSpline(Path.points.Select(_p => new point(_p.x, _p.y)).ToList(), false);

            // The event is raised only when listeners exist and the caller asked for it.
            if (_triggerEvent && OnPathUpdated.HasListeners)
                OnPathUpdated.Throw(this, EventArgs.Empty);
        }

        private void OnGridWidgetSettingsOpened(ToolWidget.ZoomWidget.GridSettings _gridSet)
        {
            // A hidden grid is shown while the settings are open, and the flag records that it
            // must be hidden again on close.
            if (!ShowGrid)
            {
                ShowGrid = true;
                HideGridOnSettingsClose = true;
            }

            _gridSet.AlphaSlider.SliderValue = GridColour.alpha;
            _gridSet.GridSizeX.Text = GridX.ToString();
            _gridSet.GridSizeY.Text = GridY.ToString();
            _gridSet.SnapToGrid.Checked = SnapToGrid;

            // Alpha changes keep the RGB of the palette's current selection, or of the grid colour
            // when nothing is selected.
            _gridSet.AlphaSlider.OnSliderValueChanged.DoEveryTime(delegate(float _val)
            {
                Colour c = _gridSet.ColourPalette.ColourSelection ?? GridColour;
                GridColour = new Colour(c.red, c.green, c.blue, (int)_val);
                RequireRender = true;
            });

            // Palette changes keep the current grid alpha.
            _gridSet.ColourPalette.OnColourChange += delegate(Colour _newColour)
            {
                GridColour = new Colour(_newColour.red, _newColour.green, _newColour.blue, GridColour.alpha);
                RequireRender = true;
            };

            // Text that does not parse as an integer is ignored, and values below 1 are clamped,
            // so "0" or "-5" gives a grid size of 1. The same rule applies to the Y size below.
            _gridSet.GridSizeX.TextBox.OnDelayedTextChanged.DoEveryTime(delegate(string _text)
            {
                if (int.TryParse(_text, out int x))
                {
                    GridX = Math.Max(x, 1);
                    RequireRender = true;
                }
            });

            _gridSet.GridSizeY.TextBox.OnDelayedTextChanged.DoEveryTime(delegate(string _text)
            {
                if (int.TryParse(_text, out int y))
                {
                    GridY = Math.Max(y, 1);
                    RequireRender = true;
                }
            });

            _gridSet.SnapToGrid.OnUpdated.DoEveryTime(delegate(bool _checked)
            {
                SnapToGrid = _checked;
            });
        }

        private void OnGridWidgetSettingsClosed(ToolWidget.ZoomWidget.GridSettings _gridSet)
        {
            if (HideGridOnSettingsClose)
            {
                ShowGrid = false;
                HideGridOnSettingsClose = false;
            }
        }

        public void ToggleGrid(bool _show)
        {
            ShowGrid = _show;
            RequireRender = true;
        }

        /// <summary>
        /// Flips snapping and, when the settings checkbox exists, updates it to match.
        /// </summary>
        public void ToggleSnapToGrid()
        {
            SnapToGrid = !SnapToGrid;
            if (ZoomWidget.GridSettingsGadget.SnapToGrid != null)
            {
                ZoomWidget.GridSettingsGadget.SnapToGrid.SetChecked(SnapToGrid);
            }
        }

        private GUIBase GetInfoPanel()
        {
            // Uses the first gadget the layout creates, cast to a Grid.
            return (Grid) m_module.Package.WindowManager.CreateLayout("PathEditor_InfoPanel")[0];
        }

        private void UpdatePathInfoLabel()
        {
            if (m_infoLabel == null)
                return;
            m_infoLabel.FindGadget<Label>("SplineEditor_EditLabel").LocalisationArguments = new[]{KeyboardShortcutManager.GetHotkeyByName("Translate Path")?.Caption, KeyboardShortcutManager.GetHotkeyByName("Rotate Path")?.Caption, KeyboardShortcutManager.GetHotkeyByName("Scale Path")?.Caption };
        }

        /// <summary>
        /// Set only while CopyCurveToPathController rewrites the points, so PathOnChange ignores
        /// the notifications its own edits cause.
        /// </summary>
        private bool m_bIgnoreChange = false;

        /// <summary>
        /// Existing path points get new coordinates in place and keep their other values, such as
        /// speed. Extra control points are appended at DEFAULT_SPEED, and surplus path points are
        /// removed from the end. With 5 path points and 3 control points, the first 3 move and the
        /// last 2 go; with 7 control points, all 5 move and 2 are added at speed 100.
        /// </summary>
        private void CopyCurveToPathController()
        {
            if (Path == null)
                return;

            var points = Path.points;

            // Every current PathPoint and the path itself are passed as affected objects for the
            // undo step.
            var affected = new List<object>(points) { Path };
            UndoManager.DoUndoableAction("Path collection updated", affected, delegate
            {
                m_bIgnoreChange = true;

                for (int i = 0; i < Curve.ControlPoints.Count; i++)
                {
                    point p = Curve.ControlPoints[i];
                    if (i >= points.Count)
                    {
                        points.Add(new PathPoint(p.x, p.y, DEFAULT_SPEED));
                        continue;
                    }
                    
                    PathPoint pp = points[i];
                    pp.x = p.x;
                    pp.y = p.y;
                }

                while (points.Count > Curve.ControlPoints.Count)
                {
                    points.RemoveAt(points.Count - 1);
                }

                m_bIgnoreChange = false;
                // The flag is cleared before the list is assigned back, so a notification raised
                // by this assignment, if any, still reaches PathOnChange.
                Path.points = points;
            }, null);
        }

        /// <summary>
        /// Moves every point of Path by (_x, _y) as one undoable action.
        /// </summary>
        public void ShiftPath(int _x, int _y)
        {
            if (Path == null)
                return;

            var points = Path.points;
            var affected = new List<object>(points) { Path };
            UndoManager.DoUndoableAction("Path shifted", affected, delegate
            {
                foreach (PathPoint pp in points)
                {
                    pp.x += _x;
                    pp.y += _y;
                }

                // points is the list read from Path.points; it is assigned back once every point
                // has moved.
                Path.points = points;
            }, null);
        }

        private void OnEscapePressed(bool _removeLastPoint)
        {
            if (Path != null)
            {
                // With the flag set, the active anchor is cleared and the last undoable action is
                // undone. Otherwise a "points" change is raised on the path and the curve is
                // rebuilt from the path's points.
                if (_removeLastPoint)
                {
                    m_activeAnchor = -1;
                    UndoManager.UndoLastAction();
                }
                else
                {
                    Path.Throw_Change("points");
                    Update();
                }
            }
        }

        private void InitialiseToDefaultValues()
        {
            ShowRulers = true;
            SnapToGrid = false;
        }

        private void AddSelfToContainer()
        {
            m_currentWindow.FindGadget<ScrollPanel>("spline_panel").AddChildGadget(this);
        }

        public void ShiftPath(IWindowInterface _window)
        {
            // An open dialog is focused and panned to rather than being created again.
            if (m_shiftDialogWindow != null)
            {
                _window.SetFocus(m_shiftDialogWindow);
                _window.PanToGadget(m_shiftDialogWindow);
                return;
            }

            List<Shortcut> shortcuts = new List<Shortcut>();

            // No dialog is created while there is no path.
            if (Path == null)
                return;

            List<IGadget> controls =  _window.CreateLayout(LAYOUT_SHIFTDIALOG);

            m_shiftDialogWindow = (Window)controls[0];
            // The title shows the path name; PathOnChange updates it when the path is renamed.
            m_shiftDialogWindow.WindowTitleBar.LocalisationArguments = new[] { Path.name };

            // Every direction button that exists gets a click handler and a hotkey, and both shift
            // the path by the entered value. Left and up negate it, so "8" with left gives
            // ShiftPath(-8, 0). Empty text is ignored.
            NumericTextBox shiftValue = m_shiftDialogWindow.FindGadget<NumericTextBox>("textbox_value");
            if (shiftValue != null)
            {
                Button shiftLeftBtn = m_shiftDialogWindow.FindGadget<Button>("btn_shift_left");
                if (shiftLeftBtn != null)
                {
                    shiftLeftBtn.OnButtonClick.DoEveryTime(() =>
                    {
                        if (!string.IsNullOrEmpty(shiftValue.Text))
                        {
                            ShiftPath(-Convert.ToInt32(shiftValue.Text), 0);
                        }
                    });

                    RegisterHotkey("Shift Path Left", () =>
                    {
                        if (!string.IsNullOrEmpty(shiftValue.Text))
                        {
                            ShiftPath(-Convert.ToInt32(shiftValue.Text), 0);
                        }
                    });
                }

                Button shiftUpBtn = m_shiftDialogWindow.FindGadget<Button>("btn_shift_up");
                if (shiftUpBtn != null)
                {
                    shiftUpBtn.OnButtonClick.DoEveryTime(() =>
                    {
                        if (!string.IsNullOrEmpty(shiftValue.Text))
                        {
                            ShiftPath(0, -Convert.ToInt32(shiftValue.Text));
                        }
                    });
                    RegisterHotkey("Shift Path Up", () =>
                    {
                        if (!string.IsNullOrEmpty(shiftValue.Text))
                        {
                            ShiftPath(0, -Convert.ToInt32(shiftValue.Text));
                        }
                    });
                }

                Button shiftRightBtn = m_shiftDialogWindow.FindGadget<Button>("btn_shift_right");
                if (shiftRightBtn != null)
                {
                    shiftRightBtn.OnButtonClick.DoEveryTime(() =>
                    {
                        if (!string.IsNullOrEmpty(shiftValue.Text))
                        {
                            ShiftPath(Convert.ToInt32(shiftValue.Text), 0);
                        }
                    });
                    RegisterHotkey("Shift Path Right", () =>
                    {
                        if (!string.IsNullOrEmpty(shiftValue.Text))
                        {
                            ShiftPath(Convert.ToInt32(shiftValue.Text), 0);
                        }
                    });
                }

                Button shiftDownBtn = m_shiftDialogWindow.FindGadget<Button>("btn_shift_down");
                if (shiftDownBtn != null)
                {
                    shiftDownBtn.OnButtonClick.DoEveryTime(() =>
                    {
                        if (!string.IsNullOrEmpty(shiftValue.Text))
                        {
                            ShiftPath(0, Convert.ToInt32(shiftValue.Text));
                        }
                    });
                    RegisterHotkey("Shift Path Down", () =>
                    {
                        if (!string.IsNullOrEmpty(shiftValue.Text))
                        {
                            ShiftPath(0, Convert.ToInt32(shiftValue.Text));
                        }
                    });
                }
            }

            // Closing clears the field, so the next call builds a new dialog, and unregisters
            // every hotkey this dialog registered.
            m_shiftDialogWindow.OnCloseBegin.DoEveryTime(delegate
            {
                m_shiftDialogWindow = null;
                shortcuts.ForEach(delegate(Shortcut shortcut)
                {
                    KeyboardShortcutManager.UnregisterShortcut(shortcut);
                });
            });

            _window.AddWindow(m_shiftDialogWindow);
            _window.SetFocus(m_shiftDialogWindow);
            _window.PanToGadget(m_shiftDialogWindow);

            // Each hotkey is tied to the dialog window and kept in shortcuts, so the close handler
            // can unregister it.
            void RegisterHotkey(string _hotkeyName, Action _action)
            {
                GadgetShortcut shortcut = new GadgetShortcut(_hotkeyName, _action, m_shiftDialogWindow, m_module);
                shortcuts.Add(shortcut);
                KeyboardShortcutManager.RegisterShortcut(shortcut);
            }
        }

        private void PathOnChange(object _sender, string _propertyname)
        {
            // Notifications raised during the curve write-back are dropped.
            if (m_bIgnoreChange)
                return;

            if (Path == null)
                return;

            // A rename only updates the shift dialog's title; any other property change rebuilds
            // the curve.
            if (_propertyname == "name")
            {
                if (m_shiftDialogWindow != null)
                {
                    m_shiftDialogWindow.WindowTitleBar.LocalisationArguments = new[] { Path.name };
                }
            }
            else
            {
                Update();
            }
        }

        private void OnEditorClose()
        {
            if (m_shiftDialogWindow != null)
            {
                // The dialog is closed as if escaped, which runs its close handler; the field is
                // also cleared here.
                m_shiftDialogWindow.Close(eWindowCloseReason.CLOSE_BECAUSE_ESCAPED);

                m_shiftDialogWindow = null;
            }
        }

        private void PathSplineEditor_PathLayerChanged(object _sender, string _property)
        {
            // Only notifications from the bound layer count. A pathId change retargets the editor,
            // a colour change recolours the line and requests a redraw, and other properties are
            // ignored.
            if (_sender == PathLayer)
            {
                if (_property == "pathId")
                {
                    Path = PathLayer.pathId;
                }
                else if (_property == "colour")
                {
                    LineColour = new Colour(PathLayer.colour);
                    RequireRender = true;
                }
            }
        }
    }
}
