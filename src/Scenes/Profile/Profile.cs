/*
 * New-player setup screen: the gender buttons store a pending choice, and Start writes the name
 * and a fixed-colour skin to Game.PlayerInfo, starts the game and frees itself.
 */
using Godot;

public sealed class Profile : Control
{
    /// <summary>
    /// Stays Male unless the female button is pressed.
    /// </summary>
    private PlayerSkin.Genders gender = PlayerSkin.Genders.Male;

    private void OnMale_Pressed()
    {
        gender = PlayerSkin.Genders.Male;
    }

    private void OnFemale_Pressed()
    {
        gender = PlayerSkin.Genders.Female;
    }

    private void OnStartButton_Pressed()
    {
        Game.PlayerInfo.Name = GetNode<LineEdit>("NameEdit").Text;
        Game.PlayerInfo.PlayerSkin = new PlayerSkin
        {
            Gender = gender,
            SkinColor = CustomerColors.SkinColors[0],
            ShirtColor = new Color("3B74B1")
        };

        Game.Current.StartGame();
        QueueFree();
    }
}
