/*
 * Full-screen panel that runs the tutorials from TutorialList in order, one step at a time.
 * OnBeginTimer_Timeout loads the tutorial at the current index, and NextStep sets up the UI for
 * its current step: a pointer box over a 2D or 3D tap target, a swipe area with an animated hint,
 * or polling only for a satisfy step. Completion comes from the touch button's signal or from
 * _Process polling the active swipe or satisfy step. Both paths tell the tutorial the step is done
 * and restart the timer, whose timeout calls NextStep again, and a finished tutorial moves the
 * index on to the next one.
 */
using Godot;

namespace Tutorial
{
    public sealed class TutorialOverlay : Panel
    {
        /// <summary>
        /// Set in _Ready; the TutorialList lambdas reach the overlay through it.
        /// </summary>
        public static TutorialOverlay Current { get; private set; }
        private Timer timer;
        private Tween tween;
        private Control swipeBox;
        private Control pointerBox;
        private Control swipeArea;
        private BubbleDialog bubbleDialog;

        private Tutorial tutorial;
        private Vector2 totalSwipe = Vector2.Zero;
        /// <summary>
        /// Index into TutorialList.Tutorials of the tutorial being run.
        /// </summary>
        private int index;
        private bool swipeMode = false;
        /// <summary>
        /// The step fields hold what _Process is polling; null means no step of that kind is
        /// active.
        /// </summary>
        private SwipeStep swipeStep;
        private Swipe3dStep swipe3dStep;
        private SatisfyStep satisfyStep;

        public override void _Ready()
        {
            Current = this;
            timer = GetNode<Timer>("Timer");
            tween = GetNode<Tween>("Tween");
            swipeBox = GetNode<Control>("SwipeBox");
            swipeArea = GetNode<Control>("SwipeArea");
            pointerBox = GetNode<Control>("PointerBox");
            bubbleDialog = GetNode<BubbleDialog>("BubbleDialog");
            // The panel draws at z 2 and its pointer, swipe hint and bubble at z 3, above lower-z
            // canvas items.
            VisualServer.CanvasItemSetZIndex(GetCanvasItem(), 2);
            VisualServer.CanvasItemSetZIndex(swipeBox.GetCanvasItem(), 3);
            VisualServer.CanvasItemSetZIndex(pointerBox.GetCanvasItem(), 3);
            VisualServer.CanvasItemSetZIndex(bubbleDialog.GetCanvasItem(), 3);
        }

        private void OnBeginTimer_Timeout()
        {
            tutorial = TutorialList.Tutorials[index];
            NextStep();
        }

