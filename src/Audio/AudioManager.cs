/*
 * Plays the game's named sounds through one AudioStreamPlayer per name. The players are kept under
 * a single AudioManager node, which is made under Game.Current on first use. Play finds or makes
 * that node, and GetPlayer finds the named player or loads a new one. Each frame, _Process resets
 * every player's volume from Game.Settings: music volume for "Background" and sound volume for the
 * rest.
 */
using Godot;
using System.Collections.Generic;

namespace Audio
{
    public sealed class AudioManager : Node
    {
        /// <summary>
        /// These are the only names Play accepts. Any other name throws KeyNotFoundException in
        /// GetPlayer before a player is added.
        /// </summary>
        private static readonly Dictionary<string, string> StreamPaths = new Dictionary<string, string>
        {
            { "Background", "res://Audio/Background.ogg" },
            { "ButtonPop", "res://Audio/ButtonPop.wav" },
            { "ButtonPush", "res://Audio/ButtonPush.wav" },
            { "Poping", "res://Audio/Poping.wav" },
            { "Upgrade", "res://Audio/Upgrade.wav" },
        };

        public static void Play(string name)
        {
            var manager = Game.Current.GetNodeOrNull<AudioManager>(nameof(AudioManager));
            if (manager == null)
            {
                manager = new AudioManager { Name = nameof(AudioManager) };
                Game.Current.AddChild(manager);
            }

            var player = manager.GetPlayer(name);
            // The volume is set before playing, so a newly made player starts at the current
            // volume instead of waiting for the next _Process.
            UpdateVolume(player);
            player.Play();
        }

        // Volumes follow Game.Settings, which the menu's sliders change.
        public override void _Process(float delta)
        {
            foreach (AudioStreamPlayer player in GetChildren())
                UpdateVolume(player);
        }

        private AudioStreamPlayer GetPlayer(string name)
        {
            var player = GetNodeOrNull<AudioStreamPlayer>(name);
            if (player != null) return player;

            player = new AudioStreamPlayer
            {
                Name = name,
                Stream = GD.Load<AudioStream>(StreamPaths[name])
            };
            AddChild(player);
            return player;
        }

        private static void UpdateVolume(AudioStreamPlayer player)
        {
            var volume = player.Name == "Background" ? Game.Settings.MusicVolume : Game.Settings.SoundVolume;
            // Linear2Db turns the 0 to 1 setting into decibels: 0.5 gives about -6 dB.
            player.VolumeDb = GD.Linear2Db(volume);
        }
    }
}
