// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
// user:// is a folder on disk (GODOT_USER_DIR, else user/ under the current folder).
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Godot
{
    public class File : Reference
    {
        public enum ModeFlags { Read = 1, Write = 2, ReadWrite = 3, WriteRead = 7 }

        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("GDEC");

        private string _path;
        private ModeFlags _mode;
        private byte[] _key;
        private MemoryStream _data;

        public static string UserDir =>
            Environment.GetEnvironmentVariable("GODOT_USER_DIR") is { Length: > 0 } dir ? dir : Path.Combine(Environment.CurrentDirectory, "user");

        public static string Globalize(string path)
        {
            if (path.StartsWith("user://")) return Path.Combine(UserDir, path.Substring("user://".Length));
            if (path.StartsWith("res://")) return Path.Combine(Environment.CurrentDirectory, path.Substring("res://".Length));
            return path;
        }

        public bool FileExists(string path) => System.IO.File.Exists(Globalize(path));

        // AES with a key from the password; a file written with another password does not open.
        public Error OpenEncryptedWithPass(string path, ModeFlags modeFlags, string pass)
            => OpenWith(path, modeFlags, SHA256.HashData(Encoding.UTF8.GetBytes(pass)));

        public bool IsOpen() => _data != null;

        public void StoreString(string @string)
        {
            var bytes = Encoding.UTF8.GetBytes(@string);
            _data.Write(bytes, 0, bytes.Length);
        }

        public string GetAsText() => Encoding.UTF8.GetString(_data.ToArray());

        public string GetAsText(bool skipCr) => skipCr ? GetAsText().Replace("\r", string.Empty) : GetAsText();

        public void Close()
        {
            if (_data == null) return;
            if (_mode != ModeFlags.Read)
            {
                string full = Globalize(_path);
                Directory.CreateDirectory(Path.GetDirectoryName(full));
                System.IO.File.WriteAllBytes(full, _key == null ? _data.ToArray() : Encrypt(_data.ToArray(), _key));
            }
            _data = null;
        }

        private Error OpenWith(string path, ModeFlags flags, byte[] key)
        {
            Close();
            string full = Globalize(path);
            _path = path;
            _mode = flags;
            _key = key;

            // Write modes leave the file on disk untouched until Close, whereas Godot's Write mode
            // truncates it when it is opened.
            if (flags == ModeFlags.Write || flags == ModeFlags.WriteRead)
            {
                _data = new MemoryStream();
                return Error.Ok;
            }

            if (!System.IO.File.Exists(full)) return Error.FileNotFound;
            var bytes = System.IO.File.ReadAllBytes(full);
            var plain = key == null ? bytes : Decrypt(bytes, key);
            // A wrong password or a damaged file gives FileCantOpen here, where Godot gives
            // ERR_FILE_UNRECOGNIZED or ERR_FILE_CORRUPT.
            if (plain == null) return Error.FileCantOpen;
            _data = new MemoryStream();
            _data.Write(plain, 0, plain.Length);
            return Error.Ok;
        }

        // Layout: magic, IV, AES-CBC of (SHA-256 of the text, the text).
        private static byte[] Encrypt(byte[] plain, byte[] key)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            aes.GenerateIV();
            // This layout belongs to this stub and differs from Godot's encrypted file format, so
            // files saved by the engine do not open here.
            var body = SHA256.HashData(plain).Concat(plain).ToArray();
            var cipher = aes.EncryptCbc(body, aes.IV);
            return Magic.Concat(aes.IV).Concat(cipher).ToArray();
        }

        private static byte[] Decrypt(byte[] data, byte[] key)
        {
            if (data.Length < Magic.Length + 16 || !data.Take(Magic.Length).SequenceEqual(Magic)) return null;
            using var aes = Aes.Create();
            aes.Key = key;
            byte[] body;
            try
            {
                body = aes.DecryptCbc(data.Skip(Magic.Length + 16).ToArray(), data.Skip(Magic.Length).Take(16).ToArray());
            }
            catch (CryptographicException)
            {
                return null;
            }
            if (body.Length < 32) return null;
            var plain = body.Skip(32).ToArray();
            return SHA256.HashData(plain).SequenceEqual(body.Take(32)) ? plain : null;
        }
    }
}
