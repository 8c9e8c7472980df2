// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
using System;
using System.Runtime.CompilerServices;

namespace Godot
{
    public class SignalAwaiter : INotifyCompletion
    {
        private object[] _result;
        private Action _continuation;

        public SignalAwaiter(Object source, string signal)
        {
            source.AwaitSignal(signal, args =>
            {
                _result = args;
                IsCompleted = true;
                _continuation?.Invoke();
            });
        }

        public bool IsCompleted { get; private set; }

        public SignalAwaiter GetAwaiter() => this;

        public object[] GetResult() => _result;

        public void OnCompleted(Action continuation)
        {
            if (IsCompleted) continuation();
            else _continuation = continuation;
        }
    }
}
