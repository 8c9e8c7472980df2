// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    // Interpolations run while the tween is started; each lands on its final value when its time is up.
    public class Tween : Node
    {
        /// <summary>
        /// Each interpolation is kept as a track that counts up its time in InternalProcess once
        /// Start is called, then sets the final value or makes the call a single time. Godot
        /// instead writes values between initialVal and finalVal every frame, using the chosen
        /// transition and ease, which this stub ignores.
        /// </summary>
        public enum TransitionType { Linear, Sine, Quint, Quart, Quad, Expo, Elastic, Cubic, Circ, Bounce, Back }

        public enum EaseType { In, Out, InOut, OutIn }

        private sealed class Track
        {
            public Object Target;
            public string Key;
            public float Elapsed;
            public float End;
            public Action Finish;
        }

        private readonly List<Track> _tracks = new List<Track>();
        private bool _active;

        public bool InterpolateProperty(Object @object, NodePath property, object initialVal, object finalVal, float duration,
            TransitionType transType = TransitionType.Linear, EaseType easeType = EaseType.InOut, float delay = 0f)
        {
            string key = property;
            return Add(@object, key, delay + duration, () => SetIndexed(@object, key, finalVal));
        }

        public bool InterpolateMethod(Object @object, string method, object initialVal, object finalVal, float duration,
            TransitionType transType = TransitionType.Linear, EaseType easeType = EaseType.InOut, float delay = 0f)
            => Add(@object, method, delay + duration, () => @object.CallMethod(method, new[] { finalVal }));

        public bool InterpolateCallback(Object @object, float duration, string callback, params object[] args)
            => Add(@object, callback, duration, () => @object.CallMethod(callback, args));

        public bool Start()
        {
            _active = true;
            return true;
        }

        public bool Stop(Object @object, string key = "")
        {
            _tracks.RemoveAll(t => t.Target == @object && (string.IsNullOrEmpty(key) || t.Key == key));
            return true;
        }

        public bool StopAll()
        {
            _active = false;
            return true;
        }

        internal override void InternalProcess(float delta)
        {
            if (!_active) return;
            foreach (var track in _tracks.ToArray())
            {
                track.Elapsed += delta;
                if (track.Elapsed < track.End) continue;
                _tracks.Remove(track);
                // Unlike Godot, this stub emits no tween_completed signal when a single track
                // finishes. Only tween_all_completed is emitted, once no tracks are left.
                if (IsInstanceValid(track.Target)) Guard(track.Finish);
            }
            if (_tracks.Count > 0) return;
            _active = false;
            EmitSignal("tween_all_completed");
        }

        private bool Add(Object target, string key, float end, Action finish)
        {
            _tracks.Add(new Track { Target = target, Key = key, End = end, Finish = finish });
            return true;
        }

        // An engine property name such as "rect_position", "modulate:a" or "rect_global_position:x".
        internal static void SetIndexed(Object target, string path, object value)
        {
            var parts = path.Split(':');
            var property = target.GetType().GetProperty(ToPascalCase(parts[0]))
                ?? throw new MissingMemberException(target.GetType().Name, parts[0]);
            if (parts.Length == 1)
            {
                property.SetValue(target, ConvertTo(value, property.PropertyType));
                return;
            }

            object boxed = property.GetValue(target);
            var field = boxed.GetType().GetField(parts[1]) ?? throw new MissingMemberException(boxed.GetType().Name, parts[1]);
            field.SetValue(boxed, ConvertTo(value, field.FieldType));
            property.SetValue(target, boxed);
        }

        private static object ConvertTo(object value, Type type)
            => value is IConvertible && type.IsPrimitive ? System.Convert.ChangeType(value, type) : value;
    }
}
