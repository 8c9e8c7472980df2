/*
 * Player settings saved to settings.dat: music and sound volume, graphics quality, frame rate and
 * anti-aliasing, each setter marking the file modified. Apply pushes the last three to the engine,
 * while the volumes are only stored here.
 */
using Godot;

public sealed class GameSettings : ISaveFile
{
    public enum Quality
    {
        Low,
        High
    }

    public enum RefreshRate
    {
        Fps30,
        Fps60
    }

    public static readonly string DefaultName = "settings.dat";
    public string FileName { get; set; } = DefaultName;

    public float MusicVolume
    {
        get => _musicVolume;
        set
        {
            _musicVolume = value;
            IsModified = true;
        }
    }

    public float SoundVolume
    {
        get => _soundVolume;
        set
        {
            _soundVolume = value;
            IsModified = true;
        }
    }

    public Quality Graphics
    {
        get => _graphics;
        set
        {
            _graphics = value;
            IsModified = true;
        }
    }

    public RefreshRate FrameRate
    {
        get => _frameRate;
        set
        {
            _frameRate = value;
            IsModified = true;
        }
    }

    public bool AntiAliasing
    {
        get => _antiAliasing;
        set
        {
            _antiAliasing = value;
            IsModified = true;
        }
    }

    private float _musicVolume;
    private float _soundVolume;
    private Quality _graphics;
    private RefreshRate _frameRate;
    private bool _antiAliasing;

    public bool IsModified { get; set; }

    public GameSettings()
    {
        MusicVolume = 1f;
        SoundVolume = 1f;
        Graphics = Quality.High;
        FrameRate = RefreshRate.Fps60;
        AntiAliasing = false;
        // A new instance counts as modified, so its defaults get written out.
        IsModified = true;
    }

    /// <summary>
    /// LevelManager.Current and CameraController.Viewport3D must exist before this runs.
    /// </summary>
    public void Apply()
    {
        ApplyGraphicSetting();
        ApplyFrameRateSetting();
        ApplyAntiAliasingSetting();
    }

    public void ApplyGraphicSetting()
    {
        // High quality turns directional shadows on, Low turns them off.
        LevelManager.Current.SetDirectShadowEnabled(Graphics == Quality.High);
    }

    public void ApplyFrameRateSetting()
    {
        // Any value other than Fps30 gives 60.
        Engine.TargetFps = FrameRate == RefreshRate.Fps30 ? 30 : 60;
    }

    public void ApplyAntiAliasingSetting()
    {
        CameraController.Viewport3D.Msaa = AntiAliasing ? Viewport.MSAA.Msaa4x : Viewport.MSAA.Disabled;
    }
}
