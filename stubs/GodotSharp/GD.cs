// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
using System;

namespace Godot
{
    public class UnhandledExceptionArgs : EventArgs
    {
        public UnhandledExceptionArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    public static class GD
    {
        private static readonly RandomNumberGenerator Rng = new RandomNumberGenerator();

        static GD()
        {
            Rng.Randomize();
        }

        // An exception thrown from a callback that the engine made.
        public static event EventHandler<UnhandledExceptionArgs> UnhandledException;

        public static T Load<T>(string path) where T : class => ResourceLoader.Load<T>(path);

        public static Resource Load(string path) => ResourceLoader.Load(path);

        public static void Print(params object[] what) => Console.WriteLine(string.Concat(what));

        public static void PrintErr(params object[] what) => Console.Error.WriteLine(string.Concat(what));

        public static float Randf()
        {
            lock (Rng) return Rng.Randf();
        }

        // The engine's hash of a value: for a string, the same in every run (djb2 over its characters).
        public static int Hash(object var)
        {
            uint hash = 5381;
            foreach (char c in var.ToString()) hash = (hash << 5) + hash + c;
            return (int)hash;
        }

        public static float Linear2Db(float linear) => (float)(Math.Log(linear) * 8.6858896380650365530225783783321);

        internal static void ReportUnhandled(Exception e)
        {
            PrintErr($"ERROR: {e.GetType().Name}: {e.Message}\n{e.StackTrace}");
            UnhandledException?.Invoke(null, new UnhandledExceptionArgs(e));
        }
    }
}
