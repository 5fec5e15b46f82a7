/*
 * Drives the path spline editor as the path editor window opens it. It checks how the editor
 * mirrors a GMPath into its curve and writes curve edits back as undoable steps. It also covers
 * the shift-path dialog and its hotkeys, the grid settings, and the hotkey line in the info label.
 * Each test gets a fresh three-point path, a window holding the gadgets the editor finds by name,
 * and an editor built over both. Dispose destroys the editor, so the dialog and its hotkeys do not
 * outlive the test.
 */
using System;
using System.Linq;
using CorePlugins;
using SolbeTec.Core.Plugins;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.SplineEd;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.CommonPluginFunctionality;
using SolbeTec.Resources;
using Xunit;

namespace CommonPluginFunctionality.Tests
{
    public class PathEditorTests : IdeTest, IDisposable
    {
        private readonly GMPath m_path = NewPath();
        /// <summary>
        /// Must exist before the editor is built, since the editor places itself in this window's
        /// named panels.
        /// </summary>
        private readonly Window m_window = PathEditorWindow();
        private readonly PathSplineEditor m_editor;

        public PathEditorTests()
        {
            // The first test expects this editor to sit inside spline_panel and to put its edit
            // label in info_panel.
            m_editor = new PathSplineEditor((IProvideIDE)PluginManager.CreateModule(typeof(EditorModule)), m_path, m_window, false);
        }

        /// <summary>The path editor's window, as the IDE builds it.</summary>
        private static Window PathEditorWindow()
        {
            // The names matter: both the editor and the tests look these gadgets up by name.
            Window window = new Window { name = "path_editor" };
            window.AddChildGadget(new Button { name = "btn_shiftpath" });
            window.AddChildGadget(new ScrollPanel { name = "info_panel" });
            window.AddChildGadget(new ScrollPanel { name = "spline_panel" });
            return window;
        }

        /// <summary>Closes the editor's shift dialog, and with it its hotkeys.</summary>
        public void Dispose() => m_editor.Destroy();

        /// <summary>A smooth three-point path, its last point slower.</summary>
        internal static GMPath NewPath(ePathKind _kind = ePathKind.Smooth)
        {
            // Precision 6 and closed show up as the editor's Smoothness and Curve.isClosed.
            GMPath path = new GMPath { name = "path_test", kind = _kind, precision = 6, closed = true };
            // The last point's speed of 50, unlike the others' 100, shows whether a speed was
            // carried over or reset.
            path.points.AddRange(new[] { new PathPoint(0, 0, 100), new PathPoint(64, 32, 100), new PathPoint(128, 0, 50) });
            return path;
        }

        /// <summary>The path's points as (x, y, speed).</summary>
        private string Points() => string.Join(" ", m_path.points.Select(_p => $"({_p.x}, {_p.y}, {_p.speed})"));

        /// <summary>
        /// Clicking btn_shiftpath opens the dialog as the newest window; the value is typed in
        /// before any shift button is pressed.
        /// </summary>
        private Window OpenShiftDialog(string _value)
        {
            m_window.FindGadget<Button>("btn_shiftpath").Click();
            Window dialog = Windows.Windows.Last();
            dialog.FindGadget<NumericTextBox>("textbox_value").Text = _value;
            return dialog;
        }

        [Fact]
        public void OpeningAPathShowsItInTheEditorsPanels()
        {
            Assert.Same(m_window.FindGadget<ScrollPanel>("spline_panel"), m_editor.parent);
            Assert.NotNull(m_window.FindGadget<ScrollPanel>("info_panel").FindGadget<Label>("SplineEditor_EditLabel"));
            // A Smooth path gives a Catmull-Rom curve, and the Straight path below gives a linear
            // one.
            Assert.Equal(CurveType.CATMULLROM, m_editor.CurveType);
            Assert.Equal((6, true), (m_editor.Smoothness, m_editor.Curve.isClosed));
            Assert.Equal(new[] { 0f, 64, 128 }, m_editor.Curve.ControlPoints.Select(_p => _p.x));
            Assert.Equal(new[] { "Select All", "Deselect", "Pan To", "Reverse Path", "Mirror Path", "Flip Path", "-" }, m_editor.ContextMenu.Entries.Select(_e => _e.text));

            PathSplineEditor straight = new PathSplineEditor((IProvideIDE)PluginManager.CreateModule(typeof(EditorModule)), NewPath(ePathKind.Straight), PathEditorWindow(), false);
            Assert.Equal(CurveType.LINEAR, straight.CurveType);
        }

