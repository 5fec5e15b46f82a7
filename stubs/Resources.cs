// Stand-in for the IDE: its resource classes, their metadata, name rules and creation, the open
// project, and asset icons.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using SolbeTec.Core;
using SolbeTec.KeyboardShortcuts;

namespace SolbeTec.Resources
{
    public interface IChangeable
    {
    }

    public class ResourceBase : IChangeable
    {
        public string name;
        private readonly List<Action<object, string>> m_watchers = new List<Action<object, string>>();

        public void StartWatchingForChange(Action<object, string> _handler) => m_watchers.Add(_handler);

        public void StopWatchingForChange(Action<object, string> _handler) => m_watchers.Remove(_handler);

        public void Throw_Change(string _property)
        {
            foreach (Action<object, string> watcher in m_watchers.ToList())
            {
                watcher(this, _property);
            }
        }
    }

    public interface IProvideText
    {
        List<DocumentLink> DocumentLinks { get; }
    }

    public class DocumentLink
    {
        public readonly ResourceBase Resource;
        /// <summary>The document's file.</summary>
        public readonly string Path;

        public DocumentLink(ResourceBase _resource, string _path)
        {
            Resource = _resource;
            Path = _path;
        }
    }

    public abstract class GMRItem : ResourceBase { }
    public abstract class GMRLayer : GMRItem { }
    public abstract class GMRUIContainer : GMRLayer { }

    public class GMProject : ResourceBase { }
    public class GMFolder : ResourceBase { }
    public class GMNotes : ResourceBase, IProvideText { public List<DocumentLink> DocumentLinks { get; } = new List<DocumentLink>(); }
    public class GMScript : ResourceBase, IProvideText { public List<DocumentLink> DocumentLinks { get; } = new List<DocumentLink>(); }
    public class GMShader : ResourceBase, IProvideText { public List<DocumentLink> DocumentLinks { get; } = new List<DocumentLink>(); }
    public class GMTimeline : ResourceBase { }
    public class GMMoment : ResourceBase { }
    public class GMExtension : ResourceBase { }
    public class GMExtensionFunction : ResourceBase { }
    public class GMExtensionConstant : ResourceBase { }
    public class GMFont : ResourceBase { }
    public class GMObject : ResourceBase { }
    public class GMRoom : ResourceBase { }
    public class GMRoomUI : ResourceBase { }
    public class GMSequence : ResourceBase { }
    public class GMTileSet : ResourceBase { }
    public class GMAnimCurve : ResourceBase { }
    public class GMParticleSystem : ResourceBase { }
    public class GMPSEmitter : ResourceBase { }
    public class GMIncludedFile : ResourceBase { }
    public class GMSound : ResourceBase { }
    public class GMSprite : ResourceBase { }
    public class GMAudioGroup : ResourceBase { }
    public class GMTextureGroup : ResourceBase { }
    public class GMRInstance : GMRItem { }
    public class GMRSpriteGraphic : GMRItem { }
    public class GMRSequenceGraphic : GMRItem { }
    public class GMRParticleSystem : GMRItem { }
    public class GMRTextItem : GMRItem { }
    public class GMRAssetLayer : GMRLayer { }
    public class GMRBackgroundLayer : GMRLayer { }
    public class GMRInstanceLayer : GMRLayer { }
    public class GMRTileLayer : GMRLayer { }
    public class GMREffectLayer : GMRLayer { }
    public class GMRUIEffectLayer : GMRLayer { }
    public class GMRUILayer : GMRUIContainer { }
    public class GMRFlexPanel : GMRUIContainer { }
    public class GMRUIFolder : GMRUIContainer { }

    public enum ePathKind
    {
        Straight,
        Smooth,
    }

    public class PathPoint
    {
        public float x, y, speed;

        public PathPoint(float _x, float _y, float _speed)
        {
            x = _x;
            y = _y;
            speed = _speed;
        }
    }

