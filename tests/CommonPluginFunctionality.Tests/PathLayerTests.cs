/*
 * Checks the path spline editor in its room-layer form, bound to a GMRPathLayer instead of opened
 * in a window. Binding makes the editor follow the layer's path, colour and path reference. Mouse
 * queries in room coordinates select anchors, and the selected or hovered points feed the status
 * text that GetLayerStatusInfo returns.
 */
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.Plugins.CommonPluginFunctionality;
using SolbeTec.Resources;
using Xunit;

namespace CommonPluginFunctionality.Tests
{
    public class PathLayerTests : IdeTest
    {
        private readonly GMPath m_path = PathEditorTests.NewPath();
        private readonly GMRPathLayer m_layer = new GMRPathLayer();
        /// <summary>
        /// This form has no zoom widget and no "Pan To" entry.
        /// </summary>
        private readonly PathSplineEditor m_editor = new PathSplineEditor(true);

        public PathLayerTests()
        {
            m_layer.pathId = m_path;
            m_editor.BindModelObject(m_layer);
        }

        private string Status()
        {
            // Formats the returned caption with its arguments through Language, as the status bar
            // would show it.
            m_editor.GetLayerStatusInfo(0, 0, out string caption, out string[] arguments);
            return Language.GetString(caption, arguments);
        }

        [Fact]
        public void TheEditorFollowsTheBoundLayer()
        {
            Assert.Same(m_path, m_editor.Path);
            Assert.False(m_editor.RequestDisabled);
            Assert.Null(m_editor.ZoomWidget);
            Assert.DoesNotContain(m_editor.ContextMenu.Entries, _e => _e.text == "Pan To");
            Assert.False(m_editor.ShowAnchorPoints);
            // Anchor points are shown only while the editor is active.
            m_editor.Active = true;
            Assert.True(m_editor.ShowAnchorPoints);

            // Replacing the path's point list is picked up by the curve, here one point at (5, 6).
            m_path.points = new List<PathPoint> { new PathPoint(5, 6, 100) };
            Assert.Equal((5f, 6f), (m_editor.Curve.ControlPoints.Single().x, m_editor.Curve.ControlPoints.Single().y));

            // The test expects 0xFF0000FF to come out as red 255, green 0, blue 0 and alpha 255.
            m_layer.colour = 0xFF0000FF;
            Assert.Equal((255, 0, 0, 255), (m_editor.LineColour.red, m_editor.LineColour.green, m_editor.LineColour.blue, m_editor.LineColour.alpha));

            GMPath other = PathEditorTests.NewPath();
            m_layer.pathId = other;
            Assert.Same(other, m_editor.Path);
            m_layer.pathId = null;
            // Without a path the editor asks to be disabled.
            Assert.True(m_editor.RequestDisabled);
        }

        [Fact]
        public void TheMouseOverAnAnchorSelectsItForTheStatusBar()
        {
            // The last argument decides whether a left click over the anchor at (64, 32) may pass
            // to the editor.
            Assert.False(m_editor.AllowRoomMouseEvent(64, 32, eMouseButtons.Left, false));
            Assert.True(m_editor.AllowRoomMouseEvent(64, 32, eMouseButtons.Left, true));

            // (65, 31) is one unit off anchor 1 at (64, 32) yet still hits it, returning the layer
            // and selecting index 1.
            Assert.Same(m_layer, m_editor.FindMouseOverItem(65, 31, true));

            Assert.Equal(new[] { 1 }, m_editor.SelectedAnchors);
            Assert.Equal("Points: (64, 32)", Status());
            // The layer form offers no area selection, controllers or item bounds.
            Assert.Null(m_editor.SelectItemsInArea(new rect()));
            Assert.False(m_editor.CanPaintControllers(new List<ResourceBase>()));
            Assert.Null(m_editor.PaintControllers(new List<ResourceBase>(), 0, 0, new List<GMRItem>()));
            Assert.Empty(m_editor.GetItemAABounds(new List<GMRItem>()));
        }

        [Fact]
        public void ClearingThePreviousSelectionIsTheCallersChoice()
        {
            m_editor.FindMouseOverItem(0, 0, true);
            // Passing false keeps the earlier selection, so anchors 0 and 2 are both selected.
            m_editor.FindMouseOverItem(128, 0, false);
            Assert.Equal(new[] { 0, 2 }, m_editor.SelectedAnchors);

            // Passing true clears the previous selection first.
            m_editor.FindMouseOverItem(64, 32, true);
            Assert.Equal(new[] { 1 }, m_editor.SelectedAnchors);
        }

        [Fact]
        public void ASegmentHitGivesTheLayerWithoutSelectingAndAMissGivesNull()
        {
            // (32.5, 16.7) lies near the segment from (0, 0) to (64, 32), whose y at that x is
            // 16.25. That gives the layer but selects no anchor, while (64, 100) is near nothing.
            Assert.Same(m_layer, m_editor.FindMouseOverItem(32.5f, 16.7f, true));
            Assert.Empty(m_editor.SelectedAnchors);
            Assert.Null(m_editor.FindMouseOverItem(64, 100, true));
        }

        [Fact]
        public void TheStatusListsTheSelectedPointsElseTheHoveredOneElseTheHotkeys()
        {
            BindPathHotkeys();
            // With nothing selected or hovered, the status falls back to the path hotkeys.
            Assert.Equal("No points selected. Translate: T   Rotate: R   Scale: S", Status());

            m_editor.FindMouseOverItem(0, 0, true);
            m_editor.FindMouseOverItem(128, 0, false);
            Assert.Equal("Points: (0, 0), (128, 0)", Status());

            m_editor.DeselectSelected();
            // After deselecting, the last hovered point, (128, 0), is still listed.
            Assert.Equal("Points: (128, 0)", Status());
        }
    }
}
