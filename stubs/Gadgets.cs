// Stand-in for the IDE: the gadgets the plugin builds on, the spline editor among them. Each holds
// its state and raises its events; the host side methods stand for what a user does with the mouse.
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets
{
    public class Button : GUIBase
    {
        public bool Pressed;
        public readonly SystemWeakEvent OnButtonClick = new SystemWeakEvent();

        /// <summary>Host side: a click flips Pressed (a toggle button's state), then raises OnButtonClick.</summary>
        public void Click()
        {
            Pressed = !Pressed;
            OnButtonClick.Throw();
        }
    }

    public class Label : GUIBase
    {
        public string[] LocalisationArguments;

        /// <summary>Host side: the text shown, the language text of the label's name.</summary>
        public string Text => Language.GetString(name, LocalisationArguments);
    }

    public class Grid : GUIBase
    {
    }

    public class ScrollPanel : GUIBase
    {
    }

    public class TextBox
    {
        /// <summary>Host side: raised with the text once the user stops typing.</summary>
        public readonly SystemWeakEvent<string> OnDelayedTextChanged = new SystemWeakEvent<string>();
    }

    public class NumericTextBox : GUIBase
    {
        public string Text;
        public readonly TextBox TextBox = new TextBox();
    }

    public class Slider
    {
        public float SliderValue;
        public readonly SystemWeakEvent<float> OnSliderValueChanged = new SystemWeakEvent<float>();
    }

    public class CheckBox
    {
        public bool Checked;
        public readonly SystemWeakEvent<bool> OnUpdated = new SystemWeakEvent<bool>();

        public void SetChecked(bool _checked)
        {
            Checked = _checked;
        }
    }

    public class ColourPalette
    {
        public Colour ColourSelection;
        public event Action<Colour> OnColourChange;

        /// <summary>Host side: the user picks a colour.</summary>
        public void Select(Colour _colour)
        {
            ColourSelection = _colour;
            OnColourChange?.Invoke(_colour);
        }
    }

    public static class ToolWidget
    {
        public class ZoomWidget
        {
            public readonly Button GridToggleButton = new Button();
            public readonly GridSettings GridSettingsGadget = new GridSettings();
            /// <summary>Host side: raised with GridSettingsGadget when the grid settings open and close.</summary>
            public readonly SystemWeakEvent<GridSettings> OnGridSettingsOpened = new SystemWeakEvent<GridSettings>(), OnGridSettingsClosed = new SystemWeakEvent<GridSettings>();

            public class GridSettings
            {
                public readonly Slider AlphaSlider = new Slider();
                public readonly NumericTextBox GridSizeX = new NumericTextBox(), GridSizeY = new NumericTextBox();
                public readonly CheckBox SnapToGrid = new CheckBox();
                public readonly ColourPalette ColourPalette = new ColourPalette();
            }
        }
    }

    public record ContextMenuEntry(string key, string text, Action action);

    public class ContextMenu
    {
        /// <summary>Host side: the entries in menu order; a separator has no key.</summary>
        public readonly List<ContextMenuEntry> Entries = new List<ContextMenuEntry>();

        public void InsertLocalisedEntry(int _index, string _key, string _shortcut, string _text, Action _action)
        {
            Entries.Insert(_index, new ContextMenuEntry(_key, _text, _action));
        }

        public void InsertSeparator(int _index)
        {
            Entries.Insert(_index, new ContextMenuEntry(null, "-", null));
        }
    }
}

namespace SolbeTec.GUI.Gadgets.SplineEd
{
    public enum CurveType
    {
        LINEAR,
        CATMULLROM,
    }

    public class SplineCurve
    {
        public readonly List<point> ControlPoints = new List<point>();
        public bool isClosed;
    }

    public class SplineEditor : GUIBase
    {
        private const float PickRadius = 8;

        public readonly SplineCurve Curve = new SplineCurve();
        /// <summary>Raised when the user's edit changed the curve.</summary>
        public readonly SystemWeakEvent OnSplineChanged = new SystemWeakEvent();
        /// <summary>Host side: raised on escape, true to take back the point just placed.</summary>
        public readonly SystemWeakEvent<bool> OnEscape = new SystemWeakEvent<bool>();
        public readonly List<int> SelectedAnchors = new List<int>();
        protected readonly ContextMenu m_contextMenu;
        protected int m_activeAnchor = -1;

        public CurveType CurveType { get; set; }
        public int Smoothness { get; set; }
        public ToolWidget.ZoomWidget ZoomWidget { get; }
        public bool ShowGrid { get; set; }
        public Colour GridColour { get; set; } = new Colour(255, 255, 255, 64);
        public int GridX { get; set; } = 16;
        public int GridY { get; set; } = 16;
        public bool SnapToGrid { get; set; }
        public bool ShowRulers { get; set; }
        public Colour LineColour { get; set; } = new Colour(255, 255, 255, 255);
        public virtual bool ShowAnchorPoints => true;

        /// <summary>Host side: the menu a right click shows.</summary>
        public ContextMenu ContextMenu => m_contextMenu;

        /// <summary>An editable editor has a context menu, with the editor's own two entries.</summary>
        public SplineEditor(bool _withToolWidget, bool _editable)
        {
            ZoomWidget = _withToolWidget ? new ToolWidget.ZoomWidget() : null;
            if (_editable)
            {
                m_contextMenu = new ContextMenu();
                m_contextMenu.InsertLocalisedEntry(0, "SplineEditor_ContextMenu_SelectAll", string.Empty, "Select All", () => SelectedAnchors.AddRange(Enumerable.Range(0, Curve.ControlPoints.Count).Except(SelectedAnchors).ToList()));
                m_contextMenu.InsertLocalisedEntry(1, "SplineEditor_ContextMenu_Deselect", string.Empty, "Deselect", DeselectSelected);
            }
        }