    public class GMPath : ResourceBase
    {
        private List<PathPoint> m_points = new List<PathPoint>();
        public ePathKind kind;
        public int precision = 4;
        public bool closed;

        public List<PathPoint> points
        {
            get => m_points;
            set { m_points = value; Throw_Change("points"); }
        }
    }

    public class GMRPathLayer : GMRLayer
    {
        private GMPath m_path;
        private uint m_colour = 0xFFFFFFFF;

        public GMPath pathId
        {
            get => m_path;
            set { m_path = value; Throw_Change("pathId"); }
        }

        public uint colour
        {
            get => m_colour;
            set { m_colour = value; Throw_Change("colour"); }
        }
    }

    public enum ContainerSorting
    {
        None,
    }

    public class ProjectInfo
    {
        /// <summary>The open project, null while none is open.</summary>
        public static ProjectInfo Current { get; private set; }

        public readonly string Folder;
        public readonly List<ResourceBase> Resources;

        private ProjectInfo(string _folder, IEnumerable<ResourceBase> _resources)
        {
            Folder = _folder;
            Resources = _resources.ToList();
        }

        public IEnumerable<ResourceBase> GetResources(ContainerSorting _sorting, bool _includeChildren) => Resources;

        /// <summary>Host side: opens a project; it has not finished loading yet.</summary>
        public static ProjectInfo Open(string _folder, params ResourceBase[] _resources)
        {
            IDE.IsProjectLoadingComplete = false;
            return Current = new ProjectInfo(_folder, _resources);
        }

        /// <summary>Host side: closes the open project.</summary>
        public static void Close()
        {
            Current = null;
            IDE.IsProjectLoadingComplete = false;
            IDE.OnProjectClosed.Throw();
        }
    }

    public delegate bool ValidateResourceName(ResourceBase _resource, string _name);

    public class ResourceMetaData
    {
        public readonly Type type;
        public ValidateResourceName nameValidator;

        /// <summary>Host side: what SetUserData gave.</summary>
        public object UserData { get; private set; }

        public ResourceMetaData(Type _type)
        {
            type = _type;
        }

        public void SetUserData(object _data)
        {
            UserData = _data;
        }
    }

    public static class SerialiseInfo
    {
        private static readonly List<ResourceMetaData> ms_metaData = typeof(ResourceBase).Assembly.GetTypes()
            .Where(_t => _t.IsSubclassOf(typeof(ResourceBase)) && !_t.IsAbstract)
            .Select(_t => new ResourceMetaData(_t))
            .ToList();

        public static IEnumerable<ResourceMetaData> MetaData() => ms_metaData;

        public static ResourceMetaData GetMetaData<T>() => GetMetaData(typeof(T).Name);

        /// <summary>The metadata of the resource class of that name; null for an unknown name.</summary>
        public static ResourceMetaData GetMetaData(string _typeName) => ms_metaData.FirstOrDefault(_md => _md.type.Name == _typeName);
    }

    public class IDEAssetData
    {
        public readonly string icon, editorCommand;
        public readonly int sortOrder;
        public readonly List<string> additionalEditorCommands = new List<string>();
        public string localisedName, singularName, CreationHotkeyName;

        public IDEAssetData(ResourceMetaData _metaData, string _localisedName, string _icon, string _editorCommand, object _context, int _sortOrder)
        {
            localisedName = _localisedName;
            icon = _icon;
            editorCommand = _editorCommand;
            sortOrder = _sortOrder;
        }

        /// <summary>A primary type is one with an editor of its own.</summary>
        public bool isPrimary => editorCommand != null;

        public void AddAdditionalEditorCommand(string _command)
        {
            additionalEditorCommands.Add(_command);
        }
    }

    /// <summary>Every rule needs a name; the unique rule also refuses one another resource of the open project has.</summary>
    public static class ResourceValidation
    {
        public static bool UniqueResourceNameValidator(ResourceBase _resource, string _name)
        {
            return HasName(_name) && ProjectInfo.Current?.Resources.Any(_r => _r != _resource && _r.name == _name) != true;
        }

