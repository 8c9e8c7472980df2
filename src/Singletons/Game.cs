/*
 * Root game node that owns every save object as a static and drives startup, saving and the app
 * lifecycle. The constructor loads the encrypted save files, or creates fresh objects when no
 * GameData file exists, and starts an autosave timer. _Ready then loads the main scenes on a
 * worker thread, reports progress to the loading screen, and defers either StartGame or the
 * new-player Setup back to the main thread. Pause, quit and resume notifications are ignored until
 * StartGame sets GameStarted; pausing or quitting saves the layout, the cart, the quit time and
 * the save files.
 */
using Android;
using Godot;
using GameTasks;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public sealed class Game : Node
{
	public static Game Current { get; private set; }

	public static GameData Data { get; private set; }
	public static GameSettings Settings { get; private set; }
	public static Inventory Inventory { get; private set; }
	public static PlayerInfo PlayerInfo { get; private set; }
	public static UserLayout UserLayout { get; private set; }
	public static OrderList OrderList { get; private set; }
	public static ChunkInfo Chunks { get; private set; }
	public static Stats Stats { get; private set; }

	public static AndroidServices AndroidServices { get; private set; }
	public static AdMob AdMob { get; private set; }
	public static TaskTracker TaskTracker { get; private set; }
	public static CrashHelper CrashHelper { get; private set; }

	public bool IsNewGame { get; set; }
	public bool GameStarted { get; private set; }

	public static readonly string GameVersionName = "v0.9.3.2 - beta";

	//Notification
	private bool notification = false;

	//AutoSave
	public static readonly float AutoSavePeriod = 15f;

	//Files Encryption
	internal const string EncryptPass = "<SAVE_ENCRYPTION_PASSWORD>";

	private LoadingScreen loadingScreen;

	private List<Resource> resources = new List<Resource>();

	public enum Currencies { Cash, GoldenTicket }

	public Game()
	{
		Current = this;
		CrashHelper = new CrashHelper();

		LoadAllData();
		InitAutoSaveTimer();	
	}

	public override void _Ready()
	{
		GetViewport().Disable3d = true;
		SetProcess(false);

		TaskTracker.CleanUp();
		Inventory.CleanUpInventory();

		AdMob = GetNode<AdMob>("AdMob");
		AndroidServices = GetNode<AndroidServices>("AndroidServices");

		loadingScreen = GetNode<LoadingScreen>("LoadingScreen");

		CancelAllNotification();
		// Loading runs off the main thread, so LoadResources reaches nodes only through
		// CallDeferred.
		System.Threading.Tasks.Task.Run(LoadResources);
	}

	private void LoadResources()
	{
		float loaded = 0;
		var loaders = new List<ResourceInteractiveLoader>();
		loaders.Add(ResourceLoader.LoadInteractive("res://Scenes/LevelManager/LevelManager.tscn"));
		loaders.Add(ResourceLoader.LoadInteractive("res://UIs/InGameUI/InGameUI.tscn"));

		if (IsNewGame)
			loaders.Add(ResourceLoader.LoadInteractive("res://Scenes/Profile/Profile.tscn"));

		// Progress counts polls against the total number of stages: with loaders of 10 and 20
		// stages, after 15 polls the screen shows 50.
		var stageCount = loaders.Sum(l => l.GetStageCount());

		foreach (var loader in loaders)
		{
			var err = Error.Ok;

			// Poll returns Ok while stages remain and FileEof once the resource is ready; Failed
			// ends loading early, so neither StartGame nor Setup is called.
			while (err == Error.Ok)
			{
				err = loader.Poll();
				loaded += 1f;
				loadingScreen.CallDeferred("SetProgress", (loaded / stageCount) * 100f);
			}

			switch (err)
			{
				case Error.FileEof:
					resources.Add(loader.GetResource());
					break;
				case Error.Failed:
					GD.PrintErr("[ERROR] Failed to load resource.");
					return;
			}

			loader.Dispose();
		}

		loadingScreen.CallDeferred("SetProgress", 100);

		if (!IsNewGame)
			CallDeferred(nameof(StartGame));
		else
			CallDeferred(nameof(Setup));
	}

	private void Setup()
	{
		// Index 2 exists only when IsNewGame added the profile loader, and a new game is the only
		// case that defers to Setup.
		AddChild((resources[2] as PackedScene).Instance());
		LoadingScreenFadeOut();
	}

	internal void StartGame()
	{
		// These indices follow the loader order in LoadResources: 0 is the level manager and 1 is
		// the in-game UI.
		AddChild((resources[0] as PackedScene).Instance());
		AddChild((resources[1] as PackedScene).Instance());

		PlayerInfo.Update();
		Settings.Apply();
		Data.CalculateOffTime();

		GameStarted = true;
	}

	public void LoadingScreenFadeOut()
	{
		loadingScreen?.FadeOut();
	}

	public override void _Notification(int what)
	{
		// This check also keeps the pause and quit handlers from using LevelManager before
		// StartGame has added it.
		if (!GameStarted) return;
		
		switch (what)
		{
			case MainLoop.NotificationWmQuitRequest:
			case MainLoop.NotificationWmGoBackRequest:
				OnWm_QuitRequest();
				break;
			case MainLoop.NotificationApplicationPaused:
				OnApp_Paused();
				break;
			case MainLoop.NotificationApplicationResumed:
				OnApp_Resume();
				break;
		}
	}

	private void OnApp_Paused()
	{
		LevelManager.Layout.SaveLayout();
		LevelManager.Current.MoveToTempCart();

		Data.RecordQuitTime();
		ScheduleNotification();
		SaveAllData();
	}

	private void OnApp_Resume()
	{
		CancelAllNotification();

		Data.CalculateOffTime();

		// Example: after 2 minutes away, only the temp cart is emptied and flagged for saving;
		// after 5 minutes, every customer is stopped and removed and off-time sales are worked
		// out.
		if(Data.OffTime <= TimeSpan.FromMinutes(3))
		{
			Data.TempCart.RemoveAll();
			Data.IsModified = true;
			return;
		}

		foreach (Customer customer in LevelManager.Current.GetNode("Customers").GetChildren())
		{
			customer.Stop();
			LevelManager.Current.NotifyCustomerLeft();
		}
		LevelManager.Current.GetNode("Customers").RemoveAllChild();
		LevelManager.Current.CalculateOffTimeItemSold();
	}

	private void OnWm_QuitRequest()
	{
		if (IsNewGame) return;

		InGameUI.Dialog.ShowDialog("QUIT_MSG", () => Quit(), Dialog.Button.YesNo);
	}

	public void LoadAllData()
	{
		using (var file = new File())
		{
			// Only the GameData file decides between a new and an existing game; any other file
			// that cannot be opened comes back from LoadFile as a fresh instance.
			if (!file.FileExists(ISaveFile.UserDirectory + GameData.DefaultName))
			{
				NewGame();
				return;
			}
			
			//Loading Files
			Data = LoadFile<GameData>(GameData.DefaultName, EncryptPass);
			Settings = LoadFile<GameSettings>(GameSettings.DefaultName, EncryptPass);
			Inventory = LoadFile<Inventory>(Inventory.DefaultName, EncryptPass);
			PlayerInfo = LoadFile<PlayerInfo>(PlayerInfo.DefaultName, EncryptPass);
			UserLayout = LoadFile<UserLayout>(UserLayout.DefaultName, EncryptPass);
			Chunks = LoadFile<ChunkInfo>(ChunkInfo.DefaultName, EncryptPass);
			OrderList = LoadFile<OrderList>(OrderList.DefaultName, EncryptPass);
			Stats = LoadFile<Stats>(Stats.DefaultName, EncryptPass);
			// TaskTracker is read with TypeNameHandling.Objects, so type names stored in its JSON
			// can restore the concrete object types.
			TaskTracker = LoadFile<GameTasks.TaskTracker>(GameTasks.TaskTracker.DefaultName, EncryptPass, TypeNameHandling.Objects);

			Market.Seed = Data.MarketSeed;
		}
	}

	public void Quit()
	{
		LevelManager.Layout.SaveLayout();
		LevelManager.Current.MoveToTempCart();

		Data.RecordQuitTime();
		ScheduleNotification();
		SaveAllData();
		
		GetTree().Quit();
	}

	private void CancelAllNotification()
	{
		// Nothing is cancelled unless the notification flag is set.
		if (!notification) return;
		
		foreach (var id in Data.NotificationIds)
			AndroidServices.CancelNotification(id);

		Data.NotificationIds.Clear();
		Data.IsModified = true;
	}

	private void ScheduleNotification()
	{
		if (IsNewGame) return;

		if (!notification) return;

		// Ids start at 101 for the first undelivered order and are kept in Data, so that
		// CancelAllNotification can cancel them on the next resume.
		int notifId = 100;
		foreach (var order in OrderList.Orders)
		{
			order.TimeLeft();
			if (!order.Delivered)
			{
				notifId++;
				Data.NotificationIds.Add(notifId);
				AndroidServices.ScheduleNotification("My Little Shop", "Your order has arrived!", notifId, Utils.DateTimeToMillis(order.DeliveryTimeUTC));
			}
		}

		Data.IsModified = true;
	}

	private void NewGame()
	{
		IsNewGame = true;
		Data = new GameData();
		Settings = new GameSettings();
		PlayerInfo = new PlayerInfo();
		Inventory = new Inventory();
		UserLayout = new UserLayout();
		OrderList = new OrderList();
		Stats = new Stats();
		Chunks = new ChunkInfo();
		TaskTracker = new GameTasks.TaskTracker();
	}

	public void SaveAllData()
	{
		// While IsNewGame is set nothing is written, so an unfinished new-player setup leaves no
		// save files.
		if (IsNewGame) return;

		var saveFiles = new List<ISaveFile>
		{
			Data, PlayerInfo, Inventory, UserLayout, Chunks, OrderList, TaskTracker, Stats
		};

		foreach (var file in saveFiles) file.Save();
	}

	public void SaveAllDataDeferred()
	{
		// The autosave timer calls this method, so the save itself runs deferred on the main
		// thread.
		CallDeferred(nameof(SaveAllData));
	}

	private void InitAutoSaveTimer()
	{
		// Autostart starts the timer once Game enters the scene tree, and it then fires every
		// AutoSavePeriod seconds.
		var timer = new Timer
		{
			OneShot = false,
			Autostart = true,
			WaitTime = AutoSavePeriod
		};

		timer.Connect("timeout", this, nameof(SaveAllDataDeferred));
		AddChild(timer);
	}

	internal static void SaveFile<TData>(TData data, string filePath, string pass = EncryptPass) where TData : ISaveFile
	{
		File file = new File();
		file.OpenEncryptedWithPass(filePath, File.ModeFlags.Write, pass);
		if (file.IsOpen())
		{
			var dataStr = string.Empty;

			// UserLayout writes its own JSON; every other file is serialized with Json.NET using
			// that file's TypeNameHandling.
			if (data is UserLayout layout)
				dataStr = layout.ToJson();
			else
				dataStr = JsonConvert.SerializeObject(data, 
					Formatting.None, 
					new JsonSerializerSettings() { TypeNameHandling = data.TypeNameHandling } );

			file.StoreString(dataStr);
			file.Close();
		}
	}

	internal static TData LoadFile<TData>(string fileName, string pass = EncryptPass, TypeNameHandling typeNameHandling = TypeNameHandling.None) where TData : ISaveFile
	{
		var file = new File();

		file.OpenEncryptedWithPass(ISaveFile.UserDirectory + fileName, File.ModeFlags.Read, pass);

		if (file.IsOpen())
		{
			try
			{
				return JsonConvert.DeserializeObject<TData>(file.GetAsText(true),
					new JsonSerializerSettings() { TypeNameHandling = typeNameHandling });
			}
			finally
			{
				file.Close();
			}
		}

		// If the file cannot be opened, a new default instance is returned in place of the saved
		// data.
		return Activator.CreateInstance<TData>();
	}
}
