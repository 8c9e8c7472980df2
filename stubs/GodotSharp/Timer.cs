// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
namespace Godot
{
    // Counts frame time; emits "timeout" when it runs out, and starts again unless one-shot.
    public class Timer : Node
    {
        private float _timeLeft;
        private bool _started;

        public float WaitTime { get; set; } = 1f;

        public bool OneShot { get; set; }

        public bool Autostart { get; set; }

        public void Start(float timeSec = -1f)
        {
            if (timeSec > 0) WaitTime = timeSec;
            _timeLeft = WaitTime;
            _started = true;
        }

        public void Stop() => _started = false;

        public bool IsStopped() => !_started;

        public override void _Ready()
        {
            if (Autostart) Start();
        }

        internal override void InternalProcess(float delta)
        {
            if (!_started) return;
            _timeLeft -= delta;
            if (_timeLeft > 0) return;

            if (OneShot) _started = false;
            else _timeLeft += WaitTime;
            EmitSignal("timeout");
        }
    }
}
