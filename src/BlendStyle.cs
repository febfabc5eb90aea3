/// <summary>
/// Six blend mode names, each with a fixed integer value from zero to five.
/// </summary>
public enum BlendStyle
{
	Multiply = 0,
	Screen = 1,
	Overlay = 2,
	Difference = 3,
	Average = 4,
	Negation = 5,
}
