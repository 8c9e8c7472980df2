/*
 * Forwards unhandled managed exceptions to the Android crash reporting service. The handler
 * records the message, source and stack trace as custom keys, then hands a "TypeName: message"
 * string to the Android side. Every call is skipped while Game.AndroidServices is null, which it
 * is until Game._Ready sets it.
 */
using Android;
using Godot;
using System;

public sealed class CrashHelper
{

	public CrashHelper()
	{
		GD.UnhandledException += OnVm_UnhandledException;
	}

	private void OnVm_UnhandledException(object sender, UnhandledExceptionArgs e)
	{
		SetCustomKey("error_message", e.Exception.Message);
		SetCustomKey("error_source", e.Exception.Source);
		SetCustomKey("stack_trace", e.Exception.StackTrace);

		// Workaround to pass exception to Crashlytics !Does not terminate the app!
		var exMessage = e.Exception.GetType().Name + ": " + e.Exception.Message;
		ThrowRuntimeException(exMessage);
	}

	private void Log(string message)
	{
		Game.AndroidServices?.CrashlyticsLog(message);
	}

	private void SetCustomKey(string key, string value)
	{
		Game.AndroidServices?.CrashlyticsSetCustomKey(key, value);
	}

	private void ThrowRuntimeException(string message)
	{
		Game.AndroidServices?.VmUnhandledException(message);
	}
}
