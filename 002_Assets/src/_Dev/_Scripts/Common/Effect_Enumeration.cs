/// <summary>
/// Lists the background music tracks and sound effects that callers pass in to play audio, such as
/// SEType.button on a press and SEType.winClose when a window closes.
/// </summary>
public enum BGMType {

	menu,
	match,
	game1,
	game2,
	win,
	lose
}


public enum SEType {

	login,
	nickname,
	robot,
	welcome,
	upgrade,
	upgradeComplet,
	insufficientGold,
	matchfailed,
	loginfailed,
	disconnection,
	oprationErr,
	button,
	winOpen,
	winClose,
	cardSlide,
	ready,
	rematch,
	prepare,
	num3,
	num2,
	num1,
	fight,
	timeup,
	fire,
	hit,
	botDead,
	botExplotion,
	botRespawn,
	firstKill,
	doubleKill,
	tripleKill,
	quadrupleKill,
	quintupleKill,
	sextupleKill,
	septupleKill,
	godLike,
	victory,
	defeat,
	runscore
}