        [Fact]
        public void EditingTheCurveWritesThePathInOneUndoableStep()
        {
            int rebuilds = 0;
            // Counts path-updated events; adding one point must raise exactly one.
            m_editor.OnPathUpdated.Add((EventHandler)((_s, _e) => rebuilds++));

            m_editor.AddControlPoint(new point(200, 40));
            // The added point gets speed 100, while the earlier points keep theirs.
            Assert.Equal("(0, 0, 100) (64, 32, 100) (128, 0, 50) (200, 40, 100)", Points());
            Assert.Equal(1, rebuilds);

            // One undo restores both the path's points and the curve's control points.
            UndoManager.UndoLastAction();
            Assert.Equal("(0, 0, 100) (64, 32, 100) (128, 0, 50)", Points());
            Assert.Equal(3, m_editor.Curve.ControlPoints.Count);
        }

        [Fact]
        public void CopyingTheCurveMovesKeptPointsWithTheirSpeedAndTrimsTheRest()
        {
            // Two curve points over a three-point path move the first two path points and drop the
            // third, together with its speed of 50.
            m_editor.UpdateSpline(new[] { new point(10, 10), new point(20, 20) }.ToList(), true);
            Assert.Equal("(10, 10, 100) (20, 20, 100)", Points());

            // The third point comes back as a new point with speed 100, which is why every speed
            // reads 100 from here on.
            m_editor.UpdateSpline(new[] { new point(0, 0), new point(64, 32), new point(128, 0) }.ToList(), true);
            m_editor.ContextMenu.Entries.Single(_e => _e.text == "Reverse Path").action();
            Assert.Equal("(128, 0, 100) (64, 32, 100) (0, 0, 100)", Points());
            // Flip mirrors y within the points' span of 0 to 32, so y becomes 32 - y: 0 becomes 32
            // and 32 becomes 0, with x and order unchanged.
            m_editor.ContextMenu.Entries.Single(_e => _e.text == "Flip Path").action();
            Assert.Equal("(128, 32, 100) (64, 0, 100) (0, 32, 100)", Points());
        }

        [Fact]
        public void EscapeTakesBackThePointJustPlacedOrRebuildsTheCurveFromThePath()
        {
            m_editor.AddControlPoint(new point(200, 40));
            // Escape with true takes back the point just placed, on the path and on the curve
            // alike.
            m_editor.OnEscape.Throw(true);
            Assert.Equal("(0, 0, 100) (64, 32, 100) (128, 0, 50)", Points());
            Assert.Equal(3, m_editor.Curve.ControlPoints.Count);

            m_editor.UpdateSpline(new[] { new point(5, 5) }.ToList(), false);
            // Escape with false replaces the one-point curve with one rebuilt from the path's
            // points at x 0, 64 and 128.
            m_editor.OnEscape.Throw(false);
            Assert.Equal(new[] { 0f, 64, 128 }, m_editor.Curve.ControlPoints.Select(_p => _p.x));
        }

        [Fact]
        public void TheShiftDialogMovesEveryPointAsOneUndoableStep()
        {
            Window dialog = OpenShiftDialog("10");
            Assert.Equal("PathEditor_ShiftDialog", dialog.name);
            // The title carries the path's name.
            Assert.Equal("Shift Path: path_test", dialog.WindowTitleBar.Text);

            // Shifting left by 10 subtracts 10 from each x (0, 64 and 128 become -10, 54 and 118),
            // keeps y and speed, and moves the curve too.
            dialog.FindGadget<Button>("btn_shift_left").Click();
            Assert.Equal("(-10, 0, 100) (54, 32, 100) (118, 0, 50)", Points());
            Assert.Equal(new[] { -10f, 54, 118 }, m_editor.Curve.ControlPoints.Select(_p => _p.x));

            // A single undo restores all three points, so the whole shift was one step.
            UndoManager.UndoLastAction();
            Assert.Equal("(0, 0, 100) (64, 32, 100) (128, 0, 50)", Points());
        }

