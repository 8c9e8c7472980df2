using Godot;
using System;
using System.Collections.Generic;

namespace Tutorial
{
	/// <summary>
	/// Target is resolved on every read from the anchor control, so it can name a child created
	/// after the tutorial lists are built.
	/// </summary>
	public class RelativeTouchStep : TouchStep
	{
		private readonly Control control;

		private readonly Func<Control, Control> targetFunc;

		public override Control Target => targetFunc(control);

		public RelativeTouchStep(string name, Control control, Func<Control, Control> target,  Action<Control> action, int zIndex = 0, float delay = 0f)
			: base(name, null, action, zIndex, delay)
		{
			this.control = control;
			targetFunc = target;
		}
	}

	/// <summary>
	/// Begin must run before IsSatisfied: it resolves the target once, and the overlay then polls
	/// the condition.
	/// </summary>
	public class SatisfyStep : Step
	{
		private readonly Func<Node> targetFunc;

		private readonly Predicate<Node> condition;

		private readonly Action completed;

		public Node Target { get; private set; }

		public SatisfyStep(string name, Func<Node> target, Predicate<Node> condition, Action completed)
			: base(name, 0f)
		{
			targetFunc = target;
			this.condition = condition;
			this.completed = completed;
		}

		public void Begin()
		{
			Target = targetFunc();
		}

		public bool IsSatisfied()
		{
			return condition(Target);
		}

		public override void Completed()
		{
			completed?.Invoke();
		}
	}

	public abstract class Step
	{
		public string Name { get; }

		/// <summary>
		/// Seconds the overlay waits after the previous step completes before showing this one.
		/// </summary>
		public float Delay { get; }

		protected Step(string name, float delay)
		{
			Name = name;
			Delay = delay;
		}

		public virtual void Completed()
		{
		}
	}

	public class Swipe3dStep : Step
	{
		private readonly Action beginAction;

		private readonly Action endAction;

		private readonly Predicate<Spatial> condition;

		private readonly Func<LevelLayout, Spatial> targetFunc;

		public bool Pressing { get; private set; }

		public Swipe3dStep(string name, Func<LevelLayout, Spatial> target,
			Predicate<Spatial> condition, Action begin, Action end)
			: base(name, 0.5f)
		{
			targetFunc = target;
			beginAction = begin;
			endAction = end;
			this.condition = condition;
		}

		public void Begin()
		{
			beginAction?.Invoke();
		}

		public void Swiping(InputEvent @event)
		{
			// Only the first finger sets Pressing; the overlay completes the step only once it is
			// released. All input still reaches the camera and world.
			if (@event is InputEventScreenTouch evt && evt.Index == 0)
			{
				Pressing = evt.Pressed;
			}

			LevelManager.CameraController.ApplyInput(@event);
			LevelManager.World3dController.ApplyInput(@event);
		}

		public bool IsCompleted()
		{
			return condition(targetFunc(LevelManager.Layout));
		}

		public override void Completed()
		{
			endAction?.Invoke();
		}
	}

	public class SwipeStep : Step
	{
		private readonly Func<Control, Vector2> fromFunc;

		private readonly Func<Control, Vector2> toFunc;

		private readonly Func<Control, Rect2> swipeAreaFunc;

		public Control Target { get; }

		public Rect2 SwipeArea => swipeAreaFunc(Target);

		public Vector2 From => fromFunc(Target);

		public Vector2 To => toFunc(Target);

		public Predicate<Control> Condition { get; }

		public Action<Control, InputEvent> Action { get; }

		public SwipeStep(string name, Control target, Func<Control, Rect2> area, Func<Control, Vector2> from, Func<Control, Vector2> to,
			Action<Control, InputEvent> action, Predicate<Control> condition, float delay = 0f)
			: base(name, delay)
		{
			Target = target;
			Action = action;
			Condition = condition;

			fromFunc = from;
			toFunc = to;
			swipeAreaFunc = area;
		}

		public void Swiping(InputEvent @event)
		{
			// Once the condition holds, input is no longer forwarded to the target.
			if (IsCompleted())
			{
				return;
			}

			Action?.Invoke(Target, @event);
		}

		public bool IsCompleted()
		{
			return Condition(Target);
		}
	}

	public class Touch3dStep : Step
	{
		public static readonly Vector2 Size = new Vector2(85f, 85f);

		private readonly Action<Spatial> completeAction;

		private readonly Func<LevelLayout, Spatial> targetFunc;

		/// <summary>
		/// Top-left of an 85x85 box centred on the projected point, raised by InputOffset. Example:
		/// point (300,500), offset 40 gives (257.5,417.5).
		/// </summary>
		public Vector2 Position => UnprojectPosition(Position3d) - new Vector2(0f, InGameUI.InputOffset) - Size / 2f;

		public Vector3 Position3d => targetFunc(LevelManager.Layout).GlobalTranslation;

		public Touch3dStep(string name, Func<LevelLayout, Spatial> target, Action<Spatial> complete, float delay = 0f)
			: base(name, delay)
		{
			targetFunc = target;
			completeAction = complete;
		}

		private Vector2 UnprojectPosition(Vector3 position3d)
		{
			return LevelManager.CameraController.CameraPick.UnprojectPosition(position3d);
		}

		public override void Completed()
		{
			completeAction(targetFunc(LevelManager.Layout));
		}
	}

	public class TouchStep : Step
	{
		private readonly int zIndex;

		public virtual Control Target { get; }

		public Vector2 Position => Target.RectGlobalPosition;

		public Vector2 Size => Target.RectSize;

		public Action<Control> Action { get; }

		public TouchStep(string name, Control target,
			Action<Control> action, int zIndex = 0, float delay = 1f)
			: base(name, delay)
		{
			Target = target;
			Action = action;
			this.zIndex = zIndex;
		}

		public void Active()
		{
			// z 3 puts the target above the overlay, which sits at 2.
			VisualServer.CanvasItemSetZIndex(Target.GetCanvasItem(), 3);
		}

		public override void Completed()
		{
			VisualServer.CanvasItemSetZIndex(Target.GetCanvasItem(), 0);
			Action?.Invoke(Target);
		}
	}

	public class Tutorial
	{
		private int index;

		private List<Step> steps;

		public Step CurrentStep
		{
			get
			{
				// Null after the last step; the overlay takes null as the tutorial being finished.
				if (index >= steps.Count)
				{
					return null;
				}
				return steps[index];
			}
		}

		public string Name { get; }

		public int TotalStep => steps.Count;

		/// <summary>
		/// 1-based, so the first step reads 1 of TotalStep.
		/// </summary>
		public int StepCount => index + 1;

		public Tutorial(string name)
		{
			Name = name;
			steps = new List<Step>();
		}

		public void AddStep(Step step)
		{
			steps.Add(step);
		}

		public void StepCompleted()
		{
			// Completed runs before the index moves so it acts on the current step; calling this
			// past the end throws on the null step.
			CurrentStep.Completed();
			index++;
		}
	}
}
