// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
// Resources are blank placeholders of the asked type that keep their path.
using System;
using System.Collections.Generic;
using System.IO;

namespace Godot
{
    public class Resource : Reference
    {
        public string ResourcePath { get; set; } = string.Empty;

        public Resource Duplicate(bool subresources = false)
        {
            // The subresources argument is ignored, so nested resources stay shared. Only a
            // subclass's CopyInto copies anything, where Godot deep-copies subresources when the
            // argument is true.
            var copy = (Resource)MemberwiseClone();
            copy.CopyInto();
            return copy;
        }

        internal virtual void CopyInto() { }
    }

    public static class ResourceLoader
    {
        private static readonly Dictionary<string, Resource> Cache = new Dictionary<string, Resource>();

        public static Resource Load(string path, string typeHint = "", bool noCache = false)
        {
            // noCache and typeHint are ignored. Every path gives a new blank resource that is
            // cached, even for a file that does not exist, whereas Godot honours noCache and gives
            // null for a missing file.
            string ext = Path.GetExtension(path).ToLowerInvariant();
            Type type = ext switch
            {
                ".tscn" or ".scn" => typeof(PackedScene),
                ".png" or ".jpg" or ".svg" or ".webp" => typeof(StreamTexture),
                ".mesh" => typeof(ArrayMesh),
                ".wav" or ".ogg" or ".mp3" => typeof(AudioStream),
                ".ttf" or ".otf" => typeof(DynamicFont),
                _ => typeof(Resource),
            };
            return Load(path, type);
        }

        public static T Load<T>(string path, string typeHint = "", bool noCache = false) where T : class
        {
            var type = typeof(T);
            if (type == typeof(Texture)) type = typeof(StreamTexture);
            else if (type == typeof(Mesh)) type = typeof(ArrayMesh);
            else if (type == typeof(Font)) type = typeof(DynamicFont);
            else if (type == typeof(Material)) type = typeof(SpatialMaterial);
            return Load(path, type) as T;
        }

        public static ResourceInteractiveLoader LoadInteractive(string path, string typeHint = "")
            => new ResourceInteractiveLoader(path);

        private static Resource Load(string path, Type type)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue(path, out var cached) && type.IsInstanceOfType(cached)) return cached;
                var resource = (Resource)Activator.CreateInstance(type);
                resource.ResourcePath = path;
                Cache[path] = resource;
                return resource;
            }
        }
    }

    // Steps through a few stages, then returns Error.FileEof with the resource loaded.
    public class ResourceInteractiveLoader : Reference
    {
        private const int Stages = 4;
        private readonly string _path;
        private int _stage;

        internal ResourceInteractiveLoader(string path)
        {
            _path = path;
        }

        public int GetStageCount() => Stages;

        public Error Poll()
        {
            if (_stage >= Stages) return Error.FileEof;
            _stage++;
            return _stage >= Stages ? Error.FileEof : Error.Ok;
        }

        public Resource GetResource() => _stage >= Stages ? ResourceLoader.Load(_path) : null;
    }

    // Instance() creates the script class named like the scene file (Shelf.tscn -> Shelf), else T.
    public class PackedScene : Resource
    {
        public Node Instance(GenEditState editState = GenEditState.Disabled) => Instance<Node>();

        public T Instance<T>(GenEditState editState = GenEditState.Disabled) where T : class
        {
            string name = Path.GetFileNameWithoutExtension(ResourcePath);
            var type = ScriptClasses.Find(name, typeof(T))
                ?? (typeof(Node).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract ? typeof(T) : typeof(Node));
            // Only one node is made, with no children, where Godot builds the whole node tree
            // saved in the scene.
            var node = (Node)Activator.CreateInstance(type);
            node.Name = name;
            return (T)(object)node;
        }

        public enum GenEditState { Disabled, Instance, Main }
    }

    public class Texture : Resource
    {
        [Flags]
        public enum FlagsEnum : uint { Mipmaps = 1, Repeat = 2, Filter = 4, Default = 7 }

        public uint Flags { get; set; } = (uint)FlagsEnum.Default;
    }

    public class StreamTexture : Texture { }

    public class ViewportTexture : Texture { }

    public class Material : Resource { }

    public class SpatialMaterial : Material
    {
        public Color AlbedoColor { get; set; } = new Color(1, 1, 1);
    }

    public class ShaderMaterial : Material
    {
        private readonly Dictionary<string, object> _params = new Dictionary<string, object>();

        public void SetShaderParam(string param, object value) => _params[param] = value;
    }

    // Keeps one SpatialMaterial per surface.
    public class Mesh : Resource
    {
        /// <summary>
        /// Every mesh has exactly two surfaces, so index 2 or higher throws. Godot's meshes have as
        /// many surfaces as were loaded.
        /// </summary>
        private Material[] _materials = { new SpatialMaterial(), new SpatialMaterial() };

        public Material SurfaceGetMaterial(int surfIdx) => _materials[surfIdx];

        public void SurfaceSetMaterial(int surfIdx, Material material) => _materials[surfIdx] = material;

        /// <summary>
        /// This always returns an empty box; Godot returns the mesh's real bounds.
        /// </summary>
        public AABB GetAabb() => new AABB();

        internal override void CopyInto() => _materials = (Material[])_materials.Clone();
    }

    public class ArrayMesh : Mesh { }

    public class AudioStream : Resource { }

    public class Font : Resource
    {
        public const float CharWidth = 8f;

        /// <summary>
        /// Each character counts as 8 units wide and a line as 16 high, whatever the text. Godot
        /// measures the font's real glyphs.
        /// </summary>
        public Vector2 GetStringSize(string @string) => new Vector2(CharWidth * (@string?.Length ?? 0), 16f);
    }

    public class DynamicFont : Font { }
}
