/*
 * Plays a sound on each press and release, and fades the button to 80% opacity while it is held
 * down.
 */
using Godot;
using Audio;

public class MenuButton : TextureButton 
{
    private void OnMenuButton_Up()
    {
        AudioManager.Play("ButtonPop");
        Modulate = Colors.White;
    }

    private void OnMenuButton_Down()
    {
        AudioManager.Play("ButtonPush");
        Modulate = new Color(Colors.White, 0.8f);
    }
}