        public void UpdateSpline(List<point> _points, bool _raiseChanged)
        {
            Curve.ControlPoints.Clear();
            Curve.ControlPoints.AddRange(_points);
            if (_raiseChanged)
            {
                OnSplineChanged.Throw();
            }
        }

        /// <summary>Host side: the user places a control point.</summary>
        public void AddControlPoint(point _point)
        {
            Curve.ControlPoints.Add(_point);
            OnSplineChanged.Throw();
        }

        /// <summary>Host side: the user drags a control point.</summary>
        public void MoveControlPoint(int _index, point _point)
        {
            Curve.ControlPoints[_index] = _point;
            OnSplineChanged.Throw();
        }

        /// <summary>No view is drawn, so there is nothing to pan.</summary>
        public void PanToSpline()
        {
        }

        public void Reverse()
        {
            Curve.ControlPoints.Reverse();
            OnSplineChanged.Throw();
        }

        /// <summary>Mirrors x about the curve's bounds.</summary>
        public void Mirror()
        {
            float sum = Curve.ControlPoints.Min(_p => _p.x) + Curve.ControlPoints.Max(_p => _p.x);
            Curve.ControlPoints.ForEach(_p => _p.x = sum - _p.x);
            OnSplineChanged.Throw();
        }

        /// <summary>Flips y about the curve's bounds.</summary>
        public void Flip()
        {
            float sum = Curve.ControlPoints.Min(_p => _p.y) + Curve.ControlPoints.Max(_p => _p.y);
            Curve.ControlPoints.ForEach(_p => _p.y = sum - _p.y);
            OnSplineChanged.Throw();
        }

        public void SelectPoint(int _index)
        {
            SelectedAnchors.Add(_index);
        }

        public void DeselectSelected()
        {
            SelectedAnchors.Clear();
        }

        /// <summary>The control point within the pick radius of the cursor, else -1.</summary>
        public int GetPointUnderCursor(point _cursor)
        {
            return Curve.ControlPoints.FindIndex(_p => Distance(_p.x, _p.y, _cursor.x, _cursor.y) <= PickRadius);
        }

        /// <summary>Whether the cursor is within the pick radius of a segment between consecutive points.</summary>
        public bool PointOverSegment(ipoint _cursor, out int _segment, out point _closest)
        {
            for (_segment = 0; _segment < Curve.ControlPoints.Count - 1; _segment++)
            {
                point a = Curve.ControlPoints[_segment], b = Curve.ControlPoints[_segment + 1];
                float dx = b.x - a.x, dy = b.y - a.y, lengthSquared = dx * dx + dy * dy;
                float t = lengthSquared == 0 ? 0 : Math.Clamp(((_cursor.x - a.x) * dx + (_cursor.y - a.y) * dy) / lengthSquared, 0, 1);
                _closest = new point(a.x + t * dx, a.y + t * dy);
                if (Distance(_closest.x, _closest.y, _cursor.x, _cursor.y) <= PickRadius)
                {
                    return true;
                }
            }
            _segment = -1;
            _closest = null;
            return false;
        }

        public point GetPoint(int _index) => _index >= 0 && _index < Curve.ControlPoints.Count ? Curve.ControlPoints[_index] : null;

        private static float Distance(float _x1, float _y1, float _x2, float _y2) => MathF.Sqrt((_x1 - _x2) * (_x1 - _x2) + (_y1 - _y2) * (_y1 - _y2));
    }
}

namespace SolbeTec.GUI.Gadgets.Containers
{
    /// <summary>A tab; its panel is its first child.</summary>
    public class TabItem : GUIBase
    {
        public GUIBase TabPanel => children.FirstOrDefault();
    }

    /// <summary>The tabs are its TabItem children.</summary>
    public class TabControl : GUIBase
    {
        public TabItem ActiveTab { get; private set; }

        public int TabCount => children.OfType<TabItem>().Count();

        public TabItem GetTab(int _index) => children.OfType<TabItem>().ElementAt(_index);

        public void ActivateTab(TabItem _tab)
        {
            ActiveTab = _tab;
        }
    }

    /// <summary>Holds the workspace TabItems.</summary>
    public class WorkspaceArea : GUIBase
    {
    }
}

namespace SolbeTec.GUI.Gadgets.Documents
{
    using SolbeTec.GUI.Gadgets.Containers;

    public enum eDocumentType
    {
        Script,
        FragmentShader,
        VertexShader,
    }

    /// <summary>A window of documents; its columns are its TabControl children.</summary>
    public class DocumentWindow : Window
    {
        public bool Closing;

        public int ColumnCount => children.OfType<TabControl>().Count();

        public TabControl GetTabControl(int _column) => children.OfType<TabControl>().ElementAt(_column);
    }

    public class DocumentTabItem : TabItem
    {
        public ResourceBase LookupResource;
        public eDocumentType DocumentType;
    }
}

namespace SolbeTec.GUI.Gadgets.TextEditor
{
    public class DocumentView
    {
        public int Line, Column;

        public void SetCursorToPosition(int _column, int _line)
        {
            Column = _column;
            Line = _line;
        }
    }

    /// <summary>A code editor showing one document.</summary>
    public class TextEditorPanel : GUIBase, IBookmarkable
    {
        public DocumentLink Link;
        public readonly DocumentView DocumentView = new DocumentView();

        public Bookmark MakeBookmark() => new Document2Bookmark(Link, DocumentView.Line);
    }
}
