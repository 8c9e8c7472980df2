/*
 * A settings menu. On ready it copies the stored music and sound volumes, graphics quality, frame
 * rate and anti-aliasing into the controls, then subscribes to the selectors' change events. Each
 * selector change writes its setting and applies it at once. Slider changes play a click and only
 * store the volume value. The settings are saved through ISaveFile when the dialog closes.
 */
using Audio;
using Godot;

public sealed class GameMenuDialog : BaseDialog
{
	private Selector graphicSelector;

	private Selector frameRateSelector;

	private Selector antiAliasingSelector;

	private HSlider musicSlider;

	private HSlider soundSlider;

	private Label lblVersion;

	private bool debugVisible;

	public override void _Ready()
	{
		base._Ready();
		musicSlider = ContentGetNode<HSlider>("VBox/Margin/VBoxContainer/MusicVolume/HSlider");
		soundSlider = ContentGetNode<HSlider>("VBox/Margin/VBoxContainer/SoundVolume/HSlider");
		graphicSelector = ContentGetNode<Selector>("VBox/Margin/VBoxContainer/GraphicsQuality/Selector");
		frameRateSelector = ContentGetNode<Selector>("VBox/Margin/VBoxContainer/FramesRate/Selector");
		antiAliasingSelector = ContentGetNode<Selector>("VBox/Margin/VBoxContainer/AntiAliasing/Selector");
		lblVersion = ContentGetNode<Label>("VBox/Margin/VBoxContainer/Footer/Version");
		lblVersion.Text = Game.GameVersionName;
		LoadSettings();
		graphicSelector.IndexChanged += OnGraphicSelector_IndexChanged;
		frameRateSelector.IndexChanged += OnFrameRateSelector_IndexChanged;
		antiAliasingSelector.IndexChanged += OnAntiAliasingSelector_IndexChanged;
	}

	private void OnAntiAliasingSelector_IndexChanged(int index)
	{
		// Selector index 1 means anti-aliasing on; any other index means off.
		Game.Settings.AntiAliasing = index == 1;
		Game.Settings.ApplyAntiAliasingSetting();
	}

	private void OnFrameRateSelector_IndexChanged(int index)
	{
		// Selector indices are cast straight to the enum, so the selector's item order must match
		// the enum's value order.
		Game.Settings.FrameRate = (GameSettings.RefreshRate)index;
		Game.Settings.ApplyFrameRateSetting();
	}

	private void OnGraphicSelector_IndexChanged(int index)
	{
		Game.Settings.Graphics = (GameSettings.Quality)index;
		Game.Settings.ApplyGraphicSetting();
	}

	private void LoadSettings()
	{
		musicSlider.Value = Game.Settings.MusicVolume;
		soundSlider.Value = Game.Settings.SoundVolume;
		graphicSelector.SetSelected((int)Game.Settings.Graphics);
		frameRateSelector.SetSelected((int)Game.Settings.FrameRate);
		// Convert.ToInt32 gives 1 for true and 0 for false, which matches the index meaning used
		// by the anti-aliasing handler.
		antiAliasingSelector.SetSelected(System.Convert.ToInt32(Game.Settings.AntiAliasing));
	}

	private void OnCloseButton_Pressed()
	{
		HideDialog();
		((ISaveFile)Game.Settings).Save();
	}

	private void OnPrivacy_Pressed()
	{
		OS.ShellOpen("https://studio.example/privacy/");
	}

	private void OnLicenses_Pressed()
	{
		InGameUI.LicensesDialog.ShowDialog();
	}

	/// <summary>
	/// Fires on every slider value change, so dragging plays the click repeatedly.
	/// </summary>
	private void OnMusicSlider_ValueChanged(float value)
	{
		AudioManager.Play("ButtonPush");
		Game.Settings.MusicVolume = value;
	}

	private void OnSoundSlider_ValueChanged(float value)
	{
		AudioManager.Play("ButtonPush");
		Game.Settings.SoundVolume = value;
	}

	private void OnLanguageButton_Pressed()
	{
	}

	private void OnEditProfileButton_Pressed()
	{
	}
}
