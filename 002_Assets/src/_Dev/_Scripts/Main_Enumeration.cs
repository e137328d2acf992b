/// <summary>
/// Holds enums for the loaded scene, the login steps between None and Finished, three DP channels
/// and the market a build targets.
/// </summary>
public enum GameScene {
	logo,
	menu,
	game
}

public enum LoginState {
	None,
	ArcaletLaunch,
	ServerItem,
	PassGateCheck,
	VersionCheck,
	DPConnect,
	PlayerInfoCheck,
	SetNickname,
	SelectRobot,
	AdCheck,
	DailyGiftCheck,
	EventCheck,
	RankingCheck,
	Finished
}

public enum DPChannel {
	ChannelA,
	ChannelB,
	ChannelC
}

public enum MarketType {
	Web,
	iOS,
	GooglePlay,
	China
}