        public static bool RoomInstanceNameValidator(ResourceBase _resource, string _name) => HasName(_name);
        public static bool FolderNameValidator(ResourceBase _resource, string _name) => HasName(_name);
        public static bool RoomLayerNameValidator(ResourceBase _resource, string _name) => HasName(_name);
        public static bool RoomUILayerNameValidator(ResourceBase _resource, string _name) => HasName(_name);
        public static bool ExtensionFunctionNameValidator(ResourceBase _resource, string _name) => HasName(_name);
        public static bool ExtensionConstantNameValidator(ResourceBase _resource, string _name) => HasName(_name);
        public static bool NotesNameValidator(ResourceBase _resource, string _name) => HasName(_name);

        private static bool HasName(string _name) => !string.IsNullOrEmpty(_name);
    }

    public static class ResourceCreation
    {
        private static readonly Dictionary<Type, Func<ResourceBase>> ms_callbacks = new Dictionary<Type, Func<ResourceBase>>();

        /// <summary>Each type with asset data can then create a new resource in the open project.</summary>
        public static void SetCreationCallbacks()
        {
            foreach (ResourceMetaData metaData in SerialiseInfo.MetaData().Where(_md => _md.UserData is IDEAssetData))
            {
                ms_callbacks[metaData.type] = () => CreateInProject(metaData.type);
            }
        }

        internal static ResourceBase Create(Type _type) => ms_callbacks.TryGetValue(_type, out Func<ResourceBase> callback) ? callback() : null;

        private static ResourceBase CreateInProject(Type _type)
        {
            if (ProjectInfo.Current == null)
            {
                return null;
            }
            ResourceBase resource = (ResourceBase)Activator.CreateInstance(_type);
            int number = 1;
            while (ProjectInfo.Current.Resources.Any(_r => _r.name == _type.Name.Substring(2) + number))
            {
                number++;
            }
            resource.name = _type.Name.Substring(2) + number;
            ProjectInfo.Current.Resources.Add(resource);
            return resource;
        }
    }

    public static class ResourceMenuHelper
    {
        /// <summary>A global shortcut for each non-empty creation hotkey name, which creates one.</summary>
        public static void RegisterCreateResourceShortcuts()
        {
            foreach (ResourceMetaData metaData in SerialiseInfo.MetaData())
            {
                if (metaData.UserData is IDEAssetData assetData && !string.IsNullOrEmpty(assetData.CreationHotkeyName))
                {
                    KeyboardShortcutManager.RegisterShortcut(new GlobalShortcut(assetData.CreationHotkeyName, () => ResourceCreation.Create(metaData.type)));
                }
            }
        }
    }
}

namespace SolbeTec.Graphics
{
    /// <summary>An icon: a glyph of an icon font. Its text form is the array ["font", "glyph"].</summary>
    public class IconTTF
    {
        /// <summary>Icon names and their glyph codes in the IDE's default icon font.</summary>
        public static readonly Dictionary<string, int> Indirection = new Dictionary<string, int>();

        private readonly string m_font, m_glyph;

        public IconTTF(string _font, string _glyph)
        {
            m_font = _font;
            m_glyph = _glyph;
        }

        /// <summary>An icon for a name in Indirection or for the array form, else null.</summary>
        public static IconTTF FromString(string _text)
        {
            if (Indirection.TryGetValue(_text, out int glyph))
            {
                return new IconTTF(null, char.ConvertFromUtf32(glyph));
            }
            try
            {
                string[] parts = _text.StartsWith("[") ? JsonSerializer.Deserialize<string[]>(_text) : null;
                return parts?.Length == 2 ? new IconTTF(parts[0], parts[1]) : null;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public override string ToString() => JsonSerializer.Serialize(new[] { m_font, m_glyph });
    }
}
