/// <summary>
/// Four button kinds, with MainButton as the zero default.
/// </summary>
public enum ButtonType {

	MainButton,
	ByName,
	MenuButton,
	Shop
}
