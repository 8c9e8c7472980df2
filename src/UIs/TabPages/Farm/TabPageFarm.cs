/*
 * Lets the player drag a farm tool from the tool strip onto the 3D field. While a ToolsRect is
 * held, each frame checks whether the pointer has risen above that tool. If so, a preview icon
 * follows the finger and the tool acts on the chunk under the touch. A chunk is acted on only when
 * the pointer first enters it. On release the preview tweens back to the tool and hides, and the
 * selection is cleared. Current points to the last instance that became ready.
 */
using System;
using Godot;
using Audio;

public sealed class TabPageFarm : VBoxContainer, ITabPage
{
	public static TabPageFarm Current { get; private set; } = null;
	public Toolbar.Tabs Tab
	{
		get { return Toolbar.Tabs.Farm; }
	}

	public float HalfSizeY
	{
		get => 270.0f;
	}

	public bool FullStateLocked
	{
		get { return true; }
	}

	public bool IsUsingTool { get; private set; } = false;
	private TextureRect dragPreview;
	private ToolsRect holdedTool;
	private HBoxContainer toolsContainer;
	private Tween tween;
	private Chunk targetChunk = null;


	public override void _Ready()
	{
		Current = this;
		tween = GetNode<Tween>("Tween");
		toolsContainer = GetNode<HBoxContainer>("ScrollContainer/Tools");
		dragPreview = GetNode<TextureRect>("IconPreview/Drag");
		dragPreview.SetAsToplevel(true);
		VisualServer.CanvasItemSetZIndex(dragPreview.GetCanvasItem(), 1);
		ListenToEvents();
	}

	public override void _Process(float delta)
	{
		if (holdedTool != null)
		{
			// Positive once the pointer is above the tool's top edge, since y grows downward;
			// otherwise the tool stays unused and the preview stays hidden.
			float diffY = holdedTool.RectGlobalPosition.y - GetGlobalMousePosition().y;
			if (diffY > 0.0f)
			{
				IsUsingTool = true;
				dragPreview.Show();
				// Placed 25 pixels up and to the left of the pointer.
				dragPreview.RectGlobalPosition = GetGlobalMousePosition() - new Vector2(25.0f, 25.0f);
				ToolsAction();
			}
			else
			{
				IsUsingTool = false;
				dragPreview.Hide();
			}
		}
	}

	private void ToolsAction()
	{
		if (LevelManager.World3dController.GetChunkFromTouch(out Chunk chunk))
		{
			chunk.Select();
			// When the chunk is the same as last frame, it stays selected but the tool is not
			// applied again.
			if (targetChunk == chunk)
			{
				return;
			}
			targetChunk?.Deselect();
			targetChunk = chunk;

			switch (holdedTool.ToolName)
			{
				case "Watering Can":
					// Each new chunk entered with the watering can gains 0.4 water.
					targetChunk.Data.Water += 0.4f;
					targetChunk.UpdateWaterLevel();
					Game.Chunks.InfoUpdate();
					AudioManager.Play("Poping");
					break;
				case "Sickle":
					// Only chunks whose progress has reached 1.0 are harvested.
					if (targetChunk.Data.Progress >= 1.0f)
					{
						targetChunk.Collect();
					}
					break;
				case "Apple":
					// Seeds are planted only on chunks with no plant.
					if (targetChunk.Plant == null)
					{
						targetChunk.SetPlant(FruitTree.New(FruitTree.Types.Apple));
						AudioManager.Play("Poping");
					}
					break;
				case "Orange":
					if (targetChunk.Plant == null)
					{
						targetChunk.SetPlant(FruitTree.New(FruitTree.Types.Orange));
						AudioManager.Play("Poping");
					}
					break;
				case "Wheat":
					if (targetChunk.Plant == null)
					{
						targetChunk.SetPlant(Wheat.New());
						AudioManager.Play("Poping");
					}
					break;
			}
		}
	}

	private void ListenToEvents()
	{
		foreach (ToolsRect rect in toolsContainer.GetChildren())
		{
			rect.Holding += OnToolsRect_Holding;
			rect.Released += OnToolsRect_Released;
		}
	}

	private void OnToolsRect_Released(ToolsRect rect)
	{
		if (holdedTool.Equals(rect))
		{
			IconBoundBack();
			holdedTool = null;
			targetChunk?.Deselect();
			targetChunk = null;
			IsUsingTool = false;
		}
	}

	private void OnToolsRect_Holding(ToolsRect rect)
	{
		holdedTool = rect;
		dragPreview.Texture = rect.GetIcon();
	}

	private void IconBoundBack()
	{
		// The target is the tool's position plus 25 pixels on each axis, and a callback hides the
		// preview when the 0.15 s move ends.
		Vector2 endPos = holdedTool.RectGlobalPosition + new Vector2(25.0f, 25.0f);
		tween.InterpolateProperty(
			dragPreview, "rect_global_position",
			null, endPos, 0.15f,
		   Tween.TransitionType.Cubic, Tween.EaseType.Out
		);
		tween.InterpolateCallback(
			dragPreview, 0.15f,
			"hide"
			);

		tween.Start();
	}
}
