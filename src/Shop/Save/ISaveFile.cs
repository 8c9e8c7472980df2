/*
 * Shared save-file contract: Path joins the user directory with FileName, and Save writes through
 * Game.SaveFile only when the file is modified and has a non-blank name, then clears the flag.
 */
using Newtonsoft.Json;

public interface ISaveFile
{
    public static readonly string UserDirectory = "user://";

    /// <summary>
    /// These members are JsonIgnore, so they are not written into the saved data.
    /// </summary>
    [JsonIgnore]
    bool IsModified { get; set; }

    [JsonIgnore]
    string FileName { get; set; }

    [JsonIgnore]
    public string Path => $"{UserDirectory}{FileName}";

    [JsonIgnore]
    public TypeNameHandling TypeNameHandling => TypeNameHandling.None;

    public void Save()
    {
        if (IsModified && !string.IsNullOrWhiteSpace(FileName))
        {
            Game.SaveFile(this, Path, Game.EncryptPass);
            IsModified = false;
        }
    }
}