        [Fact]
        public void TheShiftHotkeysLastWhileTheOneDialogIsOpenAndAnEmptyValueDoesNothing()
        {
            Window dialog = OpenShiftDialog("");
            // With an empty value, a shift button changes nothing.
            dialog.FindGadget<Button>("btn_shift_right").Click();
            Assert.Equal("(0, 0, 100) (64, 32, 100) (128, 0, 50)", Points());

            dialog.FindGadget<NumericTextBox>("textbox_value").Text = "5";
            // Up subtracts from y and Right adds to x, so with 5 the point (64, 32) becomes (69,
            // 27).
            KeyboardShortcutManager.Press("Shift Path Up");
            KeyboardShortcutManager.Press("Shift Path Right");
            Assert.Equal("(5, -5, 100) (69, 27, 100) (133, -5, 50)", Points());

            int windows = Windows.Windows.Count;
            Windows.SetFocus(m_editor);
            // Clicking the button again opens no second dialog and makes the existing one active.
            m_window.FindGadget<Button>("btn_shiftpath").Click();
            Assert.Equal(windows, Windows.Windows.Count);
            Assert.Same(dialog, Windows.ActiveWindow);

            // Closing by escape also unregisters the dialog's shift hotkeys.
            dialog.Close(eWindowCloseReason.CLOSE_BECAUSE_ESCAPED);
            Assert.Null(KeyboardShortcutManager.GetHotkeyByName("Shift Path Down"));
            Assert.DoesNotContain(dialog, Windows.Windows);
        }

        [Fact]
        public void ARenameRetitlesTheDialogAndDestroyClosesItAndStopsTheLabelUpdates()
        {
            Window dialog = OpenShiftDialog("1");
            m_path.name = "path_renamed";
            // A name change event retitles the open dialog through its localisation arguments.
            m_path.Throw_Change("name");
            Assert.Equal(new[] { "path_renamed" }, dialog.WindowTitleBar.LocalisationArguments);

            Label label = m_window.FindGadget<Label>("SplineEditor_EditLabel");
            // Cleared, so that any later label update by the editor would show up as non-null
            // again.
            label.LocalisationArguments = null;
            m_editor.Destroy();
            // A layout pass after Destroy leaves the label alone, so the editor no longer listens
            // for it.
            WindowManager.OnPostLayout.Throw(new PostLayoutEvent());

            Assert.True(dialog.Destroyed);
            Assert.Null(KeyboardShortcutManager.GetHotkeyByName("Shift Path Left"));
            Assert.Null(label.LocalisationArguments);
        }

        [Fact]
        public void TheGridFollowsItsButtonAndSettings()
        {
            ToolWidget.ZoomWidget zoom = m_editor.ZoomWidget;
            ToolWidget.ZoomWidget.GridSettings settings = zoom.GridSettingsGadget;
            // The toggle button flips ShowGrid each click.
            zoom.GridToggleButton.Click();
            Assert.True(m_editor.ShowGrid);
            zoom.GridToggleButton.Click();
            Assert.False(m_editor.ShowGrid);

            // Opening the settings turns the grid on, and closing them turns it back off, since it
            // was off before.
            zoom.OnGridSettingsOpened.Throw(settings);
            Assert.True(m_editor.ShowGrid);
            settings.AlphaSlider.OnSliderValueChanged.Throw(200);
            // The palette's red, green and blue are used with the slider's alpha of 200, not the
            // palette's 255.
            settings.ColourPalette.Select(new Colour(10, 20, 30, 255));
            // A width of "0" comes out as 1, and the text "wide" is ignored, leaving the height at
            // 24.
            settings.GridSizeX.TextBox.OnDelayedTextChanged.Throw("0");
            settings.GridSizeY.TextBox.OnDelayedTextChanged.Throw("24");
            settings.GridSizeY.TextBox.OnDelayedTextChanged.Throw("wide");
            settings.SnapToGrid.Checked = true;
            settings.SnapToGrid.OnUpdated.Throw(true);
            zoom.OnGridSettingsClosed.Throw(settings);

            Assert.False(m_editor.ShowGrid);
            Colour colour = m_editor.GridColour;
            Assert.Equal((10, 20, 30, 200), (colour.red, colour.green, colour.blue, colour.alpha));
            Assert.Equal((1, 24, true), (m_editor.GridX, m_editor.GridY, m_editor.SnapToGrid));

            // Toggling snapping also unticks the settings checkbox.
            m_editor.ToggleSnapToGrid();
            Assert.Equal((false, false), (m_editor.SnapToGrid, settings.SnapToGrid.Checked));
        }

        [Fact]
        public void AfterEachLayoutPassTheInfoLabelShowsThePathHotkeys()
        {
            BindPathHotkeys();
            // The label is refilled from the current hotkey captions on each layout pass.
            WindowManager.OnPostLayout.Throw(new PostLayoutEvent());

            Assert.Equal("Translate: T   Rotate: R   Scale: S", m_window.FindGadget<Label>("SplineEditor_EditLabel").Text);
        }
    }
}
