/// <summary>
/// Empty class with only a parameterless constructor and no state.
/// </summary>
public class RepartoPDA
{
	#region Constructors

	public RepartoPDA() { }

	#endregion
}
