// Stand-in for the phone's services (notifications, crash reports, in-app review): see README.
// Off Android there is no plugin singleton, so Singleton is null; crash keys and logs go to the console.
using System.Collections.Generic;
using Godot;

namespace Android
{
    public class AndroidServices : Node
    {
        public Object Singleton => null;

        public Dictionary<int, (string Title, string Message, long TimeMillis)> Notifications { get; } =
            new Dictionary<int, (string, string, long)>();

        public void ScheduleNotification(string title, string message, int id, long timeMillis)
            => Notifications[id] = (title, message, timeMillis);

        public void CancelNotification(int id) => Notifications.Remove(id);

        public void CrashlyticsLog(string message) => GD.Print("[Crashlytics] ", message);

        public void CrashlyticsSetCustomKey(string key, string value) => GD.Print("[Crashlytics] ", key, " = ", value);

        public void VmUnhandledException(string message) => GD.PrintErr("[Crashlytics] unhandled exception: ", message);
    }
}
