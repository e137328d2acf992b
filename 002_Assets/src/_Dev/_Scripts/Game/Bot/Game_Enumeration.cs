/// <summary>
/// Three game phases in the order Ready, Play, GameOver, with Ready as zero.
/// </summary>
public enum GameState {

	Ready,
	Play,
	GameOver
}
