// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
namespace Godot
{
    // Has no animation data: a played animation finishes at once ("animation_finished" is emitted deferred).
    public class AnimationPlayer : Node
    {
        public string CurrentAnimation { get; set; } = string.Empty;

        public float CurrentAnimationPosition { get; private set; }

        public void Play(string name = "", float customBlend = -1f, float customSpeed = 1f, bool fromEnd = false)
        {
            if (name == CurrentAnimation && IsPlaying()) return;
            CurrentAnimation = name;
            CurrentAnimationPosition = 0f;
            CallDeferred(nameof(Finish), name);
        }

        public void Stop(bool reset = true)
        {
            CurrentAnimation = string.Empty;
        }

        public bool IsPlaying() => !string.IsNullOrEmpty(CurrentAnimation);

        public void Advance(float delta)
        {
            CurrentAnimationPosition += delta;
        }

        private void Finish(string name)
        {
            if (name != CurrentAnimation) return;
            CurrentAnimation = string.Empty;
            EmitSignal("animation_finished", name);
        }
    }
}