        private void NextStep()
        {
            switch (tutorial.CurrentStep)
            {
                case TouchStep s:
                    // Active runs first, then the step's Position and Size place the pointer box.
                    s.Active();
                    pointerBox.RectPosition = s.Position;
                    pointerBox.RectSize = s.Size;
                    pointerBox.Show();
                    // Only the step named "First" gets the opening bubble, offset 40 px right and
                    // 25 px down from the target.
                    if (s.Name == "First")
                        ShowBubble("FIRST_MSG", s.Position + new Vector2(40, 25));
                    break;
                case Touch3dStep s:
                    pointerBox.RectPosition = s.Position;
                    // Touch3dStep.Size is static, so every 3D tap target gets the same box size.
                    pointerBox.RectSize = Touch3dStep.Size;
                    pointerBox.Show();
                    break;
                case SwipeStep s:
                    swipeStep = s;
                    swipeMode = true;
                    swipeArea.Show();
                    swipeArea.RectSize = s.SwipeArea.Size;
                    swipeArea.RectGlobalPosition = s.SwipeArea.Position;
                    // The hint box appears after 0.2 s and then slides from From to To over 0.8 s,
                    // starting at that same 0.2 s mark.
                    tween.InterpolateCallback(swipeBox, 0.2f, "show");
                    tween.InterpolateProperty(swipeBox, "rect_position", s.From, s.To, 0.8f, Tween.TransitionType.Sine, Tween.EaseType.InOut, 0.2f);
                    tween.Start();
                    break;
                case Swipe3dStep s:
                    swipe3dStep = s;
                    swipeMode = true;
                    // A 3D swipe accepts input over the whole game input area rather than a
                    // step-specific rect.
                    var rect = InGameUI.Current.GetInputAreaRect();
                    swipeArea.RectGlobalPosition = rect.Position;
                    swipeArea.RectSize = rect.Size;
                    swipeArea.Show();
                    s.Begin();
                    break;
                case SatisfyStep s:
                    s.Begin();
                    satisfyStep = s;
                    break;
                // No recognised current step means the tutorial has ended; the next one starts
                // immediately without the timer, and after the last one the overlay hides, clears
                // the beginner and new-game flags and saves.
                default:
                    index++;
                    Godot.GD.Print("Tutorial '" + tutorial.Name + "' Completed.");
                    if (index >= TutorialList.Tutorials.Count)
                    {
                        Hide();
                        Game.TaskTracker.BeginnerTaskEnd = false;
                        Game.Current.IsNewGame = false;
                        Game.Current.SaveAllDataDeferred();
                    }
                    else
                    {
                        tutorial = TutorialList.Tutorials[index];
                        NextStep();
                    }
                    break;
            }
        }

        public void ShowBubble(string text, Vector2 pos, bool legVisible = true)
        {
            bubbleDialog.Popup(text, pos, legVisible);
        }

        private void OnTouchButton_Pressed()
        {
            pointerBox.Hide();
            StepCompleteAndWaitNext();
            Audio.AudioManager.Play("ButtonPop");
        }

        private void StepCompleteAndWaitNext()
        {
            bubbleDialog.Hide();
            tutorial.StepCompleted();
            // Waits the next step's Delay before NextStep runs; when the tutorial has no next step
            // the wait is 0.5 s.
            timer.Start(tutorial.CurrentStep?.Delay ?? 0.5f);
        }

        private void OnTimer_Timeout()
        {
            NextStep();
        }

        public override void _Process(float delta)
        {
            // A 3D swipe counts as done only after its condition holds and the finger is lifted.
            if ((swipeStep != null && swipeStep.IsCompleted()) || (swipe3dStep != null && swipe3dStep.IsCompleted() && !swipe3dStep.Pressing))
            {
                swipeStep = null;
                swipe3dStep = null;
                swipeMode = false;
                swipeBox.Hide();
                swipeArea.Hide();
                // The hint is parked at (-100, -100) and its tween stopped so no leftover slide
                // moves it before the next swipe.
                swipeBox.RectPosition = new Vector2(-100, -100);
                tween.Stop(swipeBox, "");
                StepCompleteAndWaitNext();
            }
            else if (satisfyStep != null && satisfyStep.IsSatisfied())
            {
                satisfyStep = null;
                StepCompleteAndWaitNext();
            }
        }

        /// <summary>
        /// Only queues the alpha change; it runs once the Tween is started.
        /// </summary>
        private void FadeIn()
        {
            tween.InterpolateProperty(this, "modulate:a", 0f, 1f, 0.3f, Tween.TransitionType.Linear, Tween.EaseType.InOut);
        }

        private void FadeOut()
        {
            tween.InterpolateProperty(this, "modulate:a", 1f, 0f, 0.3f, Tween.TransitionType.Linear, Tween.EaseType.InOut);
        }

        private void OnSwipeArea_GUI_Input(InputEvent @event)
        {
            if (swipeMode)
            {
                // Events reach a step only in swipe mode, and whichever of the two steps is null
                // is skipped.
                swipeStep?.Swiping(@event);
                swipe3dStep?.Swiping(@event);
            }
            // The event is disposed after forwarding, so a step must not keep a reference to it.
            @event.Dispose();
        }
    }
}
