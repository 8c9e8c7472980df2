// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Godot
{
    public class Object : IDisposable
    {
        private readonly Dictionary<string, List<(Object Target, string Method, object[] Binds)>> _signals =
            new Dictionary<string, List<(Object, string, object[])>>();

        private readonly List<(string Signal, Action<object[]> Action)> _awaiters = new List<(string, Action<object[]>)>();

        internal bool Freed { get; set; }

        internal void AwaitSignal(string signal, Action<object[]> action)
        {
            lock (_awaiters) _awaiters.Add((signal, action));
        }

        public Error Connect(string signal, Object target, string method, Collections.Array binds = null, uint flags = 0)
        {
            if (!_signals.TryGetValue(signal, out var list))
                _signals[signal] = list = new List<(Object, string, object[])>();
            if (list.Any(c => c.Target == target && c.Method == method))
                return Error.InvalidParameter;
            list.Add((target, method, binds?.ToArray() ?? System.Array.Empty<object>()));
            return Error.Ok;
        }

        public void Disconnect(string signal, Object target, string method)
        {
            if (!_signals.TryGetValue(signal, out var list) || list.RemoveAll(c => c.Target == target && c.Method == method) == 0)
                GD.PrintErr($"Disconnecting nonexistent signal '{signal}' to '{method}'.");
        }

        public bool IsConnected(string signal, Object target, string method)
            => _signals.TryGetValue(signal, out var list) && list.Any(c => c.Target == target && c.Method == method);

        public void EmitSignal(string signal, params object[] args)
        {
            (string, Action<object[]>)[] awaiting;
            lock (_awaiters)
            {
                awaiting = _awaiters.Where(a => a.Signal == signal).ToArray();
                _awaiters.RemoveAll(a => a.Signal == signal);
            }
            foreach (var (_, action) in awaiting) Guard(() => action(args));

            if (!_signals.TryGetValue(signal, out var list)) return;
            foreach (var (target, method, binds) in list.ToArray())
            {
                if (!IsInstanceValid(target)) continue;
                Guard(() => target.CallMethod(method, args.Concat(binds).ToArray()));
            }
        }

        public object Call(string method, params object[] args) => CallMethod(method, args);

        public void CallDeferred(string method, params object[] args)
        {
            MessageQueue.Push(() =>
            {
                if (IsInstanceValid(this)) CallMethod(method, args);
            });
        }

        public SignalAwaiter ToSignal(Object source, string signal) => new SignalAwaiter(source, signal);

        public static bool IsInstanceValid(Object instance) => instance != null && !instance.Freed;

        public virtual void _Notification(int what) { }

        public void Dispose()
        {
            if (this is not Node) Freed = true;
        }

        // Runs a callback the way the engine runs one: an exception is printed and reported, and the frame goes on.
        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
                GD.ReportUnhandled(e);
            }
        }

        internal object CallMethod(string method, object[] args)
        {
            var type = GetType();
            // A method that is missing, or that cannot take this many arguments, throws here.
            // Godot's Call reports an error and returns null instead.
            var methodInfo = FindMethod(type, method, args.Length) ?? FindMethod(type, ToPascalCase(method), args.Length);
            if (methodInfo == null)
                throw new MissingMethodException($"{type.Name}.{method} with {args.Length} argument(s) is not a method of this object.");

            var parameters = methodInfo.GetParameters();
            var callArgs = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
                callArgs[i] = i < args.Length ? ConvertArg(args[i], parameters[i].ParameterType) : parameters[i].DefaultValue;

            try
            {
                return methodInfo.Invoke(this, callArgs);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name)
                    .FirstOrDefault(m =>
                    {
                        var p = m.GetParameters();
                        return p.Length >= argCount && p.Skip(argCount).All(x => x.IsOptional);
                    });
                if (found != null) return found;
            }
            return null;
        }

        private static object ConvertArg(object value, Type type)
        {
            if (type.IsByRef) type = type.GetElementType();
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return System.Convert.ChangeType(value, type);
            return value;
        }

        internal static string ToPascalCase(string name)
        {
            var sb = new StringBuilder();
            foreach (var part in name.Split('_', StringSplitOptions.RemoveEmptyEntries))
                sb.Append(char.ToUpperInvariant(part[0])).Append(part.Substring(1));
            return sb.ToString();
        }
    }

    public class Reference : Object { }

    // The engine's queue of deferred calls: filled from any thread, run at the end of a frame.
    internal static class MessageQueue
    {
        private static readonly ConcurrentQueue<Action> Queue = new ConcurrentQueue<Action>();

        public static void Push(Action action) => Queue.Enqueue(action);

        private static readonly List<Node> FreeQueue = new List<Node>();

        public static void Flush()
        {
            // Calls deferred while flushing run in the same flush, as in the engine's message queue.
            while (Queue.TryDequeue(out var action))
                Object.Guard(action);
        }

        public static void PushFree(Node node)
        {
            lock (FreeQueue) FreeQueue.Add(node);
        }

        public static bool IsQueuedForDeletion(Node node)
        {
            lock (FreeQueue) return FreeQueue.Contains(node);
        }

        public static void FlushFree()
        {
            Node[] nodes;
            lock (FreeQueue)
            {
                nodes = FreeQueue.ToArray();
                FreeQueue.Clear();
            }
            foreach (var node in nodes) node.FreeNode();
        }
    }

    public enum Error
    {
        Ok = 0,
        Failed = 1,
        InvalidParameter = 31,
        FileNotFound = 7,
        FileCantOpen = 12,
        FileEof = 18,
    }
}
